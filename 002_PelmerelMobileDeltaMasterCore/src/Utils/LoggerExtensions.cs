/*
 * Writes a log message tagged with its scope's full name only when that scope is effectively
 * enabled. The extension form just forwards to the static one.
 */
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using Pelmerel.Mobile.Commons.Core.Logging;

namespace DeltaMasterApp.Core.Pgk.Extensions
{
    /// <summary>
    /// Logging that writes a message only while its log scope is enabled.
    /// </summary>
    public static class LoggerExtensions
    {
        public static void Log(ILogger logger, LogLevel level, LogScope scope, string message)
        {
            // A null scope drops the message, and the null-conditional call skips a null logger.
            if (scope != null && scope.EffectivelyEnabled)
            {
                logger?.Log(level, "[{Scope}] {Message}", scope.FullName, message);
            }
        }
    }

    public static class ScopedLoggerExtensions
    {
        public static void Log(this ILogger logger, LogLevel level, LogScope scope, string message)
        {
            LoggerExtensions.Log(logger, level, scope, message);
        }
    }
}
