/*
 * Declares reading the app version, its version details and the build time.
 */
using System;

namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IVersionService
    {
        string GetAppVersion();
        string GetVersionDetails();
        DateTime GetBuildTime();
    }
}
