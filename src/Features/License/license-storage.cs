/*
 * Persists the trial timestamps as JSON and the licence as raw text for LicenseManager, computing
 * all paths once in the constructor. The folder is created only when something is saved. Both
 * saves go through WriteAtomic, so the target is replaced by one move rather than written in
 * place.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.License
{
    /// <summary>
    /// Holds the trial record and the licence file under LocalApplicationData, in the TorlaNor/ETIC
    /// folder.
    /// </summary>
    public sealed class LicenseStorage
    {
        private const string CompanyFolderName = "TorlaNor";
        private const string ProductFolderName = "ETIC";
        private const string TrialFileName = "trial.dat";
        private const string LicenseFileName = "license.wf";

        private readonly string _storageFolderPath;
        private readonly string _trialFilePath;
        private readonly string _licenseFilePath;

        public LicenseStorage()
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            _storageFolderPath = Path.Combine(localAppData, CompanyFolderName, ProductFolderName);
            _trialFilePath = Path.Combine(_storageFolderPath, TrialFileName);
            _licenseFilePath = Path.Combine(_storageFolderPath, LicenseFileName);
        }

        public string TrialFilePath => _trialFilePath;

        public string LicenseFilePath => _licenseFilePath;

        /// <summary>
        /// A missing trial file starts a new trial at the current time. It is saved at once, so
        /// later starts count from this first call.
        /// </summary>
        public TrialData LoadOrCreateTrial()
        {
            if (!File.Exists(_trialFilePath))
            {
                var now = DateTime.UtcNow;

                var newTrial = new TrialData
                {
                    FirstRunUtc = now,
                    LastRunUtc = now
                };

                SaveTrial(newTrial);
                return newTrial;
            }

            return LoadTrial();
        }

        /// <summary>
        /// Throws when the file is unreadable or malformed, and throws InvalidDataException when it
        /// holds JSON null. No new trial is created in those cases.
        /// </summary>
        public TrialData LoadTrial()
        {
            var json = File.ReadAllText(_trialFilePath, Encoding.UTF8);
            var trialData = JsonSerializer.Deserialize<TrialData>(json);

            if (trialData == null)
            {
                throw new InvalidDataException(App.LanguageManager["Error.TrialDataLoadFailed"]);
            }

            return trialData;
        }

        public void SaveTrial(TrialData trialData)
        {
            ArgumentNullException.ThrowIfNull(trialData);

            Directory.CreateDirectory(_storageFolderPath);

            var json = JsonSerializer.Serialize(trialData);
            WriteAtomic(_trialFilePath, json);
        }

        public bool HasLicense()
        {
            return File.Exists(_licenseFilePath);
        }

        public string LoadLicense()
        {
            if (!File.Exists(_licenseFilePath))
            {
                return "";
            }

            return File.ReadAllText(_licenseFilePath, Encoding.UTF8);
        }

        public void SaveLicense(string licenseFile)
        {
            // Blank or null licence text is rejected before anything is written, so an existing
            // licence is never replaced by it.
            if (string.IsNullOrWhiteSpace(licenseFile))
            {
                throw new ArgumentException(
                    App.LanguageManager["Error.LicenseInformationMissing"],
                    nameof(licenseFile));
            }

            Directory.CreateDirectory(_storageFolderPath);
            WriteAtomic(_licenseFilePath, licenseFile);
        }

        public void DeleteLicense()
        {
            if (File.Exists(_licenseFilePath))
            {
                File.Delete(_licenseFilePath);
            }
        }

        /// <summary>
        /// Writes UTF-8 without a byte-order mark to a sibling file with ".tmp" added, e.g.
        /// license.wf.tmp, then moves it over the target with overwrite allowed.
        /// </summary>
        private static void WriteAtomic(string filePath, string contents)
        {
            var tempFilePath = filePath + ".tmp";
            File.WriteAllText(tempFilePath, contents, new UTF8Encoding(false));
            File.Move(tempFilePath, filePath, true);
        }
    }

    /// <summary>
    /// Both times are UTC. FirstRunUtc fixes the trial end, and LastRunUtc is the high-water mark
    /// used for the clock-rollback check.
    /// </summary>
    public sealed class TrialData
    {
        public DateTime FirstRunUtc { get; set; }

        public DateTime LastRunUtc { get; set; }
    }
}
