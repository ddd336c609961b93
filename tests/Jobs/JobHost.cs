using System;
using System.IO;
using System.Threading.Tasks;
using Android.Runtime;
using Host;
using Xunit;

// The app keeps its state in statics (the container, settings, the device's data folder), so
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Jobs
{
    /// <summary>
    /// Starts the app as the host program does, on a device whose data folder is empty.
    /// </summary>
    public static class JobHost
    {
        static JobHost()
        {
            DeviceStorage.DataDir = Path.Combine(Path.GetTempPath(), "dm-tests-" + Environment.ProcessId);
        }

        public static Task<HostedApp> BootFresh(HostOptions options = null)
        {
            // The app of the test before may still be writing its log while the folder goes.
            for (var tries = 1; Directory.Exists(DeviceStorage.DataDir); tries++)
            {
                try { Directory.Delete(DeviceStorage.DataDir, true); }
                catch (IOException) when (tries < 20) { System.Threading.Thread.Sleep(50); }
            }
            return AndroidHost.Boot(options);
        }

        /// <summary>
        /// Waits until the app has done what a test expects; the app works on after each action.
        /// </summary>
        public static async Task Until(Func<bool> done, string what = "the app", double seconds = 30)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !done(); await Task.Delay(50))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Waited in vain for " + what + ".");
            }
        }
    }
}
