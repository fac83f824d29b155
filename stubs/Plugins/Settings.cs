// Stand-in for the Xam.Plugins.Settings NuGet package (Plugin.Settings), which is not served here:
// the preferences live in a JSON file, read and written on every call. Its path comes from the
// TALSALIA_SETTINGS environment variable, else Talsalia/settings.json in the user's local app-data
// folder; CrossSettings.UseFile moves it at run time. A fileName keeps its values in a separate
// <fileName>.json beside it, as Android keeps a separate preferences file.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();

        /// <summary>The JSON file that holds the settings.</summary>
        public static string FilePath { get; private set; } = DefaultPath();

        /// <summary>Moves the settings to another file; every later read comes from it.</summary>
        public static void UseFile(string path) => FilePath = Path.GetFullPath(path);

        static string DefaultPath()
        {
            var path = Environment.GetEnvironmentVariable("TALSALIA_SETTINGS");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talsalia", "settings.json");
            return Path.GetFullPath(path);
        }
    }

    class SettingsImplementation : ISettings
    {
        static readonly object gate = new object();

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName);

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value == null ? null : new JValue(value), fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, new JValue(value), fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, new JValue(value), fileName);

        static T Get<T>(string key, T defaultValue, string fileName)
        {
            lock (gate)
            {
                var value = Load(PathOf(fileName))[key];
                return value == null || value.Type == JTokenType.Null ? defaultValue : value.ToObject<T>();
            }
        }

        /// <summary>A null value removes the key, so it reads back as the caller's default.</summary>
        static bool Set(string key, JToken value, string fileName)
        {
            lock (gate)
            {
                var path = PathOf(fileName);
                var values = Load(path);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, values.ToString());
                return true;
            }
        }

        static string PathOf(string fileName) =>
            fileName == null ? CrossSettings.FilePath : Path.Combine(Path.GetDirectoryName(CrossSettings.FilePath), fileName + ".json");

        static JObject Load(string path)
        {
            var text = File.Exists(path) ? File.ReadAllText(path) : null;
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }
    }
}
