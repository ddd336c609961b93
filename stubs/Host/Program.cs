// Stand-in for the Android system starting the app, and no more: it reads
// 001_DeltaMasterAndroid/AndroidManifest.xml, creates the Application class the manifest names (in
// the assembly built beside the manifest), calls its OnCreate, and starts the MAIN/LAUNCHER
// activity through the presenter that the app's setup registered, which then shows each screen.
//
// Command line:
//   dotnet run --project stubs/Host -- [--exit-after-seconds N] [--manifest path/to/AndroidManifest.xml] [--open FILE]
//   --open starts the app with a VIEW intent for FILE's file:// Uri, as Android does when a file
//   (e.g. a .dmsettings file) is opened with the app;
//   prints one line per screen as it is shown: "activity|fragment|dialog ViewClass (ViewModelClass)";
//   then runs for N seconds if given, else until stdin closes, and exits 0 (1 if the boot failed).
// In-process (tests): var app = await AndroidHost.Boot(); app.TopViewModel, app.Screens,
//   await app.WaitFor<TViewModel>().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace Host
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var options = new HostOptions { ScreenShown = screen => Console.WriteLine(screen) };
            double? exitAfterSeconds = null;
            for (var i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                switch (value == null ? null : args[i])
                {
                    case "--exit-after-seconds": exitAfterSeconds = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "--manifest": options.ManifestPath = value; break;
                    case "--open": options.LaunchIntent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse("file://" + Path.GetFullPath(value))); break;
                    default: Console.Error.WriteLine($"Usage: [--exit-after-seconds N] [--manifest PATH] [--open FILE]; not understood: {args[i]}"); return 2;
                }
            }

            try
            {
                await AndroidHost.Boot(options);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }

            if (exitAfterSeconds is { } seconds)
                await Task.Delay(TimeSpan.FromSeconds(seconds));
            else
                await Task.Run(() => { while (Console.In.ReadLine() != null) { } });
            return 0;
        }
    }

    public class HostOptions
    {
        /// <summary>Default: 001_DeltaMasterAndroid/AndroidManifest.xml, found from the current
        /// directory, then from the host's own directory, upward.</summary>
        public string ManifestPath { get; set; }

        /// <summary>Called for each screen as the presenter shows it (on the thread that shows it).</summary>
        public Action<MvxAndroidScreen> ScreenShown { get; set; }

        /// <summary>The intent the launcher activity starts with; by default MAIN, as from the home
        /// screen. An ACTION_VIEW intent with a file's Uri as Data opens the app with that file.</summary>
        public Intent LaunchIntent { get; set; }

        /// <summary>How long Boot waits for the first screen that shows a view model.</summary>
        public TimeSpan StartTimeout { get; set; } = TimeSpan.FromSeconds(30);
    }

    /// <summary>The booted app: its Application object and the presenter's screens.</summary>
    public class HostedApp
    {
        internal HostedApp(Application application, MvxAndroidViewPresenter presenter)
        {
            Application = application;
            Presenter = presenter;
        }

        public Application Application { get; }
        public MvxAndroidViewPresenter Presenter { get; }
        public IReadOnlyList<MvxAndroidScreen> Screens => Presenter.Screens;
        public IMvxViewModel TopViewModel => Presenter.TopViewModel;

        /// <summary>Waits until a screen in sight shows a TViewModel (at once if one does) and gives its
        /// view model; throws TimeoutException after the timeout (default 30 s).</summary>
        public async Task<TViewModel> WaitFor<TViewModel>(TimeSpan? timeout = null) where TViewModel : class, IMvxViewModel =>
            (TViewModel)(await WaitForScreen(s => s.ViewModel is TViewModel, timeout)).ViewModel;

        /// <summary>Waits until a screen in sight matches (at once if one does), e.g. a dialog fragment
        /// the app shows itself: s => s.View is CodeLockDialogFragment.</summary>
        public async Task<MvxAndroidScreen> WaitForScreen(Func<MvxAndroidScreen, bool> match, TimeSpan? timeout = null)
        {
            var shown = new TaskCompletionSource<MvxAndroidScreen>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<MvxAndroidScreen> onShown = (_, screen) =>
            {
                if (match(screen))
                    shown.TrySetResult(screen);
            };
            Presenter.ScreenShown += onShown;
            try
            {
                if (Screens.LastOrDefault(s => !s.Hidden && match(s)) is { } current)
                    return current;
                if (await Task.WhenAny(shown.Task, Task.Delay(timeout ?? TimeSpan.FromSeconds(30))) != shown.Task)
                    throw new TimeoutException($"No such screen was shown; the screens are: {string.Join(", ", Screens)}.");
                return await shown.Task;
            }
            finally
            {
                Presenter.ScreenShown -= onShown;
            }
        }
    }

    public static class AndroidHost
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>Starts the app as Android starts a fresh process: HOME in the device's data
        /// folder (Android.Runtime.DeviceStorage.DataDir), a new IoC container, the
        /// manifest's Application class created with Application.Context set to it, its OnCreate
        /// (which must run the setup that registers an MvxAndroidViewPresenter as IMvxViewPresenter),
        /// then the launcher activity. Ends when the first screen with a view model is shown.</summary>
        public static async Task<HostedApp> Boot(HostOptions options = null)
        {
            options ??= new HostOptions();
            var manifestPath = options.ManifestPath ?? FindManifest();
            var manifest = XDocument.Load(manifestPath).Root;
            var package = manifest.Attribute("package")?.Value;
            var application = manifest.Element("application");
            var launcher = application.Elements("activity").FirstOrDefault(a => a.Elements("intent-filter").Any(f =>
                f.Elements("action").Any(e => (string)e.Attribute(AndroidNs + "name") == "android.intent.action.MAIN")
                && f.Elements("category").Any(e => (string)e.Attribute(AndroidNs + "name") == "android.intent.category.LAUNCHER")))
                ?? throw new InvalidOperationException($"{manifestPath} names no MAIN/LAUNCHER activity.");
            var appDir = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
            var appAssembly = Assembly.Load(Path.GetFileNameWithoutExtension(Directory.GetFiles(appDir, "*.csproj").Single()));
            // The app's assets and resources are those beside its manifest, unless set otherwise.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DM_ASSETS_DIR")))
                DeviceStorage.AssetsDir = Path.Combine(appDir, "Assets");
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DM_RESOURCES_DIR")))
                DeviceStorage.ResourcesDir = Path.Combine(appDir, "Resources");

            // Android gives the app an existing private files folder, which .NET names Personal
            // ($HOME/Documents here, and "" while that folder is missing); it is kept on the device.
            Environment.SetEnvironmentVariable("HOME", DeviceStorage.DataDir);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            Mvx.IoCProvider = new MvxIoCContainer();
            var app = (Application)Create(JavaType(appAssembly, package, (string)application.Attribute(AndroidNs + "name")) ?? typeof(Application));
            Application.Context = app;
            app.OnCreate();

            var presenter = (Mvx.IoCProvider.CanResolve<IMvxViewPresenter>() ? Mvx.IoCProvider.Resolve<IMvxViewPresenter>() : null) as MvxAndroidViewPresenter
                ?? throw new InvalidOperationException("The Application's OnCreate registered no MvxAndroidViewPresenter as IMvxViewPresenter.");
            var hosted = new HostedApp(app, presenter);
            var started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            presenter.ScreenShown += (_, screen) =>
            {
                options.ScreenShown?.Invoke(screen);
                if (screen.ViewModel != null)
                    started.TrySetResult();
            };

            var launcherName = (string)launcher.Attribute(AndroidNs + "name");
            presenter.StartActivity(JavaType(appAssembly, package, launcherName) ?? throw new InvalidOperationException($"No class for activity {launcherName}."),
                noHistory: (string)launcher.Attribute(AndroidNs + "noHistory") == "true",
                intent: options.LaunchIntent ?? new Intent("android.intent.action.MAIN"));
            if (await Task.WhenAny(started.Task, Task.Delay(options.StartTimeout)) != started.Task)
                throw new TimeoutException($"The app showed no view model within {options.StartTimeout.TotalSeconds} s of starting {launcherName}.");
            return hosted;
        }

        /// <summary>A Java class name (".Name" is relative to the package) is the [Register] name or
        /// the .NET full name of a class, ignoring case.</summary>
        static Type JavaType(Assembly assembly, string package, string javaName)
        {
            if (string.IsNullOrEmpty(javaName))
                return null;
            if (javaName.StartsWith("."))
                javaName = package + javaName;
            return assembly.GetTypes().FirstOrDefault(t =>
                string.Equals(t.GetCustomAttribute<RegisterAttribute>()?.Name?.Replace('/', '.'), javaName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.FullName, javaName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>With the constructor Android's runtime uses if the class has one.</summary>
        static object Create(Type type)
        {
            var jniConstructor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(IntPtr), typeof(JniHandleOwnership) });
            return jniConstructor != null
                ? jniConstructor.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null)
                : Activator.CreateInstance(type);
        }

        static string FindManifest()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "001_DeltaMasterAndroid", "AndroidManifest.xml");
                    if (File.Exists(candidate))
                        return candidate;
                }
            }
            throw new FileNotFoundException("No 001_DeltaMasterAndroid/AndroidManifest.xml above the current or the host's directory; pass --manifest.");
        }
    }
}
