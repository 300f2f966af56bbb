namespace WpfApp1.Features.License
{
    public enum LicenseState
    {
        Trial,
        Expired,
        Activated,
        Revoked
    }
}
