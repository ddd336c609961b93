/*
 * Answers the platform question with fixed values: this build is always Android and never iOS.
 */
using DeltaMasterApp.Mvx.Core.Services;

namespace DeltaMaster.Android.CoreServices
{
    public class PlatformService : IPlatformService
    {
        public bool IsIos()
        {
            return false;
        }

        public bool IsAndroid()
        {
            return true;
        }
    }
}
