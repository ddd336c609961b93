/*
 * Reports the device's form factor and whether it runs Android or iOS.
 */
namespace DeltaMasterApp.Core.Services
{
    public enum DevicePlatform
    {
        Android,
        iOS
    }

    public interface IDeviceService
    {
        bool IsTablet();

        DevicePlatform DevicePlatform();
    }
}
