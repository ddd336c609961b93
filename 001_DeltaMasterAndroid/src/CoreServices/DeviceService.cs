/*
 * Reports tablet status from the app's isTablet boolean resource and always names Android as the
 * platform.
 */
using Android.App;
using DeltaMaster.Android;
using DeltaMasterApp.Core.Services;

namespace DeltaMaster.Android.CoreServices
{
    public class DeviceService : IDeviceService
    {
        public bool IsTablet()
        {
            return Application.Context.Resources.GetBoolean(Resource.Boolean.isTablet);
        }

        public DevicePlatform DevicePlatform() => DeltaMasterApp.Core.Services.DevicePlatform.Android;
    }
}
