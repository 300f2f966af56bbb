/*
 * Wraps the licence server's HTTP API. Each public method builds a request object, posts it as
 * JSON to one endpoint and parses the reply body as the matching response type. Every request
 * carries the fixed product code "ETIC". All but the checkout request also carry this machine's
 * fingerprint (or machine id) and a language code. A reply that deserializes to null becomes a
 * failure response with a message. Transport errors, timeouts and unparsable bodies reach the
 * caller, LicenseManager, as exceptions.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using TorlaNor.LicenseServer.Release;

namespace WpfApp1.Features.License
{
    public sealed class LicenseApiClient
    {
        /// <summary>
        /// Fallback base address, used only when the LICENSE_API_BASE_URL environment variable is
        /// not set.
        /// </summary>
        private const string BaseUrl =
            "https://license-api.example";

        private readonly HttpClient _httpClient;

        public LicenseApiClient()
        {
            // Each LicenseApiClient owns its own HttpClient. The request paths below start with
            // '/', so they resolve from the host root and any path part of the base address is
            // dropped.
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("LICENSE_API_BASE_URL") ?? BaseUrl)
            };
        }

        public async Task<PurchaseResponse> PurchaseAsync(
            string customerEmail,
            string passwordVerifier,
            string machineFingerprint,
            string language)
        {
            // The product code is fixed here rather than passed in, so every call from this client
            // sends the same code.
            var request = new PurchaseRequest
            {
                ProductCode = "ETIC",
                CustomerEmail = customerEmail,
                PasswordVerifier = passwordVerifier,
                MachineFingerprint = machineFingerprint,
                Language = language
            };

            // PostAsJsonAsync serializes with the web defaults, so the server sees camelCase
            // property names such as customerEmail and passwordVerifier.
            using var response = await _httpClient.PostAsJsonAsync("/api/purchase", request);
            var result = await response.Content.ReadFromJsonAsync<PurchaseResponse>();

            // ReadFromJsonAsync returns null for a body of JSON null. Callers then get Success
            // false with a localized message instead of a null reference.
            if (result == null)
            {
                return new PurchaseResponse
                {
                    Success = false,
                    Message = App.LanguageManager["License.PurchaseResponseUnavailable"]
                };
            }

            return result;
        }

        /// <summary>
        /// Sends only the purchase id and the product code; no fingerprint or language goes with
        /// this call.
        /// </summary>
        public async Task<PaddleCheckoutResponse> CreatePaddleCheckoutAsync(string purchaseId)
        {
            var request = new PaddleCheckoutRequest
            {
                PurchaseId = purchaseId,
                ProductCode = "ETIC"
            };

            using var response = await _httpClient.PostAsJsonAsync(
                "/api/paddle/checkout",
                request);

            var result = await response.Content
                .ReadFromJsonAsync<PaddleCheckoutResponse>();

            if (result == null)
            {
                // Unlike the other fallbacks, this message is a fixed English string, not a
                // LanguageManager key.
                return new PaddleCheckoutResponse
                {
                    Success = false,
                    Message = "Unable to create the Paddle checkout."
                };
            }

            return result;
        }

        /// <summary>
        /// Exchanges a payment code plus the customer's email and password verifier for a licence.
        /// LicenseManager.ActivateAsync checks the returned LicenseFile before saving it, so this
        /// method does no checking of its own.
        /// </summary>
        public async Task<ActivateResponse> ActivateAsync(
            string paymentCode,
            string customerEmail,
            string passwordVerifier,
            string machineFingerprint,
            string language)
        {
            var request = new ActivateRequest
            {
                ProductCode = "ETIC",
                PaymentCode = paymentCode,
                CustomerEmail = customerEmail,
                PasswordVerifier = passwordVerifier,
                MachineFingerprint = machineFingerprint,
                Language = language
            };

            using var response = await _httpClient.PostAsJsonAsync("/api/activate", request);
            var result = await response.Content.ReadFromJsonAsync<ActivateResponse>();

            if (result == null)
            {
                return new ActivateResponse
                {
                    Success = false,
                    Message = App.LanguageManager["License.ActivateResponseUnavailable"]
                };
            }

            return result;
        }

        /// <summary>
        /// Sends the purchase id with this machine's fingerprint. LicenseManager deletes the local
        /// licence only when the reply has Success true.
        /// </summary>
        public async Task<ReleaseResponse> ReleaseAsync(
            string purchaseId,
            string machineFingerprint,
            string language)
        {
            var request = new ReleaseRequest
            {
                ProductCode = "ETIC",
                PurchaseId = purchaseId,
                MachineFingerprint = machineFingerprint,
                Language = language
            };

            using var response = await _httpClient.PostAsJsonAsync("/api/release", request);
            var result = await response.Content.ReadFromJsonAsync<ReleaseResponse>();

            if (result == null)
            {
                return new ReleaseResponse
                {
                    Success = false,
                    Message = App.LanguageManager["License.ReleaseResponseUnavailable"]
                };
            }

            return result;
        }

        /// <summary>
        /// LicenseManager.CheckStartupAsync calls this at most once per local day. Any reply with
        /// Success false there deletes the local licence, so this null-body fallback also counts as
        /// revocation.
        /// </summary>
        public async Task<VerifyResponse> VerifyAsync(
            string licenseKey,
            string machineId,
            string language)
        {
            var request = new VerifyRequest
            {
                ProductCode = "ETIC",
                LicenseKey = licenseKey,
                MachineId = machineId,
                Language = language
            };

            using var response = await _httpClient.PostAsJsonAsync("/api/verify", request);
            var result = await response.Content.ReadFromJsonAsync<VerifyResponse>();

            if (result == null)
            {
                return new VerifyResponse
                {
                    Success = false,
                    Message = App.LanguageManager["License.VerifyResponseUnavailable"],
                    Status = ""
                };
            }

            return result;
        }
    }

    /// <summary>
    /// Request shapes are internal because only this client builds them. Language defaults to "ja"
    /// when left unset, matching LicenseManager, which sends "ja" for every language but English.
    /// </summary>
    internal sealed class PurchaseRequest
    {
        public string ProductCode { get; set; } = "";

        public string CustomerEmail { get; set; } = "";

        public string PasswordVerifier { get; set; } = "";

        public string MachineFingerprint { get; set; } = "";

        public string Language { get; set; } = "ja";
    }

    /// <summary>
    /// Response shapes are public because the client's public methods return them. Properties the
    /// server omits keep their initializers, so strings stay non-null unless the server sends an
    /// explicit null.
    /// </summary>
    public sealed class PurchaseResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; } = "";

        public string PurchaseId { get; set; } = "";

        public string PaymentCode { get; set; } = "";

        public string Status { get; set; } = "";
    }

    internal sealed class ActivateRequest
    {
        public string ProductCode { get; set; } = "";

        public string PaymentCode { get; set; } = "";

        public string CustomerEmail { get; set; } = "";

        public string PasswordVerifier { get; set; } = "";

        public string MachineFingerprint { get; set; } = "";

        public string Language { get; set; } = "ja";
    }

    public sealed class ActivateResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; } = "";

        public string Status { get; set; } = "";

        public string ProductCode { get; set; } = "";

        public string LicenseKey { get; set; } = "";

        public string LicenseFileName { get; set; } = "";

        public string LicenseFile { get; set; } = "";
    }

    internal sealed class PaddleCheckoutRequest
    {
        public string PurchaseId { get; set; } = "";

        public string ProductCode { get; set; } = "";
    }

    public sealed class PaddleCheckoutResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; } = "";

        public string TransactionId { get; set; } = "";

        public string CheckoutUrl { get; set; } = "";
    }

    internal sealed class VerifyRequest
    {
        public string ProductCode { get; set; } = "";

        public string LicenseKey { get; set; } = "";

        public string MachineId { get; set; } = "";

        public string Language { get; set; } = "ja";
    }

    public sealed class VerifyResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; } = "";

        public string Status { get; set; } = "";
    }
}
