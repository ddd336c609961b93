/*
 * Declares checks for whether the app runs on iOS or Android.
 */
namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IPlatformService
    {
        bool IsIos();

        bool IsAndroid();
    }
}
