using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Webkit;
using DeltaMaster.Android.ReportView;
using DeltaMaster.Android.UI.Common;
using DeltaMaster.Android.Widgets;
using DeltaMasterApp.Mvx.Core.Utils;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using Host;
using MvvmCross.Commands;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Xunit;
using static Tests.Jobs.JobHost;
using AlertDialog = Android.App.AlertDialog;
using R = DeltaMaster.Android.Resource;

namespace Tests.Jobs
{
    /// <summary>
    /// Jobs 5, 6 and 8 of a report, against the server stand-in: the user acts through the view
    /// models the presenter shows, and the test plays the report page (the stand-in web view runs no
    /// script) through the web view's recorded scripts and the page's AppConnector.
    /// </summary>
    public class ReportJobsTests
    {

        /// <summary>Starts the app on the server and taps the application's tile; it has no report tiles, so its report opens.</summary>
        static async Task<(HostedApp, ApplicationViewModel)> OpenApplication(TestServer server, string title, Func<HostedApp, Task> tapped = null, HostOptions options = null)
        {
            options ??= new HostOptions();
            options.LaunchIntent = server.SettingsIntent();
            var app = await JobHost.BootFresh(options);
            var apps = (ApplicationDashboardViewModel)(await app.WaitFor<DashboardsViewModel>()).DashboardViewModels[0];
            await Until(() => apps.Items?.Any(i => i.Application.Title == title) == true, "the applications");
            apps.ItemClickedCommand.Execute(apps.Items.First(i => i.Application.Title == title).Application);
            if (tapped != null)
                await tapped(app);
            var report = await app.WaitFor<ApplicationViewModel>();
            await Until(() => report.CurrentReport?.WebView is WebView { Data: not null }, "the report page");
            return (app, report);
        }

        /// <summary>The server's log has a line for a request once it is answered (so shortly after the app has the answer).</summary>
        static Task Requested(TestServer server, Func<string, bool> match, string what, int skip = 0) =>
            Until(() => server.Requests.Skip(skip).Any(match), what);

        static AlertDialog Alert(MvvmCross.Platforms.Android.Presenters.MvxAndroidScreen screen) => (AlertDialog)((AlertDialogFragment)screen.View).Dialog;

        static Task<MvvmCross.Platforms.Android.Presenters.MvxAndroidScreen> AlertShown(HostedApp app) => app.WaitForScreen(s => s.View is AlertDialogFragment);

        /// <summary>
        /// The report page: answers the app's scripts that wait for a result (true, unless told
        /// otherwise) and gives the scripts the app sent since the last call, without the connector's prefix.
        /// </summary>
        sealed class Page
        {
            readonly WebView _web;
            int _seen;

            public Page(ReportViewModel report) : this((WebView)report.WebView) { }

            public Page(WebView web) { _web = web; }

            public AppConnector Connector => (AppConnector)_web.JavascriptInterfaces["AppConnector"];

            public List<string> Scripts(Func<string, string> answer = null)
            {
                var given = new List<string>();
                while (true)
                {
                    string script;
                    IValueCallback callback;
                    lock (_web.Scripts)
                    {
                        if (_seen == _web.Scripts.Count)
                            return given;
                        (script, callback) = (_web.Scripts[_seen], _web.ScriptCallbacks[_seen]);
                        _seen++;
                    }
                    given.Add(script.Replace("javascript:Pelmerel.MobileAppConnector.", ""));
                    callback?.OnReceiveValue(new Java.Lang.String(answer?.Invoke(script) ?? "true"));
                }
            }

            public async Task<string> Next(string start)
            {
                string found = null;
                await Until(() => (found = Scripts().FirstOrDefault(s => s.StartsWith(start))) != null, start);
                return found;
            }
        }

