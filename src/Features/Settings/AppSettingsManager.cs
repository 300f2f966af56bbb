/*
 * Keeps the application settings in appSettings.json under the user data folder. On the first
 * Load, when no file exists, it builds settings from the language recorded at install time in the
 * machine registry and writes them out, so later loads read that file. Save serializes with
 * indentation and recreates the folder first, so it works even if the folder was removed after
 * construction.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows;
using Microsoft.Win32;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Settings
{
    public class AppSettingsManager
    {
        private readonly string _jsonPath;

        public AppSettingsManager()
        {
            Directory.CreateDirectory(AppPaths.UserData);
            _jsonPath = Path.Combine(AppPaths.UserData, "appSettings.json");
        }

        public AppSettings Load()
        {
            if (!File.Exists(_jsonPath))
            {
                var created = CreateInitialSettings();
                Save(created);
                return created;
            }

            // A file containing JSON null falls back to Japanese defaults; malformed JSON makes
            // the deserializer throw rather than fall back.
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_jsonPath))
                   ?? new AppSettings();
        }

        public void Save(AppSettings settings)
        {
            Directory.CreateDirectory(AppPaths.UserData);
            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
            {
                WriteIndented = true
            });
            File.WriteAllText(_jsonPath, json);
        }

        private static AppSettings CreateInitialSettings()
        {
            var installLanguage = ReadInstallLanguage();
            // Only "english", in any letter case, selects English; every other value, including
            // the fallback, selects Japanese.
            if (installLanguage.Equals("english", StringComparison.OrdinalIgnoreCase))
                return AppSettings.CreateDefault(AppLanguage.English);

            return AppSettings.CreateDefault(AppLanguage.Japanese);
        }

        private static string ReadInstallLanguage()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"Software\TorlaNor\ETIC");
            // If the key or the InstallLanguage value is missing, this returns "japanese".
            return key?.GetValue("InstallLanguage")?.ToString() ?? "japanese";
        }
    }
}
