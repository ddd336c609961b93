/*
 * Drives the app end to end against a local test server, which TestServer starts with options such
 * as a compute delay, replacement sample data, a fixed port or an idle limit. Each test boots a
 * fresh app through Start and waits until the application list holds three entries. Helpers then
 * open an application, a tile or the report tree by executing the same commands a tap would.
 * Results are read from view-model properties, from the HTML handed to web views, and from the
 * server's request log. Several tests count that log before and after an action to prove a new
 * fetch happened. Dialogs are answered with PerformClick(-1), Android's positive button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using AndroidX.RecyclerView.Widget;
using DeltaMaster.Android.UI.Common;
using DeltaMaster.Android.Views.Dashboard;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportTree;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using Host;
using MvvmCross.Platforms.Android.Views.Fragments;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Xunit;
using static Tests.Jobs.JobHost;
using R = DeltaMaster.Android.Resource;
using WebView = Android.Webkit.WebView;

namespace Tests.Jobs
{
    /// <summary>
    /// Issue 9, jobs 1-4 and 7, against the server stand-in, as a user drives the screens the presenter shows.
    /// </summary>
    public class DashboardJobsTests
    {
        [Fact]
        public async Task OpenApplication_ShowsFolderPagesOfTiles_OrItsStartReport_WithConfidentialityNotice()
        {
            // The sample is copied to a temp file with confidentiality raised from 1 to 2, so
            // opening the application brings up the notice. The process id keeps the file name
            // distinct per process.
            var sample = Path.Combine(Path.GetTempPath(), $"dm-sample-confidential-{Environment.ProcessId}.json");
            File.WriteAllText(sample, File.ReadAllText(TestServer.Sample).Replace("\"confidentiality\": 1", "\"confidentiality\": 2"));
            using var server = await TestServer.Start("--compute-ms", "100", "--data", sample);
            var (app, dash) = await Start(server);
            // The task is kept rather than awaited. Its wait for the pages can only end after the
            // notice is confirmed, so awaiting it here would never reach the click below.
            var opening = OpenApplication(dash, "Sales Dashboard");
            var notice = await Dialog(app); // confidentiality level 2 in this sample
            Assert.Equal((Strings.Confidentiality, Strings.ConfidentialityMessage), (notice.Title, notice.Message));
            // While the notice is open only the application list page exists, so the count stays
            // at one.
            Assert.Single(dash.DashboardViewModels); // no tiles before the notice is confirmed
            notice.PerformClick(-1);
            await opening;

            // Page 0 is the application list. The folder pages follow it in the server's folder
            // order.
            var pages = dash.DashboardViewModels.OfType<ReportDashboardViewModel>().ToList();
            Assert.Equal(new[] { "Overview", "Regions" }, pages.Select(p => p.Folder.Title));
            Assert.Equal(new[] { "Revenue 2024", "Orders 2024" }, pages[0].Reports.Select(r => r.Title));
            Assert.Equal(new[] { "Orders 2024", "Revenue by region 2024" }, pages[1].Reports.Select(r => r.Title));
            // Every tile carries the time filter in its KPI filter text, so a single check across
            // all pages covers them.
            Assert.All(pages.SelectMany(p => p.Reports), r => Assert.Contains("Time 2024", r.KPIFilter));
            Assert.Equal(1, pages[0].Reports[0].IndicatorValueClass.ValueClass);
            // Index 0 is the application list, so 1 is the first folder page. That page is the
            // start folder in this sample.
            Assert.Equal(1, dash.CurrentPage); // the start folder's page

            // On a tablet a folder page shows its tiles in columns, one in a window narrower than a column.
            var resources = Application.Context.Resources;
            // A smallest width of 600 dp makes the resources report a tablet. A window half a
            // column wide must then still yield one span, not zero.
            resources.Configuration.SmallestScreenWidthDp = 600;
            resources.DisplayMetrics.WidthPixels = resources.GetDimensionPixelSize(R.Dimension.report_column_width) / 2;
            try
            {
                // PageFragment inflates the view without attaching it to a pager, so no layout
                // pass runs and no tile view exists at position 0.
                var (folderPage, tiles) = PageFragment<ReportDashboardFragment>(app, pages[0], R.Id.report_dashboard_recyclerview);
                Assert.Equal(1, ((GridLayoutManager)tiles.GetLayoutManager()).SpanCount);
                Assert.Null(folderPage.GetClickedView(0)); // no tile is laid out here
            }
            finally
            {
                // The finally block restores phone values on the shared application resources, so
                // later steps and tests do not inherit the tablet setup.
                resources.Configuration.SmallestScreenWidthDp = 360;
                resources.DisplayMetrics.WidthPixels = 0;
            }

            // Opened again, it is read afresh from the server (and noticed again).
            dash.PageChangedCommand.Execute(0);
            // The count is taken before reopening, so the wait below proves exactly one new
            // details request.
            var details = server.Requests.Count(r => r.Contains("/GetApplicationDetails?"));
            opening = OpenApplication(dash, "Sales Dashboard");
            (await Dialog(app)).PerformClick(-1);
            await opening;
            await Until(() => server.Requests.Count(r => r.Contains("/GetApplicationDetails?")) == details + 1, "the details fetched again");

            // Marketing has no tiles: it opens at its start report.
            dash.PageChangedCommand.Execute(0);
            // pages: false because Marketing has no folder pages to wait for. The test waits for
            // the application screen instead.
            await OpenApplication(dash, "Marketing", pages: false);
            var application = await app.WaitFor<ApplicationViewModel>();
            await Until(() => Page(application.CurrentReport)?.Contains("Online 2024") == true, "the start report's page");
        }

        [Fact]
        public async Task FilterFolderPage_TilesFollowTheSelection()
        {
            using var server = await TestServer.Start("--compute-ms", "100");
            var (app, dash) = await Start(server);
            await OpenApplication(dash, "Sales Dashboard");
            // Stores the first tile's indicator class so the wait below can require that value to
            // change once the filter applies.
            var before = ((ReportDashboardViewModel)dash.DashboardViewModels[1]).Reports[0].IndicatorValueClass.ValueClass;

            // Tapping the toolbar title opens the folder's view of selections.
            dash.ToolbarViewModel.TitleClickedCommand.Execute();
            var view = await app.WaitFor<ReportDashboardViewViewModel>();
            await Until(() => view.Items?.OfType<ViewSelectionItem>().Any() == true, "the folder's view");
            // Searches inside the Calendar hierarchy's selection item. The submitted text below is
            // the member to find.
            view.SearchClickedCommand.Execute(view.Items.OfType<ViewSelectionItem>().Single(i => i.ElementSelection.Hierarchy.Name == "Calendar"));
            view.SearchSubmitClickedCommand.Execute("2023");
            await Until(() => view.Items.OfType<ViewSearchResultItem>().Any(), "search results");
            // Marking the result selected and closing the view applies the new time selection to
            // the folder.
            view.Items.OfType<ViewSearchResultItem>().Single(i => i.SelectableElement.Element.DisplayName == "2023").IsSelected = true;
            view.CloseClickedCommand.Execute(null);

            // Each tile becomes "title (filter) class", so one string test covers title, filter
            // and indicator value together.
            string[] Tiles() => ((ReportDashboardViewModel)dash.DashboardViewModels[1]).Reports.Select(r => $"{r.Title} ({r.KPIFilter}) {r.IndicatorValueClass.ValueClass}").ToArray();
            // Every tile must name only the new year, and the first tile's string must not end in
            // the old class. For example, with before = 1 a tile ending in " 1" keeps the test
            // waiting.
            await Until(() => Tiles().All(t => t.Contains("2023") && !t.Contains("2024")) && !Tiles()[0].EndsWith(" " + before), "the filtered tiles");
            Assert.Equal(new[] { "Revenue 2023", "Orders 2023" }, ((ReportDashboardViewModel)dash.DashboardViewModels[1]).Reports.Select(r => r.Title));
            // The toolbar title shows the applied time selection first.
            Assert.StartsWith("Time 2023", dash.ToolbarViewModel.Title);
            await Until(() => server.Requests.Any(r => r.Contains("/SetSelectionForFolder?")), "the selection sent");
        }

        [Fact]
        public async Task ReadReport_PageLoadsIntoWebView_AfterThePreview_AndPages()
        {
            using var server = await TestServer.Start("--compute-ms", "100");
            var (app, dash) = await Start(server);
            await OpenApplication(dash, "Sales Dashboard");
            var page = (ReportDashboardViewModel)dash.DashboardViewModels[1];

            // OpenTile returns only once the tapped report is current and its web view has been
            // given a page.
            var application = await OpenTile(app, page, "Orders 2024");
            var orders = application.CurrentReport;
            // Page reads the HTML string handed to the web view, so the report title must appear
            // in it.
            await Until(() => orders.WebViewVisible && Page(orders)?.Contains("Orders 2024") == true, "the report's page");
            Assert.False(orders.PreviewVisible);
            // The page is loaded with this base URL on the Android WebView.
            Assert.Equal("http://web-to-app-connector", ((WebView)orders.WebView).BaseUrl);

            // Paging back: the page left shows its preview; the new one shows its preview until its page is loaded.
            var revenue = application.Items[0];
            // Collects the visibility changes of the revenue report in the order they are raised.
            var shown = new List<string>();
            revenue.PropertyChanged += (_, e) =>
            {
                // Only the two visibility properties are logged, each with its new value and
                // whether a page had been given at that moment.
                if (e.PropertyName is nameof(revenue.PreviewVisible) or nameof(revenue.WebViewVisible))
                    shown.Add($"{e.PropertyName}={(e.PropertyName == nameof(revenue.PreviewVisible) ? revenue.PreviewVisible : revenue.WebViewVisible)}, page={Page(revenue) != null}");
            };
            application.ItemPageChangedCommand.Execute(revenue);
            await Until(() => revenue.WebViewVisible && Page(revenue)?.Contains("Revenue 2024") == true, "the previous report's page");
            Assert.True(orders.PreviewVisible);
            // The expected order is: preview shown, web view hidden with no page yet, web view
            // shown once the page is present, preview hidden. Take(4) ignores any later changes.
            Assert.Equal(new[] { "PreviewVisible=True, page=False", "WebViewVisible=False, page=False", "WebViewVisible=True, page=True", "PreviewVisible=False, page=True" }, shown.Take(4));
            // The server log must show the session page requested for report id 1.
            await Until(() => server.Requests.Any(r => r.Contains("/Session.aspx?") && r.Contains("report=1&")), "the page requested");
        }

        [Fact]
        public async Task ReportTree_OpensReportsAndFolders_ThenBackToDashboards()
        {
            // The idle limit of 6 seconds is below the 7-second delay later in this test, which is
            // what ends the session.
            using var server = await TestServer.Start("--compute-ms", "100", "--idle-seconds", "6");
            var (app, dash) = await Start(server);
            await OpenApplication(dash, "Sales Dashboard");
            var application = await OpenTile(app, (ReportDashboardViewModel)dash.DashboardViewModels[1], "Revenue 2024");

            var tree = await OpenTree(app, application);
            // The tree starts with the current report's folder expanded and Regions still
            // collapsed.
            Assert.Equal(new[] { "Overview", "Revenue 2024", "Orders 2024", "Regions" }, tree.Items.Select(Title));
            // Clicking a folder item expands it in place, adding its two children after it.
            tree.ItemClickedCommand.Execute(tree.Items.Single(i => Title(i) == "Regions"));
            Assert.Equal(new[] { "Overview", "Revenue 2024", "Orders 2024", "Regions", "Revenue by region 2024", "Details" }, tree.Items.Select(Title));
            tree.ItemClickedCommand.Execute(tree.Items.Single(i => Title(i) == "Revenue by region 2024"));
            await Until(() => Page(application.CurrentReport)?.Contains("Revenue by region 2024") == true, "the chosen report's page");

            tree = await OpenTree(app, application);
            // FolderSelectedCommand opens the folder itself on the application screen, rather than
            // expanding it.
            tree.FolderSelectedCommand.Execute(tree.Items.Single(i => Title(i) == "Regions"));
            await Until(() => application.IsFolderSelected && application.CurrentView != null, "the folder");
            Assert.Equal("Regions", application.SelectedFolder.Folder.Title);

            application.NavigationbarViewModel.NavigateBackClickedCommand.Execute();
            // Back from the application screen returns to the same dashboards instance.
            await Until(() => app.TopViewModel == dash, "the dashboards");

            // Marketing, left on a folder, opens there again by back, with no report made current.
            dash.PageChangedCommand.Execute(0);
            await OpenApplication(dash, "Marketing", pages: false);
            application = await app.WaitFor<ApplicationViewModel>();
            await Until(() => Page(application.CurrentReport) != null, "the start report's page");
            tree = await OpenTree(app, application);
            tree.FolderSelectedCommand.Execute(tree.Items.Single(i => Title(i) == "Channels"));
            await Until(() => application.IsFolderSelected && application.CurrentView != null, "the folder");
            application.NavigationbarViewModel.NavigateBackClickedCommand.Execute();
            await Until(() => app.TopViewModel == dash && !dash.ActivityIndicator, "the dashboards");
            // Back from the dashboards returns to the application last left, which reopens at its
            // folder.
            dash.NavigationbarViewModel.NavigateBackClickedCommand.Execute();
            await Until(() => app.TopViewModel is ApplicationViewModel { IsFolderSelected: true, CurrentView: not null }, "the folder again");
            application = (ApplicationViewModel)app.TopViewModel;
            // Left on a folder, the reopened application has no current report.
            Assert.Null(application.CurrentReport);

            // The session ends there: the folder's view is fetched again in a new session.
            await Task.Delay(TimeSpan.FromSeconds(7));
            // Only requests logged after this index count, so FindIndex below starts searching
            // from it.
            var before = server.Requests.Length;
            application.ToolbarViewModel.TitleClickedCommand.Execute();
            (await Dialog(app)).PerformClick(-1);
            // The pattern binds the index of the new OpenSession post and requires it to be found.
            // The folder view, with status 200, and the indicator update must both be logged after
            // that index.
            await Until(() => Array.FindIndex(server.Requests, before, r => r.StartsWith("POST /Services/MobileService.asmx/OpenSession")) is var reopened and >= 0
                && server.Requests.Skip(reopened).Any(r => r.Contains("/GetFolderView?") && r.EndsWith("-> 200"))
                && server.Requests.Skip(reopened).Any(r => r.Contains("/GetReportIndicatorsUpdate?")), "the folder in the new session");

            // Opened again once its cached details are gone, the server fails them: that is shown, and nothing stays busy.
            application.NavigationbarViewModel.NavigateBackClickedCommand.Execute();
            await Until(() => app.TopViewModel == dash, "the dashboards");
            // Clearing the memory cache forces the application details to be fetched from the
            // server on the next open.
            MvvmCross.Mvx.IoCProvider.Resolve<Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService>().MemoryCache.Clear();
            ((Pelmerel.Mobile.DeltaMaster.Core.DataService.WebServiceBase)MvvmCross.Mvx.IoCProvider.Resolve<Pelmerel.Mobile.DeltaMaster.Core.DataService.IWebService>()).ThrowServerTestExceptionOnNextCall(7);
            dash.NavigationbarViewModel.NavigateBackClickedCommand.Execute();
            var failure = await Dialog(app);
            Assert.Equal(("Test exception", "Error 7 requested by force-exc."), (failure.Title, failure.Message));
            failure.PerformClick(-1);
            // A new ApplicationViewModel, not the one left, must be on top with its activity
            // indicator off. This shows that nothing stays busy after the failure.
            await Until(() => app.TopViewModel is ApplicationViewModel { ActivityIndicator: false } shown && shown != application, "the application screen");
        }

        [Fact]
        public async Task Refresh_ReloadsDashboardAndReport()
        {
            using var server = await TestServer.Start("--compute-ms", "100");
            var (app, dash) = await Start(server);
            await OpenApplication(dash, "Sales Dashboard");
            var page = (ReportDashboardViewModel)dash.DashboardViewModels[1];
            // Counts logged requests containing the path. Taking the count before and after an
            // action shows whether a new call was made.
            int Calls(string path) => server.Requests.Count(r => r.Contains(path));

            // The application page, made by the pager while its list is empty (as after new settings), sets
            // its list up when the applications are back, once; a page whose view is gone does not.
            var appsPage = (ApplicationDashboardViewModel)dash.DashboardViewModels[0];
            // Empties the application list, so the pages made next see an empty list, as after new
            // settings.
            appsPage.ClearApplications();
            var (gone, goneList) = PageFragment<ApplicationDashboardFragment>(app, appsPage, R.Id.rv_applications);
            // This fragment's view is destroyed before the applications return, so its list must
            // stay without an adapter.
            gone.OnDestroyView();
            gone.OnDestroy();
            var (shown, list) = PageFragment<ApplicationDashboardFragment>(app, appsPage, R.Id.rv_applications);

            var applications = Calls("/GetApplications");
            // The left toolbar button refreshes the dashboards.
            dash.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            // Requires a new applications request, three pages, and a new folder page instance in
            // place of the old one.
            await Until(() => Calls("/GetApplications") > applications && dash.DashboardViewModels.Count == 3 && dash.DashboardViewModels[1] != page, "the refreshed dashboard");
            Assert.Equal(3, ((ApplicationDashboardViewModel)dash.DashboardViewModels[0]).Items.Count);
            var adapter = list.GetAdapter();
            Assert.NotNull(adapter);
            Assert.Null(goneList.GetAdapter());
            Assert.Null(shown.GetClickedView(0)); // no application is laid out here
            // A second refresh must not replace the adapter set up after the first, as the Same
            // check below shows.
            dash.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            await Until(() => Calls("/GetApplications") > applications + 1 && dash.DashboardViewModels.Count == 3 && !dash.ActivityIndicator, "the dashboard refreshed again");
            Assert.Same(adapter, list.GetAdapter());

            var application = await OpenTile(app, (ReportDashboardViewModel)dash.DashboardViewModels[1], "Revenue 2024");
            var report = application.CurrentReport;
            await Until(() => Page(report) != null, "the report's page");
            // Takes the current HTML instance and the session page count before the reload.
            var (html, pages) = (Page(report), Calls("/Session.aspx"));
            // The first right toolbar button on the application screen reloads the report.
            application.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute();
            // ReferenceEquals requires a newly given page string, even if its text is unchanged.
            await Until(() => Calls("/Session.aspx") > pages && !ReferenceEquals(Page(report), html), "the reloaded report");
            Assert.Contains("Revenue 2024", Page(report));
            // NotEqual(true, ...) passes both when there is no error view model and when its error
            // is hidden.
            Assert.NotEqual(true, report.ErrorViewModel?.ErrorVisible);
        }

        [Fact]
        public async Task Refresh_AfterTheSessionEnded_ShowsWhyTheLastApplicationCannotBeSelected()
        {
            using var server = await TestServer.Start("--compute-ms", "100");
            var (app, dash) = await Start(server);
            await OpenApplication(dash, "Sales Dashboard");
            var apps = (ApplicationDashboardViewModel)dash.DashboardViewModels[0];

            // The server starts again (the session has ended) and has published the application under another id.
            server.Dispose();
            var sample = Path.Combine(Path.GetTempPath(), $"dm-sample-moved-{Environment.ProcessId}.json");
            // The sample publishes the same application under id 4 instead of 1.
            File.WriteAllText(sample, File.ReadAllText(TestServer.Sample).Replace("\"id\": 1, \"title\": \"Sales Dashboard\"", "\"id\": 4, \"title\": \"Sales Dashboard\""));
            using var again = await TestServer.Start("--compute-ms", "100", "--port", server.Port.ToString(), "--data", sample);
            dash.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            var expired = await Dialog(app);
            Assert.Equal(Strings.SessionExpiredTitle, expired.Title);
            expired.PerformClick(-1);
            // The app tries to select the application by its old id, and the new server answers
            // 500.
            await Until(() => again.Requests.Any(r => r.Contains("/SelectApplication") && r.EndsWith("-> 500")), "the application selected again");
            // The error shown on the application list page must be a different one from the
            // session-expired title.
            await Until(() => apps.ErrorViewModel?.ErrorVisible == true && apps.ErrorViewModel.Title != Strings.SessionExpiredTitle, "the error");
        }

        /// <summary>Starts the app with a .dmsettings file for the server, as the README's start command does,
        /// and waits for the sample's applications.</summary>
        internal static async Task<(HostedApp, DashboardsViewModel)> Start(TestServer server)
        {
            // The launch intent carries the server's settings file, so the app starts configured
            // for this server.
            var app = await JobHost.BootFresh(new HostOptions { LaunchIntent = server.SettingsIntent() });
            var dash = await app.WaitFor<DashboardsViewModel>();
            // The sample has three applications. Waiting for them ensures the first page has
            // loaded.
            await Until(() => Applications(dash)?.Count == 3, "the sample's applications");
            return (app, dash);
        }

        /// <summary>A page's fragment as the dashboards' pager makes it, and the list in its view.</summary>
        static (T, RecyclerView) PageFragment<T>(HostedApp app, DashboardBaseViewModel viewModel, int listId) where T : MvxFragment, new()
        {
            // Builds the fragment directly with the view model and the presenter's activity,
            // without a fragment manager.
            var fragment = new T { ViewModel = viewModel, Activity = (AndroidX.Fragment.App.FragmentActivity)app.Presenter.Activity };
            // With null container and saved state, OnCreateView only inflates the view. The list
            // is then looked up in it by id.
            return (fragment, fragment.OnCreateView(fragment.Activity.LayoutInflater, null, null).FindViewById<RecyclerView>(listId));
        }

        /// <summary>
        /// Gives null when there are no pages yet or the first page is not the application list.
        /// </summary>
        internal static IList<ApplicationAndGroup> Applications(DashboardsViewModel dash) =>
            (dash.DashboardViewModels?.FirstOrDefault() as ApplicationDashboardViewModel)?.Items;

        static async Task OpenApplication(DashboardsViewModel dash, string title, bool pages = true)
        {
            var appDashboard = (ApplicationDashboardViewModel)dash.DashboardViewModels[0];
            // Single throws when no application, or more than one, has the title.
            appDashboard.ItemClickedCommand.Execute(appDashboard.Items.Single(i => i.Application.Title == title).Application);
            if (pages)
                await Until(() => dash.DashboardViewModels.Count > 1 && !dash.ActivityIndicator, title + "'s pages");
        }

        static async Task<ApplicationViewModel> OpenTile(HostedApp app, ReportDashboardViewModel page, string title)
        {
            page.ReportClickedCommand.Execute(page.Reports.Single(r => r.Title == title));
            var application = await app.WaitFor<ApplicationViewModel>();
            // Waits until the tapped report is the current one and its page has been given to the
            // web view.
            await Until(() => application.CurrentReport?.Report.Title == title && Page(application.CurrentReport) != null, title);
            return application;
        }

        static async Task<ReportTreeModel> OpenTree(HostedApp app, ApplicationViewModel application)
        {
            // On the application screen, the left toolbar button opens the report tree.
            application.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            var tree = await app.WaitFor<ReportTreeModel>();
            await Until(() => tree.Items != null, "the report tree");
            return tree;
        }

        static string Title(Pelmerel.Mobile.Commons.Core.DataStructures.TreeItem item) => ((ReportTreeItem)item.ModelObject).Title;

        /// <summary>The page the report's web view was given.</summary>
        static string Page(ReportViewModel report) => (report?.WebView as WebView)?.Data;

        /// <summary>The alert the app shows next (or shows now).</summary>
        internal static async Task<AlertDialog> Dialog(HostedApp app) =>
            (AlertDialog)((DialogFragment)(await app.WaitForScreen(s => s.View is AlertDialogFragment)).View).Dialog;
    }
}
