/*
 * Runs the app against a test server process, one per test, and drives it through its view models.
 * NewServerSettings boots a fresh app, opens the settings list from the dashboards' toolbar, opens
 * the last server entry there and fills in the server's address and the demo user. The first test
 * reads the connection-test dialog for a listening server, for a port where nothing listens and
 * for a server without session cookies. The second leaves the settings screens so the entry is
 * kept, then checks that the dashboards show the sample's three applications.
 */
using System.Linq;
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using DeltaMasterApp.Mvx.Core.ViewModels.Settings;
using Host;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Xunit;
using static Tests.Jobs.JobHost;
using static Tests.Jobs.DashboardJobsTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Issue 8, part 4: the app against the server stand-in, pointed at it through the server settings.
    /// </summary>
    public class ServerJobsTests
    {
        [Fact]
        public async Task TestConnection_FromServerSettings_AnswersOk_OrNotReached()
        {
            using var server = await TestServer.Start();
            var (app, settings) = await NewServerSettings(server);

            settings.TestConnectionCommand.Execute(null);
            var dialog = await Dialog(app);
            Assert.Equal((Strings.ConnectionTestCaption, Strings.ConnectionOK), (dialog.Title, dialog.Message));
            dialog.PerformClick(-1);
            // The dialog alone does not prove the request reached this server; the server's own
            // log line for the ping does, and it is waited for rather than read at once.
            await Until(() => server.Requests.Any(r => r.Contains("/Ping?")), "the ping");

            // FreePort releases the port it found, so nothing listens there and the app has to
            // report that it could not reach the server.
            settings.Server = "127.0.0.1:" + TestServer.FreePort(); // nothing listens there
            settings.TestConnectionCommand.Execute(null);
            dialog = await Dialog(app);
            Assert.Equal((Strings.NotReachedTitle, Strings.NotReachedMessage), (dialog.Title, dialog.Message));
            dialog.PerformClick(-1);

            // A server without session cookies redirects to a URL that carries the session.
            using var cookieless = await TestServer.Start("--cookieless");
            settings.Server = cookieless.Address;
            settings.TestConnectionCommand.Execute(null);
            dialog = await Dialog(app);
            Assert.Equal((Strings.ConnectionTestCaption, Strings.ConnectionOK), (dialog.Title, dialog.Message));
        }

        [Fact]
        public async Task Dashboards_ListTheSampleApplications_AfterTheServerIsSelected()
        {
            using var server = await TestServer.Start();
            var (app, settings) = await NewServerSettings(server);
            // The settings list stays among the screens below the server settings; Last takes the
            // newest one.
            var list = (SettingsListViewModel)app.Screens.Last(s => s.ViewModel is SettingsListViewModel).ViewModel;

            settings.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute(); // back: the entry is saved and selected
            await Until(() => app.TopViewModel == list, "the settings list");
            // A second back, from the list to the dashboards.
            list.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            var dash = await app.WaitFor<DashboardsViewModel>();
            // Both the count and the toolbar title are waited for, so the assertions below read a
            // fully loaded list.
            await Until(() => Applications(dash)?.Count == 3 && dash.ToolbarViewModel.Title == "Sample Portal", "the sample's applications and portal text");

            Assert.Equal(new[] { "Sales Dashboard", "Marketing", "Controlling" }, Applications(dash).Select(i => i.Application.Title));
            Assert.Equal(new[] { "Sales", "Sales", "Finance" }, Applications(dash).Select(i => i.Group.Title));
        }

        /// <summary>A fresh app, the settings from the dashboards' toolbar, and the new-server entry filled in.</summary>
        static async Task<(HostedApp, ServerSettingsViewModel)> NewServerSettings(TestServer server)
        {
            var app = await JobHost.BootFresh();
            var dash = await app.WaitFor<DashboardsViewModel>();
            dash.ToolbarViewModel.Right2ToolbarButtonClickedCommand.Execute();
            var list = await app.WaitFor<SettingsListViewModel>();
            // The last server item in the list is taken as the entry for a new server.
            list.ItemClickedCommand.Execute(list.Items.OfType<SettingsServerItem>().Last());
            var settings = await app.WaitFor<ServerSettingsViewModel>();
            (settings.Server, settings.SecureConnection, settings.UserName, settings.Password) = (server.Address, false, "demo", "demo123");
            return (app, settings);
        }
    }
}
