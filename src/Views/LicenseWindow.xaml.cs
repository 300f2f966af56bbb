/*
 * Runs the licence dialog, which has three panels (start, purchase, activation) with one visible
 * at a time. Construction localises the labels, prefills fields from any saved pending purchase,
 * and shows text for the licence state passed in. Purchasing calls the licence manager and saves
 * the returned codes through PurchaseStateStore; for English it also opens a checkout page.
 * Activation sends code, email and password to the manager. The window closes with DialogResult
 * true after a trial start or a successful activation, and the caller tells them apart by
 * IsTrialStartRequested and IsActivationCompleted.
 */
using System;
using System.Diagnostics;
using System.Windows;
using WpfApp1.Features.License;
using WpfApp1.License;

namespace WpfApp1.Views
{
    public partial class LicenseWindow : Window
    {
        private readonly LicenseManager _licenseManager;
        /// <summary>
        /// Fixed at construction; it decides the start-panel text and whether a trial may begin,
        /// and is never refreshed.
        /// </summary>
        private readonly LicenseCheckResult _startupResult;

        /// <summary>
        /// InitializeComponent must run before any named control is used, and _startupResult must
        /// be assigned before ApplyStartupState switches on its State.
        /// </summary>
        public LicenseWindow(LicenseCheckResult startupResult)
        {
            InitializeComponent();
            ApplyLanguage();

            // A saved payment code means a purchase was already started. Purchase is disabled and
            // both forms are prefilled, so the user only needs to enter the password to activate.
            var pendingPurchase = PurchaseStateStore.Load();

            if (pendingPurchase != null &&
                !string.IsNullOrWhiteSpace(pendingPurchase.PaymentCode))
            {
                PurchaseButton.IsEnabled = false;

                PaymentCodeTextBox.Text = pendingPurchase.PaymentCode;
                ActivationPaymentCodeTextBox.Text = pendingPurchase.PaymentCode;
                ActivationEmailTextBox.Text = pendingPurchase.CustomerEmail;
            }

            _startupResult = startupResult ??
                             throw new ArgumentNullException(nameof(startupResult));

            _licenseManager = new LicenseManager();

            ApplyStartupState();
            ShowStartPanel();
        }

        public bool IsTrialStartRequested { get; private set; }
        public bool IsActivationCompleted { get; private set; }

        /// <summary>
        /// Sets every fixed label from the current language; texts that depend on the licence state
        /// are set in ApplyStartupState.
        /// </summary>
        private void ApplyLanguage()
        {
            Title = App.LanguageManager["License.WindowTitle"];

            LicenseHeadingText.Text = App.LanguageManager["License.Heading"];
            TrialDaysLabel.Text = App.LanguageManager["License.TrialDaysLabel"];
            TrialDaysUnitText.Text = App.LanguageManager["License.DaysUnit"];
            TrialPurchaseNoticeText.Text =
                App.LanguageManager["License.TrialPurchaseNotice"];

            StartTrialButton.Content =
                App.LanguageManager["License.StartTrial"];

            PurchaseButton.Content =
                App.LanguageManager["License.Purchase"];

            ShowActivationButton.Content =
                App.LanguageManager["License.EnterActivation"];

            PurchaseHeadingText.Text =
                App.LanguageManager["License.PurchaseHeading"];

            PurchaseDescriptionText.Text =
                App.LanguageManager["License.PurchaseDescription"];

            PurchaseEmailLabel.Text =
                App.LanguageManager["License.Email"];

            PurchasePasswordLabel.Text =
                App.LanguageManager["License.Password"];

            PurchaseSubmitButton.Content =
                App.LanguageManager["License.PurchaseSubmit"];

            PaymentCodeLabel.Text =
                App.LanguageManager["License.PaymentCode"];

            PurchaseConfirmationDescriptionText.Text =
                App.LanguageManager["License.PurchaseConfirmation"];

            PurchaseBackButton.Content =
                App.LanguageManager["License.Back"];

            ActivationHeadingText.Text =
                App.LanguageManager["License.ActivationHeading"];

            ActivationDescriptionText.Text =
                App.LanguageManager["License.ActivationDescription"];

            ActivationPaymentCodeLabel.Text =
                App.LanguageManager["License.PaymentCode"];

            ActivationEmailLabel.Text =
                App.LanguageManager["License.Email"];

            ActivationPasswordLabel.Text =
                App.LanguageManager["License.Password"];

            ActivationBackButton.Content =
                App.LanguageManager["License.Back"];

            ActivateLicenseButton.Content =
                App.LanguageManager["License.Activate"];

            BusyWaitTextBlock.Text =
                App.LanguageManager["License.BusyWait"];
        }

