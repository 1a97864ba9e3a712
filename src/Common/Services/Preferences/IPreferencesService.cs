/*
 * Key-value preferences holding string, bool and long values, each getter taking an optional
 * default of null, false or 0, plus key checks, removal and clearing.
 */
namespace Belnono.UI.Common.Services.Preferences {
    public interface IPreferencesService {
        bool ContainsKey(string key);
        void Remove(string key);
        void Clear();
        string GetString(string key, string defaultValue = null);
        bool GetBool(string key, bool defaultValue = false);
        long GetLong(string key, long defaultValue = 0L);
        void Set(string key, string value);
        void Set(string key, bool value);
        void Set(string key, long value);
    }
}
