/*
 * Runs the main window: it loads the app settings and the last preset into long-lived managers,
 * keeps them in step with the controls, and starts each job from a button. Preset buttons call
 * PresetManager and then reload through RefreshPresets and LoadPreset. Analysis and convert
 * buttons build a Converter over the same manager instances and run it off the UI thread with
 * RunWorkAsync. The grids are then bound again, because their lists do not report changes.
 * _isFilling keeps code-driven list changes from acting as user choices, and _appSettings is saved
 * after each setting the user changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using WpfApp1.Features.Borders;
using WpfApp1.Features.Colors;
using WpfApp1.Features.Common;
using WpfApp1.Features.ExcelInterop;
using WpfApp1.Features.Fonts;
using WpfApp1.Features.License;
using WpfApp1.Features.Settings;
using WpfApp1.License;

namespace WpfApp1.Views
{
    /// <summary>
    /// The main window: it holds the managers of the loaded preset and starts each job from its
    /// button; the work itself is done by the managers and the Converter.
    /// </summary>
    public partial class MainWindowNew : Window
    {
        /// <summary>
        /// Reads and writes the app-wide settings that _appSettings holds.
        /// </summary>
        private readonly AppSettingsManager _appSettingsManager = new();
        /// <summary>
        /// Loaded once in the constructor, then changed in place and saved on each change.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly PresetManager _presetManager;
        /// <summary>
        /// The managers live as long as the window. Each preset load refills them, and the
        /// Converter is given these same instances, so analysis fills the lists the grids show.
        /// </summary>
        private readonly ColorManager _colorManager = new();
        private readonly FontMapManager _fontMapManager = new();
        private readonly InDesignSettingsManager _inDesignSettingsManager = new();
        private readonly ExcelSettingsManager _excelSettingsManager = new();

        /// <summary>
        /// Made anew on each preset load, since it reads and analyses against its own file.
        /// </summary>
        private BorderWeightMapManager _borderWeightMapManager = null!;

        /// <summary>
        /// Set while the code fills the language and preset lists, so their SelectionChanged
        /// handlers act only on the user's choice.
        /// </summary>
        private bool _isFilling;

        /// <summary>
        /// Controls exist only after InitializeComponent, so it runs first.
        /// </summary>
        public MainWindowNew()
        {
            InitializeComponent();

            _appSettings = _appSettingsManager.Load();
            _presetManager = new PresetManager();

            // The guard keeps the language handler from reloading and saving while the saved
            // choice is shown.
            _isFilling = true;
            // The list's item order must match AppLanguage: Japanese at 0, English at 1.
            LanguageComboBox.SelectedIndex = (int)_appSettings.Language;
            _isFilling = false;

            // Setting these boxes raises TextChanged, which writes the same values back and saves.
            InputFolderTextBox.Text = _appSettings.InputFolder;
            OutputFolderTextBox.Text = _appSettings.OutputFolder;
            // Release is offered only while a pending purchase is stored.
            ReleaseLicenseButton.IsEnabled = PurchaseStateStore.HasPendingPurchase();

            ApplyLanguage();
            // LoadPreset creates _borderWeightMapManager, which the border grid and every
            // Converter need.
            RefreshPresets(_appSettings.LastPresetName);
        }

        /// <summary>
        /// Reads every label again from the current language, so it serves both start-up and a
        /// language change.
        /// </summary>
        private void ApplyLanguage()
        {
            Title = App.LanguageManager["MainWindow.Title"];

            InputFolderLabel.Text = App.LanguageManager["MainWindow.InputFolder"];
            OutputFolderLabel.Text = App.LanguageManager["MainWindow.OutputFolder"];
            BrowseInputButton.Content = App.LanguageManager["MainWindow.Browse"];
            BrowseOutputButton.Content = App.LanguageManager["MainWindow.Browse"];
            LanguageLabel.Text = App.LanguageManager["MainWindow.Language"];
            LanguageJapaneseItem.Content = App.LanguageManager["MainWindow.LanguageJapanese"];
            LanguageEnglishItem.Content = App.LanguageManager["MainWindow.LanguageEnglish"];
            ConvertButton.Content = App.LanguageManager["MainWindow.Convert"];
            ReleaseLicenseButton.Content = App.LanguageManager["MainWindow.ReleaseLicense"];

            PresetGroupBox.Header = App.LanguageManager["MainWindow.Preset"];
            PresetNameLabel.Text = App.LanguageManager["MainWindow.PresetName"];
            SavePresetButton.Content = App.LanguageManager["MainWindow.SavePreset"];
            RenamePresetButton.Content = App.LanguageManager["MainWindow.RenamePreset"];
            DeletePresetButton.Content = App.LanguageManager["MainWindow.DeletePreset"];
            ImportPresetButton.Content = App.LanguageManager["MainWindow.ImportPreset"];
            ExportPresetButton.Content = App.LanguageManager["MainWindow.ExportPreset"];
            RepairBasicButton.Content = App.LanguageManager["MainWindow.RepairBasic"];

            ColorsTab.Header = App.LanguageManager["MainWindow.ColorsTab"];
            AnalyzeColorsButton.Content = App.LanguageManager["MainWindow.AnalyzeColors"];
            RgbPreviewColumn.Header = App.LanguageManager["MainWindow.RgbPreview"];
            CmykPreviewColumn.Header = App.LanguageManager["MainWindow.CmykPreview"];
            IccPreviewLabel.Text = App.LanguageManager["MainWindow.IccPreview"];

            FontsTab.Header = App.LanguageManager["MainWindow.FontsTab"];
            AnalyzeFontsButton.Content = App.LanguageManager["MainWindow.AnalyzeFonts"];
            RefreshFontsButton.Content = App.LanguageManager["MainWindow.RefreshFonts"];
            ExcelFontColumn.Header = App.LanguageManager["MainWindow.ExcelFont"];
            ExcelStyleColumn.Header = App.LanguageManager["MainWindow.ExcelStyle"];
            ExcelSizeColumn.Header = App.LanguageManager["MainWindow.ExcelSize"];
            IdmlFontColumn.Header = App.LanguageManager["MainWindow.IdmlFont"];
            IdmlStyleColumn.Header = App.LanguageManager["MainWindow.IdmlStyle"];
            SizeColumn.Header = App.LanguageManager["MainWindow.Size"];
            LeadingColumn.Header = App.LanguageManager["MainWindow.Leading"];
            SkewColumn.Header = App.LanguageManager["MainWindow.Skew"];

            BordersTab.Header = App.LanguageManager["MainWindow.BordersTab"];
            AnalyzeBordersButton.Content = App.LanguageManager["MainWindow.AnalyzeBorders"];
            BorderNameColumn.Header = App.LanguageManager["MainWindow.BorderName"];
            LineTypeColumn.Header = App.LanguageManager["MainWindow.LineType"];
            BorderMmColumn.Header = App.LanguageManager["MainWindow.BorderMm"];

            // Value is what BorderWeightMapManager stores in LineType; only Display is translated.
            LineTypeColumn.ItemsSource = new List<BorderLineTypeOption>
            {
                new() { Value = "実線", Display = App.LanguageManager["MainWindow.LineTypeSolid"] },
                new() { Value = "二重線", Display = App.LanguageManager["MainWindow.LineTypeDouble"] },
                new() { Value = "破線", Display = App.LanguageManager["MainWindow.LineTypeDashed"] },
                new() { Value = "点線", Display = App.LanguageManager["MainWindow.LineTypeDotted"] },
                new() { Value = "一点鎖線", Display = App.LanguageManager["MainWindow.LineTypeDashDot"] },
                new() { Value = "二点鎖線", Display = App.LanguageManager["MainWindow.LineTypeDashDotDot"] }
            };

            SettingsTab.Header = App.LanguageManager["MainWindow.SettingsTab"];
            InDesignGroupBox.Header = App.LanguageManager["MainWindow.InDesignSettings"];
            InsetTopLabel.Text = App.LanguageManager["MainWindow.InsetTop"];
            InsetBottomLabel.Text = App.LanguageManager["MainWindow.InsetBottom"];
            InsetLeftLabel.Text = App.LanguageManager["MainWindow.InsetLeft"];
            InsetRightLabel.Text = App.LanguageManager["MainWindow.InsetRight"];
            MinimumRowHeightCheckBox.Content = App.LanguageManager["MainWindow.MinimumRowHeight"];
            IgnoreUnderlineCheckBox.Content = App.LanguageManager["MainWindow.IgnoreUnderline"];
            IgnoreStrikeThroughCheckBox.Content = App.LanguageManager["MainWindow.IgnoreStrikeThrough"];
            BlackAndWhiteCheckBox.Content = App.LanguageManager["MainWindow.BlackAndWhite"];
            ExcelGroupBox.Header = App.LanguageManager["MainWindow.ExcelSettings"];
            SizeRowColumnCheckBox.Content = App.LanguageManager["MainWindow.SizeRowColumn"];
            SizeUnitLabel.Text = App.LanguageManager["MainWindow.SizeUnit"];
            UnitMillimeterItem.Content = App.LanguageManager["MainWindow.UnitMillimeter"];
            UnitInchItem.Content = App.LanguageManager["MainWindow.UnitInch"];
            UnitPointItem.Content = App.LanguageManager["MainWindow.UnitPoint"];
        }

        /// <summary>
        /// Writes the whole settings object each time.
        /// </summary>
        private void SaveAppSettings()
        {
            _appSettingsManager.Save(_appSettings);
        }

        private void ShowMessage(string text, MessageBoxImage image)
        {
            // The caption is always the window title in the current language.
            MessageBox.Show(text, App.LanguageManager["MainWindow.Title"], MessageBoxButton.OK, image);
        }

        private bool Confirm(string text)
        {
            // Only Yes counts as consent; any other result gives false.
            return MessageBox.Show(
                text,
                App.LanguageManager["MainWindow.Title"],
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private static string? PickFolder()
        {
            var dialog = new OpenFolderDialog();
            // Null means the dialog was cancelled.
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }

        private string CurrentPresetFile(string fileName)
        {
            // The path lies inside the folder of the last preset, which LoadPreset sets before
            // reading files.
            return Path.Combine(_presetManager.GetPresetFolder(_appSettings.LastPresetName), fileName);
        }

        /// <summary>
        /// A list bound to a grid does not report changes, so the grid is given it again.
        /// </summary>
        private static void ShowItems(DataGrid grid, IEnumerable items)
        {
            // Clearing first forces the grid to read the list again, even when it is the same
            // instance.
            grid.ItemsSource = null;
            grid.ItemsSource = items;
        }

        private void FillFontStyles()
        {
            foreach (var item in _fontMapManager.Items)
            {
                // Each item's style list is looked up by its current IDML font name.
                item.AvailableFontStyles = FontCatalog.Instance.GetAvailableStyles(item.IdmlFontName);
            }
        }

        // ---- Folders ----

        private void InputFolderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke is saved at once.
            _appSettings.InputFolder = InputFolderTextBox.Text;
            SaveAppSettings();
        }

        private void OutputFolderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _appSettings.OutputFolder = OutputFolderTextBox.Text;
            SaveAppSettings();
        }

        private void BrowseInput_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog keeps the current text.
            InputFolderTextBox.Text = PickFolder() ?? InputFolderTextBox.Text;
        }

        private void BrowseOutput_Click(object sender, RoutedEventArgs e)
        {
            OutputFolderTextBox.Text = PickFolder() ?? OutputFolderTextBox.Text;
        }

        /// <summary>
        /// Shows a message and returns false when a folder is blank or does not exist.
        /// </summary>
        private bool CheckFolder(string folder, string requiredKey, string notFoundKey)
        {
            // A blank folder includes one that is only whitespace.
            if (string.IsNullOrWhiteSpace(folder))
            {
                ShowMessage(App.LanguageManager[requiredKey], MessageBoxImage.Warning);
                return false;
            }

            if (!Directory.Exists(folder))
            {
                // The notFoundKey text is a format string whose {0} receives the folder.
                ShowMessage(string.Format(App.LanguageManager[notFoundKey], folder), MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        private bool CheckInputFolder()
        {
            return CheckFolder(_appSettings.InputFolder, "MainWindow.InputFolderRequired", "MainWindow.InputFolderNotFound");
        }

        // ---- Language ----

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when nothing is selected.
            if (_isFilling || LanguageComboBox.SelectedIndex < 0)
            {
                return;
            }

            _appSettings.Language = (AppLanguage)LanguageComboBox.SelectedIndex;
            SaveAppSettings();
            // The new strings are loaded before ApplyLanguage reads them.
            App.LanguageManager.Load(_appSettings.Language);
            ApplyLanguage();
        }

        // ---- Presets ----

        /// <summary>
        /// Lists the presets and loads the named one, or Basic when it is no longer there.
        /// </summary>
        private void RefreshPresets(string presetName)
        {
            var names = _presetManager.GetPresetNames();
            if (!names.Contains(presetName))
            {
                // A saved name that no longer exists falls back to the default preset.
                presetName = PresetManager.DefaultPresetName;
            }

            // Setting the list's source and selection raises SelectionChanged. The guard stops
            // that, so LoadPreset below runs exactly once.
            _isFilling = true;
            PresetComboBox.ItemsSource = names;
            PresetComboBox.SelectedItem = presetName;
            _isFilling = false;

            LoadPreset(presetName);
        }

        private void PresetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isFilling && PresetComboBox.SelectedItem is string presetName)
            {
                LoadPreset(presetName);
            }
        }

        /// <summary>
        /// Loads the preset's five files into the managers and the settings controls and keeps its
        /// name as the last preset.
        /// </summary>
        private void LoadPreset(string presetName)
        {
            // Set first so that CurrentPresetFile below resolves inside this preset.
            _appSettings.LastPresetName = presetName;
            PresetNameTextBox.Text = presetName;
            // Created before the try block, so the border grid has a manager even when a file
            // fails to load.
            _borderWeightMapManager = new BorderWeightMapManager(CurrentPresetFile("borderWeightMap.json"));

            // A failure stops at the failing file. Managers read before it keep the new contents;
            // later ones keep their previous contents.
            try
            {
                _colorManager.Load(CurrentPresetFile("colors.json"));
                _fontMapManager.Load(CurrentPresetFile("fontMap.json"));
                _borderWeightMapManager.Load();

                var inDesignSettings = _inDesignSettingsManager.Load(CurrentPresetFile("inDesignSettings.json"));
                // Millimetres are shown in the current culture's number format.
                InsetTopTextBox.Text = inDesignSettings.CellInset.TopMm.ToString();
                InsetBottomTextBox.Text = inDesignSettings.CellInset.BottomMm.ToString();
                InsetLeftTextBox.Text = inDesignSettings.CellInset.LeftMm.ToString();
                InsetRightTextBox.Text = inDesignSettings.CellInset.RightMm.ToString();
                MinimumRowHeightCheckBox.IsChecked = inDesignSettings.RowHeight.Mode == RowHeightMode.Minimum;
                IgnoreUnderlineCheckBox.IsChecked = inDesignSettings.Decoration.IgnoreUnderline;
                IgnoreStrikeThroughCheckBox.IsChecked = inDesignSettings.Decoration.IgnoreStrikeThrough;
                BlackAndWhiteCheckBox.IsChecked = inDesignSettings.ConvertToBlackAndWhite;

                var excelSettings = _excelSettingsManager.Load(CurrentPresetFile("excelSettings.json"));
                SizeRowColumnCheckBox.IsChecked = excelSettings.UseSpecifiedSize;
                // Ignoring row and column sizes is the inverse of using the specified size.
                _appSettings.IgnoreRowColumnSize = !excelSettings.UseSpecifiedSize;
                // The list's item order must match LengthUnit: millimetre 0, inch 1, point 2.
                SizeUnitComboBox.SelectedIndex = (int)excelSettings.SizeUnit;

                FillFontStyles();
            }
            catch (Exception ex)
            {
                ShowMessage(string.Format(App.LanguageManager["MainWindow.PresetLoadFailed"], ex.Message), MessageBoxImage.Error);
            }

            // Settings are saved and the grids bound again, even after a load failure.
            SaveAppSettings();
            ShowItems(ColorGrid, _colorManager.Colors);
            ShowItems(FontGrid, _fontMapManager.Items);
            ShowItems(BorderGrid, _borderWeightMapManager.Items);
        }

        private InDesignSettings ReadInDesignSettings()
        {
            // Builds settings from the unsaved control values. Black and white is set separately,
            // after Create.
            var settings = InDesignSettings.Create(
                InsetTopTextBox.Text,
                InsetBottomTextBox.Text,
                InsetLeftTextBox.Text,
                InsetRightTextBox.Text,
                MinimumRowHeightCheckBox.IsChecked == true,
                IgnoreUnderlineCheckBox.IsChecked == true,
                IgnoreStrikeThroughCheckBox.IsChecked == true);

            settings.ConvertToBlackAndWhite = BlackAndWhiteCheckBox.IsChecked == true;
            return settings;
        }

        private void SavePreset_Click(object sender, RoutedEventArgs e)
        {
            // Surrounding spaces are dropped, so "  A  " is saved as "A".
            var presetName = PresetNameTextBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(presetName))
            {
                ShowMessage(App.LanguageManager["Error.NewPresetNameRequired"], MessageBoxImage.Warning);
                return;
            }

            // A name with characters a file name cannot hold, such as ':' or '?' on Windows, is
            // refused.
            if (presetName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ShowMessage(App.LanguageManager["Error.InvalidPresetName"], MessageBoxImage.Warning);
                return;
            }

            try
            {
                // No confirmation is asked. All five files are written from the current managers
                // and controls.
                _presetManager.EnsurePresetFolder(presetName);
                var folder = _presetManager.GetPresetFolder(presetName);

                _colorManager.Save(Path.Combine(folder, "colors.json"));
                _fontMapManager.Save(Path.Combine(folder, "fontMap.json"));
                _borderWeightMapManager.Save(Path.Combine(folder, "borderWeightMap.json"));
                _inDesignSettingsManager.Save(ReadInDesignSettings(), Path.Combine(folder, "inDesignSettings.json"));
                _excelSettingsManager.Save(
                    new ExcelSettings
                    {
                        UseSpecifiedSize = SizeRowColumnCheckBox.IsChecked == true,
                        SizeUnit = (LengthUnit)SizeUnitComboBox.SelectedIndex
                    },
                    Path.Combine(folder, "excelSettings.json"));
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxImage.Error);
                return;
            }

            // Reloads the saved preset from disk and makes it the last preset.
            RefreshPresets(presetName);
            StatusTextBlock.Text = App.LanguageManager["MainWindow.PresetSaved"];
        }

        private void RenamePreset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Renames the loaded preset to the name in the box, and the list is then reloaded
                // with that name trimmed.
                _presetManager.RenamePreset(_appSettings.LastPresetName, PresetNameTextBox.Text);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxImage.Error);
                return;
            }

            RefreshPresets(PresetNameTextBox.Text.Trim());
        }

        private void DeletePreset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _presetManager.DeletePreset(_appSettings.LastPresetName);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxImage.Error);
                return;
            }

            // After a delete, the default preset is loaded.
            RefreshPresets(PresetManager.DefaultPresetName);
        }

        /// <summary>
        /// Asks before overwriting a preset of the same name and before filling missing files from
        /// Basic; a No to either imports nothing.
        /// </summary>
        private void ImportPreset_Click(object sender, RoutedEventArgs e)
        {
            var sourceFolder = PickFolder();
            if (sourceFolder == null)
            {
                return;
            }

            // The preset takes the picked folder's name, so "C:\x\MyPreset" gives "MyPreset".
            var presetName = new DirectoryInfo(sourceFolder).Name.Trim();
            // A reserved name is left for ImportPresetFolder to refuse, without asking first.
            var overwrite = !PresetManager.IsReservedPresetName(presetName) && _presetManager.Exists(presetName);
            if (overwrite &&
                !Confirm(string.Format(App.LanguageManager["MainWindow.ConfirmOverwritePreset"], presetName)))
            {
                return;
            }

            // The missing file names go into the prompt one per line.
            var missingFiles = _presetManager.GetMissingFiles(sourceFolder);
            var copyMissing = missingFiles.Count > 0;
            if (copyMissing &&
                !Confirm(string.Format(App.LanguageManager["MainWindow.ConfirmCopyFromBasic"], string.Join("\n", missingFiles))))
            {
                return;
            }

            try
            {
                // The name returned is the one the preset was stored under, and it is loaded next.
                presetName = _presetManager.ImportPresetFolder(sourceFolder, overwrite, copyMissing);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxImage.Error);
                return;
            }

            RefreshPresets(presetName);
            StatusTextBlock.Text = App.LanguageManager["MainWindow.PresetImported"];
        }

        private void ExportPreset_Click(object sender, RoutedEventArgs e)
        {
            var destinationRoot = PickFolder();
            if (destinationRoot == null)
            {
                return;
            }

            try
            {
                // The returned destination path is shown in the status line.
                var destination = _presetManager.ExportPresetFolder(_appSettings.LastPresetName, destinationRoot, false);
                StatusTextBlock.Text = string.Format(App.LanguageManager["MainWindow.PresetExported"], destination);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxImage.Error);
            }
        }

        private void RepairBasic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _presetManager.RepairDefaultPreset();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxImage.Error);
                return;
            }

            // Reloads the last preset, or the default preset if it is gone.
            RefreshPresets(_appSettings.LastPresetName);
            StatusTextBlock.Text = App.LanguageManager["MainWindow.BasicRepaired"];
        }

        // ---- Analysis and convert ----

        /// <summary>
        /// Made from the current managers and controls each time, so every run uses what is shown.
        /// </summary>
        private Converter CreateConverter()
        {
            // The ignore flag comes from _appSettings, which LoadPreset and the size checkbox
            // handler keep equal to the inverse of the checkbox.
            var readOptions = new ExcelReadOptions
            {
                IgnoreSizeRowAndColumn = _appSettings.IgnoreRowColumnSize,
                SizeUnit = (LengthUnit)SizeUnitComboBox.SelectedIndex
            };

            // The Converter gets the window's own managers, not copies, so its work lands in the
            // lists shown.
            return new Converter(
                _colorManager,
                _fontMapManager,
                _borderWeightMapManager,
                ReadInDesignSettings(),
                _appSettings.Units,
                readOptions);
        }

        /// <summary>
        /// Runs the work off the UI thread with the window disabled; an exception is shown as a
        /// message and gives false.
        /// </summary>
        private async Task<bool> RunWorkAsync(Action work)
        {
            // Disabling the root panel blocks other clicks until the finally block enables it
            // again.
            RootPanel.IsEnabled = false;
            StatusTextBlock.Text = App.LanguageManager["MainWindow.Working"];

            try
            {
                // The work runs on the thread pool, and the await resumes on the UI thread, where
                // the status line can be set.
                await Task.Run(work);
                StatusTextBlock.Text = App.LanguageManager["MainWindow.Completed"];
                return true;
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = string.Empty;
                ShowMessage(string.Format(App.LanguageManager["MainWindow.WorkFailed"], ex.Message), MessageBoxImage.Error);
                return false;
            }
            finally
            {
                RootPanel.IsEnabled = true;
            }
        }

        private async void AnalyzeColors_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckInputFolder())
            {
                return;
            }

            // The Converter, folder and file path are taken here on the UI thread, because
            // CreateConverter reads controls and the worker must not.
            var converter = CreateConverter();
            var inputFolder = _appSettings.InputFolder;
            var presetFile = CurrentPresetFile("colors.json");

            // The grid is unbound while the worker changes its list.
            ColorGrid.ItemsSource = null;
            await RunWorkAsync(() =>
            {
                converter.AnalyzeColors(inputFolder);
                // The preset's values are applied to the colours just found.
                _colorManager.ApplyPreset(presetFile);
            });

            // The grid is bound again even when the work failed.
            ShowItems(ColorGrid, _colorManager.Colors);
        }

        private async void AnalyzeFonts_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckInputFolder())
            {
                return;
            }

            var converter = CreateConverter();
            var inputFolder = _appSettings.InputFolder;
            var presetFile = CurrentPresetFile("fontMap.json");

            FontGrid.ItemsSource = null;
            await RunWorkAsync(() =>
            {
                // The map is emptied first so it holds only what this input adds. ApplyPreset then
                // updates only the entries whose key is found in the preset file.
                _fontMapManager.Clear();
                converter.AnalyzeFonts(inputFolder);
                _fontMapManager.ApplyPreset(presetFile);
            });

            // Style lists are filled on the UI thread once the list is rebuilt.
            FillFontStyles();
            ShowItems(FontGrid, _fontMapManager.Items);
        }

        /// <summary>
        /// Rows the preset gives no width keep Mm 0 after ApplyPreset and get the default width of
        /// their weight in mm.
        /// </summary>
        private async void AnalyzeBorders_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckInputFolder())
            {
                return;
            }

            var converter = CreateConverter();
            var inputFolder = _appSettings.InputFolder;
            var presetFile = CurrentPresetFile("borderWeightMap.json");

            BorderGrid.ItemsSource = null;
            await RunWorkAsync(() =>
            {
                converter.AnalyzeBorderWeights(inputFolder);
                _borderWeightMapManager.ApplyPreset(presetFile);

                foreach (var item in converter.BorderWeightItems)
                {
                    if (item.Mm == 0)
                    {
                        // For example, a weight key whose preset gave no width gets the default
                        // width of its level, in millimetres.
                        item.Mm = BorderWeightDefaults.GetValue(
                            BorderWeightDefaults.FromWeightKey(item.WeightKey),
                            LengthUnit.Millimeter);
                    }
                }
            });

            // The grid shows the Converter's list, not _borderWeightMapManager.Items.
            ShowItems(BorderGrid, converter.BorderWeightItems);
        }

        private async void Convert_Click(object sender, RoutedEventArgs e)
        {
            // The output folder is checked only after the input folder passes, so at most one
            // message is shown.
            if (!CheckInputFolder() ||
                !CheckFolder(_appSettings.OutputFolder, "MainWindow.OutputFolderRequired", "MainWindow.OutputFolderNotFound"))
            {
                return;
            }

            var converter = CreateConverter();
            var inputFolder = _appSettings.InputFolder;
            var outputFolder = _appSettings.OutputFolder;

            // Progress comes from the worker thread, so the status line is set on the UI thread.
            converter.ProgressChanged += text => Dispatcher.InvokeAsync(() => StatusTextBlock.Text = text);

            // Each call makes its own Converter, so the progress handler added above belongs to
            // this run only.
            await RunWorkAsync(() => converter.Run(inputFolder, outputFolder));
        }

        // ---- Colour preview ----

        private void ColorGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowIccPreview();
        }

        /// <summary>
        /// Fires after an edited cell is left, so the preview follows edited CMYK values.
        /// </summary>
        private void ColorGrid_CurrentCellChanged(object? sender, EventArgs e)
        {
            ShowIccPreview();
        }

        /// <summary>
        /// Shows the selected colour through the ICC profile; without the profile its message takes
        /// the swatch's place.
        /// </summary>
        private void ShowIccPreview()
        {
            // Without a selected colour, the preview is left as it is.
            if (ColorGrid.SelectedItem is not ColorDefinition color)
            {
                return;
            }

            try
            {
                // Only a missing profile file is handled here. Any other exception from the
                // conversion is not caught.
                IccPreviewBorder.Background = new SolidColorBrush(
                    IccColorConverter.ConvertCmykToRgb(color.C, color.M, color.Y, color.K, AppPaths.Icc));
                IccMessageTextBlock.Text = string.Empty;
            }
            catch (FileNotFoundException ex)
            {
                IccPreviewBorder.Background = null;
                IccMessageTextBlock.Text = ex.Message;
            }
        }

        // ---- Font styles and font refresh ----

        /// <summary>
        /// A changed IDML font gets the styles of that font; the style list is read again when the
        /// style cell is next edited.
        /// </summary>
        private void FontGrid_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
        {
            // Acts only on committed edits of the IDML font column. The text box holds the new
            // font name.
            if (e.EditAction == DataGridEditAction.Commit &&
                e.Column == IdmlFontColumn &&
                e.EditingElement is TextBox textBox &&
                e.Row.Item is FontMapItem item)
            {
                item.AvailableFontStyles = FontCatalog.Instance.GetAvailableStyles(textBox.Text);
            }
        }

        /// <summary>
        /// A new process of this program sees fonts installed since this one started; its
        /// --scan-fonts output replaces the catalog.
        /// </summary>
        private async void RefreshFonts_Click(object sender, RoutedEventArgs e)
        {
            // Runs this same executable with --scan-fonts and no window, reading its output as
            // UTF-8 without a byte order mark.
            var startInfo = new ProcessStartInfo(Environment.ProcessPath!, "--scan-fonts")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = new UTF8Encoding(false),
                CreateNoWindow = true
            };

            List<ScannedFontInfo> fonts = new();
            var scanned = await RunWorkAsync(() =>
            {
                using var process = Process.Start(startInfo)!;
                // Output is read to the end before waiting, so a full output pipe cannot keep the
                // child from exiting.
                var json = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // A nonzero exit becomes an error message through RunWorkAsync, and the catalog
                // stays unchanged.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(App.LanguageManager["MainWindow.FontScanFailed"]);
                }

                // A JSON null gives an empty list, which still replaces the catalog.
                fonts = JsonSerializer.Deserialize<List<ScannedFontInfo>>(json) ?? new List<ScannedFontInfo>();
            });

            if (!scanned)
            {
                return;
            }

            // Runs on the UI thread, and only after a successful scan.
            FontCatalog.Instance.ReplaceItems(fonts);
            FillFontStyles();
            ShowItems(FontGrid, _fontMapManager.Items);
        }

        // ---- Excel settings ----

        private void SizeRowColumnCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Saved at once, before any preset save.
            _appSettings.IgnoreRowColumnSize = SizeRowColumnCheckBox.IsChecked != true;
            SaveAppSettings();
        }

        // ---- Licence release ----

        private async void ReleaseLicense_Click(object sender, RoutedEventArgs e)
        {
            // Null means no pending purchase is stored.
            var purchase = PurchaseStateStore.Load();
            if (purchase == null)
            {
                return;
            }

            try
            {
                var response = await new LicenseManager().ReleaseAsync(purchase.PurchaseId);
                ShowMessage(response.Message, response.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);

                // A successful release closes the program after its message.
                if (response.Success)
                {
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // The failure message's format string receives the exception text.
                ShowMessage(string.Format(App.LanguageManager["MainWindow.ReleaseFailed"], ex.Message), MessageBoxImage.Error);
            }
        }
    }
}
