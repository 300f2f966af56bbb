// Stand-in for the licence server, which is not part of this project. It answers every POST under
// /api/ (purchase, paddle/checkout, activate, release, verify) with a refusal, so trial, purchase
// and activation stay behind their checks. It always refuses.
// Start: dotnet run --project stubs/LicenseServer --urls http://127.0.0.1:5080
namespace LicenseServerStandIn
{
    public static class RefusingLicenseServer
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The app, not yet started; the tests start it in-process.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.Create(args);

            app.MapPost("/api/{**path}", () => Results.Json(new
            {
                Success = false,
                Message = "This stand-in for the licence server refuses every request.",
                Status = "refused"
            }));

            return app;
        }
    }
}
