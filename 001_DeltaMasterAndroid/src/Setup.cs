/*
 * Bootstraps the Android side of the MvvmCross app. The file logger factory is supplied as the log
 * factory, and InitializeFirstChance then fills the IoC container in a fixed order. Messaging,
 * navigation, the presenter and the browser task are registered first, followed by the storage,
 * diagnostics, settings, preview cache and logger that the core initialiser needs.
 * DmServiceInitializer.Init runs next, and only after it are the platform services for the view
 * models registered. Moving a registration across the Init call can leave Init, or a constructor
 * it runs, without its service.
 */
using DeltaMaster.Android.Common;
using DeltaMaster.Android.Common.Logging;
using DeltaMaster.Android.CoreServices;
using DeltaMaster.Android.ReportView;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core;
using DeltaMasterApp.Mvx.Core.Services;
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.Plugin.WebBrowser.Platforms.Android;
using MvvmCross.Views;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.Commons.Core.Security;
using Pelmerel.Mobile.DeltaMaster.Core.Common;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Report;

namespace DeltaMaster.Android
{
    /// <summary>
    /// Registers the platform services, sets up the core through DmServiceInitializer and starts
    /// App.
    /// </summary>
    public class Setup : MvxAndroidSetup<App>
    {
        /// <summary>
        /// Every ILogger that MvvmCross creates writes to Log.txt through this factory.
        /// </summary>
        protected override ILoggerFactory CreateLogFactory()
        {
            return new FileLoggerFactory();
        }

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeFirstChance(iocProvider);

            iocProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            iocProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            // The presenter is given this assembly, where the views and their presentation
            // attributes are declared.
            iocProvider.RegisterSingleton<IMvxViewPresenter>(new MvxAndroidViewPresenter(new[] { GetType().Assembly }));
            iocProvider.RegisterSingleton<IMvxWebBrowserTask>(new MvxWebBrowserTask());

            // What DmServiceInitializer.Init and the constructors it runs resolve.
            iocProvider.ConstructAndRegisterSingleton<IPersisterService, PersisterService>();
            // ConstructAndRegisterSingleton builds the instance immediately and resolves its
            // constructor parameters, so whatever those need must already be registered above it.
            iocProvider.ConstructAndRegisterSingleton<IFileStore, FileStoreAndroid>();
            iocProvider.ConstructAndRegisterSingleton<ILocalStorage, LocalStorage>();
            iocProvider.ConstructAndRegisterSingleton<IDiagnosticService, DiagnosticService>();
            iocProvider.ConstructAndRegisterSingleton<ICoreSettingsService, SettingsService>();
            // One instance serves both interfaces, so the core and the Android views see the same
            // stored previews.
            var previewCache = new ReportPreviewCache();
            iocProvider.RegisterSingleton<IReportPreviewCache>(previewCache);
            iocProvider.RegisterSingleton<IReportPreviewCacheCore>(previewCache);
            // Set before registering, so static core logging and everything constructed from here
            // on writes to the file. Its LogScopes resolves IDiagnosticService, which is
            // registered above.
            LogCore.Log = iocProvider.IoCConstruct<Log>();
            iocProvider.RegisterSingleton(LogCore.Log);

            // Runs after every core dependency above is in the container and before the view-model
            // services below are added.
            DmServiceInitializer.Init();

            // The platform services the view models resolve.
            iocProvider.RegisterType<ITimer, Timer>();
            iocProvider.ConstructAndRegisterSingleton<IDialogService, DialogService>();
            iocProvider.ConstructAndRegisterSingleton<ICodeLockService, CodeLockService>();
            iocProvider.ConstructAndRegisterSingleton<IDeviceService, DeviceService>();
            iocProvider.ConstructAndRegisterSingleton<IScreenService, ScreenService>();
            iocProvider.ConstructAndRegisterSingleton<IContextMenuPositionService, ContextMenuPositionService>();
            iocProvider.ConstructAndRegisterSingleton<IAppToWebViewConnectorService, AppToWebViewConnectorService>();
            iocProvider.ConstructAndRegisterSingleton<IPrintService, PrintService>();
            iocProvider.ConstructAndRegisterSingleton<IShareService, ShareService>();
            iocProvider.ConstructAndRegisterSingleton<IMailService, MailService>();
            iocProvider.ConstructAndRegisterSingleton<IPlatformService, PlatformService>();
            iocProvider.ConstructAndRegisterSingleton<IVersionService, VersionService>();
            iocProvider.ConstructAndRegisterSingleton<IKeyStore, KeyStore>();
            // Registered under the core's base class, so resolving CertificateBaseService yields
            // the Android implementation.
            iocProvider.ConstructAndRegisterSingleton<CertificateBaseService, CertificateService>();
        }
    }
}
