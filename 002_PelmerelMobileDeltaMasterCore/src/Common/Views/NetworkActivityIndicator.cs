/*
 * Counts running network operations and reports through ShowIndicatorFunc whether any are active.
 * Registering shows the indicator at once. Unregistering only restarts a 200 ms one-shot timer,
 * whose tick reports the count, so back-to-back requests don't make it flicker.
 */
using System;
using Pelmerel.Mobile.Commons.Core;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common.Views
{
    public static class NetworkActivityIndicator
    {
        /// <summary>
        /// Runs on first use of the class, so the IoC container must already provide an ITimer.
        /// </summary>
        static NetworkActivityIndicator()
        {
            UpdateIndicatorTimer = Mvx.IoCProvider.Resolve<ITimer>();

            UpdateIndicatorTimer.Interval = 200d;
            UpdateIndicatorTimer.AutoReset = false;
            UpdateIndicatorTimer.Elapsed += (sender, args) =>
            {
                UtilCore.LogExceptions(UpdateIndicatorDelayed);
            };

            UpdateIndicatorTimer.Enabled = true;
        }

        private static int _activityCount = 0;

        private static readonly ITimer UpdateIndicatorTimer;
        public static Action<bool> ShowIndicatorFunc;

        public static void RegisterActivity()
        {
            lock (UpdateIndicatorTimer)
            {
                // Stopping drops any pending delayed report, so a hide from an earlier unregister
                // does not follow this show.
                UpdateIndicatorTimer.Stop();
                _activityCount++;

                ShowIndicatorFunc?.Invoke(true);
            }
        }

        public static void UnregisterActivity()
        {
            lock (UpdateIndicatorTimer)
            {
                _activityCount--;

                // Stop then Start restarts the countdown, so the report comes 200 ms after the
                // last unregister.
                UpdateIndicatorTimer.Stop();
                UpdateIndicatorTimer.Start();
            }
        }

        private static void UpdateIndicatorDelayed()
        {
            lock (UpdateIndicatorTimer)
            {
                ShowIndicatorFunc?.Invoke(_activityCount > 0);
            }
        }
    }

    public class NetworkActivityScope : IDisposable
    {
        public NetworkActivityScope()
        {
            NetworkActivityIndicator.RegisterActivity();
        }

        public void Dispose()
        {
            NetworkActivityIndicator.UnregisterActivity();
        }
    }
}
