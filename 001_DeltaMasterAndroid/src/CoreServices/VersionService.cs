/*
 * Supplies version text: the installed package's version name and code, plus a long description
 * with the build date taken from SourceControlInfo.
 */
using System;
using Android.App;
using Android.Content.PM;
using DeltaMaster.Android.Common;
using DeltaMasterApp.Mvx.Core.Services;

namespace DeltaMaster.Android.CoreServices
{
    public class VersionService : IVersionService
    {
        public string GetAppVersion()
        {
            PackageInfo info = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0);
            // For VersionName 2.1 and VersionCode 45 this gives "2.1 (45)".
            return $"{info.VersionName} ({info.VersionCode})";
        }
        
        public string GetVersionDetails()
        {
            // The "d" format prints the short date in the current culture.
            return Common.Version.LongVersionDescription + " (" + SourceControlInfo.DateTimeValue.ToString("d") + ")";
        }
        
        public DateTime GetBuildTime()
        {
            return SourceControlInfo.DateTimeValue;
        }
    }
}
