/*
 * Starts the WPF application in one of two modes. With a --scan-fonts argument it writes the font
 * catalog as JSON to standard output and exits. Otherwise it loads the saved language, then runs
 * the license check. It opens the main window either right away or after the license dialog
 * reports a started trial or a completed activation. Any failure on that path shows a localized
 * error and shuts down.
 */
using System.Text;
using System.Text.Json;
using System.Windows;
using WpfApp1.Features.Common;
using WpfApp1.Features.Fonts;
using WpfApp1.Features.License;
using WpfApp1.Features.Settings;
using WpfApp1.Views;

namespace WpfApp1
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Shared through the static property so any window can look up translated strings; it
        /// starts unloaded until OnStartup calls Load.
        /// </summary>
        public static LanguageManager LanguageManager { get; } = new LanguageManager();

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The flag is matched case-insensitively anywhere in the arguments, and this mode
            // returns before settings or license checks run.
            if (e.Args.Any(x => string.Equals(x, "--scan-fonts", StringComparison.OrdinalIgnoreCase)))
            {
                RunFontScannerMode();
                return;
            }

            var appSettingsManager = new AppSettingsManager();
            var appSettings = appSettingsManager.Load();
            // The language is loaded before the license check so that the license dialog and the
            // startup error text are already translated.
            LanguageManager.Load(appSettings.Language);

            try
            {
                var licenseManager = new LicenseManager();
                var result = await licenseManager.CheckStartupAsync();

                if (result.State == LicenseState.Activated)
                {
                    OpenMainWindow();
                    return;
                }

                var window = new LicenseWindow(result);
                var dialogResult = window.ShowDialog();

                // Closing the dialog without a true result ends the application, and so does a
                // true result with neither a trial nor an activation.
                if (dialogResult != true || (!window.IsTrialStartRequested && !window.IsActivationCompleted))
                {
                    Shutdown();
                    return;
                }

                OpenMainWindow();
            }
            catch (Exception ex)
            {
                // The message comes from the "Error.StartupFailed" format string with the
                // exception message filled in as its first argument.
                MessageBox.Show(
                    string.Format(
                        LanguageManager["Error.StartupFailed"],
                        ex.Message),
                    "ETIC",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                Shutdown();
            }
        }

        private void OpenMainWindow()
        {
            var main = new MainWindowNew();
            MainWindow = main;
            // From here on, closing this window ends the application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            main.Show();
        }

        private void RunFontScannerMode()
        {
            try
            {
                var fonts = FontCatalog.Instance.Items
                    .Select(item => new ScannedFontInfo
                    {
                        Source = item.Source,
                        DisplayFamilyName = item.DisplayFamilyName,
                        DisplayStyleName = item.DisplayStyleName,
                        EnglishFamilyName = item.EnglishFamilyName,
                        Win32FamilyName = item.Win32FamilyName,
                        Win32FaceName = item.Win32FaceName
                    })
                    .ToList();

                var json = JsonSerializer.Serialize(fonts);

                // The encoding writes UTF-8 without a byte order mark, and AutoFlush pushes the
                // JSON out before Shutdown is called.
                using var stdout = new StreamWriter(
                    Console.OpenStandardOutput(),
                    new UTF8Encoding(false))
                {
                    AutoFlush = true
                };

                stdout.Write(json);
                Shutdown(0);
            }
            catch (Exception ex)
            {
                using var stderr = new StreamWriter(
                    Console.OpenStandardError(),
                    new UTF8Encoding(false))
                {
                    AutoFlush = true
                };

                stderr.Write(ex.ToString());
                // Exit code 1 marks a failed scan, with the full exception text on standard error;
                // exit code 0 marks success.
                Shutdown(1);
            }
        }
    }
}
