/*
 * Maps the core's ILog calls onto a single Microsoft.Extensions logger with the category "App".
 * Error, Warn and Info go to the matching levels, with or without an exception. Debug lines are
 * filtered by an optional LogScope, and scope settings come from the IDiagnosticService each time
 * LogScopes is read.
 */
using System;
using DeltaMasterApp.Mvx.Core.Services;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Pelmerel.Mobile.Commons.Core.Logging;

namespace DeltaMaster.Android.Common.Logging
{
    /// <summary>
    /// The core's ILog over the app's logger; debug lines are written only while their scope is
    /// enabled.
    /// </summary>
    public class Log : ILog
    {
        private readonly ILogger _logger;

        public Log(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("App");
        }

        /// <summary>
        /// Resolved on every read rather than stored, so IDiagnosticService must be registered
        /// before LogScopes is first read.
        /// </summary>
        public LogScopes LogScopes => Mvx.IoCProvider.Resolve<IDiagnosticService>().LogScopes;

        public void Error(string message, Exception exception) => _logger.LogError(exception, message);
        public void Error(string message) => _logger.LogError(message);
        /// <summary>
        /// The exception's message doubles as the log text.
        /// </summary>
        public void Error(Exception exception) => _logger.LogError(exception, exception.Message);
        public void Warn(string message) => _logger.LogWarning(message);
        public void Warn(string message, Exception exception) => _logger.LogWarning(exception, message);
        public void Info(string message) => _logger.LogInformation(message);
        public void Info(Exception exception) => _logger.LogInformation(exception, exception.Message);
        public void Info(string message, Exception exception) => _logger.LogInformation(exception, message);
        /// <summary>
        /// Wraps the text in markers, e.g. "Sync" is logged as "===== Sync =====".
        /// </summary>
        public void InfoBanner(string message) => _logger.LogInformation("===== " + message + " =====");

        public void Debug(string message, LogScope scope = null)
        {
            // With no scope the line is always written; with a scope, only while
            // EffectivelyEnabled is true.
            if (scope == null || scope.EffectivelyEnabled)
            {
                _logger.LogDebug(message);
            }
        }
    }
}
