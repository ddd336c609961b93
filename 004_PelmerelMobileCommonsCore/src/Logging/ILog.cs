/*
 * Logging contract with error, warning, info, banner and scoped debug calls, plus a static holder
 * for the shared logger and a numeric level scale.
 */
using System;
using System.Diagnostics;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.Commons.Core.Net;

namespace Pelmerel.Mobile.Commons.Core.Logging
{
    public interface ILog
    {
        void Error(string message, Exception exception);

        void Error(string message);

        void Error(Exception exception);

        void Warn(string message);

        void Warn(string message, Exception exception);

        void Info(string message);

        void Info(Exception exception);

        void Info(string message, Exception exception);

        void InfoBanner(string message);

        void Debug(string message, LogScope scope = null);

        LogScopes LogScopes { get; }
    }

    public static class LogCore
    {
        /// <summary>
        /// Stays null until some code assigns it.
        /// </summary>
        public static ILog Log;
    }

    /// <summary>
    /// Values rise with severity, so levels can be compared numerically.
    /// </summary>
    public enum LogLevel
	{
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4
    }
}
