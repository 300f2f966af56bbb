/*
 * Saves and loads ExcelSettings as indented JSON at a path the caller supplies. Load returns a
 * fresh ExcelSettings when the file is missing or holds JSON null, so its result is never null.
 */
using System.IO;
using System.Text.Json;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Settings
{
    public class ExcelSettingsManager
    {
        /// <summary>
        /// One shared options instance is used for both writing and reading, so both sides use the
        /// same serializer settings.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true
        };

        public void Save(ExcelSettings settings, string path)
        {
            var json = JsonSerializer.Serialize(settings, JsonOptions);
            File.WriteAllText(path, json);
        }

        public ExcelSettings Load(string path)
        {
            if (!File.Exists(path))
                return new ExcelSettings();

            return JsonSerializer.Deserialize<ExcelSettings>(File.ReadAllText(path), JsonOptions)
                   ?? new ExcelSettings();
        }
    }
}
