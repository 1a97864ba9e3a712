/*
 * Passes typed reads and writes for string, bool and long through to the Xamarin.Essentials
 * Preferences key-value store, plus key removal and clearing. Each getter returns the supplied
 * default when the key is absent.
 */
namespace Belnono.UI.Common.Services.Preferences
{
    public sealed class PreferencesService : IPreferencesService
    {
        public bool ContainsKey(string key)
        {
            return Xamarin.Essentials.Preferences.ContainsKey(key);
        }

        public void Remove(string key)
        {
            Xamarin.Essentials.Preferences.Remove(key);
        }

        public void Clear()
        {
            // Clears the whole default preferences store, including keys written by other code in
            // the app.
            Xamarin.Essentials.Preferences.Clear();
        }

        /// <summary>
        /// With the default argument, a missing key yields null.
        /// </summary>
        public string GetString(string key, string defaultValue = null)
        {
            return Xamarin.Essentials.Preferences.Get(key, defaultValue);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return Xamarin.Essentials.Preferences.Get(key, defaultValue);
        }

        public long GetLong(string key, long defaultValue = 0L)
        {
            return Xamarin.Essentials.Preferences.Get(key, defaultValue);
        }

        public void Set(string key, string value)
        {
            Xamarin.Essentials.Preferences.Set(key, value);
        }

        public void Set(string key, bool value)
        {
            Xamarin.Essentials.Preferences.Set(key, value);
        }

        public void Set(string key, long value)
        {
            Xamarin.Essentials.Preferences.Set(key, value);
        }
    }
}
