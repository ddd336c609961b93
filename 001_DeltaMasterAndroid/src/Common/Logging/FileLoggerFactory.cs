/*
 * Appends formatted log lines to one text file under the Android logging path. CreateLogger hands
 * out a FileLogger for each category, and all loggers write through one static lock, so entries
 * from different threads and categories follow each other whole within the file. Added providers
 * are ignored and Dispose does nothing, so the shared lock is the only state.
 */
using System;
using System.IO;
using DeltaMaster.Android.CoreServices;
using Microsoft.Extensions.Logging;

namespace DeltaMaster.Android.Common.Logging
{
    /// <summary>
    /// Writes the app's log lines to Log.txt in the log folder, where the diagnostics and the log
    /// view read them.
    /// </summary>
    public class FileLoggerFactory : ILoggerFactory
    {
        /// <summary>
        /// Shared by every FileLogger, so creating the folder and appending a line happen as one
        /// step per entry.
        /// </summary>
        private static readonly object Lock = new object();

        public static string LogFile => Path.Combine(FileStoreAndroid.LoggingPath, "Log.txt");

        public ILogger CreateLogger(string categoryName) => new FileLogger(categoryName);

        public void AddProvider(ILoggerProvider provider)
        {
        }

        public void Dispose()
        {
        }

        private class FileLogger : ILogger
        {
            private readonly string _category;

            public FileLogger(string category)
            {
                _category = category;
            }

            /// <summary>
            /// Scopes aren't supported: nothing is recorded and there is nothing to dispose.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;

            /// <summary>
            /// Every level except None is written; scope filtering of debug lines happens in
            /// Log.Debug.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // Each entry is the local time to the millisecond, the level, the category and the
                // formatted message. An exception's text follows on the next line, and the entry
                // ends with a newline.
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {logLevel} {_category}: {formatter(state, exception)}"
                           + (exception != null ? Environment.NewLine + exception : "") + Environment.NewLine;
                lock (Lock)
                {
                    // Recreates the folder if it is missing, so the append that follows doesn't
                    // throw for a removed directory.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line);
                }
            }
        }
    }
}
