/*
 * Holds the user's folder and template paths, last preset name, row/column size flag, measurement
 * units and language; AppSettingsManager reads and writes it as JSON.
 */
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Settings
{
    public class AppSettings
    {
        public string InputFolder { get; set; } = "";
        public string OutputFolder { get; set; } = "";
        public string TemplatePath { get; set; } = "";
        public string LastPresetName { get; set; } = "";
        public bool IgnoreRowColumnSize { get; set; }
        public UnitSettings Units { get; set; } = UnitSettings.CreateJapaneseDefault();
        public AppLanguage Language { get; set; } = AppLanguage.Japanese;

        /// <summary>
        /// Unlike the property initializers, which pick Japanese units, this matches the units to
        /// the language: English gets the English unit defaults and any other language gets the
        /// Japanese ones.
        /// </summary>
        public static AppSettings CreateDefault(AppLanguage language)
        {
            return new AppSettings
            {
                Language = language,
                Units = language == AppLanguage.English
                    ? UnitSettings.CreateEnglishDefault()
                    : UnitSettings.CreateJapaneseDefault()
            };
        }
    }
}
