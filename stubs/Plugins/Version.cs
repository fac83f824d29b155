// Stand-in for the Xam.Plugin.Version NuGet package (Version.Plugin), which is not served here: the
// running app's version is CrossVersion.AppVersion when the device sets it (as Android reads the
// manifest's versionName), else the version of the assembly that holds the running
// Xamarin.Forms Application, else the entry assembly's.
using System.Reflection;
using Xamarin.Forms;

namespace Version.Plugin.Abstractions
{
    public interface IVersion
    {
        string Version { get; }
    }
}

namespace Version.Plugin
{
    using Version.Plugin.Abstractions;

    public static class CrossVersion
    {
        public static IVersion Current { get; } = new VersionImplementation();

        /// <summary>The installed app's version, e.g. "2.3.0"; null means "take it from the app's assembly".</summary>
        public static string AppVersion { get; set; }
    }

    class VersionImplementation : IVersion
    {
        public string Version =>
            CrossVersion.AppVersion
            ?? (Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly())?.GetName().Version?.ToString();
    }
}
