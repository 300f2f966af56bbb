/*
 * Holds a release request's product code, purchase id, machine fingerprint and language, which
 * defaults to "ja".
 */
namespace TorlaNor.LicenseServer.Release
{
    public sealed class ReleaseRequest
    {
        public string ProductCode { get; set; } = "";
        public string PurchaseId { get; set; } = "";
        public string MachineFingerprint { get; set; } = "";
        public string Language { get; set; } = "ja";
    }
}
