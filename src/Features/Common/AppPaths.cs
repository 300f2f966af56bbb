/*
 * Builds the application's folder and file paths. Bundled resources and logs resolve under the
 * executable's base directory, while presets and temp files live under a folder in the user's
 * local application data. Every property recomputes its path on each access, and none creates the
 * directory.
 */
namespace WpfApp1.Features.Common;

using System.IO;

public static class AppPaths
{
    public static string Resources =>
        Path.Combine(
            AppContext.BaseDirectory,
            "Resources");

    public static string Template =>
        Path.Combine(
            Resources,
            "Template",
            "Master");

    public static string Icc =>
        Path.Combine(
            Resources,
            "ICC",
            "JapanColor2001Coated.icc");

    public static string Images =>
        Path.Combine(
            Resources,
            "Images");

    public static string Logs =>
        Path.Combine(
            AppContext.BaseDirectory,
            "Logs");

    public static string UserData =>
        Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData),
            "TorlaNor",
            "ETIC");

    public static string Presets =>
        Path.Combine(
            UserData,
            "Presets");

    public static string Temp =>
        Path.Combine(
            UserData,
            "Temp");
}
