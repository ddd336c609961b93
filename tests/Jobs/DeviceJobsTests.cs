/*
 * Exercises jobs done on the device without a server: the welcome page, the passcode lock, server
 * entries, authentication mode, settings file import, diagnostics, the log mail, the about page
 * and the demo link. Each test starts with JobHost.BootFresh. Some then boot again with
 * AndroidHost.Boot to check what was kept. Helpers open settings from the dashboards' second right
 * toolbar button and find items by their localized text. They answer dialogs by filling the
 * password field and pressing a button. Server entries are read from the settings list without the
 * empty entry.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using DeltaMaster.Android;
using DeltaMaster.Android.Views;
using DeltaMasterApp.Mvx.Core.Utils;
using DeltaMasterApp.Mvx.Core.ViewModels;
using DeltaMasterApp.Mvx.Core.ViewModels.About;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using DeltaMasterApp.Mvx.Core.ViewModels.Diagnostics;
using DeltaMasterApp.Mvx.Core.ViewModels.Settings;
using Host;
using MvvmCross.Plugin.Email;
using MvvmCross.Plugin.WebBrowser.Platforms.Android;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Xunit;
using static Tests.Jobs.JobHost;

namespace Tests.Jobs
{
    /// <summary>
    /// The jobs a user can do on the device without a server, each from a fresh start through the
    /// host: the test taps what the presenter shows (commands, bound properties, dialog buttons).
    /// </summary>
    public class DeviceJobsTests
    {
        /// <summary>Answers the dialog the app shows next: types into its password field (if text is
        /// given) and presses OK, or the negative button. Gives the dialog as it was shown.</summary>
        static async Task<AlertDialog> Answer(HostedApp app, string password = null, bool positive = true)
        {
            // Waits up to ten seconds for any dialog fragment to be shown.
            var screen = await app.WaitForScreen(s => s.View is DialogFragment, TimeSpan.FromSeconds(10));
            var dialog = (AlertDialog)((DialogFragment)screen.View).Dialog;
            if (password != null)
                dialog.View.FindViewById<EditText>(Resource.Id.edPassword).Text = password;
            // -1 and -2 are Android's positive and negative dialog buttons.
            dialog.PerformClick(positive ? -1 : -2);
            return dialog;
        }

        static async Task<SettingsListViewModel> OpenSettings(HostedApp app)
        {
            var dashboards = await app.WaitFor<DashboardsViewModel>();
            // The second right toolbar button on the dashboards opens the settings list.
            dashboards.ToolbarViewModel.Right2ToolbarButtonClickedCommand.Execute();
            return await app.WaitFor<SettingsListViewModel>();
        }

        /// <summary>
        /// Single throws if no item, or more than one, has the text.
        /// </summary>
        static SettingsBaseItem Item(SettingsListViewModel settings, string text) => settings.Items.Single(i => i.Text == text);

        static async Task<T> Tap<T>(HostedApp app, SettingsListViewModel settings, SettingsBaseItem item) where T : class, MvvmCross.ViewModels.IMvxViewModel
        {
            settings.ItemClickedCommand.Execute(item);
            return await app.WaitFor<T>();
        }

        static ServerSettings[] Servers(SettingsListViewModel settings) =>
            settings.Items.OfType<SettingsServerItem>().Select(i => i.ServerSettings).Where(s => !ServerSettings.IsEmpty(s)).ToArray();

        /// <summary>Fills in the settings list's empty "new server" entry and goes back.</summary>
        static async Task AddServer(HostedApp app, SettingsListViewModel settings, string host, string user)
        {
            // The last server item is the empty entry for a new server, so its editor shows the
            // new-server title.
            var editor = await Tap<ServerSettingsViewModel>(app, settings, settings.Items.OfType<SettingsServerItem>().Last());
            Assert.Equal(Strings.NewServer, editor.ToolbarViewModel.Title);
            editor.Server = host;
            editor.UserName = user;
            editor.Password = "secret";
            // Going back with the left toolbar button returns to the list, where the entry then
            // appears.
            editor.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            await app.WaitFor<SettingsListViewModel>();
            await Until(() => Servers(settings).Any(s => s.Server == host));
        }

        static async Task SetPasscode(HostedApp app, string code)
        {
            var settings = await OpenSettings(app);
            settings.ItemClickedCommand.Execute(Item(settings, Strings.ActivateCodeLockButton));
            // The same code is given to two successive dialogs before the lock counts as set.
            await Answer(app, code);
            await Answer(app, code);
            // The button text switches to deactivate once the lock is active.
            await Until(() => settings.Items.Any(i => i.Text == Strings.DeactivateCodeLockButton));
        }

        [Fact]
        public async Task StartWithoutServerShowsTheWelcomeOnTheDashboards()
        {
            // No launch intent and no stored server, so the first page shows the welcome in its
            // error view.
            var app = await JobHost.BootFresh();
            var dashboards = await app.WaitFor<DashboardsViewModel>();
            await Until(() => dashboards.DashboardViewModels?[0].ErrorViewModel?.ErrorVisible == true);
            Assert.Equal(Strings.WelcomeTitle, dashboards.DashboardViewModels[0].ErrorViewModel.Title);
            Assert.Equal(Strings.WelcomeMessage, dashboards.DashboardViewModels[0].ErrorViewModel.Message);
        }

        [Fact]
        public async Task UnlockAsksAgainAfterAWrongPasscode()
        {
            // The passcode is set in one boot. The second boot below must open at the code lock.
            await SetPasscode(await JobHost.BootFresh(), "2468");

            var app = await AndroidHost.Boot();
            Assert.IsType<CodeLockViewModel>(app.TopViewModel);
            // Answer returns the dialog it answered. The first dialog, given a wrong code, carries
            // the plain check message.
            Assert.Equal(Strings.PasswordCheckMessage, (await Answer(app, "1111")).Message);
            // The dialog asked after the wrong code says it was incorrect. The right code then
            // reaches the dashboards.
            Assert.Contains(Strings.PasswordWasIncorrect, (await Answer(app, "2468")).Message);
            await app.WaitFor<DashboardsViewModel>();
            Assert.DoesNotContain(app.Screens, s => s.ViewModel is CodeLockViewModel);
        }

        [Fact]
        public async Task PasscodeIsSetChangedAndRemoved()
        {
            var app = await JobHost.BootFresh();
            await SetPasscode(app, "1234");
            var settings = await app.WaitFor<SettingsListViewModel>();
            // Changing the code is enabled only while the lock is on, as the check after
            // deactivating shows.
            Assert.True(((SettingsActionItem)Item(settings, Strings.ChangePasswordButton)).Enabled);

            settings.ItemClickedCommand.Execute(Item(settings, Strings.ChangePasswordButton));
            await Answer(app, "0000");  // a wrong old code is asked again
            // The dialog after the wrong old code says it was incorrect. The right old code is
            // then followed by two dialogs for the new code.
            Assert.Contains(Strings.PasswordWasIncorrect, (await Answer(app, "1234")).Message);
            await Answer(app, "5678");
            await Answer(app, "5678");

            settings.ItemClickedCommand.Execute(Item(settings, Strings.DeactivateCodeLockButton));
            await Answer(app, "1234");  // the old code no longer matches
            await Answer(app, "5678");
            await Until(() => settings.Items.Any(i => i.Text == Strings.ActivateCodeLockButton));
            // With the lock off, the change button is disabled again.
            Assert.False(((SettingsActionItem)Item(settings, Strings.ChangePasswordButton)).Enabled);

            // After removal a new boot opens straight at the dashboards.
            app = await AndroidHost.Boot();
            Assert.IsType<DashboardsViewModel>(app.TopViewModel);
        }

        [Fact]
        public async Task ServerEntriesAreAddedEditedSelectedAndDeleted()
        {
            var app = await JobHost.BootFresh();
            var settings = await OpenSettings(app);
            await AddServer(app, settings, "localhost:9", "anna");
            await AddServer(app, settings, "localhost:7", "ben");
            // Only the entry added last is selected.
            Assert.Equal(new[] { false, true }, Servers(settings).Select(s => s.IsSelected));

            // Opening the first entry, editing it and going back selects it.
            var first = await Tap<ServerSettingsViewModel>(app, settings, settings.Items.OfType<SettingsServerItem>().First(i => i.ServerSettings.Server == "localhost:9"));
            Assert.Equal("anna", first.UserName);
            first.UserName = "anne";
            first.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            // Editing an entry and going back makes it the selected one.
            await Until(() => Servers(settings).Any(s => s.UserName == "anne" && s.IsSelected));

            var second = await Tap<ServerSettingsViewModel>(app, settings, settings.Items.OfType<SettingsServerItem>().First(i => i.ServerSettings.Server == "localhost:7"));
            second.DeleteCommand.Execute();
            // Delete asks for confirmation, and the positive button confirms it.
            Assert.Equal(Strings.DeleteServerConfirm, (await Answer(app)).Message);
            await app.WaitFor<SettingsListViewModel>();
            await Until(() => Servers(settings).Length == 1);

            // A new boot reads the entries kept on the device, so the edit and deletion must have
            // been stored.
            settings = await OpenSettings(await AndroidHost.Boot());
            var kept = Assert.Single(Servers(settings));
            // The password is the one AddServer always enters.
            Assert.Equal(("localhost:9", "anne", "secret", true), (kept.Server, kept.UserName, kept.Password, kept.IsSelected));
        }

        [Fact]
        public async Task AuthenticationModeIsChosen()
        {
            var app = await JobHost.BootFresh();
            var settings = await OpenSettings(app);
            var editor = await Tap<ServerSettingsViewModel>(app, settings, settings.Items.OfType<SettingsServerItem>().Last());
            editor.Server = "localhost:9";
            editor.AuthModeClickedCommand.Execute();
            var modes = await app.WaitFor<ServerAuthModeViewModel>();
            // Standard is selected by default.
            Assert.True(modes.Modes.Single(m => m.IsSelected).AuthMode == AuthenticationMode.Standard);
            // Certificate mode cannot be chosen here.
            Assert.False(modes.ItemClickedCommand.CanExecute(modes.Modes.Single(m => m.AuthMode == AuthenticationMode.Certificate)));
            modes.ItemClickedCommand.Execute(modes.Modes.Single(m => m.AuthMode == AuthenticationMode.Anonymous));
            modes.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();

            await app.WaitFor<ServerSettingsViewModel>();
            await Until(() => editor.AuthenticationMode == AuthenticationMode.Anonymous);
            Assert.Equal(Strings.AuthModeAnonymous, editor.SelectedAuthModeName);
            // Anonymous mode hides the user name and password fields.
            Assert.False(editor.UserCredentialsVisible);
            editor.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            await Until(() => Servers(settings).Any(s => s.AuthenticationMode == AuthenticationMode.Anonymous));
        }

        [Fact]
        public async Task SettingsFileOpenedWithTheAppIsImported()
        {
            var file = Path.Combine(Path.GetTempPath(), $"dm-import-{Environment.ProcessId}.dmsettings");
            // A settings document with one anonymous, non-secure web service entry.
            File.WriteAllText(file, "<settings xmlns='http://www.pelmerel.de/2014/deltamaster/mobile-settings'>"
                + "<webService server='localhost:9' secureConnection='false' authenticationMode='Anonymous' userName='importer' /></settings>");
            try
            {
                var app = await JobHost.BootFresh(new HostOptions
                {
                    LaunchIntent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(new Uri(file).AbsoluteUri))
                });
                await app.WaitFor<DashboardsViewModel>();
                // Waits until the splash screen's settings intent is cleared, after the import has
                // run.
                await Until(() => SplashScreen.SettingsFileIntent == null);

                var imported = Assert.Single(Servers(await OpenSettings(app)));
                Assert.Equal(("localhost:9", false, AuthenticationMode.Anonymous, "importer", true),
                    (imported.Server, imported.SecureConnection, imported.AuthenticationMode, imported.UserName, imported.IsSelected));
                // The log file must not contain this enumeration error.
                Assert.DoesNotContain("Error while enumerating files", File.ReadAllText(DeltaMaster.Android.Common.Logging.FileLoggerFactory.LogFile));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task DiagnosticsAreToggledScopedProvidedClearedAndReset()
        {
            var app = await JobHost.BootFresh();
            await SetPasscode(app, "1234");
            var settings = await app.WaitFor<SettingsListViewModel>();
            await AddServer(app, settings, "localhost:9", "anna");
            var diagnostics = await Tap<DiagnosticsSettingsViewModel>(app, settings, Item(settings, Strings.Diagnostics));
            // These two diagnostics values must survive leaving and reopening the page, as checked
            // below.
            diagnostics.DiagnosticsMode = true;
            diagnostics.LogScopes = "DataService";

            diagnostics.ProvideDataCommand.Execute();
            Assert.Equal(Strings.DBFileProvidedTitle, (await Answer(app)).Title);
            // Providing data places a local storage database file under the app's data directory.
            Assert.NotEmpty(Directory.GetFiles(DeviceStorage.DataDir, "LocalStorage-*.db", SearchOption.AllDirectories));

            diagnostics.ClearDataCommand.Execute();
            Assert.Equal(Strings.ClearOfflineStorageTitle, (await Answer(app)).Title);
            diagnostics.ShowLogCommand.Execute();
            var log = await app.WaitFor<LogViewModel>();
            await Until(() => log.LogText != null);
            Assert.DoesNotContain("Switching to online mode", log.LogText);  // written at the start, before the clearing
            log.DoneCommand.Execute();

            diagnostics.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            // Reopening the diagnostics page must show the values set before.
            diagnostics = await Tap<DiagnosticsSettingsViewModel>(app, await app.WaitFor<SettingsListViewModel>(), Item(settings, Strings.Diagnostics));
            Assert.True(diagnostics.DiagnosticsMode);
            Assert.Equal("DataService", diagnostics.LogScopes);

            // Resetting turns diagnostics off, removes the code lock and the server entries, and
            // the next boot opens at the dashboards.
            diagnostics.ResetSettingsCommand.Execute();
            Assert.Equal(Strings.ResetSettingsTitle, (await Answer(app)).Title);
            await Until(() => !diagnostics.DiagnosticsMode);
            diagnostics.ToolbarViewModel.LeftToolbarButtonClickedCommand.Execute();
            await Until(() => settings.Items.Any(i => i.Text == Strings.ActivateCodeLockButton));
            Assert.Empty(Servers(settings));

            app = await AndroidHost.Boot();
            Assert.IsType<DashboardsViewModel>(app.TopViewModel);
        }

        [Fact]
        public async Task LogIsShownAndSentByMail()
        {
            var app = await JobHost.BootFresh();
            var settings = await OpenSettings(app);
            var diagnostics = await Tap<DiagnosticsSettingsViewModel>(app, settings, Item(settings, Strings.Diagnostics));
            diagnostics.DiagnosticsMode = true;
            diagnostics.ShowLogCommand.Execute();
            var log = await app.WaitFor<LogViewModel>();
            await Until(() => log.LogText != null);
            // Without clearing, the start-up line is still in the log, unlike the diagnostics
            // test.
            Assert.Contains("Switching to online mode", log.LogText);

            log.EmailCommand.Execute();
            // LastEmail holds the mail the command composed. It must go to the single support
            // address with only the log attached.
            var mail = MvxComposeEmailTask.LastEmail;
            Assert.Equal(new[] { "support@pelmerel.de" }, mail.To);
            Assert.Equal("Log.txt", Assert.Single(mail.Attachments).FileName);

            log.DoneCommand.Execute();
            await app.WaitFor<DiagnosticsSettingsViewModel>();
        }

        [Fact]
        public async Task AboutShowsVersionAndCopyright()
        {
            var app = await JobHost.BootFresh();
            var settings = await OpenSettings(app);
            var about = await Tap<AboutViewModel>(app, settings, Item(settings, Strings.About));
            Assert.StartsWith(Strings.Version + " ", about.Version);
            Assert.Matches(@"\d+\.\d+", about.Version);
            Assert.Matches(@"20\d\d", about.Copyright);
            about.CloseCommand.Execute();
            await app.WaitFor<DashboardsViewModel>();
        }

        [Fact]
        public async Task DemoAccountPageIsOpened()
        {
            var settings = await OpenSettings(await JobHost.BootFresh());
            settings.ItemClickedCommand.Execute(Item(settings, Strings.RequestDemoAccount));
            // The browser task's last URL must be the demo registration address from the strings.
            await Until(() => MvxWebBrowserTask.LastUrl == Strings.DemoAccountRegistrationUrl);
        }
    }
}
