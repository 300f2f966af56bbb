// PLACEHOLDER: replaced by the licence helper.
namespace WpfApp1.Features.License
{
    public sealed class LicenseVerifier
    {
        public bool IsValid(string licenseFile) => false;

        public string GetLicenseKey(string licenseFile) => "";
    }
}
