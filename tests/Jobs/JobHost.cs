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
            if (Directory.Exists(DeviceStorage.DataDir))
            {
                Directory.Delete(DeviceStorage.DataDir, true);
            }
            return AndroidHost.Boot(options);
        }
    }
}
