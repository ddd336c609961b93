/*
 * Builds the long version string: the source-control version, a dash, and a short tag for the
 * build profile. For example, version "1a2b" under the Development profile gives "1a2b-Dev".
 */
using Pelmerel.Mobile.DeltaMaster.Core.Utils;

using System;

namespace DeltaMaster.Android.Common
{
    static class Version
    {
        public static string LongVersionDescription
        {
            get
            {
                // SourceControlInfo.Version reads the attribute of the calling assembly, which
                // here is this one.
                return SourceControlInfo.Version + "-" + ShortProfileString(BuildConfiguration.Profile);
            }
        }

        static string ShortProfileString(Profile profile)
        {
            switch (profile)
            {
                case Profile.Development: return "Dev";
                case Profile.AdHocDistribution: return "AdHoc";
                case Profile.AppStoreDistribution: return "Store";
                // Any Profile value other than these three throws, so a new profile must be added
                // to this switch.
                default: throw new InvalidOperationException();
            }
        }
    }
}