        /// <summary>
        /// By default the status line shows and the day counter is hidden; only Trial swaps them.
        /// For example, Trial with RemainingDays 12 shows "12" in the counter. A state not listed
        /// in the switch leaves the texts and the trial button as they were.
        /// </summary>
        private void ApplyStartupState()
        {
            TrialStatusTextBlock.Visibility = Visibility.Visible;
            TrialDaysPanel.Visibility = Visibility.Collapsed;

            switch (_startupResult.State)
            {
                case LicenseState.Trial:
                    TrialStatusTextBlock.Visibility = Visibility.Collapsed;
                    TrialDaysPanel.Visibility = Visibility.Visible;
                    TrialDaysTextBlock.Text =
                        _startupResult.RemainingDays.ToString();

                    TrialDescriptionTextBlock.Text =
                        App.LanguageManager["License.TrialDescription"];

                    StartTrialButton.IsEnabled = true;
                    break;

                case LicenseState.Expired:
                    TrialStatusTextBlock.Text =
                        App.LanguageManager["License.TrialExpired"];

                    TrialDescriptionTextBlock.Text =
                        App.LanguageManager["License.TrialExpiredDescription"];

                    StartTrialButton.IsEnabled = false;
                    break;

                case LicenseState.Activated:
                    TrialStatusTextBlock.Text =
                        App.LanguageManager["License.Activated"];

                    TrialDescriptionTextBlock.Text =
                        App.LanguageManager["License.ActivatedDescription"];

                    StartTrialButton.IsEnabled = false;
                    break;

                case LicenseState.Revoked:
                    TrialStatusTextBlock.Text =
                        App.LanguageManager["License.Revoked"];

                    TrialDescriptionTextBlock.Text =
                        App.LanguageManager["License.RevokedDescription"];

                    StartTrialButton.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Clears the messages of both forms, so an old error is not shown when a panel is opened
        /// again.
        /// </summary>
        private void ShowStartPanel()
        {
            StartPanel.Visibility = Visibility.Visible;
            PurchasePanel.Visibility = Visibility.Collapsed;
            ActivationPanel.Visibility = Visibility.Collapsed;

            PurchaseMessageTextBlock.Text = string.Empty;
            MessageTextBlock.Text = string.Empty;
        }

        private void ShowPurchasePanel()
        {
            StartPanel.Visibility = Visibility.Collapsed;
            PurchasePanel.Visibility = Visibility.Visible;
            ActivationPanel.Visibility = Visibility.Collapsed;

            PurchaseMessageTextBlock.Text = string.Empty;
            // Focus goes to the first field so the user can type at once.
            PurchaseEmailTextBox.Focus();
        }

        private void ShowActivationPanel()
        {
            StartPanel.Visibility = Visibility.Collapsed;
            PurchasePanel.Visibility = Visibility.Collapsed;
            ActivationPanel.Visibility = Visibility.Visible;

            MessageTextBlock.Text = string.Empty;
            ActivationPaymentCodeTextBox.Focus();
        }

        /// <summary>
        /// The overlay stays until HideBusy. Both async handlers call HideBusy in finally, so any
        /// exit after ShowBusy removes it.
        /// </summary>
        private void ShowBusy(string message)
        {
            BusyMessageTextBlock.Text = message;
            BusyOverlay.Visibility = Visibility.Visible;
        }

        private void HideBusy()
        {
            BusyOverlay.Visibility = Visibility.Collapsed;
        }

        private void ShowPurchasePanel_Click(object sender, RoutedEventArgs e)
        {
            ShowPurchasePanel();
        }

        private void ShowActivationPanel_Click(object sender, RoutedEventArgs e)
        {
            ShowActivationPanel();
        }

        private void BackToStart_Click(object sender, RoutedEventArgs e)
        {
            ShowStartPanel();
        }

        /// <summary>
        /// Only a Trial startup state may start a trial; any other state shows a warning and keeps
        /// the dialog open.
        /// </summary>
        private void StartTrial_Click(object sender, RoutedEventArgs e)
        {
            if (_startupResult.State != LicenseState.Trial)
            {
                MessageBox.Show(
                    App.LanguageManager["License.TrialUnavailable"],
                    App.LanguageManager["License.WindowTitle"],
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            IsTrialStartRequested = true;

            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }

        /// <summary>
        /// Email and password are checked locally first. A blank field shows a message and returns
        /// before the overlay appears or any call is made.
        /// </summary>
        private async void PurchaseLicense_Click(object sender, RoutedEventArgs e)
        {
            PurchaseMessageTextBlock.Text = string.Empty;

            var email = PurchaseEmailTextBox.Text.Trim();
            var password = PurchasePasswordBox.Password;

            if (string.IsNullOrWhiteSpace(email))
            {
                PurchaseMessageTextBlock.Text =
                    App.LanguageManager["License.EmailRequired"];

                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                PurchaseMessageTextBlock.Text =
                    App.LanguageManager["License.PasswordRequired"];

                return;
            }

            try
            {
                ShowBusy(
                    App.LanguageManager["License.BusyPurchasing"]);

                // Hands control back to the dispatcher once, so the rest of the handler runs as a
                // later dispatcher callback.
                await System.Threading.Tasks.Task.Yield();

                var response =
                    await _licenseManager.PurchaseAsync(email, password);

                // On failure the server message is shown and the form stays enabled for another
                // try.
                if (!response.Success)
                {
                    PurchaseMessageTextBlock.Text = response.Message;
                    return;
                }

                // Copies the new code and email into the activation form, so switching panels
                // needs only the password.
                PaymentCodeTextBox.Text = response.PaymentCode;
                ActivationPaymentCodeTextBox.Text = response.PaymentCode;
                ActivationEmailTextBox.Text = email;

                PurchaseMessageTextBlock.Text = response.Message;
                // Saved before checkout, so the record is kept even if checkout fails. The next
                // LicenseWindow then disables Purchase and prefills these fields.
                PurchaseStateStore.Save(new PurchaseState
                {
                    PurchaseId = response.PurchaseId,
                    PaymentCode = response.PaymentCode,
                    CustomerEmail = email
                });

                // Only English opens a checkout page; other languages go straight to locking the
                // form, and the server message stays on screen.
                if (App.LanguageManager.CurrentLanguage ==
                    WpfApp1.Features.Common.AppLanguage.English)
                {
                    var checkoutResponse =
                        await _licenseManager.CreatePaddleCheckoutAsync(
                            response.PurchaseId);

                    // Returns before the form is locked, but the purchase record is already saved.
                    if (!checkoutResponse.Success ||
                        string.IsNullOrWhiteSpace(checkoutResponse.CheckoutUrl))
                    {
                        PurchaseMessageTextBlock.Text =
                            checkoutResponse.Message;
                        return;
                    }

                    // UseShellExecute makes the shell open the URL in the default browser.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = checkoutResponse.CheckoutUrl,
                        UseShellExecute = true
                    });
                }
                // Locks the whole purchase form, so this window cannot submit a second purchase.
                PurchaseButton.IsEnabled = false;

                PurchaseEmailTextBox.IsEnabled = false;
                PurchasePasswordBox.IsEnabled = false;
                PurchaseSubmitButton.IsEnabled = false;
            }
            catch (Exception ex)
            {
                PurchaseMessageTextBlock.Text =
                    string.Format(
                        App.LanguageManager["License.PurchaseFailed"],
                        ex.Message);
            }
            finally
            {
                HideBusy();
            }
        }

        /// <summary>
        /// Checks payment code, email and password in that order and reports only the first one
        /// that is missing. The fields may be prefilled by the constructor or by a purchase made in
        /// this window.
        /// </summary>
        private async void ActivateLicense_Click(object sender, RoutedEventArgs e)
        {
            MessageTextBlock.Text = string.Empty;

            var paymentCode = ActivationPaymentCodeTextBox.Text.Trim();
            var email = ActivationEmailTextBox.Text.Trim();
            var password = ActivationPasswordBox.Password;

            if (string.IsNullOrWhiteSpace(paymentCode))
            {
                MessageTextBlock.Text =
                    App.LanguageManager["License.PaymentCodeRequired"];

                return;
            }

            if (string.IsNullOrWhiteSpace(email))
            {
                MessageTextBlock.Text =
                    App.LanguageManager["License.EmailRequired"];

                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                MessageTextBlock.Text =
                    App.LanguageManager["License.PasswordRequired"];

                return;
            }

            try
            {
                ShowBusy(
                    App.LanguageManager["License.BusyActivating"]);

                // Unlike the purchase handler, there is no Yield before this call.
                var response =
                    await _licenseManager.ActivateAsync(
                        paymentCode,
                        email,
                        password);

                // A failed activation leaves the dialog open with the server message under the
                // form.
                if (!response.Success)
                {
                    MessageTextBlock.Text = response.Message;
                    return;
                }

                // The flag is set before the confirmation box, and the window closes only after
                // the user dismisses it.
                IsActivationCompleted = true;
                MessageBox.Show(
                    response.Message,
                    App.LanguageManager["License.ActivationMessageTitle"],
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageTextBlock.Text =
                    string.Format(
                        App.LanguageManager["License.ActivationFailed"],
                        ex.Message);
            }
            finally
            {
                HideBusy();
            }
        }
    }
}
