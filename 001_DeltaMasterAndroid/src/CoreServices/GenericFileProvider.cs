/*
 * An empty FileProvider subclass whose Register attribute fixes the Java class name it is known
 * by.
 */
using Android.Content;
using AndroidX.Core.Content;

namespace DeltaMaster.Android.CoreServices
{
    [global::Android.Runtime.Register("pelmerel.deltamaster.android.coreservices.genericfileprovider")]
    public class GenericFileProvider : FileProvider
    {
        public GenericFileProvider() { }
    }
}