        [Fact]
        public async Task ChangeViewOfReport()
        {
            using var server = await TestServer.Start("--compute-ms", "100");
            var (app, report) = await OpenApplication(server, "Marketing");
            var page = new Page(report.CurrentReport);
            Assert.Equal("Online 2024", report.CurrentReport.Report.Title);
            Assert.Equal("Time 2024, Region All regions", report.ToolbarViewModel.Title);

            // On a phone the title opens every selection of the view, in a list as high as its rows.
            var resources = Android.App.Application.Context.Resources;
            resources.DisplayMetrics.HeightPixels = 1920;
            report.ToolbarViewModel.TitleClickedCommand.Execute(null);
            var view = await app.WaitFor<ViewViewModel>();
            await Until(() => app.Presenter.Activity.FindViewById<Android.Views.View>(R.Id.recyclerView) != null && view.Items != null, "the view's list");
            Assert.InRange(app.Presenter.Activity.FindViewById<Android.Views.View>(R.Id.recyclerView).LayoutParameters.Height,
                view.Items.Count * resources.GetDimensionPixelSize(R.Dimension.view_item_height), 1920);
            ViewSelectionItem Selection(string header) => view.Items.OfType<ViewSelectionItem>().First(i => i.ElementSelection.Header == header);
            ViewElementItem Element(string name) => view.Items.OfType<ViewElementItem>().FirstOrDefault(i => i.SelectableElement.Element.DisplayName == name);
            view.ItemClickedCommand.Execute(Selection("Time"));
            view.ItemClickedCommand.Execute(Element("2024"));
            // Months come only when their quarter is opened.
            Assert.Null(Element("Feb 2024"));
            view.ItemClickedCommand.Execute(Element("Q1 2024"));
            await Until(() => Element("Feb 2024") != null, "the months of Q1 2024");
            await Requested(server, r => r.Contains("GetChildElements") && r.Contains("parentElementID=2024-Q1"), "the months asked for");
            Element("Feb 2024").IsSelected = true;
            Assert.Equal("Feb 2024", Selection("Time").ElementSelection.CurrentElementDisplay);
            // The hierarchy picker, left by back, leaves nothing behind when the screen closes.
            view.HierarchyClickedCommand.Execute(Selection("Time"));
            view.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute(null);
            Assert.False(view.HierarchyVisible);

            // A region with its own area is refused with its message, and the view stays open.
            view.ItemClickedCommand.Execute(Selection("Region"));
            Element("North").AddOrRemoveSelection();
            view.CloseClickedCommand.Execute(null);
            var refusal = Alert(await AlertShown(app));
            Assert.Equal(Strings.AncestorAndDescendantSelectedTitle, refusal.Title);
            Assert.StartsWith(Strings.AncestorAndDescendantSelectedMessage, refusal.Message);
            Assert.Contains("Sales regions", refusal.Message);
            refusal.PerformClick(-1);
            Assert.Same(view, app.TopViewModel);
            Element("All regions").AddOrRemoveSelection();
            Element("South").AddOrRemoveSelection();
            view.CloseClickedCommand.Execute(null);
            await Until(() => report.ToolbarViewModel.Title == "Time Feb 2024, Region North, South", "the view applied");
            Assert.Contains("viewChanged();", await page.Next("viewChanged"));

            // Another hierarchy of Time, and a region found by searching.
            report.ToolbarViewModel.TitleClickedCommand.Execute(null);
            await Until(() => app.TopViewModel is ViewViewModel shown && shown != view, "the view");
            view = (ViewViewModel)app.TopViewModel;
            view.HierarchyClickedCommand.Execute(Selection("Time"));
            view.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute(null);
            view.HierarchyClickedCommand.Execute(Selection("Time"));
            Assert.Equal(new[] { "Calendar", "Fiscal year" }, view.HierarchyViewModel.Items.Select(h => h.Hierarchy.Name));
            var hierarchies = server.Requests.Length;
            view.HierarchyViewModel.ItemClickedCommand.Execute(view.HierarchyViewModel.Items[1]);
            await Until(() => !view.HierarchyVisible, "the hierarchy switch");
            Assert.Equal("FY 2023/24", Selection("Time").ElementSelection.CurrentElementDisplay);
            view.SearchClickedCommand.Execute(Selection("Region"));
            // A search the server fails asks for a new search.
            ((WebServiceBase)MvvmCross.Mvx.IoCProvider.Resolve<IWebService>()).ThrowServerTestExceptionOnNextCall(7);
            view.SearchSubmitClickedCommand.Execute("ital");
            await Until(() => view.Items.OfType<ViewSearchProxyItem>().SingleOrDefault() is { HintVisible: true, ActivityIndicatorVisible: false } proxy && proxy.Hint == Strings.StartSearchingHint, "the failed search");
            Assert.Contains(server.Requests, r => r.Contains("/FindElements?") && r.Contains("force-exc=7"));
            view.SearchSubmitClickedCommand.Execute("ital");
            await Until(() => view.Items.OfType<ViewSearchResultItem>().Any(), "the search results");
            Assert.Equal("Italy", view.Items.OfType<ViewSearchResultItem>().Single().SelectableElement.Element.DisplayName);
            // The hierarchy pick was handled once, though the picker was opened twice here and once on the screen before.
            Assert.Single(server.Requests.Skip(hierarchies), r => r.Contains("/GetHierarchy?"));
            view.Items.OfType<ViewSearchResultItem>().Single().IsSelected = true;
            view.SearchCancelClickedCommand.Execute(null);
            view.CloseClickedCommand.Execute(null);
            await Until(() => report.ToolbarViewModel.Title == "Time FY 2023/24, Region Italy", "the second view applied");

            // Next and previous element are offered on a tablet, for one selection of the view bar.
            var configuration = Android.App.Application.Context.Resources.Configuration;
            configuration.SmallestScreenWidthDp = 600;
            try
            {
                report.ToolbarViewModel.TitleClickedCommand.Execute(null);
                await Until(() => report.Selections != null, "the view bar");

                // The view bar as its layout binds it: a view for each selection, also after none and
                // after more, and a tap on one goes to its selection.
                var bar = app.Presenter.Activity.FindViewById<HorizontalListView>(R.Id.viewbar);
                var tapped = new List<ElementSelection>();
                bar.ItemClick = new MvxCommand<ElementSelection>(tapped.Add);
                foreach (var shown in new[] { new ObservableCollection<ElementSelection>(), report.Selections, new ObservableCollection<ElementSelection>(report.Selections.Skip(1)) })
                {
                    bar.Selections = shown;
                    tapped.Clear();
                    for (var i = 0; bar.FindViewForLayoutPosition(i) != null; i++)
                        bar.FindViewForLayoutPosition(i).PerformClick();
                    Assert.Equal(shown, tapped);
                }
                foreach (var (button, expected) in new[] { (ReportViewButton.Next, "FY 2024/25"), (ReportViewButton.Prev, "FY 2023/24") })
                {
                    report.SelectionClickedCommand.Execute(report.Selections[0]);
                    await Until(() => app.TopViewModel is ViewViewModel shown && shown != view, "the selection's view");
                    view = (ViewViewModel)app.TopViewModel;
                    Assert.Equal("Fiscal year", view.ToolbarViewModel.Title);
                    Assert.Contains(button, view.ToolbarViewModel.ViewButtons);
                    (button == ReportViewButton.Next ? view.ToolbarViewModel.Right2ToolbarButtonClickedCommand : view.ToolbarViewModel.Right1ToolbarButtonClickedCommand).Execute(null);
                    await Until(() => report.ToolbarViewModel.Title == $"Time {expected}, Region Italy", expected);
                }
            }
            finally
            {
                configuration.SmallestScreenWidthDp = 360;
                resources.DisplayMetrics.HeightPixels = 0;
            }
        }

