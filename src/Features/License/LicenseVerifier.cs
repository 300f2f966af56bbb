using System;
using System.Security.Cryptography;
using System.Text.Json;

namespace WpfApp1.Features.License
{
    /// <summary>
    /// Verifies a licence file, "&lt;base64 payload&gt;.&lt;base64 signature&gt;": the payload is
    /// UTF-8 JSON {ProductCode, LicenseKey, MachineFingerprint}, signed by the licence server with
    /// RSA, SHA-256 and PKCS#1 padding. Only the public key is kept here, so no licence can be made
    /// from this code. A malformed file is not valid.
    /// </summary>
    public sealed class LicenseVerifier
    {
        /// <summary>
        /// The product code LicenseApiClient sends.
        /// </summary>
        private const string ProductCode = "ETIC";

        private const string PublicKeyPem = """
            -----BEGIN PUBLIC KEY-----
            MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAziLzXxy22fjUBI0kkd1e
            xxNNQ7AB9tvU+l3/8Ft+0AAO9WU/R58fkvidhHQvO1Fug/4qwZIPUhi0+XPz3FHh
            wSZeBMZ7ou+TO8I0c68IGsUFsKastmbI5D4lcjWrsVHA2BztPMMLwhOOrNJTizRL
            Q1UBHf+RCQsOu9SycKQORISyA3AqdtGoyW13Y9aWrhRhTPLdZc5JjcIs0oPmDmE+
            mmyT5QJOkJt4r12KagRee+9I9re3BwMr/mtNOwsH4f2OGg3uzmRh2jtd0/MH+8TD
            WlLac9JzVa5h+42l6ZmGP79J0g4f0Lq6CYNUUnP0g0FqGhTgBAOZ81Ok0H5Ffzpi
            8QIDAQAB
            -----END PUBLIC KEY-----
            """;

        /// <summary>
        /// Valid only when the signature holds, the product code is this product's and the
        /// fingerprint is this machine's.
        /// </summary>
        public bool IsValid(string licenseFile)
        {
            var payload = ReadSignedPayload(licenseFile);

            return payload != null
                && payload.ProductCode == ProductCode
                && payload.MachineFingerprint == new MachineIdService().GetMachineFingerprint();
        }

        public string GetLicenseKey(string licenseFile)
        {
            return ReadSignedPayload(licenseFile)?.LicenseKey ?? "";
        }

        /// <summary>
        /// Returns the payload when the file is well formed and its signature holds, else null.
        /// </summary>
        private static LicensePayload? ReadSignedPayload(string licenseFile)
        {
            var parts = licenseFile?.Split('.');

            if (parts is not { Length: 2 })
            {
                return null;
            }

            try
            {
                var payloadBytes = Convert.FromBase64String(parts[0]);
                var signature = Convert.FromBase64String(parts[1]);

                using var rsa = RSA.Create();
                rsa.ImportFromPem(PublicKeyPem);

                if (!rsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<LicensePayload>(payloadBytes);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    internal sealed class LicensePayload
    {
        public string ProductCode { get; set; } = "";

        public string LicenseKey { get; set; } = "";

        public string MachineFingerprint { get; set; } = "";
    }
}
