// Stand-in for the Plugin.Firebase package (not served by any registry), its common part: the
// data folder all the Firebase stand-ins keep their state in, and JSON files read and written
// whole under one lock, so a second start, or an administrator editing a file, sees the state.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Plugin.Firebase.Common
{
    /// <summary>
    /// A stored object that takes its id from its document's reference.
    /// </summary>
    public interface IFirestoreObject<T>
    {
        T WithId(string id);
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message)
        {
        }
    }

    static class DataFolder
    {
        internal static readonly object Lock = new object();

        /// <summary>
        /// BELNONO_DATA names the folder (default: ./data).
        /// </summary>
        public static string Path => Directory.CreateDirectory(Environment.GetEnvironmentVariable("BELNONO_DATA") ?? "data").FullName;

        public static string Combine(params string[] parts) => System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));

        public static JObject ReadJson(string name)
        {
            lock (Lock)
            {
                var path = Combine(name);
                return File.Exists(path)
                    ? JObject.Load(new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
                    : new JObject();
            }
        }

        public static void WriteJson(string name, JObject json)
        {
            lock (Lock)
            {
                File.WriteAllText(Combine(name), json.ToString(Formatting.Indented));
            }
        }

        /// <summary>
        /// Reads the file, lets the change work on it and writes it back, all under the lock.
        /// </summary>
        public static T Change<T>(string name, Func<JObject, T> change)
        {
            lock (Lock)
            {
                var json = ReadJson(name);
                var result = change(json);
                WriteJson(name, json);
                return result;
            }
        }

        static readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, string), object> _installs =
            new System.Collections.Concurrent.ConcurrentDictionary<(Type, string), object>();

        /// <summary>
        /// One instance per install, that is per data folder, so each install has its own events.
        /// </summary>
        public static T PerInstall<T>(Func<T> create) => (T)_installs.GetOrAdd((typeof(T), Path), _ => create());

        public static void WriteToOutbox(string kind, string text)
        {
            var outbox = Directory.CreateDirectory(Combine("outbox")).FullName;
            File.WriteAllText(System.IO.Path.Combine(outbox, $"{DateTime.Now:yyyyMMdd-HHmmss-fffffff}-{kind}.txt"), text);
        }
    }
}
