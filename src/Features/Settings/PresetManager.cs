/*
 * Manages named presets, each a folder under AppPaths.Presets holding the five JSON files listed
 * in RequiredFileNames. The reserved preset "Basic" is rebuilt from Resources/Defaults beside the
 * executable on construction whenever its folder or any required file is missing. Import fills
 * gaps from Basic, and Basic can't be renamed, deleted, imported or exported. Import copies a
 * folder in under its own name, and export copies a preset out; both copy only the required files.
 * Failures are thrown as exceptions with localized messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Settings
{
    public class PresetManager
    {
        public const string DefaultPresetName = "Basic";

        /// <summary>
        /// Trims and ignores letter case, so " basic " is reserved too; null is not reserved.
        /// </summary>
        public static bool IsReservedPresetName(string presetName)
        {
            return string.Equals(
                presetName?.Trim(),
                DefaultPresetName,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The files that make a preset complete. Import, export and repair copy exactly these, in
        /// this order, and ignore anything else in a folder.
        /// </summary>
        public static readonly string[] RequiredFileNames = new[]
        {
            "colors.json",
            "fontMap.json",
            "borderWeightMap.json",
            "inDesignSettings.json",
            "excelSettings.json"
        };

        private readonly string _presetRoot;

        /// <summary>
        /// The constructor can throw when Basic is incomplete and the bundled defaults are missing,
        /// since EnsureDefaultPreset repairs at once.
        /// </summary>
        public PresetManager()
        {
            _presetRoot = AppPaths.Presets;
            Directory.CreateDirectory(_presetRoot);
            EnsureDefaultPreset();
        }

        private void EnsureDefaultPreset()
        {
            var defaultFolder = GetPresetFolder(DefaultPresetName);

            // A missing folder reports all five files as missing, so either case leads to a full
            // repair. A complete Basic is left untouched, keeping any changes made to it.
            var missingFiles = GetMissingFiles(defaultFolder);
            if (Directory.Exists(defaultFolder) && missingFiles.Count == 0)
            {
                return;
            }

            RepairDefaultPreset();
        }

        /// <summary>
        /// Lists every subfolder, complete or not and including Basic, sorted with the default
        /// culture-aware string order.
        /// </summary>
        public List<string> GetPresetNames()
        {
            return Directory
                .GetDirectories(_presetRoot)
                .Select(Path.GetFileName)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .OrderBy(x => x)
                .ToList()!;
        }

        /// <summary>
        /// Joins the name to the presets root without checking it; the methods that accept new
        /// names check for invalid file-name characters themselves.
        /// </summary>
        public string GetPresetFolder(string presetName)
        {
            return Path.Combine(_presetRoot, presetName);
        }

        public void EnsurePresetFolder(string presetName)
        {
            Directory.CreateDirectory(GetPresetFolder(presetName));
        }

        public bool Exists(string presetName)
        {
            return Directory.Exists(GetPresetFolder(presetName));
        }

        public void RenamePreset(string currentName, string newName)
        {
            // IsReservedPresetName trims on its own, so this check can run before the names are
            // trimmed for the lookups below.
            if (IsReservedPresetName(currentName))
            {
                throw new InvalidOperationException(App.LanguageManager["Error.DefaultPresetCannotRename"]);
            }

            currentName = currentName.Trim();
            newName = newName.Trim();

            if (string.IsNullOrWhiteSpace(currentName))
            {
                throw new InvalidOperationException(App.LanguageManager["Error.CurrentPresetNameRequired"]);
            }

            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new InvalidOperationException(App.LanguageManager["Error.NewPresetNameRequired"]);
            }

            if (IsReservedPresetName(newName))
            {
                throw new InvalidOperationException(App.LanguageManager["Error.DefaultPresetNameCannotUse"]);
            }

            if (newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new InvalidOperationException(App.LanguageManager["Error.InvalidPresetName"]);
            }

            var source = GetPresetFolder(currentName);
            var destination = GetPresetFolder(newName);

            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException(
                    string.Format(App.LanguageManager["Error.PresetNotFound"], currentName));
            }

            // Checked before moving so an existing target reports the localized message instead of
            // the exception from Directory.Move. A name differing only in letter case is the source
            // folder itself on a case-insensitive file system, so Directory.Move may rename it.
            if (Directory.Exists(destination) &&
                (source == destination || !string.Equals(source, destination, StringComparison.OrdinalIgnoreCase)))
            {
                throw new IOException(
                    string.Format(App.LanguageManager["Error.PresetAlreadyExists"], newName));
            }

            // Moves the whole folder, including files outside RequiredFileNames.
            Directory.Move(source, destination);
        }

        public void DeletePreset(string presetName)
        {
            if (IsReservedPresetName(presetName))
            {
                throw new InvalidOperationException(App.LanguageManager["Error.DefaultPresetCannotDelete"]);
            }

            // The name is used as given, without trimming, and the folder is deleted with all its
            // contents.
            var folder = GetPresetFolder(presetName);

            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException(
                    string.Format(App.LanguageManager["Error.PresetNotFound"], presetName));
            }

            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Returns the required names absent from the folder, in RequiredFileNames order; a folder
        /// that does not exist yields all five.
        /// </summary>
        public List<string> GetMissingFiles(string folderPath)
        {
            return RequiredFileNames
                .Where(fileName => !File.Exists(Path.Combine(folderPath, fileName)))
                .ToList();
        }

        /// <summary>
        /// Every check runs before anything is written, so a rejected import leaves the presets
        /// unchanged. The checks are: source exists, usable name, not Basic, valid characters, no
        /// clash unless overwrite, required files present unless gaps may be filled, and Basic
        /// holds every gap file.
        /// </summary>
        public string ImportPresetFolder(
            string sourceFolder,
            bool overwrite,
            bool copyMissingFromDefault)
        {
            if (string.IsNullOrWhiteSpace(sourceFolder)
                || !Directory.Exists(sourceFolder))
            {
                throw new DirectoryNotFoundException(App.LanguageManager["Error.ImportFolderNotFound"]);
            }

            // The preset takes the source folder's own name, e.g. D:\Shared\Print A becomes the
            // preset Print A.
            var presetName = new DirectoryInfo(sourceFolder).Name.Trim();

            if (string.IsNullOrWhiteSpace(presetName))
            {
                throw new InvalidDataException(App.LanguageManager["Error.PresetNameUnavailable"]);
            }

            if (IsReservedPresetName(presetName))
            {
                throw new InvalidOperationException(App.LanguageManager["Error.DefaultPresetCannotImport"]);
            }

            if (presetName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new InvalidDataException(App.LanguageManager["Error.InvalidFolderName"]);
            }

            var destinationFolder = GetPresetFolder(presetName);

            if (Directory.Exists(destinationFolder) && !overwrite)
            {
                throw new IOException(
                    string.Format(App.LanguageManager["Error.PresetAlreadyExists"], presetName));
            }

            var missingFiles = GetMissingFiles(sourceFolder);

            if (missingFiles.Count > 0 && !copyMissingFromDefault)
            {
                throw new InvalidDataException(App.LanguageManager["Error.RequiredPresetFilesMissing"]);
            }

            var defaultFolder = GetPresetFolder(DefaultPresetName);

            // Only the files missing from the source need to exist in Basic; the error lists each
            // absent one on its own line.
            if (copyMissingFromDefault)
            {
                var missingInDefault = missingFiles
                    .Where(fileName => !File.Exists(Path.Combine(defaultFolder, fileName)))
                    .ToList();

                if (missingInDefault.Count > 0)
                {
                    throw new FileNotFoundException(
                        string.Format(App.LanguageManager["Error.DefaultPresetFilesMissing"],
                            string.Join("\n", missingInDefault.Select(x => "・" + x))));
                }
            }

            Directory.CreateDirectory(destinationFolder);

            // A source file wins over the Basic copy. With overwrite, the five files in an
            // existing preset are replaced and any other files there are kept.
            foreach (var fileName in RequiredFileNames)
            {
                var sourcePath = Path.Combine(sourceFolder, fileName);

                if (!File.Exists(sourcePath))
                {
                    sourcePath = Path.Combine(defaultFolder, fileName);
                }

                var destinationPath = Path.Combine(destinationFolder, fileName);

                File.Copy(sourcePath, destinationPath, true);
            }

            return presetName;
        }

        /// <summary>
        /// Copies to destinationRoot/presetName and returns that path. The preset must be complete,
        /// since nothing is filled from Basic on export.
        /// </summary>
        public string ExportPresetFolder(
            string presetName,
            string destinationRoot,
            bool overwrite)
        {
            if (IsReservedPresetName(presetName))
            {
                throw new InvalidOperationException(App.LanguageManager["Error.DefaultPresetCannotExport"]);
            }

            var sourceFolder = GetPresetFolder(presetName);

            if (!Directory.Exists(sourceFolder))
            {
                throw new DirectoryNotFoundException(
                    string.Format(App.LanguageManager["Error.PresetNotFound"], presetName));
            }

            var missingFiles = GetMissingFiles(sourceFolder);

            if (missingFiles.Count > 0)
            {
                throw new FileNotFoundException(
                    string.Format(App.LanguageManager["Error.PresetFilesMissing"],
                        string.Join("\n", missingFiles.Select(x => "・" + x))));
            }

            var destinationFolder = Path.Combine(destinationRoot, presetName);

            // With overwrite, an existing export folder keeps its other files; only the five
            // required ones are replaced.
            if (Directory.Exists(destinationFolder) && !overwrite)
            {
                throw new IOException(
                    string.Format(App.LanguageManager["Error.ExportFolderAlreadyExists"], presetName));
            }

            Directory.CreateDirectory(destinationFolder);

            foreach (var fileName in RequiredFileNames)
            {
                File.Copy(
                    Path.Combine(sourceFolder, fileName),
                    Path.Combine(destinationFolder, fileName),
                    true);
            }

            return destinationFolder;
        }

        public void RepairDefaultPreset()
        {
            var sourceFolder = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "Resources",
                "Defaults");

            if (!Directory.Exists(sourceFolder))
            {
                throw new DirectoryNotFoundException(
                    string.Format(App.LanguageManager["Error.DefaultSettingsFolderNotFound"], sourceFolder));
            }

            // Every default file is checked before any copy, so missing defaults stop the repair
            // before Basic is changed. A complete set overwrites all five files in Basic.
            var missingSourceFiles = GetMissingFiles(sourceFolder);

            if (missingSourceFiles.Count > 0)
            {
                throw new FileNotFoundException(
                    string.Format(App.LanguageManager["Error.DefaultSettingsFilesMissing"],
                        string.Join("\n", missingSourceFiles.Select(x => "・" + x))));
            }

            var destinationFolder = GetPresetFolder(DefaultPresetName);
            Directory.CreateDirectory(destinationFolder);

            foreach (var fileName in RequiredFileNames)
            {
                var sourcePath = Path.Combine(sourceFolder, fileName);
                var destinationPath = Path.Combine(destinationFolder, fileName);

                File.Copy(sourcePath, destinationPath, true);
            }
        }
    }
}
