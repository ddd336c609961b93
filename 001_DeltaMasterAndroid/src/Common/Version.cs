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
                return SourceControlInfo.Version + "-" + ShortProfileString(BuildConfiguration.Profile);
            }
        }

        /// <summary>
        /// An unlisted profile throws, so adding a profile requires a case here.
        /// </summary>
        static string ShortProfileString(Profile profile)
        {
            switch (profile)
            {
                case Profile.Dev: return "Dev";
                case Profile.AdHoc: return "AdHoc";
                case Profile.Store: return "Store";
                default: throw new InvalidOperationException();
            }
        }
    }
}
