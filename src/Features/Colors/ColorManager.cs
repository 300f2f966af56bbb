/*
 * Keeps an in-memory list of colour definitions keyed by their RGB triple and moves it to and from
 * JSON files. AddColor skips triples already present, GetColorName looks a triple up, and
 * ResetToDefault zeroes every entry's CMYK while keeping its RGB. Load replaces the list's
 * contents from a saved file. ApplyPreset only copies CMYK onto existing entries whose RGB
 * matches, adding or removing nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace WpfApp1.Features.Colors;

public class ColorManager
{
    private List<ColorDefinition> colors =
        new List<ColorDefinition>();

    /// <summary>
    /// Returns the same list instance the manager edits, so changes made through it are the
    /// manager's changes.
    /// </summary>
    public List<ColorDefinition> Colors
    {
        get => colors;
    }

    public string GetColorName(
        int r,
        int g,
        int b)
    {
        foreach (var color in colors)
        {
            if (
                color.R == r &&
                color.G == g &&
                color.B == b)
            {
                // Uses the same text format as ColorDefinition.Name; the first entry with a
                // matching triple wins, and with no match the fixed fallback below is returned.
                return
                    $"C={color.C} " +
                    $"M={color.M} " +
                    $"Y={color.Y} " +
                    $"K={color.K}";
            }
        }

        return
            "C=0 M=0 Y=0 K=100";
    }

    public void Clear()
    {
        colors.Clear();
    }

    public void ResetToDefault()
    {
        foreach (var color in colors)
        {
            color.C = 0;
            color.M = 0;
            color.Y = 0;
            color.K = 0;
        }
    }
    public void AddColor(
        int r,
        int g,
        int b)
    {
        // A linear scan keeps one entry per RGB triple, so adding (10, 20, 30) twice leaves a
        // single entry.
        foreach (var color in colors)
        {
            if (
                color.R == r &&
                color.G == g &&
                color.B == b)
            {
                return;
            }
        }

        colors.Add(
            new ColorDefinition
            {
                R = r,
                G = g,
                B = b,

                C = 0,
                M = 0,
                Y = 0,
                K = 0
            });
    }

    public void Save(string path)
    {
        var options =
            new JsonSerializerOptions
            {
                WriteIndented = true
            };

        var json =
            JsonSerializer.Serialize(
                colors,
                options);

        File.WriteAllText(
            path,
            json);
    }
    public void Load(string path)
    {
        // A missing file, or a JSON literal null, leaves the current list untouched; malformed
        // JSON throws from the deserialize call instead.
        if (!File.Exists(path))
        {
            return;
        }

        string json =
            File.ReadAllText(path);

        var loadedColors =
            JsonSerializer.Deserialize<
                List<ColorDefinition>>(json);

        if (loadedColors == null)
        {
            return;
        }

        // Clearing and refilling the existing list, rather than swapping it, keeps references
        // obtained from Colors pointing at the loaded data.
        colors.Clear();

        foreach (var color in loadedColors)
        {
            colors.Add(color);
        }
    }
    public void ApplyPreset(string path)
    {
        if (!File.Exists(path))
        {
            return;
        }

        string json =
            File.ReadAllText(path);

        // A null JSON document becomes an empty preset, which changes nothing.
        var presetColors =
            JsonSerializer.Deserialize<
                List<ColorDefinition>>(json)
            ?? new List<ColorDefinition>();

        foreach (var color in Colors)
        {
            // If the preset holds the same triple more than once, only its first entry is applied.
            var preset =
                presetColors.FirstOrDefault(
                    x =>
                        x.R == color.R &&
                        x.G == color.G &&
                        x.B == color.B);

            if (preset != null)
            {
                color.C = preset.C;
                color.M = preset.M;
                color.Y = preset.Y;
                color.K = preset.K;
            }
        }
    }
}
