// Part of the Xamarin.Essentials stand-in: where the phone's state is kept on this machine.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The one data folder, named by BELNONO_DATA (default: ./data); the outbox is where mails and
    /// shares go that a phone would hand to another app.
    /// </summary>
    static class DataFolder
    {
        public static string Path => Directory.CreateDirectory(Environment.GetEnvironmentVariable("BELNONO_DATA") ?? "data").FullName;

        public static void WriteToOutbox(string kind, string text)
        {
            var outbox = Directory.CreateDirectory(System.IO.Path.Combine(Path, "outbox")).FullName;
            File.WriteAllText(System.IO.Path.Combine(outbox, $"{DateTime.Now:yyyyMMdd-HHmmss-fffffff}-{kind}.txt"), text);
        }
    }
}
