/*
 * Holds the InDesign-side table options (cell insets, black-and-white conversion, row height mode
 * and underline or strike-through handling) and persists them as JSON. Create turns raw text
 * fields and flags into a settings object. InDesignSettingsManager writes that object to, and
 * reads it back from, a path the caller passes.
 */
using System;
using System.IO;
using System.Text.Json;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Settings
{
    public class InDesignSettings
    {
        public CellInsetOptions CellInset { get; set; } = new();
        public bool ConvertToBlackAndWhite { get; set; }
        public RowHeightOptions RowHeight { get; set; } = new();
        public DecorationOptions Decoration { get; set; } = new();

        /// <summary>
        /// Insets are always enabled here, and ConvertToBlackAndWhite keeps its default of false.
        /// Each inset text that cannot be parsed becomes 0.5, so an empty or non-numeric field does
        /// not stop creation. The minimum-height flag chooses RowHeightMode.Minimum, otherwise
        /// Exact.
        /// </summary>
        public static InDesignSettings Create(
            string insetTop,
            string insetBottom,
            string insetLeft,
            string insetRight,
            bool useMinimumRowHeight,
            bool ignoreUnderline,
            bool ignoreStrikeThrough)
        {
            return new InDesignSettings
            {
                CellInset = new CellInsetOptions
                {
                    Enabled = true,
                    TopMm = ParseDouble(insetTop, 0.5),
                    BottomMm = ParseDouble(insetBottom, 0.5),
                    LeftMm = ParseDouble(insetLeft, 0.5),
                    RightMm = ParseDouble(insetRight, 0.5)
                },
                RowHeight = new RowHeightOptions
                {
                    Mode = useMinimumRowHeight ? RowHeightMode.Minimum : RowHeightMode.Exact
                },
                Decoration = new DecorationOptions
                {
                    IgnoreUnderline = ignoreUnderline,
                    IgnoreStrikeThrough = ignoreStrikeThrough
                }
            };
        }

        /// <summary>
        /// Parsing follows the current culture's separators, so the same inset text can give
        /// different values on machines with different regional settings.
        /// </summary>
        private static double ParseDouble(string text, double defaultValue)
        {
            return double.TryParse(text, out var value) ? value : defaultValue;
        }
    }

    public class InDesignSettingsManager
    {
        private readonly string _filePath;

        public InDesignSettingsManager()
        {
            _filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inDesignSettings.json");
        }

        public void Save(InDesignSettings settings, string path)
        {
            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            File.WriteAllText(path, json);
        }

        /// <summary>
        /// A missing file yields a new InDesignSettings with its freshly constructed option
        /// objects, as does a file holding JSON null.
        /// </summary>
        public InDesignSettings Load(string path)
        {
            if (!File.Exists(path))
                return new InDesignSettings();

            var json = File.ReadAllText(path);

            return JsonSerializer.Deserialize<InDesignSettings>(json)
                   ?? new InDesignSettings();
        }
    }
}
