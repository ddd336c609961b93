/*
 * Exercises export, offline storage, offline mode and single sign-on end to end. Each test starts
 * its own server process, boots the app with a settings intent that selects that server, and then
 * acts only through commands, messenger messages and dialogs, waiting with Until for each result.
 * The helpers share one pattern: a long press opens a context menu, an action is picked, and the
 * helper waits for the menu or export screen to close so that the next WaitFor finds a new one.
 * The --compute-ms argument sets how long the server takes to compute, which gives the time window
 * for cancelling a download or going offline during one. Share, PrintManager and MvxWebBrowserTask
 * are read afterwards for the last file shared, the last job printed and the last URL opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Print;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using DeltaMaster.Android.UI.Common;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using DeltaMasterApp.Mvx.Core.ViewModels.Export;
using Host;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser.Platforms.Android;
using MvvmCross.ViewModels;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Xamarin.Essentials;
using Xunit;
using static Tests.Jobs.JobHost;

namespace Tests.Jobs
{
    /// <summary>
    /// Export, offline storage, offline mode and single sign-on, each against the server stand-in and
    /// used through the view models the presenter shows, as a user would.
    /// </summary>
    public class StorageJobsTests
    {

        /// <summary>A .dmsettings file for the server, opened with the app as from a file manager.</summary>
        static Intent SettingsFile(TestServer server, string mode)
        {
            // The port in the file name keeps files for servers on different ports apart. Unlike
            // TestServer.SettingsIntent, the caller chooses the authentication mode here, e.g.
            // "SingleSignOn", and no certificate check is written.
            var file = Path.Combine(Path.GetTempPath(), $"dm-storage-{server.Port}.dmsettings");
            File.WriteAllText(file, "<settings xmlns='http://www.pelmerel.de/2014/deltamaster/mobile-settings'>"
                + $"<webService server='{server.Address}' secureConnection='false' userName='demo' password='demo123' authenticationMode='{mode}'/></settings>");
            return new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse("file://" + file));
        }

        static async Task<ApplicationDashboardViewModel> Applications(DashboardsViewModel dashboards)
        {
            // The null-conditional chain makes the condition false rather than throwing while the
            // pages or items are still null. It becomes true once the first page is an application
            // dashboard with at least one item.
            await Until(() => (dashboards.DashboardViewModels?.FirstOrDefault() as ApplicationDashboardViewModel)?.Items?.Count > 0, "the applications");
            // The cast holds because the wait has just seen page 0 as an
            // ApplicationDashboardViewModel.
            return (ApplicationDashboardViewModel)dashboards.DashboardViewModels[0];
        }

        static async Task<(HostedApp App, DashboardsViewModel Dashboards, ApplicationDashboardViewModel Apps)> Start(TestServer server)
        {
            // Because the launch intent carries the settings, the app starts with this server
            // selected and never passes through the settings screens.
            var app = await JobHost.BootFresh(new HostOptions { LaunchIntent = server.SettingsIntent() });
            var dashboards = await app.WaitFor<DashboardsViewModel>();
            return (app, dashboards, await Applications(dashboards));
        }

        /// <summary>Waits for the view model's screen and for the activity that shows it to be resumed.</summary>
        static async Task<T> Shown<T>(HostedApp app) where T : class, IMvxViewModel
        {
            var screen = await app.WaitForScreen(s => s.ViewModel is T);
            // A screen can be registered before its activity is resumed. Waiting for Resumed lets
            // callers act on a screen that is fully shown. The type name is the description Until
            // reports if the wait times out.
            await Until(() => ((FragmentActivity)screen.Host).Lifecycle.CurrentState == Lifecycle.State.Resumed, typeof(T).Name);
            return (T)screen.ViewModel;
        }

        static async Task Choose(HostedApp app, ContextMenuActionType action)
        {
            var menu = await app.WaitFor<ContextMenuViewModel>();
            // Single fails the test unless the menu offers the action exactly once.
            menu.ItemClickedCommand.Execute(menu.Items.OfType<ContextActionItem>().Single(i => i.AlertCommand.ActionType == action));
            // The menu must be gone before returning; otherwise a following
            // WaitFor<ContextMenuViewModel> could find this old menu again.
            await Until(() => !app.Screens.Any(s => s.ViewModel == menu), "the menu to close");
        }

        /// <summary>Long-presses a tile, chooses Export (with a format) or Print, waits for the file and
        /// passes it on: shared, opened or printed.</summary>
        static async Task<string> ExportFrom(HostedApp app, Action longPress, ContextMenuActionType action, Func<ExportViewModel, IMvxCommand> format = null, bool open = false)
        {
            longPress();
            await Choose(app, action);
            var export = await app.WaitFor<ExportViewModel>();
            // Print passes no format, so nothing is chosen and the export goes straight to the
            // document.
            format?.Invoke(export).Execute(null);
            await Until(() => export.DocumentDoneVisible, "the document");
            var path = export.DocumentLocalFilePath;
            // Every export is expected in the Export folder under the personal folder, and it must
            // not be empty.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Export"), Path.GetDirectoryName(path));
            Assert.True(new FileInfo(path).Length > 0);
            (open ? export.DocumentOpenClickedCommand : export.DocumentShareClickedCommand).Execute();
            export.CloseCommand.Execute(null);
            // As with the menu, the wait keeps the next WaitFor<ExportViewModel> from finding this
            // closed screen.
            await Until(() => !app.Screens.Any(s => s.ViewModel == export), "the export screen to close");
            return path;
        }

        /// <summary>Long-presses a tile, checks what the menu offers and chooses the action.</summary>
        static async Task Menu(HostedApp app, Action longPress, ContextMenuActionType action, params ContextMenuActionType[] offered)
        {
            longPress();
            var menu = await app.WaitFor<ContextMenuViewModel>();
            // The offered actions are compared in order, so the menu's order is part of what each
            // call checks, e.g. Download, Export, Print for an application that is not stored.
            Assert.Equal(offered, menu.Items.OfType<ContextActionItem>().Select(i => i.AlertCommand.ActionType));
            await Choose(app, action);
        }

        /// <summary>
        /// True only if the details of every report below the item are in local storage. An item
        /// with no reports below it counts as stored, because All over an empty sequence is true.
        /// </summary>
        static bool Stored(ILocalStorage storage, ReportTreeItem item) =>
            item.GetDescendantReports().All(r => storage.IsDetailAvailable(new ID(r.BasicID, ObjectType.ReportDetails)));

        /// <summary>Presses the positive button of the next alert the app shows.</summary>
        static async Task Confirm(HostedApp app) =>
            ((AlertDialog)((Android.App.DialogFragment)(await app.WaitForScreen(s => s.View is AlertDialogFragment)).View).Dialog).PerformClick(-1);

        /// <summary>The app's activity whose intent filter in the manifest takes VIEW intents for the Uri's scheme.</summary>
        static Type ActivityFor(Uri uri)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var assembly = typeof(DeltaMaster.Android.MainApplication).Assembly;
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until a parent holds the app's manifest folder.
            // If no parent does, dir becomes null and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "001_DeltaMasterAndroid", "AndroidManifest.xml")))
                dir = dir.Parent;
            var manifest = XDocument.Load(Path.Combine(dir.FullName, "001_DeltaMasterAndroid", "AndroidManifest.xml"));
            // Exactly one activity may declare a data element with the URI's scheme; its
            // android:name is the full type name to look for.
            var name = (string)manifest.Descendants("activity").Single(a => a.Descendants("data").Any(d => (string)d.Attribute(android + "scheme") == uri.Scheme)).Attribute(android + "name");
            // The name is matched against the app assembly's types ignoring case.
            return assembly.GetTypes().Single(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public async Task Export()
        {
            // 100 ms of computing per request keeps the exports quick.
            using var server = await TestServer.Start("--compute-ms", "100");
            var (app, dashboards, apps) = await Start(server);
            var sales = apps.Items.Select(i => i.Application).First(a => a.Title == "Sales Dashboard");
            var marketing = apps.Items.Select(i => i.Application).First(a => a.Title == "Marketing");

            // An export screen left with Cancel exports nothing, then or with the next tile's export.
            apps.ItemLongClickedCommand.Execute(marketing);
            // This first export of Marketing is left with Cancel before any format is chosen.
            await Choose(app, ContextMenuActionType.Export);
            var cancelled = await app.WaitFor<ExportViewModel>();
            cancelled.CloseCommand.Execute(null);
            await Until(() => !app.Screens.Any(s => s.ViewModel == cancelled), "the export screen to close");
            var pdf = await ExportFrom(app, () => apps.ItemLongClickedCommand.Execute(sales), ContextMenuActionType.Export, e => e.PdfCommand);
            Assert.EndsWith(".pdf", pdf);
            // Exactly one export request reached the server, and it carries the Sales id. This
            // shows the cancelled Marketing screen sent nothing, neither then nor together with
            // the Sales export.
            Assert.Contains($"applicationID={sales.BasicID.AsNumber()}&", Assert.Single(server.Requests, r => r.Contains("ExportForMobile.ashx")));
            Assert.Equal(pdf, Share.LastRequest.File.FullPath);

            apps.ItemClickedCommand.Execute(sales);
            await Until(() => dashboards.DashboardViewModels.Count > 1, "the report tiles");
            var tiles = dashboards.DashboardViewModels.OfType<ReportDashboardViewModel>().First();
            var printed = await ExportFrom(app, () => tiles.ReportLongClickedCommand.Execute(tiles.Reports[0]), ContextMenuActionType.Print);
            // The print job gets the exported file's exact bytes, and its name ends with the
            // file's name.
            Assert.Equal(File.ReadAllBytes(printed), PrintManager.LastJob.Document);
            Assert.EndsWith(Path.GetFileName(printed), PrintManager.LastJob.Name);

            // In the report view a long press asks for the menu of the report; a folder's menu is asked for with the
            // message that a long press sends while that folder is shown.
            tiles.ReportClickedCommand.Execute(tiles.Reports[0]);
            var view = await Shown<ApplicationViewModel>(app);
            await Until(() => view.CurrentReport != null, "the report");
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // A long press on the activity's view pager asks for the menu of the current report.
            var word = await ExportFrom(app, () => app.Presenter.Activity.FindViewById<Android.Views.ViewGroup>(DeltaMaster.Android.Resource.Id.viewpager).PerformLongClick(),
                ContextMenuActionType.Export, e => e.WordCommand, open: true);
            Assert.EndsWith(".docx", word);
            Assert.Equal(word, Share.LastRequest.File.FullPath);
            // The first folder of the shown application; its numeric id goes into the message
            // below.
            var folder = view.Folders[0].Folder.BasicID.AsNumber();
            foreach (var (format, extension) in new (Func<ExportViewModel, IMvxCommand>, string)[] { (e => e.ExcelCommand, ".xlsx"), (e => e.PowerPointCommand, ".pptx") })
            {
                // Publishing OpenContextMenuMessage stands for a long press while the folder is
                // shown, and the same export helper then runs once for Excel and once for
                // PowerPoint.
                Assert.EndsWith(extension, await ExportFrom(app, () => messenger.Publish(new OpenContextMenuMessage(this, ObjectType.Folder, folder, 0)), ContextMenuActionType.Export, format));
            }

            // An error of the server is shown with its own title and message.
            apps.ItemLongClickedCommand.Execute(marketing);
            await Choose(app, ContextMenuActionType.Export);
            var failing = await app.WaitFor<ExportViewModel>();
            ((WebServiceBase)Mvx.IoCProvider.Resolve<IWebService>()).ThrowServerTestExceptionOnNextCall(7);
            failing.PdfCommand.Execute(null);
            // The error arrives as a dialog, not on the export screen.
            var failed = await DashboardJobsTests.Dialog(app);
            Assert.Equal(("Test exception", "Error 7 requested by force-exc."), (failed.Title, failed.Message));
        }

        [Fact]
        public async Task OfflineStorage()
        {
            // With 1000 ms per computation, the Marketing download is still running when the
            // second long press asks to cancel it.
            using var server = await TestServer.Start("--compute-ms", "1000");
            var (app, dashboards, apps) = await Start(server);
            var storage = Mvx.IoCProvider.Resolve<ILocalStorage>();
            var sales = apps.Items.Select(i => i.Application).First(a => a.Title == "Sales Dashboard");
            var marketing = apps.Items.Select(i => i.Application).First(a => a.Title == "Marketing");
            const ContextMenuActionType download = ContextMenuActionType.Download, update = ContextMenuActionType.UpdateLocally,
                cancel = ContextMenuActionType.CancelDownload, remove = ContextMenuActionType.RemoveLocally,
                export = ContextMenuActionType.Export, print = ContextMenuActionType.Print;

            // A download is cancelled while it runs (the application's indicator takes a second to compute).
            await Menu(app, () => apps.ItemLongClickedCommand.Execute(marketing), download, download, export, print);
            // While the download runs, the menu offers Cancel in the place of Download.
            await Menu(app, () => apps.ItemLongClickedCommand.Execute(marketing), cancel, cancel, export, print);
            // Only once no download is counted does the test check that nothing of Marketing was
            // stored.
            await Until(() => storage.DownloadCount == 0, "the cancelled download to end");
            Assert.Equal(Availibility.RemoteOnly, marketing.Availibility);
            Assert.False(storage.IsDetailAvailable(new ID(marketing.BasicID, ObjectType.ApplicationDetails)));

            // An application with its details, indicator and every report page; updated; removed.
            var stores = 0;
            // Each finished store raises EndStore, so the count is 1 after the download and 2
            // after the update, which the wait below uses.
            storage.Changed += state => stores += state == StorageOperationState.EndStore ? 1 : 0;
            await Menu(app, () => apps.ItemLongClickedCommand.Execute(sales), download, download, export, print);
            await Until(() => sales.Availibility == Availibility.Local, "the application to be stored");
            var details = await sales.GetDetails();
            Assert.True(storage.IsDetailAvailable(new ID(sales.BasicID, ObjectType.ApplicationIndicator)));
            Assert.True(Stored(storage, details.ReportRoot));
            // A stored application's menu offers Update and Remove instead of Download.
            await Menu(app, () => apps.ItemLongClickedCommand.Execute(sales), update, update, remove, export, print);
            await Until(() => stores == 2 && storage.DownloadCount == 0, "the update");
            Assert.Equal(Availibility.Local, sales.Availibility);
            await Menu(app, () => apps.ItemLongClickedCommand.Execute(sales), remove, update, remove, export, print);
            // Removing asks first; the positive button confirms.
            await Confirm(app);
            await Until(() => sales.Availibility == Availibility.RemoteOnly, "the application to be removed");
            Assert.False(storage.IsDetailAvailable(new ID(sales.BasicID, ObjectType.ApplicationDetails)));
            // Removal also takes out every report page stored with the application.
            Assert.DoesNotContain(details.ReportRoot.GetDescendantReports(), r => storage.IsDetailAvailable(new ID(r.BasicID, ObjectType.ReportDetails)));

            // A report from its tile, and a folder from the report view.
            apps.ItemClickedCommand.Execute(sales);
            await Until(() => dashboards.DashboardViewModels.Count > 1, "the report tiles");
            var tiles = dashboards.DashboardViewModels.OfType<ReportDashboardViewModel>().First();
            var report = tiles.Reports[0];
            // Downloading a single report from its tile also stores its application's details,
            // which is checked two lines below.
            await Menu(app, () => tiles.ReportLongClickedCommand.Execute(report), download, download, export, print);
            await Until(() => report.Availibility == Availibility.Local, "the report to be stored");
            Assert.True(Stored(storage, report));
            Assert.True(storage.IsDetailAvailable(new ID(sales.BasicID, ObjectType.ApplicationDetails)));
            tiles.ReportClickedCommand.Execute(report);
            var view = await Shown<ApplicationViewModel>(app);
            // The report stored above lies outside this folder, so the folder is not yet stored.
            var folder = view.Folders.Select(f => f.Folder).First(f => f.Title == "Regions");
            Assert.False(Stored(storage, folder));
            // As in the Export test, the message stands for the long press on a folder in the
            // report view.
            await Menu(app, () => Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new OpenContextMenuMessage(this, ObjectType.Folder, folder.BasicID.AsNumber(), 0)),
                download, download, export, print);
            await Until(() => folder.Availibility == Availibility.Local, "the folder to be stored");
            Assert.True(Stored(storage, folder));
        }

        [Fact]
        public async Task OfflineMode()
        {
            // At 3000 ms per computation, the Marketing download is still running when the mode is
            // switched.
            using var server = await TestServer.Start("--compute-ms", "3000");
            var (app, dashboards, apps) = await Start(server);
            var storage = Mvx.IoCProvider.Resolve<ILocalStorage>();
            var dataService = Mvx.IoCProvider.Resolve<DataService>();
            // The application is looked up again on each call, and the lookup yields null while
            // the list is still missing. This lets waits go on across the reloads when the mode
            // changes.
            ApplicationExt App(string title) => apps.Items?.Select(i => i.Application).FirstOrDefault(a => a.Title == title);
            apps.ItemLongClickedCommand.Execute(App("Sales Dashboard"));
            await Choose(app, ContextMenuActionType.Download);
            await Until(() => App("Sales Dashboard")?.Availibility == Availibility.Local, "the application to be stored");

            // Going offline while a download runs asks whether to cancel it.
            apps.ItemLongClickedCommand.Execute(App("Marketing"));
            await Choose(app, ContextMenuActionType.Download);
            // The dashboards' Right1 button opens the mode screen.
            dashboards.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute(null);
            (await Shown<ChangeModeViewModel>(app)).ChangeModeCommand.Execute(null);
            // Confirming the question cancels the running download, so the wait below can see
            // DownloadCount at zero.
            await Confirm(app);
            await Until(() => dataService.IsOffline && storage.DownloadCount == 0, "offline mode");
            // With the server gone, whatever opens from here on must come from local storage.
            server.Dispose();

            // From local storage: only the stored application opens, and its menu offers no export.
            await Until(() => App("Sales Dashboard")?.DetailsAvailable == true && App("Marketing")?.DetailsAvailable == false, "the stored applications");
            apps.ItemLongClickedCommand.Execute(App("Sales Dashboard"));
            var menu = await app.WaitFor<ContextMenuViewModel>();
            // Offline, a stored application's menu offers only RemoveLocally: no update and no
            // export or print.
            Assert.Equal(new[] { ContextMenuActionType.RemoveLocally }, menu.Items.OfType<ContextActionItem>().Select(i => i.AlertCommand.ActionType));
            menu.CloseCommand.Execute(null);
            apps.ItemClickedCommand.Execute(App("Sales Dashboard"));
            await Until(() => dashboards.DashboardViewModels.Count > 1, "the report tiles");
            var tiles = dashboards.DashboardViewModels.OfType<ReportDashboardViewModel>().First();
            tiles.ReportClickedCommand.Execute(tiles.Reports[0]);
            var view = await Shown<ApplicationViewModel>(app);
            // The report page shown is the one stored earlier, recognised by a marker in its HTML.
            await Until(() => view.CurrentReport?.HtmlText?.Contains("MobileAppConnector") == true, "the stored report page");

            // Back online where the server is again: the application view closes and the applications reload.
            using var again = await TestServer.Start("--port", server.Port.ToString());
            // In the application view, the mode screen is opened with the toolbar's Right2 button.
            view.ToolbarViewModel.Right2ToolbarButtonClickedCommand.Execute(null);
            (await Shown<ChangeModeViewModel>(app)).ChangeModeCommand.Execute(null);
            // The new process on the same port logs only its own requests, so a successful
            // GetApplications there proves the reload reached the server again.
            await Until(() => dataService.IsOnline && again.Requests.Any(r => r.Contains("/GetApplications") && r.EndsWith("200")), "the applications from the server");
            await Until(() => apps.Items?.Count == 3 && App("Marketing").DetailsAvailable, "the applications online");
            // Going online closed the application view.
            Assert.DoesNotContain(app.Screens, s => s.ViewModel == view);

            // Offline again: the closed application view no longer follows the mode.
            dashboards.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute(null);
            (await Shown<ChangeModeViewModel>(app)).ChangeModeCommand.Execute(null);
            await Until(() => dataService.IsOffline && dashboards.ToolbarViewModel.DataServiceMode == DataServiceMode.Offline, "offline mode again");
            // The closed view's toolbar stays Online while the dashboards switch, showing that it
            // no longer receives the mode change.
            Assert.Equal(DataServiceMode.Online, view.ToolbarViewModel.DataServiceMode);
        }

        [Fact]
        public async Task RefreshOffline_AndOnlineWhileTheServerIsAway()
        {
            // A short computation keeps the loading of the report tiles quick.
            using var server = await TestServer.Start("--compute-ms", "100");
            var (app, dashboards, apps) = await Start(server);
            var dataService = Mvx.IoCProvider.Resolve<DataService>();
            apps.ItemClickedCommand.Execute(apps.Items.Select(i => i.Application).First(a => a.Title == "Sales Dashboard"));
            // Page 1 holds the report tiles, and ActivityIndicator must be off so that loading is
            // finished.
            await Until(() => dashboards.DashboardViewModels.Count > 1 && dashboards.CurrentPage == 1 && !dashboards.ActivityIndicator, "the report tiles");

            // Offline, the tiles of an application that is not stored go, also when refreshed.
            dashboards.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute(null);
            (await Shown<ChangeModeViewModel>(app)).ChangeModeCommand.Execute(null);
            // Offline, only the applications page is left, because Sales Dashboard was never
            // stored.
            await Until(() => dataService.IsOffline && dashboards.DashboardViewModels.Count == 1, "offline mode");
            // The left toolbar button refreshes the dashboards, and the refresh must not bring the
            // tiles back or leave the indicator on.
            dashboards.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute(null);
            await Until(() => !dashboards.ActivityIndicator && dashboards.DashboardViewModels.Count == 1, "the refresh offline");

            // Online while the server is away: the application's details cannot be had; the error is shown and the
            // dashboards are not left busy, also after a refresh.
            server.Dispose();
            // The server has been disposed, so switching online fails when it fetches the
            // application's details.
            dashboards.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute(null);
            (await Shown<ChangeModeViewModel>(app)).ChangeModeCommand.Execute(null);
            // The error appears on the applications page, and the dashboards must not stay busy.
            await Until(() => dataService.IsOnline && apps.ErrorViewModel?.ErrorVisible == true && !dashboards.ActivityIndicator, "the error online");
            dashboards.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute(null);
            // After the refresh, the error moves to the dashboards themselves, titled as an
            // unreachable server.
            await Until(() => dashboards.ErrorViewModel?.ErrorVisible == true && !dashboards.ActivityIndicator, "the error after the refresh");
            Assert.Equal(Strings.NotReachedTitle, dashboards.ErrorViewModel.Title);
        }

        [Fact]
        public async Task SingleSignOn()
        {
            // --sso makes the server ask for tokens, and an access token lasting one second lets
            // the test see it expire.
            using var server = await TestServer.Start("--sso", "--token-seconds", "1");
            var app = await JobHost.BootFresh(new HostOptions { LaunchIntent = SettingsFile(server, "SingleSignOn") });
            var dashboards = await app.WaitFor<DashboardsViewModel>();

            // The sign-in page opens in the browser; after the sign-in the browser hands the redirect to the app.
            await Until(() => MvxWebBrowserTask.LastUrl?.StartsWith(server.Url + "sso/authorize") == true, "the sign-in page");
            // With automatic redirects off, the Location header of the sign-in answer is read
            // instead of followed; it is the redirect the browser would hand to the app.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var redirect = (await browser.GetAsync(MvxWebBrowserTask.LastUrl)).Headers.Location;
            // The redirect goes to the activity whose manifest entry takes that URI's scheme, in a
            // VIEW intent, as the browser would start it.
            app.Presenter.StartActivity(ActivityFor(redirect), intent: new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(redirect.ToString())));
            await Applications(dashboards);
            var settings = Mvx.IoCProvider.Resolve<ICoreSettingsService>();
            Assert.Equal(AuthenticationMode.SingleSignOn, settings.GetSelected().AuthenticationMode);
            // After the sign-in, the selected settings hold both an access token and a refresh
            // token.
            var (access, refresh) = (settings.GetSelected().AccessToken, settings.GetSelected().RefreshToken);
            Assert.False(string.IsNullOrEmpty(access) || string.IsNullOrEmpty(refresh));

            // Once the access token has expired, a refresh of the applications gets a new one with the refresh token.
            await Task.Delay(1500);
            // Successful application loads are counted before the refresh, so the wait below needs
            // a new one.
            var loads = server.Requests.Count(r => r.Contains("/GetApplications") && r.EndsWith("200"));
            dashboards.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute(null);
            await Until(() => server.Requests.Count(r => r.Contains("/GetApplications") && r.EndsWith("200")) > loads, "the applications with a new token");
            // The refresh replaced both tokens.
            Assert.NotEqual(access, settings.GetSelected().AccessToken);
            Assert.NotEqual(refresh, settings.GetSelected().RefreshToken);
            // Only one sign-in request was made, so the expired token was renewed without opening
            // the sign-in page again.
            Assert.Single(server.Requests, r => r.Contains("/sso/authorize"));
        }
    }
}
