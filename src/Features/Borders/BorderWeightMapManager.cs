/*
 * Keeps a list of border width entries, each keyed by a line style and a weight joined with an
 * underscore, and stores them as JSON. Load reads from the path given to the constructor, while
 * Save writes to whatever path it is handed. GetMm looks up a width in millimetres, AddIfMissing
 * appends entries and ApplyPreset copies values from a preset file onto existing entries. Load
 * replaces Items outright, so calling it after AddIfMissing or ApplyPreset drops those changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace WpfApp1.Features.Borders
{
    public class BorderWeightMapManager
    {
        /// <summary>
        /// Only Load reads this path, so saving to another path does not change where the next Load
        /// reads from.
        /// </summary>
        private readonly string _jsonPath;
        public List<BorderWeightMapItem> Items { get; set; } = new();

        public BorderWeightMapManager(string jsonPath)
        {
            _jsonPath = jsonPath;
        }

        public void Load()
        {
            if (!File.Exists(_jsonPath))
            {
                // A missing file is not an error; it simply resets the list to empty.
                Items = new List<BorderWeightMapItem>();
                return;
            }

            var json = File.ReadAllText(_jsonPath);
            // A JSON literal null deserializes to null and becomes an empty list. Malformed JSON
            // throws before the assignment, so Items keeps its old contents.
            Items = JsonSerializer.Deserialize<List<BorderWeightMapItem>>(json) ?? new List<BorderWeightMapItem>();
        }

        public void Save(string path)
        {
            var directory = Path.GetDirectoryName(path);
            // A bare file name has no directory part, so nothing is created.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var options = new JsonSerializerOptions
            {
                WriteIndented = true
            };

            var json = JsonSerializer.Serialize(Items, options);
            File.WriteAllText(path, json);
        }

        public double GetMm(string lineStyleKey, string weightKey)
        {
            // For example, "Dashed" and "Thin" give the key "Dashed_Thin". If several entries
            // share a key, the first one wins.
            string excelBorderKey = lineStyleKey + "_" + weightKey;

            var item = Items.FirstOrDefault(x => x.ExcelBorderKey == excelBorderKey);

            if (item == null)
            {
                // An unknown key gets the same 0.1 mm fallback as a non-positive width.
                return 0.1;
            }

            // A zero or negative width also falls back to 0.1 mm. New entries with no preset width
            // start at Mm = 0, so they read as 0.1 until a real width is set.
            if (item.Mm <= 0)
            {
                return 0.1;
            }

            return item.Mm;
        }

        public void AddIfMissing(string lineStyleKey, string weightKey, string displayName, List<BorderWeightMapItem>? presetItems = null)
        {
            var excelBorderKey = lineStyleKey + "_" + weightKey;
            if (Items.Any(x => x.ExcelBorderKey == excelBorderKey))
            {
                // An existing entry is left as it is, including its display name.
                return;
            }

            BorderWeightMapItem? presetItem = null;
            if (presetItems != null)
            {
                presetItem = presetItems.FirstOrDefault(x => x.ExcelBorderKey == excelBorderKey);
            }

            var newItem = new BorderWeightMapItem
            {
                ExcelBorderKey = excelBorderKey,
                LineStyleKey = lineStyleKey,
                WeightKey = weightKey,
                DisplayName = displayName,
                LineType = lineStyleKey switch
                {
                    "Double" => "二重線",
                    "Dashed" => "破線",
                    "Dotted" => "点線",
                    "DashDot" => "一点鎖線",
                    "DashDotDot" => "二点鎖線",
                    _ => "実線"
                },
                // A matching preset gives the new entry its width; without one it starts at 0.
                Mm = presetItem?.Mm ?? 0
            };
            Items.Add(newItem);
        }

        public void ApplyPreset(string path)
        {
            // A missing preset file leaves every entry unchanged.
            if (!File.Exists(path)) return;

            var json = File.ReadAllText(path);
            var presets = JsonSerializer.Deserialize<List<BorderWeightMapItem>>(json) ?? new List<BorderWeightMapItem>();

            // Only entries already in Items are updated. Presets with no matching entry are
            // ignored, and keys and display names are never overwritten.
            foreach (var item in Items)
            {
                var preset = presets.FirstOrDefault(x => x.ExcelBorderKey == item.ExcelBorderKey);
                if (preset != null)
                {
                    item.Mm = preset.Mm;
                    item.SourceValue = preset.SourceValue;
                    item.SourceUnit = preset.SourceUnit;
                    item.DisplayUnit = preset.DisplayUnit;
                    item.Unit = preset.Unit;
                    item.LineType = preset.LineType;
                }
            }
        }
    }
}