        [Fact]
        public async Task ActInsideReport()
        {
            using var server = await TestServer.Start("--compute-ms", "100");
            var (app, report) = await OpenApplication(server, "Marketing");
            var page = new Page(report.CurrentReport);
            var bar = report.NavigationbarViewModel;

            // The page reports itself ready, able to zoom, navigate and show itself whole.
            Assert.Equal(new[] { "isReportInitialized();", "enableInteractions();", "canNavigate();", "canZoomSemantically();", "get_fullReportSupported();" }, page.Scripts());
            Assert.True(bar.ZoomEnabled && bar.NavigateEnabled && report.CurrentReport.FullReportSupported == true);

            // Zoom and pivot navigation show the report scrolled, in detail.
            bar.ZoomClickedCommand.Execute(null);
            bar.ZoomPlusClickedCommand.Execute(null);
            bar.ZoomMinusClickedCommand.Execute(null);
            Assert.Equal(new[] { "showScrolledReport();", "setSemanticZoomActive(true);", "semanticallyZoomIn();", "semanticallyZoomOut();" }, page.Scripts());
            Assert.Equal(ReportScaling.Detail, report.CurrentReport.Scaling);
            bar.NavigateClickedCommand.Execute(null);
            bar.NavigateInClickedCommand.Execute(null);
            page.Connector.SetNavAutoButtonChecked(true);
            bar.NavigateOutClickedCommand.Execute(null);
            Assert.Equal(new[] { "setPivotNavigationActive(true);", "navigateIn(false);", "navigateOut(true);" }, page.Scripts());

            // The page asks to be shown whole.
            page.Connector.FullReportRequested();
            Assert.Equal(new[] { "showFullReport();" }, page.Scripts());
            Assert.Equal(ReportScaling.Overview, report.CurrentReport.Scaling);

            // The page's own requests go to the server in the app's session, and their answers back to the page.
            page.Connector.InvokeScriptService("req1", "Services/DeltaMaster.asmx", "GetReportData", "{\"applicationID\":2,\"reportID\":2,\"depth\":1}");
            var answer = await page.Next("setProxiedWebRequestResponse(\"req1\"");
            Assert.StartsWith("setProxiedWebRequestResponse(\"req1\", true, ", answer);
            Assert.Contains("Q4 2024", answer);
            page.Connector.InvokeMvcRequest("req2", "Report", "Rows", "{\"applicationID\":2,\"reportID\":2,\"parentElementID\":\"2024-Q1\"}", false, "GET");
            answer = await page.Next("setProxiedWebRequestResponse(\"req2\"");
            Assert.StartsWith("setProxiedWebRequestResponse(\"req2\", true, ", answer);
            Assert.Contains("Feb 2024", answer);
            await Requested(server, r => r.StartsWith("GET /MVC/Report/Rows?") && r.Contains("parentElementID=2024-Q1") && r.EndsWith("-> 200"), "the MVC request");
            // A GET whose data is no JSON object is answered as failed.
            page.Connector.InvokeMvcRequest("req5", "Report", "Rows", "", false, "GET");
            Assert.Equal("setProxiedWebRequestResponse(\"req5\", false, null);", await page.Next("setProxiedWebRequestResponse(\"req5\""));

            // A link the page opens outside goes to another app.
            var opened = Android.Content.Context.LastStartedIntent;
            page.Connector.OpenExternalLink("https://www.example.com/help");
            Assert.NotSame(opened, Android.Content.Context.LastStartedIntent);

            // The page shows a linked report: the view now is that report's.
            page.Connector.ChangedToLinkedReport(3);
            await Requested(server, r => r.Contains("GetCurrentReportView?applicationID=2&reportID=3"), "the linked report's view");
            report.ToolbarViewModel.TitleClickedCommand.Execute(null);
            var view = await app.WaitFor<ViewViewModel>();
            view.ItemClickedCommand.Execute(view.Items.OfType<ViewSelectionItem>().Last());
            view.ItemClickedCommand.Execute(view.Items.OfType<ViewElementItem>().First(i => i.SelectableElement.Element.DisplayName == "North"));
            await Until(() => view.Items.OfType<ViewElementItem>().Any(i => i.SelectableElement.Element.DisplayName == "Germany"), "the countries of North");
            view.Items.OfType<ViewElementItem>().First(i => i.SelectableElement.Element.DisplayName == "Germany").IsSelected = true;
            view.CloseClickedCommand.Execute(null);
            await Until(() => report.ToolbarViewModel.Title == "Time 2024, Region Germany", "the linked report's view applied");
            page.Connector.InvokeScriptService("req3", "Services/DeltaMaster.asmx", "GetReportData", "{\"applicationID\":2,\"reportID\":3,\"depth\":0}");
            Assert.Contains("Region Germany", await page.Next("setProxiedWebRequestResponse(\"req3\""));
            page.Connector.InvokeScriptService("req4", "Services/DeltaMaster.asmx", "GetReportData", "{\"applicationID\":2,\"reportID\":2,\"depth\":0}");
            Assert.Contains("Region All regions", await page.Next("setProxiedWebRequestResponse(\"req4\""));

            // Back on the report itself, its scaling is read from the page and its own view shown again.
            page.Connector.ChangedToLinkedReport(2);
            await page.Next("isReportScaled");
            await Until(() => report.ToolbarViewModel.Title == "Time 2024, Region All regions", "the report's own view");
            Assert.Equal(ReportScaling.Overview, report.CurrentReport.Scaling);

            // Loaded again, the page may be slow to get ready: after each load the app asks up to 11 times more.
            foreach (var notReady in new[] { 5, 11 })
            {
                var left = notReady;
                report.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute(null);
                await Until(() => page.Scripts(s => s.Contains("isReportInitialized") && left-- > 0 ? "false" : null).Contains("enableInteractions();")
                    || report.CurrentReport.ErrorViewModel?.ErrorVisible == true, "the page ready");
                Assert.NotEqual(true, report.CurrentReport.ErrorViewModel?.ErrorVisible);
            }

            // A report page in a host that takes no calls from it gets ready as well.
            var hostless = new ExtendedWebView(app.Application) { Html = "<html><head></head><body></body></html>" };
            Assert.Equal(new[] { "isReportInitialized();", "enableInteractions();", "canNavigate();", "canZoomSemantically();", "get_fullReportSupported();" }, new Page(hostless).Scripts());
        }

