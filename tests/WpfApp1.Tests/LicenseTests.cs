/*
 * Tests LicenseManager's startup check and its server calls, along with LicenseVerifier, using
 * files in the shared test data folder. xUnit runs the constructor before each test; it clears the
 * online check, the stored licence and the trial file, so each test starts as a first run. Startup
 * should give a ten-day trial on a first run or when the stored licence is invalid. It should
 * report Expired once the trial is over or the clock has gone back. Activation and release are
 * sent to a local server that refuses every request.
 */
using System.Security.Cryptography;
using System.Text.Json;
using LicenseServerStandIn;
using WpfApp1.Features.License;
using Xunit;

namespace WpfApp1.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The constructor and the tests share this storage, so both look at the same licence and
        /// trial files.
        /// </summary>
        private readonly LicenseStorage _storage = new();

        public LicenseTests()
        {
            // The tests share the data folder: each starts with no trial, licence or online check.
            new LicenseOnlineCheckStore().Clear();
            _storage.DeleteLicense();
            File.Delete(_storage.TrialFilePath);
        }

        [Fact]
        public async Task FirstStart_GivesTenDayTrial_AndWritesTrialFile()
        {
            var result = await new LicenseManager().CheckStartupAsync();

            Assert.Equal(LicenseState.Trial, result.State);
            Assert.Equal(10, result.RemainingDays);
            Assert.True(File.Exists(_storage.TrialFilePath));
        }

        [Theory]
        [InlineData(0, 6)]           // the clock is set back more than five minutes before the last run
        [InlineData(-14400, -14400)] // the first run was ten days ago
        public async Task Trial_Expires(int firstRunMinutes, int lastRunMinutes)
        {
            // Both times are offsets in minutes from now; 14400 minutes is 10 × 24 × 60, ten days.
            var now = DateTime.UtcNow;
            _storage.SaveTrial(new TrialData
            {
                FirstRunUtc = now.AddMinutes(firstRunMinutes),
                LastRunUtc = now.AddMinutes(lastRunMinutes)
            });

            var result = await new LicenseManager().CheckStartupAsync();

            Assert.Equal(LicenseState.Expired, result.State);
        }

        [Fact]
        public async Task ActivateAndRelease_AgainstStandIn_ReturnRefusal_AndChangeNoLicence()
        {
            // Port 0 lets the server take any free port; server.Urls then gives the address it
            // actually bound.
            await using var server = RefusingLicenseServer.Build(["--urls", "http://127.0.0.1:0"]);
            await server.StartAsync().WaitAsync(TimeSpan.FromSeconds(30));

            try
            {
                // The manager takes the server address from this variable. The finally block
                // clears it so that later tests do not reach the stopped server.
                Environment.SetEnvironmentVariable("LICENSE_API_BASE_URL", server.Urls.Single());

                var response = await new LicenseManager()
                    .ActivateAsync("PAYMENT-CODE", "user@example.com", "verifier")
                    .WaitAsync(TimeSpan.FromSeconds(30));

                Assert.False(response.Success);
                Assert.Equal("refused", response.Status);
                Assert.Contains("refuses every request", response.Message);
                // A refused activation must store no licence.
                Assert.False(_storage.HasLicense());

                // A refused release leaves the stored licence in place.
                _storage.SaveLicense("stored.licence");
                var release = await new LicenseManager().ReleaseAsync("PURCHASE-ID").WaitAsync(TimeSpan.FromSeconds(30));

                Assert.False(release.Success);
                Assert.Contains("refuses every request", release.Message);
                Assert.True(_storage.HasLicense());
            }
            finally
            {
                Environment.SetEnvironmentVariable("LICENSE_API_BASE_URL", null);
                await server.StopAsync();
            }
        }

        [Theory]
        [InlineData("signed by another key")]
        [InlineData("unsigned")]
        [InlineData("not base64")]
        public async Task ForeignOrBrokenLicence_IsNotValid_AndStartupGoesOnToTrial(string kind)
        {
            // A payload this machine would accept, were it signed by the licence server's key.
            var payload = JsonSerializer.SerializeToUtf8Bytes(new
            {
                ProductCode = "ETIC",
                LicenseKey = "KEY",
                MachineFingerprint = new MachineIdService().GetMachineFingerprint()
            });
            // A fresh 2048-bit key is not the server's key, so its signature over an otherwise
            // acceptable payload must not verify.
            using var foreignKey = RSA.Create(2048);
            var signature = foreignKey.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The licence text is the base64 payload, a dot and the base64 signature. The three
            // cases each break one part: a wrong signer, a missing signature, or a payload that is
            // not base64.
            var licenseFile = kind switch
            {
                "signed by another key" => Convert.ToBase64String(payload) + "." + Convert.ToBase64String(signature),
                "unsigned" => Convert.ToBase64String(payload),
                _ => "%%%." + Convert.ToBase64String(signature)
            };
            _storage.SaveLicense(licenseFile);

            var result = await new LicenseManager().CheckStartupAsync();

            // The invalid licence is passed over. Because the constructor deleted the trial file,
            // startup begins a new ten-day trial.
            Assert.False(new LicenseVerifier().IsValid(licenseFile));
            Assert.Equal(LicenseState.Trial, result.State);
            Assert.Equal(10, result.RemainingDays);
        }
    }
}
