using System.Runtime.CompilerServices;
using WpfApp1.Features.Common;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WpfApp1
{
    /// <summary>
    /// Stands for the static property of App.xaml.cs, whose WPF base class cannot load here.
    /// </summary>
    public class App
    {
        public static LanguageManager LanguageManager { get; } = new();
    }
}

namespace WpfApp1.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// User data (AppPaths, the licence files) goes to a temporary folder, set before any of
        /// those types is first used.
        /// </summary>
        public static readonly string DataHome =
            Path.Combine(Path.GetTempPath(), "WpfApp1.Tests." + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Initialize()
        {
            Directory.CreateDirectory(DataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        }

        public static string UserData => AppPaths.UserData;
    }
}
