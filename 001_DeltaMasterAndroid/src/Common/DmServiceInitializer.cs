/*
 * Wires up the app's services at startup. It loads fixed server settings from assets, builds
 * Settings from persisted values and bundle values, and attaches global exception logging and
 * localization. It then creates one WebService, which is registered under four interfaces, and a
 * DataService built on it in the MvvmCross container. The order matters: the web service and
 * DataService read Settings, and the WebService also reads the language set up by
 * InitLocalization. The file also holds a Timer that adapts System.Timers.Timer to ITimer.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using Pelmerel.Mobile.Commons.Core.Localization;
using Pelmerel.Mobile.DeltaMaster.Core.Common;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Test;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;

using DeltaMasterApp.Mvx.Core.Common;
using DeltaMasterApp.Mvx.Core.Common.Utils;
using global::Android.Content;
using DeltaMaster.Android.DataService;
using DeltaMaster.Android.Settings;
using DeltaMaster.Android.Test;

using Java.Util;

using Microsoft.Extensions.Logging;

using MvvmCross;
using MvvmCross.Core;
using MvvmCross.IoC;

namespace DeltaMaster.Android.Common
{
    public static class DmServiceInitializer
    {
        private static ILogger _logger;

        /// <summary>
        /// The logger is created lazily. While no ILoggerFactory is registered the result is null,
        /// so the lookup is repeated on each access until a factory exists.
        /// </summary>
        private static ILogger Logger => _logger ??= Mvx.IoCProvider.CanResolve<ILoggerFactory>()
            ? Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger(typeof(DmServiceInitializer))
            : null;

        public static void Init()
        {
            Context context = global::Android.App.Application.Context;

            IAssetHandler assetHandler = new AssetHandler(context.Assets);
            // Fixed server settings come from a bundled asset file and are set before Settings is
            // built.
            ServicesCore.FixedServerSettings = FixedServerSettingsFactory.CreateFromFile(assetHandler);

            Services.Settings = new DeltaMasterApp.Mvx.Core.Settings.Settings(
                Mvx.IoCProvider.Resolve<DeltaMasterApp.Mvx.Core.Services.IPersisterService>(),
                Mvx.IoCProvider.Resolve<DeltaMasterApp.Mvx.Core.Services.ICoreSettingsService>());

            // Test data is switched off ahead of ApplyBundleSettings. The TestDataService further
            // down is created only if the flag is still true after that call.
            Services.Settings.EnableTestDataService = false;
            // ServicesCore and Services share the same Settings instance, so a change through
            // either one is seen by both.
            ServicesCore.Settings = Services.Settings;
            Services.Settings.ApplyBundleSettings(Mvx.IoCProvider.Resolve<DeltaMasterApp.Mvx.Core.Services.ICoreSettingsService>().GetAll());

            // The handlers are attached before localization and the web service are built, so
            // unhandled exceptions from then on are logged.
            InitErrorHandlers();
            InitLocalization(context);

            // The language passed here is read from Strings.StringManager, which InitLocalization
            // has just initialized.
            WebService webService = new WebService(context, Strings.StringManager.ResourceCulture.TwoLetterISOLanguageName, Mvx.IoCProvider.Resolve<ILoggerFactory>());

            // A single instance is registered under four interfaces, so every one of them resolves
            // to the same object and its state.
            Mvx.IoCProvider.RegisterSingleton<IWebService>(webService);
            Mvx.IoCProvider.RegisterSingleton<IReportWebService>(webService);
            Mvx.IoCProvider.RegisterSingleton<Pelmerel.Mobile.DeltaMaster.Core.Export.IExportService>(webService);
            Mvx.IoCProvider.RegisterSingleton<IProxiedAjaxRequestsService>(webService);

            // The web service's settings are applied only after it is registered and after
            // Settings exists.
            webService.ApplySettings();

            // When the flag is false, null is passed to the DataService in place of a test
            // service.
            TestDataService testService = Services.Settings.EnableTestDataService
                ? new TestDataService
                {
                    Use1146ApplicationDetails = false,
                    ThrottleSpeed = true,
                    UseFillerTexts = true,
                    PseudoLocalizeContent = false,
                    ThrowObjectExceptions = false,
                    ThrowObjectExceptionEverySecondTime = false,
                    ReportsMode = ReportsMode.Many,
                    ReportDetailsMode = ReportDetailsMode.WebToAppConnectorTest,
                    AssetHandler = assetHandler,
                }
                : null;

            // The DataService works on top of the web service and local storage, in the mode
            // chosen by the current settings.
            Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService dataService = new Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService(
                webService,
                Mvx.IoCProvider.Resolve<ILocalStorage>(),
                testService,
                Services.Settings.CurrentDataServiceMode,
                Mvx.IoCProvider.Resolve<ILoggerFactory>());

            Mvx.IoCProvider.RegisterSingleton(dataService);
            // The container builds SessionBasedModel itself and resolves its constructor arguments
            // from what has been registered at this point.
            Mvx.IoCProvider.ConstructAndRegisterSingleton<Pelmerel.Mobile.DeltaMaster.Core.Model.SessionBasedModel, Pelmerel.Mobile.DeltaMaster.Core.Model.SessionBasedModel>();
        }

        private static void InitLocalization(Context context)
        {
            // Only the language part of the system locale is used; the region is dropped.
            Locale systemLocale = context.Resources.Configuration.Locale;
            // Only the system's language is registered, by its two- or three-letter code.
            var registeredCultures = new[]
            {
                new CultureInfo(systemLocale.Language),
            };

            // Both string managers are given the same one-culture array.
            Strings.Initialize(new StringManagerCore(registeredCultures));
            Pelmerel.Mobile.Commons.Core.Strings.Initialize(new StringManagerCore(registeredCultures));
        }

        private static void InitErrorHandlers()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                Util.LogExceptions(() =>
                {
                    // ExceptionObject need not be an Exception. Any other object is logged through
                    // ToString, and a null object is skipped.
                    if (args.ExceptionObject is Exception e)
                    {
                        Logger.LogError(e, "Error while initializing service.");
                    }
                    else if (args.ExceptionObject is not null)
                    {
                        Logger.LogError(args.ExceptionObject.ToString(), "Error while initializing service.");
                    }
                });
            };


            // Logs faulted tasks whose exceptions no one observed.
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                Logger.LogError(args.Exception, "Error while initializing service.");
            };
        }
    }


    /// <summary>
    /// Adapts System.Timers.Timer to ITimer. Each property and method passes straight through to
    /// the wrapped timer.
    /// </summary>
    class Timer : ITimer
    {
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();

        public Timer()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so subscribers to this
            // event run off the UI thread.
            _timer.Elapsed += (sender, args) =>
            {
                // The signal time is copied into the ITimer event type. A tick with no subscribers
                // is dropped.
                Elapsed?.Invoke(sender, new ElapsedEventArgs(args.SignalTime));
            };
        }

        public double Interval
        {
            get { return _timer.Interval; }
            set { _timer.Interval = value; }
        }

        public bool AutoReset
        {
            get { return _timer.AutoReset; }
            set { _timer.AutoReset = value; }
        }

        public bool Enabled
        {
            get { return _timer.Enabled; }
            set { _timer.Enabled = value; }
        }

        public event EventHandler<ElapsedEventArgs> Elapsed;

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
