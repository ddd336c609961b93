/*
 * Reads an assembly's link time from the timestamp in its PE header and converts it to the target
 * time zone, which defaults to local time. If that fails for any reason, it falls back to the date
 * stored for classes.dex inside the installed package. The package is found through the current
 * top activity, resolved from the MvvmCross container.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;

using ICSharpCode.SharpZipLib.Zip;

using MvvmCross;
using MvvmCross.Platforms.Android;

using System;
using System.IO;
using System.Reflection;

namespace DeltaMaster.Android.Common
{
    public static class AssemblyExtensions
    {
        public static DateTime GetBuildTime(this Assembly assembly, TimeZoneInfo target = null)
        {
            DateTime buildTime;
            try
            {
                var filePath = assembly.Location;
                // Offset 60 holds the position of the PE header, and the linker timestamp lies 8
                // bytes past the start of that header.
                const int c_PeHeaderOffset = 60;
                const int c_LinkerTimestampOffset = 8;

                var b = new byte[2048];
                using (var s = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Only the first 2048 bytes are read. A header position beyond that range
                    // makes ToInt32 throw, which leads to the fallback.
                    s.Read(b, 0, 2048);
                }

                var i = BitConverter.ToInt32(b, c_PeHeaderOffset);
                // The value counts seconds after the Unix epoch in UTC. For example, 3600 gives
                // one hour past it.
                var secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

                var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

                var tz = target ?? TimeZoneInfo.Local;
                buildTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);
            }
            catch (Exception)
            {
                // The variable is declared outside the try block so that finally can close the
                // archive even when GetEntry throws.
                ZipFile zip = null;

                try
                {
                    Activity activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

                    zip = new ZipFile(activity.PackageManager.GetApplicationInfo(activity.PackageName, 0).SourceDir);
                    // On this path the target time zone is not applied.
                    buildTime = zip.GetEntry("classes.dex").DateTime;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    zip?.Close();
                }
            }

            return buildTime;
        }
    }
}
