// Stands in for the Xamarin.Essentials members 001 calls (the 1.8.1 package is a reference assembly
// on net10.0 that throws). SecureStorage keeps its values in a file under DeviceStorage.DataDir, so
// they survive a restart; sharing has no other app to hand to and keeps the last shared file.
using System;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Runtime;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly KeyValueFile Store = new KeyValueFile("secure_storage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Store.Update(values => { values[key] = value; return true; });
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Update(values => values.Remove(key));
    }

    public static class Share
    {
        /// <summary>The last file handed to the share sheet, for a host to see.</summary>
        public static ShareFileRequest LastRequest { get; private set; }

        public static Task RequestAsync(ShareFileRequest request)
        {
            LastRequest = request;
            return Task.CompletedTask;
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public static class Platform
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