        [Fact]
        public async Task ErrorsSessionExpiryAndDatabaseLogin()
        {
            using var server = await TestServer.Start("--compute-ms", "100", "--idle-seconds", "6");
            var credentialDialogs = 0;
            Action alertShown = null;
            var options = new HostOptions { ScreenShown = s =>
            {
                credentialDialogs += s.View is DatabaseCredentialsDialogFragment ? 1 : 0;
                if (s.View is AlertDialogFragment)
                    alertShown?.Invoke();
            } };
            var (app, report) = await OpenApplication(server, "Controlling", options: options, tapped: async app =>
            {
                // "Controlling" needs a database login: a wrong password is refused, the right one taken.
                var login = (DatabaseCredentialsDialogFragment)(await app.WaitForScreen(s => s.View is DatabaseCredentialsDialogFragment)).View;
                login.View.FindViewById<Android.Widget.EditText>(R.Id.edUsername).Text = "analyst";
                login.View.FindViewById<Android.Widget.EditText>(R.Id.edPassword).Text = "wrong";
                // The tap returns while the login is checked, as the UI thread must.
                login.View.FindViewById(R.Id.btnOK).PerformClick();
                Assert.DoesNotContain(app.Screens, s => s.View is AlertDialogFragment);
                var refused = Alert(await AlertShown(app));
                Assert.Equal("Login failed for user 'analyst'.", refused.Message);
                refused.PerformClick(-1);
                login.View.FindViewById<Android.Widget.EditText>(R.Id.edPassword).Text = "secret";
                _ = Task.Run(() => login.View.FindViewById(R.Id.btnOK).PerformClick());
            });
            Assert.Equal("Costs 2024", report.CurrentReport.Report.Title);
            Assert.Equal(1, credentialDialogs);
            await Requested(server, r => r.StartsWith("GET /Session.aspx?application=3&report=1&mode=online&username=analyst&password=secret&") && r.EndsWith("-> 200"), "the page with the login");
            var page = new Page(report.CurrentReport);
            await page.Next("get_fullReportSupported");
            await Requested(server, r => r.Contains("GetReportIndicatorsUpdate"), "the report indicators");

            // An error of the server is shown on the report; closing it loads the report again.
            ((WebServiceBase)MvvmCross.Mvx.IoCProvider.Resolve<IWebService>()).ThrowServerTestExceptionOnNextCall(7);
            report.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute(null);
            await Until(() => report.CurrentReport.ErrorViewModel?.ErrorVisible == true, "the error view");
            Assert.Equal("Test exception", report.CurrentReport.ErrorViewModel.Title);
            Assert.Equal("Error 7 requested by force-exc.", report.CurrentReport.ErrorViewModel.Message);
            page.Scripts();
            report.CurrentReport.ErrorViewModel.CloseErrorViewCommand.Execute(null);
            await page.Next("isReportInitialized");
            Assert.False(report.CurrentReport.ErrorViewModel.ErrorVisible);

            // The server session ends while the user reads; the next refresh says so and recovers by itself.
            await Task.Delay(TimeSpan.FromSeconds(7));
            var before = server.Requests.Length;
            report.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute(null);
            var expired = Alert(await AlertShown(app));
            Assert.Equal(Strings.SessionExpiredTitle, expired.Title);
            expired.PerformClick(-1);
            await page.Next("isReportInitialized");
            await Until(() => !report.CurrentReport.ActivityIndicator, "the report reloaded");
            Assert.Contains(server.Requests.Skip(before), r => r.StartsWith("GET /Session.aspx?") && r.EndsWith("-> 500"));
            var reopened = Array.FindIndex(server.Requests, before, r => r.StartsWith("POST /Services/MobileService.asmx/OpenSession"));
            Assert.True(reopened >= 0);
            await Requested(server, r => r.StartsWith("GET /Session.aspx?application=3&report=1") && r.EndsWith("-> 200"), "the page in the new session", reopened);
            Assert.False(report.CurrentReport.ErrorViewModel.ErrorVisible);
            Assert.Equal(1, credentialDialogs);

            // The session ends again, and the server is gone by the time the report tree is fetched anew:
            // the report says so and is not left blocked or busy.
            var web = (DeltaMaster.Android.Widgets.ExtendedWebView)report.CurrentReport.WebView;
            Assert.True(web.UserInteractionEnabled);
            await Task.Delay(TimeSpan.FromSeconds(7));
            alertShown = () => { alertShown = null; server.Dispose(); };
            report.ToolbarViewModel.Right1ToolbarButtonClickedCommand.Execute(null);
            Assert.Equal(Strings.SessionExpiredTitle, Alert(await AlertShown(app)).Title);
            await Until(() => report.CurrentReport.ErrorViewModel?.ErrorVisible == true && web.UserInteractionEnabled && !report.CurrentReport.ActivityIndicator, "the error on the unblocked report");
            Assert.Equal(Strings.NotReachedTitle, report.CurrentReport.ErrorViewModel.Title);
            Alert(await AlertShown(app)).PerformClick(-1);

            // Two alerts open at once (as two failing calls show them): each answer goes to its own caller.
            var dialogs = MvvmCross.Mvx.IoCProvider.Resolve<DeltaMasterApp.Core.Services.IDialogService>();
            var first = dialogs.ShowDialogAsync(Strings.SessionExpiredTitle, "", Strings.OK);
            var firstAlert = await AlertShown(app);
            var second = dialogs.ShowDialogAsync(Strings.SessionExpiredTitle, "", Strings.OK, Strings.Cancel);
            Alert(await app.WaitForScreen(s => s.View is AlertDialogFragment && s != firstAlert)).PerformClick(-2);
            Alert(firstAlert).PerformClick(-1);
            Assert.Equal(DeltaMasterApp.Core.Services.DialogResult.Negative, await second);
            Assert.Equal(DeltaMasterApp.Core.Services.DialogResult.Positive, await first);
        }
    }
}
