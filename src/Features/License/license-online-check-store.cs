/*
 * Remembers on disk the local calendar day of the last successful online licence check, so
 * LicenseManager contacts the server at most once per day. The state is a small JSON file under
 * LocalApplicationData/TorlaNor/ETIC, whose folder the constructor creates before any write.
 */
using System;
using System.IO;
using System.Text.Json;

namespace WpfApp1.Features.License
{
    public sealed class LicenseOnlineCheckState
    {
        public DateTime LastCheckedDate { get; set; }
    }

    public sealed class LicenseOnlineCheckStore
    {
        private readonly string _filePath;

        public LicenseOnlineCheckStore()
        {
            var baseFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TorlaNor",
                "ETIC");

            Directory.CreateDirectory(baseFolder);

            _filePath = Path.Combine(baseFolder, "license-online-check.json");
        }

        public bool IsCheckedToday()
        {
            if (!File.Exists(_filePath))
            {
                return false;
            }

            try
            {
                var json = File.ReadAllText(_filePath);
                var state = JsonSerializer.Deserialize<LicenseOnlineCheckState>(json);

                if (state == null)
                {
                    return false;
                }

                // Compares local dates, so the check falls due again after local midnight. A
                // stored date later than today also reads as not checked.
                return state.LastCheckedDate.Date == DateTime.Today;
            }
            catch
            {
                // An unreadable or malformed file reads as not checked, which only costs one extra
                // online check.
                return false;
            }
        }

        public void SaveCheckedToday()
        {
            var state = new LicenseOnlineCheckState
            {
                LastCheckedDate = DateTime.Today
            };

            var json = JsonSerializer.Serialize(state);
            File.WriteAllText(_filePath, json);
        }

        public void Clear()
        {
            if (File.Exists(_filePath))
            {
                File.Delete(_filePath);
            }
        }
    }
}
