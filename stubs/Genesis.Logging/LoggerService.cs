// Stand-in for the Genesis.Logging package (not served by any registry): named loggers whose
// entries are published on one stream, which the app's LogOutputService writes to files.
using System;
using System.Reactive.Subjects;

namespace Genesis.Logging
{
    public enum LogLevel
    {
        Info,
        Warn,
        Error
    }

    public sealed class LogEntry
    {
        public LogEntry(DateTimeOffset timestamp, string name, LogLevel level, string message)
        {
            Timestamp = timestamp;
            Name = name;
            Level = level;
            Message = message;
        }

        public DateTimeOffset Timestamp { get; }
        public string Name { get; }
        public LogLevel Level { get; }
        public string Message { get; }

        public override string ToString() => $"{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level}] {Name}: {Message}";
    }

    public interface ILogger
    {
        void Info(string message);
        void Warn(Exception exception, string message);
        void Error(Exception exception, string message);
    }

    public static class LoggerService
    {
        static readonly Subject<LogEntry> _entries = new Subject<LogEntry>();

        /// <summary>
        /// Every entry of every logger, as it is written.
        /// </summary>
        public static IObservable<LogEntry> Entries => _entries;

        public static ILogger GetLogger(string name) => new Logger(name);

        public static ILogger GetLogger(Type type) => new Logger(type.FullName);

        sealed class Logger : ILogger
        {
            readonly string _name;

            public Logger(string name) => _name = name;

            public void Info(string message) => Write(LogLevel.Info, message);

            public void Warn(Exception exception, string message) => Write(LogLevel.Warn, message + exception);

            public void Error(Exception exception, string message) => Write(LogLevel.Error, message + exception);

            void Write(LogLevel level, string message)
            {
                lock (_entries)
                {
                    _entries.OnNext(new LogEntry(DateTimeOffset.Now, _name, level, message));
                }
            }
        }
    }
}
