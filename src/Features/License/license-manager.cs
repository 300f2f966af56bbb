/*
 * Decides at startup whether the app runs as activated, revoked, trial or expired. It also routes
 * purchase, activation and release through the API client while keeping local licence state in
 * step. A stored licence that passes LicenseVerifier wins; CheckStartupAsync also confirms it with
 * the server at most once per local day, recorded in LicenseOnlineCheckStore, while CheckStartup
 * never goes online. Without a valid licence, both fall through to the same trial logic. That
 * logic counts ten days from the first recorded run and treats a clock set more than five minutes
 * behind the last run as expired. The licence file and the online-check record are saved or
 * deleted together.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using WpfApp1.Features.Common;
using TorlaNor.LicenseServer.Release;

namespace WpfApp1.Features.License
{
    /// <summary>
    /// RemainingDays carries a count only for Trial; every other state is returned with 0.
    /// </summary>
    public sealed class LicenseCheckResult
    {
        public LicenseState State { get; init; }

        public int RemainingDays { get; init; }
    }

    public sealed class LicenseManager
    {
        private const int TrialPeriodDays = 10;

        /// <summary>
        /// How far the clock may sit behind the last recorded run before the trial is treated as
        /// expired; smaller backward steps pass.
        /// </summary>
        private static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromMinutes(5);

        private readonly LicenseStorage _storage;
        private readonly LicenseVerifier _verifier;
        private readonly LicenseApiClient _apiClient;
        private readonly MachineIdService _machineIdService;
        private readonly LicenseOnlineCheckStore _onlineCheckStore;

        public LicenseManager()
        {
            _storage = new LicenseStorage();
            _verifier = new LicenseVerifier();
            _apiClient = new LicenseApiClient();
            _machineIdService = new MachineIdService();
            _onlineCheckStore = new LicenseOnlineCheckStore();
        }

        public async Task<LicenseCheckResult> CheckStartupAsync()
        {
            if (_storage.HasLicense())
            {
                var licenseFile = _storage.LoadLicense();

                if (_verifier.IsValid(licenseFile))
                {
                    if (_onlineCheckStore.IsCheckedToday())
                    {
                        return new LicenseCheckResult
                        {
                            State = LicenseState.Activated,
                            RemainingDays = 0
                        };
                    }

                    // Only network failures and timeouts are caught below, and they keep the
                    // licence active. Any other exception, such as a JSON error from the reply,
                    // reaches the caller.
                    try
                    {
                        var licenseKey = _verifier.GetLicenseKey(licenseFile);
                        var machineFingerprint = _machineIdService.GetMachineFingerprint();
                        // Every language other than English is sent as "ja".
                        var language = App.LanguageManager.CurrentLanguage == AppLanguage.English ? "en" : "ja";

                        var response = await _apiClient.VerifyAsync(
                            licenseKey,
                            machineFingerprint,
                            language);

                        if (response.Success)
                        {
                            _onlineCheckStore.SaveCheckedToday();

                            return new LicenseCheckResult
                            {
                                State = LicenseState.Activated,
                                RemainingDays = 0
                            };
                        }

                        // Any reply with Success false, including the client's fallback for a null
                        // body, removes the licence and its check record. The next start then
                        // falls to the trial logic, keeping the trial record from before.
                        _storage.DeleteLicense();
                        _onlineCheckStore.Clear();

                        return new LicenseCheckResult
                        {
                            State = LicenseState.Revoked,
                            RemainingDays = 0
                        };
                    }
                    catch (HttpRequestException)
                    {
                        // Server unreachable: the licence stays active and the day is not marked,
                        // so the next start tries the online check again.
                        return new LicenseCheckResult
                        {
                            State = LicenseState.Activated,
                            RemainingDays = 0
                        };
                    }
                    catch (TaskCanceledException)
                    {
                        return new LicenseCheckResult
                        {
                            State = LicenseState.Activated,
                            RemainingDays = 0
                        };
                    }
                }
            }

            // A licence that is missing or fails verification ends up here too. An invalid licence
            // file is left in place, not deleted.
            var trialData = _storage.LoadOrCreateTrial();
            var utcNow = DateTime.UtcNow;
            var rollbackThreshold = trialData.LastRunUtc - ClockRollbackTolerance;

            // Example: with LastRunUtc 12:00, the threshold is 11:55, so a current time of 11:56
            // passes but 11:54 returns Expired, and LastRunUtc is not moved back.
            if (utcNow < rollbackThreshold)
            {
                return new LicenseCheckResult
                {
                    State = LicenseState.Expired,
                    RemainingDays = 0
                };
            }

            var trialEndDate = trialData.FirstRunUtc.AddDays(TrialPeriodDays);
            var remaining = trialEndDate - utcNow;

            // Partial days round up: a first run at day 0 12:00 with now at day 3 18:00 leaves
            // 6.25 days, shown as 7. A freshly created trial shows 10.
            var remainingDays = remaining > TimeSpan.Zero
                ? (int)Math.Ceiling(remaining.TotalDays)
                : 0;

            // The upper clamp caps the count at 10 when FirstRunUtc lies after the current time.
            remainingDays = Math.Clamp(remainingDays, 0, TrialPeriodDays);

            // LastRunUtc only ever moves forward, and it is saved even when the trial has already
            // run out.
            if (utcNow > trialData.LastRunUtc)
            {
                trialData.LastRunUtc = utcNow;
                _storage.SaveTrial(trialData);
            }

            if (remainingDays <= 0)
            {
                return new LicenseCheckResult
                {
                    State = LicenseState.Expired,
                    RemainingDays = 0
                };
            }

            return new LicenseCheckResult
            {
                State = LicenseState.Trial,
                RemainingDays = remainingDays
            };
        }

        /// <summary>
        /// Offline variant of CheckStartupAsync with the same trial logic. A verified licence is
        /// reported Activated without any server check or change to the online-check record.
        /// </summary>
        public LicenseCheckResult CheckStartup()
        {
            if (_storage.HasLicense())
            {
                var licenseFile = _storage.LoadLicense();

                if (_verifier.IsValid(licenseFile))
                {
                    return new LicenseCheckResult
                    {
                        State = LicenseState.Activated,
                        RemainingDays = 0
                    };
                }
            }

            var trialData = _storage.LoadOrCreateTrial();
            var utcNow = DateTime.UtcNow;
            var rollbackThreshold = trialData.LastRunUtc - ClockRollbackTolerance;

            if (utcNow < rollbackThreshold)
            {
                return new LicenseCheckResult
                {
                    State = LicenseState.Expired,
                    RemainingDays = 0
                };
            }

            var trialEndDate = trialData.FirstRunUtc.AddDays(TrialPeriodDays);
            var remaining = trialEndDate - utcNow;

            var remainingDays = remaining > TimeSpan.Zero
                ? (int)Math.Ceiling(remaining.TotalDays)
                : 0;

            remainingDays = Math.Clamp(remainingDays, 0, TrialPeriodDays);

            if (utcNow > trialData.LastRunUtc)
            {
                trialData.LastRunUtc = utcNow;
                _storage.SaveTrial(trialData);
            }

            if (remainingDays <= 0)
            {
                return new LicenseCheckResult
                {
                    State = LicenseState.Expired,
                    RemainingDays = 0
                };
            }

            return new LicenseCheckResult
            {
                State = LicenseState.Trial,
                RemainingDays = remainingDays
            };
        }

        /// <summary>
        /// Adds this machine's fingerprint and the UI language. The result is returned as the
        /// server sent it, with nothing stored locally.
        /// </summary>
        public async Task<PurchaseResponse> PurchaseAsync(
            string customerEmail,
            string passwordVerifier)
        {
            var machineFingerprint = _machineIdService.GetMachineFingerprint();
            var language = App.LanguageManager.CurrentLanguage == AppLanguage.English ? "en" : "ja";

            return await _apiClient.PurchaseAsync(
                customerEmail,
                passwordVerifier,
                machineFingerprint,
                language);
        }

        public async Task<PaddleCheckoutResponse> CreatePaddleCheckoutAsync(
            string purchaseId)
        {
            return await _apiClient.CreatePaddleCheckoutAsync(purchaseId);
        }

        public async Task<ActivateResponse> ActivateAsync(
            string paymentCode,
            string customerEmail,
            string passwordVerifier)
        {
            var machineFingerprint = _machineIdService.GetMachineFingerprint();
            var language = App.LanguageManager.CurrentLanguage == AppLanguage.English ? "en" : "ja";

            var response = await _apiClient.ActivateAsync(
                paymentCode,
                customerEmail,
                passwordVerifier,
                machineFingerprint,
                language);

            if (!response.Success)
            {
                return response;
            }

            // The server's Success alone is not enough: the licence text must also pass the local
            // verifier. Otherwise nothing is saved and a localized failure is returned.
            if (!_verifier.IsValid(response.LicenseFile))
            {
                return new ActivateResponse
                {
                    Success = false,
                    Message = App.LanguageManager["License.InvalidReceivedLicense"]
                };
            }

            // Marking today as checked right after saving lets the next start on the same day skip
            // the online verification.
            _storage.SaveLicense(response.LicenseFile);
            _onlineCheckStore.SaveCheckedToday();

            return response;
        }

        public async Task<ReleaseResponse> ReleaseAsync(string purchaseId)
        {
            var machineFingerprint = _machineIdService.GetMachineFingerprint();
            var language = App.LanguageManager.CurrentLanguage == AppLanguage.English ? "en" : "ja";

            var response = await _apiClient.ReleaseAsync(
                purchaseId,
                machineFingerprint,
                language);

            if (!response.Success)
            {
                return response;
            }

            // Local state is cleared only after the server confirms the release; on failure the
            // licence stays installed.
            _storage.DeleteLicense();
            _onlineCheckStore.Clear();

            return response;
        }
    }
}
