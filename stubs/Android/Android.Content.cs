// Stands in for Mono.Android's Android (Manifest), Android.Content (+ .PM, .Res), Android.Net,
// Android.Media, Android.Preferences and Android.Util. One shared "device": assets are read from
// DeviceStorage.AssetsDir, default shared preferences are kept under DeviceStorage.DataDir, network
// state is the machine's, bool and dimension resources come from the app's values(-sw600dp)/bools.xml
// and dimens.xml as the device is a phone or a tablet (Configuration.SmallestScreenWidthDp), a context
// that is no activity starts an activity only in a new task, and everything else answers with defaults.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.InputMethods;
using Android.Print;
using Uri = Android.Net.Uri;

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string PrintService = "print";

        static readonly Resources DeviceResources = new Resources();
        static readonly AssetManager DeviceAssets = new AssetManager();
        static readonly PackageManager DevicePackageManager = new PackageManager();
        static readonly Net.ConnectivityManager Connectivity = new Net.ConnectivityManager();
        static readonly InputMethodManager InputMethods = new InputMethodManager();
        static readonly PrintManager Printing = new PrintManager();

        public virtual Resources Resources => DeviceResources;
        public virtual AssetManager Assets => DeviceAssets;
        public virtual PackageManager PackageManager => DevicePackageManager;
        public virtual string PackageName => Assembly.GetEntryAssembly()?.GetName().Name?.ToLowerInvariant() ?? "app";
        public virtual Context ApplicationContext => Application.Context;
        /// <summary>The app's cache folder, which Android keeps in place: DeviceStorage.DataDir/cache.</summary>
        public virtual Java.IO.File CacheDir => new Java.IO.File(Directory.CreateDirectory(System.IO.Path.Combine(Runtime.DeviceStorage.DataDir, "cache")).FullName);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            ConnectivityService => Connectivity,
            InputMethodService => InputMethods,
            PrintService => Printing,
            _ => null,
        };

        /// <summary>The intent last started; as on Android, a context that is no activity starts one only in a new task.</summary>
        public static Intent LastStartedIntent { get; private set; }

        public virtual void StartActivity(Intent intent)
        {
            if (this is not Activity && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            LastStartedIntent = intent;
        }
        public virtual void GrantUriPermission(string toPackage, Uri uri, ActivityFlags modeFlags) { }
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray();
        /// <summary>
        /// Gives an empty string for every id; Android returns the resource's text or throws if the
        /// id is unknown.
        /// </summary>
        public string GetString(int resId) => string.Empty;
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
    }

    public sealed class ComponentName : Java.Lang.Object { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        /// <summary>
        /// The action is dropped; Android keeps it as the intent's Action.
        /// </summary>
        public Intent(string action) { }

        public Uri Data { get; private set; }
        public Bundle Extras { get; set; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetData(Uri data) { Data = data; return this; }
        /// <summary>
        /// The type is dropped; Android keeps it with the data.
        /// </summary>
        public Intent SetDataAndType(Uri data, string type) { Data = data; return this; }

        /// <summary>No other app is installed on the stand-in device.</summary>
        public ComponentName ResolveActivity(PackageManager pm) => null;

        /// <summary>
        /// Target and title are dropped; Android puts them into the chooser's extras.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        void Apply();
    }

    /// <summary>Preferences kept in a file under DeviceStorage.DataDir; edits land on Apply.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly KeyValueFile _file;
        public SharedPreferences(string name) { _file = new KeyValueFile(Path.Combine("shared_prefs", name + ".json")); }

        public int GetInt(string key, int defValue) => int.TryParse(_file.Get(key), out var value) ? value : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(_file);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly KeyValueFile _file;
            readonly Dictionary<string, string> _changes = new();
            public Editor(KeyValueFile file) { _file = file; }

            public ISharedPreferencesEditor PutInt(string key, int value) { _changes[key] = value.ToString(); return this; }

            public void Apply() => _file.Update(values =>
            {
                foreach (var change in _changes)
                    values[change.Key] = change.Value;
                return true;
            });
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string SourceDir { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The running program's version stands for the app's.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo
        {
            VersionName = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3),
        };

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => new ApplicationInfo();

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public Orientation Orientation { get; set; }
        /// <summary>The device's smallest width in dp: a phone's unless set to 600 or more (a tablet).</summary>
        public int SmallestScreenWidthDp { get; set; } = 360;
    }

    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        /// <summary>The app's bool resource, from values-sw600dp/bools.xml on a tablet (else or if not
        /// there, values/bools.xml); false if neither declares it.</summary>
        public bool GetBoolean(int id) => Value("bools.xml", "bool", id) is { } value && bool.Parse(value);
        /// <summary>The app's dimension, found as a bool is, in pixels of a screen of density 1 (1dp =
        /// 1sp = 1px); 0 if it is not declared.</summary>
        public int GetDimensionPixelSize(int id) => Value("dimens.xml", "dimen", id) is { } value
            ? (int)double.Parse(new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), System.Globalization.CultureInfo.InvariantCulture) : 0;

        string Value(string fileName, string element, int id)
        {
            var name = ResourceIdMap.Resolve(id);
            foreach (var folder in Configuration.SmallestScreenWidthDp >= 600 ? new[] { "values-sw600dp", "values" } : new[] { "values" })
            {
                var file = Path.Combine(DeviceStorage.ResourcesDir, folder, fileName);
                var value = File.Exists(file) ? System.Xml.Linq.XDocument.Load(file).Root.Elements(element).FirstOrDefault(b => (string)b.Attribute("name") == name)?.Value : null;
                if (value != null)
                    return value.Trim();
            }
            return null;
        }
        /// <summary>
        /// Always 0, which Android returns only for a name it cannot find.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
    }

    public sealed class TypedArray : Java.Lang.Object
    {
        public int GetInt(int index, int defValue) => defValue;
        public void Recycle() { }
    }

    /// <summary>Reads the app's assets from DeviceStorage.AssetsDir.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            var path = Path.Combine(DeviceStorage.AssetsDir, fileName);
            return File.Exists(path) ? File.OpenRead(path) : throw new Java.IO.FileNotFoundException(fileName);
        }

        public string[] List(string path)
        {
            var dir = Path.Combine(DeviceStorage.AssetsDir, path);
            return Directory.Exists(dir)
                ? Directory.EnumerateFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
                : new string[0];
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Content.ISharedPreferences GetDefaultSharedPreferences(Content.Context context) =>
            new Content.SharedPreferences("default");
    }
}

namespace Android.Net
{
    /// <summary>A parsed URI string; Path is decoded as on Android.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string _text;
        readonly System.Uri _uri;

        Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => _uri?.Scheme;
        public string Path => _uri != null ? System.Uri.UnescapeDataString(_uri.AbsolutePath) : _text;
        public override string ToString() => _text;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Never null here; Android gives null when no network is active.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}

namespace Android.Media
{
    public static class MediaScannerConnection
    {
        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        /// <summary>
        /// The callback is never called; Android calls OnScanCompleted for each path once scanned.
        /// </summary>
        public static void ScanFile(Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback) { }
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Java.Lang.Exception
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public interface IAttributeSet
    {
    }
}
