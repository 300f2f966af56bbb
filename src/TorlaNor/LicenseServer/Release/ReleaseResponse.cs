namespace TorlaNor.LicenseServer.Release
{
    /// <summary>
    /// Reply to a release request; Message is shown to the user either way.
    /// </summary>
    public sealed class ReleaseResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; } = "";
    }
}
