using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Genesis.Logging;

namespace Belnono.UI.Common.Services.Logging
{
    /// <summary>
    /// Writes every log entry of the app to one file a day in the log folder; the platform starts
    /// the writing when the app starts.
    /// </summary>
    public static class LogOutputService
    {
        static readonly object _lock = new object();
        static string _folder;

        public static IDisposable Start(string folder)
        {
            _folder = Directory.CreateDirectory(folder).FullName;
            return LoggerService.Entries.Subscribe(Write);
        }

        static void Write(LogEntry entry)
        {
            var path = Path.Combine(_folder, $"log-{entry.Timestamp:yyyy-MM-dd}.txt");
            lock (_lock)
            {
                File.AppendAllText(path, entry + Environment.NewLine);
            }
        }

        /// <summary>
        /// The log files written so far, none before the writing has started.
        /// </summary>
        public static IEnumerable<string> GetLogOutputFilePaths() =>
            _folder == null ? Enumerable.Empty<string>() : Directory.GetFiles(_folder, "log-*.txt");
    }
}
