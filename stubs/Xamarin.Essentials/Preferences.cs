// Stand-in for Xamarin.Essentials' Preferences (off a phone the served package throws): string,
// bool and long values kept in preferences.json in the data folder.
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object _lock = new object();

        static string FilePath => Path.Combine(DataFolder.Path, "preferences.json");

        public static bool ContainsKey(string key) => Read().ContainsKey(key);

        public static void Remove(string key) => Change(x => x.Remove(key));

        public static void Clear() => Change(x => x.Clear());

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);

        public static long Get(string key, long defaultValue) => Get<long>(key, defaultValue);

        /// <summary>
        /// A null value is kept as a JSON null, so ContainsKey stays true and Get gives null rather
        /// than the default, unlike the package, which removes the key.
        /// </summary>
        public static void Set(string key, string value) => Change(x => x[key] = value);

        public static void Set(string key, bool value) => Change(x => x[key] = value);

        public static void Set(string key, long value) => Change(x => x[key] = value);

        static T Get<T>(string key, T defaultValue) =>
            Read().TryGetPropertyValue(key, out var value) ? value == null ? default : value.GetValue<T>() : defaultValue;

        static JsonObject Read()
        {
            lock (_lock)
            {
                return File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)).AsObject() : new JsonObject();
            }
        }

        static void Change(System.Action<JsonObject> change)
        {
            lock (_lock)
            {
                var values = Read();
                change(values);
                File.WriteAllText(FilePath, values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
