/*
 * Measures the time from construction to Dispose and logs it at debug level, so a using block
 * around an action reports how long it took.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common
{
    public class StopwatchScope : IDisposable
    {
        private readonly Stopwatch stopwatch;
        private readonly string actionName;
        private readonly bool enabled;

        public StopwatchScope(string actionName = null, bool enabled = true)
        {
            this.actionName = actionName;
            this.enabled = enabled;

            // When disabled, no stopwatch is created, and Dispose returns before it would touch
            // one.
            if (enabled)
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
            }
        }

        public void Dispose()
        {
          if (!enabled) return;

           // The logger is resolved only at Dispose, so the IoC container must be ready by then.
           // Its category is the action name, or this class's full name when none is given.
           var logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger(actionName ?? typeof(StopwatchScope).FullName);
            stopwatch.Stop();
            // For example, "Load took 42 ms".
            logger?.LogDebug((actionName ?? "Action") + $" took {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
