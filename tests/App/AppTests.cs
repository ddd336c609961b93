/*
 * Tests the app layer on one report view built in memory. ReportViews builds the view.
 * AppEnvironment installs a new MvvmCross container whose fakes read the mutable DialogAnswer and
 * Tablet at call time and record their calls. OpenView goes through real navigation and takes the
 * created view model from the presenter's last recorded Show call. The tests cover comparisons of
 * server settings, bundle settings, the remove and download dialogs of ContextMenuHelper, the
 * selection rules, paths and colours of SelectableElement, and the rows of the view screen.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Pelmerel.Mobile.Commons.Core.Localization;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Tests.Core;
using Xunit;
using AppSettings = DeltaMasterApp.Mvx.Core.Settings.Settings;
using CoreDataService = Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService;
using View = Pelmerel.Mobile.DeltaMaster.Core.Model.View.View;

namespace Tests.App
{
    /// <summary>
    /// A report view: the Time dimension has a multi-select "Calendar" hierarchy (2024 ▸ Q1 ▸ Jan,
    /// Feb, and Q2 whose children are not loaded, beside the calculated leaf Budget) and a second
    /// hierarchy "Fiscal"; the Product dimension has one single-select hierarchy. The Calendar
    /// selection holds Jan and names Feb as next; the Product selection holds P1 and is disabled.
    /// </summary>
    public static class ReportViews
    {
        /// <summary>
        /// ID and Name are both the id, HasChildren follows the children given, and
        /// ChildrenAvailable is always true, so an unloaded branch must override both afterwards,
        /// as Build does for Q2.
        /// </summary>
        public static Element E(string id, int level, params Element[] children)
        {
            var element = new Element { ID = id, Name = id, LevelIndex = level, HasChildren = children.Length > 0, ChildrenAvailable = true, Children = children.ToList() };
            children.ToList().ForEach(child => child.Parent = element);
            return element;
        }

        /// <summary>
        /// Every hierarchy gets the same three levels, L0 to L2, all enabled; a test disables level
        /// 1 later.
        /// </summary>
        private static Hierarchy H(Dimension dimension, int id, string name, SelectionMode mode, params Element[] top)
        {
            var root = new RootElement { HasChildren = true, ChildrenAvailable = true, Children = top.ToList() };
            top.ToList().ForEach(child => child.Parent = root);
            var hierarchy = new Hierarchy
            {
                ID = id, Name = name, Dimension = dimension, SelectionMode = mode, Enabled = true, ElementsAvailable = true, RootElement = root,
                Levels = Enumerable.Range(0, 3).Select(i => new Level { Index = i, Name = "L" + i, Enabled = true }).ToList()
            };
            // Every element below the root learns its hierarchy before the hierarchy is used.
            root.TraverseDescendantsOrSelf(element => element.InitHierarchy(hierarchy), true);
            // Adding the hierarchy to its dimension is what lets the view's Dimensions find it.
            dimension.Hierarchies.Add(hierarchy);
            return hierarchy;
        }

        public static View Build()
        {
            var time = new Dimension { ID = 10, Name = "Time", Hierarchies = new List<Hierarchy>() };
            var product = new Dimension { ID = 20, Name = "Product", Hierarchies = new List<Hierarchy>() };
            // Q2 claims children that are not loaded, which is the state the view screen shows as
            // a "..." placeholder row.
            var q2 = E("Q2", 1);
            q2.HasChildren = true;
            q2.ChildrenAvailable = false;
            var budget = E("Budget", 0);
            // Budget is a calculated top element, and the colour test expects blue text for it.
            budget.Type = ElementType.Calculated;
            var calendar = H(time, 100, "Calendar", SelectionMode.Multi, E("2024", 0, E("Q1", 1, E("Jan", 2), E("Feb", 2)), q2), budget);
            H(time, 101, "Fiscal", SelectionMode.Multi, E("FY", 0));
            var products = H(product, 200, "Products", SelectionMode.Single, E("P1", 0), E("P2", 0));
            // With this alias, Jan's path reads "First quarter" where Q1 would stand.
            calendar.GetElementByID("Q1").Alias = "First quarter";

            var view = new View(7, new Dimensions(new[] { time, product }), new ReportID(1, 3));
            // Jan is the only selected element here, so it cannot be removed until Feb is added.
            view.ElementSelections.Add(new ElementSelection(view, calendar, calendar.GetElementByID("Jan")) { Enabled = true, NextElement = calendar.GetElementByID("Feb") });
            // The Product selection is disabled, so clicking its row on the view screen does not
            // open it.
            view.ElementSelections.Add(new ElementSelection(view, products, products.GetElementByID("P1")) { Enabled = false });
            return view;
        }
    }

    /// <summary>
    /// A fresh container with what the 003 paths resolve: logging, messenger, navigation, a
    /// dialog service answering DialogAnswer, a view loader returning View, a screen placing bar
    /// item i at 100 * i, a report web service, and an online data service with a recording local
    /// storage.
    /// </summary>
    public sealed class AppEnvironment
    {
        /// <summary>
        /// The view loader fake returns this same instance, so tests can change the view that the
        /// screen shows.
        /// </summary>
        public readonly View View = ReportViews.Build();
        public readonly MvxMessengerHub Messenger = new MvxMessengerHub();
        public readonly MvxNavigationService Navigation = new MvxNavigationService();
        public readonly Fake<IMvxViewPresenter> PresenterCalls;
        public readonly IDialogService Dialogs;
        public readonly Fake<IDialogService> DialogCalls;
        public readonly Fake<ILocalStorage> StorageCalls;
        /// <summary>
        /// The dialog fake reads this field at each call, so a test can change the answer between
        /// calls.
        /// </summary>
        public DialogResult? DialogAnswer = DialogResult.Positive;
        public bool Tablet;

        public AppEnvironment()
        {
            // Strings are initialised for English before any view model asks for a text.
            Strings.Initialize(new StringManagerCore(new[] { new CultureInfo("en") }));
            var ioc = new MvxIoCContainer();
            Mvx.IoCProvider = ioc;
            ioc.RegisterSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
            ioc.RegisterSingleton<IMvxMessenger>(Messenger);
            ioc.RegisterSingleton<IMvxNavigationService>(Navigation);
            // The presenter fake answers every member with a completed true task and records Show
            // calls, which OpenView reads.
            ioc.RegisterSingleton(Fake<IMvxViewPresenter>.Create(out PresenterCalls, (member, args) => Task.FromResult(true)));
            // Only members whose names start with ShowDialog get the current DialogAnswer; other
            // dialog members get null.
            ioc.RegisterSingleton(Dialogs = Fake<IDialogService>.Create(out DialogCalls, (member, args) => member.StartsWith("ShowDialog") ? Task.FromResult(DialogAnswer) : null));
            ioc.RegisterSingleton(Fake<IViewLoader>.Create(out _, (member, args) => member.StartsWith("Get") ? Task.FromResult(View) : null));
            ioc.RegisterSingleton(Fake<IDeviceService>.Create(out _, (member, args) => member == nameof(IDeviceService.IsTablet) ? Tablet : null));
            // Every screen member returns 100 times its first argument, so the tablet test's
            // positions of 200 and 300 come from arguments 2 and 3.
            ioc.RegisterSingleton(Fake<IScreenService>.Create(out _, (member, args) => 100 * (int)args[0]));
            ioc.RegisterSingleton(Fake<IReportWebService>.Create(out _));
            ioc.RegisterSingleton(Fake<IReportPreviewCacheCore>.Create(out _));
            // One storage fake is registered and also passed to the data service, so calls from
            // either path land in StorageCalls.
            var storage = Fake<ILocalStorage>.Create(out StorageCalls);
            ioc.RegisterSingleton(storage);
            ServicesCore.Settings = new AppSettings(Fake<IPersisterService>.Create(out _), null);
            // The data service runs Online over the shared storage fake.
            ioc.RegisterSingleton(new CoreDataService(Fake<IWebService>.Create(out _), storage, null, DataServiceMode.Online, NullLoggerFactory.Instance));
        }

        /// <summary>
        /// IoCConstruct fills the constructor's parameters from the container built above.
        /// </summary>
        public ContextMenuHelper ContextMenuHelper() => Mvx.IoCProvider.IoCConstruct<ContextMenuHelper>();

        /// <summary>Opens the view screen through navigation, on the selection named header.</summary>
        public async Task<ViewViewModel> OpenView(string header)
        {
            // ViewViewModelParams takes Index 2 and the view's ReportID alongside the header.
            await Navigation.Navigate<ViewViewModel, ViewViewModelParams>(new ViewViewModelParams { Header = header, Index = 2, ReportId = View.ReportID });
            // The cast fails if the last Show call carried anything other than an instance
            // request.
            return (ViewViewModel)((MvxViewModelInstanceRequest)PresenterCalls.CallsTo(nameof(IMvxViewPresenter.Show)).Last()[0]).ViewModelInstance;
        }

        /// <summary>One label a row: a hierarchy name, an element name, "search", or "..." and the placeholder's level.</summary>
        public static string[] Rows(ViewViewModel viewModel) => viewModel.Items.Select(item => item switch
        {
            ViewSelectionItem selection => selection.ElementSelection.Hierarchy.Name,
            ViewElementItem element => element.SelectableElement.Element.Name,
            ViewLoadingItem loading => "..." + loading.Level,
            _ => "search"
        }).ToArray();

        /// <summary>
        /// The row clicked is the first with a matching label, so labels used in clicks must be
        /// unique in the list.
        /// </summary>
        public static void Click(ViewViewModel viewModel, string row)
            => viewModel.ItemClickedCommand.Execute(viewModel.Items[Rows(viewModel).ToList().IndexOf(row)]);
    }

    public class ServerSettingsTests
    {
        /// <summary>
        /// Each call builds a separate instance with equal content, so one can be edited while the
        /// other stays unchanged.
        /// </summary>
        private static ServerSettings Fixed() => ServerSettings.CreateFromFixedSettings(new FixedServerSettings
        {
            Server = "dm.example", SecureConnection = true, UserName = "anna", Password = "pw", AuthenticationMode = AuthenticationMode.TwoFactor
        });

        [Fact]
        public void OnlyUserEditableFieldsCountAsAModification()
        {
            var stored = Fixed();
            var edited = Fixed();
            // Id, IsSelected and AccessToken are not user parameters, so changing them counts as
            // no modification.
            edited.Id = 5;
            edited.IsSelected = false;
            edited.AccessToken = "token";
            Assert.False(edited.ModifiedByUser(stored));
            Assert.True(edited.UserParamsEqual(stored));

            // The password is a user parameter, so both comparisons flip.
            edited.Password = "changed";
            Assert.True(edited.ModifiedByUser(stored));
            Assert.False(edited.UserParamsEqual(stored));
        }

        [Fact]
        public void EmptySettingsIgnoreModeAndTokensAndAreNeverModified()
        {
            var empty = ServerSettings.CreateEmpty();
            // Authentication mode and access token are ignored when deciding whether settings are
            // empty.
            empty.AuthenticationMode = AuthenticationMode.SingleSignOn;
            empty.AccessToken = "token";
            Assert.True(ServerSettings.IsEmpty(empty));
            // Empty settings never count as modified, even against filled ones.
            Assert.False(empty.ModifiedByUser(Fixed()));

            empty.UserName = "anna";
            Assert.False(ServerSettings.IsEmpty(empty));
            // Once a user name is set, the settings are no longer empty and do differ from the
            // fixed ones.
            Assert.True(empty.ModifiedByUser(Fixed()));
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void BundleSettingsTakeTheSelectedServerOnly()
        {
            var settings = new AppSettings(null, null);
            var selected = new ServerSettings { IsSelected = true, Server = "dm.example", UserName = "anna" };
            var other = new ServerSettings { Server = "other", UserName = "bob" };

            // The first call takes the selected entry; the later list without a selected entry and
            // the null leave those values in place.
            settings.ApplyBundleSettings(new[] { selected, other });
            settings.ApplyBundleSettings(new[] { other });
            settings.ApplyBundleSettings(null);
            Assert.Equal(("dm.example", "anna"), (settings.Server, settings.UserName));
        }
    }

    [Collection(StaticsCollection.Name)]
    public class ContextMenuHelperTests
    {
        [Fact]
        public void RemovalWaitsForOkAndAFailedDownloadIsRetriedOnYes()
        {
            // The environment starts on Negative, so the first removal is declined.
            var app = new AppEnvironment { DialogAnswer = DialogResult.Negative };
            var helper = app.ContextMenuHelper();
            var item = Fake<IStorable>.Create(out _);
            helper.RemoveObject(item);
            Assert.Empty(app.StorageCalls.CallsTo(nameof(ILocalStorage.RemoveObject)));
            app.DialogAnswer = DialogResult.Positive;
            helper.RemoveObject(item);
            Assert.Same(item, app.StorageCalls.CallsTo(nameof(ILocalStorage.RemoveObject)).Single()[0]);

            // The first store fails naming the part to fetch again; "Yes" is the negative button.
            var failedPart = Fake<IStorable>.Create(out _);
            // The post-increment compares 0 only on the first StoreObject call, so only that call
            // fails and the retry succeeds.
            var failures = 0;
            var storage = Fake<ILocalStorage>.Create(out var storageCalls, (member, args) => member == nameof(ILocalStorage.StoreObject) && failures++ == 0
                ? Task.FromException(new DownloadException(null) { Title = "Failed", StorableItem = failedPart }) : null);
            app.DialogAnswer = DialogResult.Negative;
            // The helper is built directly so that it gets the failing storage instead of the
            // registered fake.
            new ContextMenuHelper(NullLoggerFactory.Instance, app.Dialogs, storage, app.Messenger, null).Download(item, null);
            // The first store is the item itself; the retry stores the part named by the
            // exception.
            Assert.Equal(new[] { item, failedPart }, storageCalls.CallsTo(nameof(ILocalStorage.StoreObject)).Select(args => args[0]));
            // The dialog's first argument is the exception's Title.
            Assert.Equal("Failed", app.DialogCalls.CallsTo(nameof(IDialogService.ShowDialogAsync)).Last()[0]);
        }
    }

    public class SelectableElementTests
    {
        /// <summary>
        /// A new SelectableElement is built on each call, so every check reads the selection's
        /// current state.
        /// </summary>
        private static SelectableElement Selectable(View view, int selection, string id)
            => new SelectableElement { Element = view.ElementSelections[selection].Hierarchy.GetElementByID(id), Selection = view.ElementSelections[selection] };

        [Fact]
        public void AddingAndRemovingFollowSelectionModeLevelAndTheLastElement()
        {
            var view = ReportViews.Build();
            SelectableElement Calendar(string id) => Selectable(view, 0, id);
            SelectableElement Product(string id) => Selectable(view, 1, id);
            // Jan is the last selected element, so it cannot be removed, and it is already
            // selected, so it cannot be added.
            Assert.False(Calendar("Jan").CanRemoveFromSelection);
            Assert.False(Calendar("Jan").CanAddToSelection);
            Assert.True(Calendar("Feb").CanAddToSelection);
            Calendar("Feb").AddToSelection();
            // With Feb added, Jan is no longer the last element and can be removed.
            Assert.True(Calendar("Jan").CanRemoveFromSelection);

            // Disabling level 1 blocks adding and single selection for Q1, which sits on that
            // level, but not for 2024 on level 0.
            view.ElementSelections[0].Hierarchy.Levels[1].Enabled = null;
            Assert.False(Calendar("Q1").CanAddToSelection);
            Assert.False(Calendar("Q1").CanSingleSelect());
            Assert.True(Calendar("2024").CanSingleSelect());
            Calendar("2024").SingleSelect();
            // Single selection replaces both Jan and Feb with 2024 alone.
            Assert.Equal(new[] { "2024" }, view.ElementSelections[0].Elements.Select(element => element.ID));

            // In single-select mode nothing can be added, yet single selection is still allowed
            // while the selection is disabled.
            Assert.False(Product("P2").CanAddToSelection);
            Assert.True(Product("P2").CanSingleSelect());
        }

        [Fact]
        public void PathReadsFromTheTopAndTheBranchToASelectionIsHighlighted()
        {
            var view = ReportViews.Build();
            SelectableElement Calendar(string id) => Selectable(view, 0, id);
            // The path runs from the hierarchy name down to the parent and uses Q1's alias; Jan
            // itself is not part of it.
            Assert.Equal("Calendar ▸ 2024 ▸ First quarter", Calendar("Jan").GetPath(true));
            Assert.Equal("2024", Calendar("Q1").PathNoHierarchy);
            // A top element has nothing above it, so its path without the hierarchy is empty.
            Assert.Equal("", Calendar("2024").PathNoHierarchy);

            var orange = unchecked((int)0xFFFFA200);
            // 2024 has Jan selected below it; Q2's children are not loaded, so none count as
            // selected.
            Assert.True(Calendar("2024").IsAnyDescendantSelected);
            Assert.False(Calendar("Q2").IsAnyDescendantSelected);
            // A selected element gets the highlight colour even with false.
            Assert.Equal(orange, Calendar("Jan").GetTextColor(false).ToArgb());
            // With true, an ancestor of a selected element is highlighted as well; with false it
            // stays black.
            Assert.Equal(orange, Calendar("2024").GetTextColor(true).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Calendar("2024").GetTextColor(false).ToArgb());
            // A calculated element gets blue text.
            Assert.Equal(Color.Blue.ToArgb(), Calendar("Budget").GetTextColor(true).ToArgb());
        }
    }

    [Collection(StaticsCollection.Name)]
    public class ViewViewModelTests
    {
        [Fact]
        public async Task WithoutHeaderEachSelectionIsACollapsedRowAndOnlyEnabledOnesOpen()
        {
            // Tablet is set so the screen fake's positions are used, giving SelectionPositionX.
            var app = new AppEnvironment { Tablet = true };
            var viewModel = await app.OpenView(null);
            Assert.False(viewModel.SingleElementSelection);
            Assert.Empty(viewModel.ToolbarViewModel.ViewButtons);
            Assert.Equal(new[] { 200, 300 }, viewModel.SelectionPositionX);
            Assert.Equal(new[] { "Calendar", "Products" }, AppEnvironment.Rows(viewModel));

            // Products belongs to a disabled selection, so its click leaves the rows unchanged.
            AppEnvironment.Click(viewModel, "Products");
            Assert.Equal(new[] { "Calendar", "Products" }, AppEnvironment.Rows(viewModel));
            // The top element with children opens by itself when its siblings have none.
            AppEnvironment.Click(viewModel, "Calendar");
            // Q1 stays collapsed although Jan lies below it, and Q2 shows no placeholder row at
            // this depth.
            Assert.Equal(new[] { "Calendar", "2024", "Q1", "Q2", "Budget", "Products" }, AppEnvironment.Rows(viewModel));

            // An empty header, or one naming no hierarchy of the view, shows every selection too.
            foreach (var header in new[] { "", "Region" })
            {
                // Each OpenView navigates again and takes the newest view model from the
                // presenter's last Show call.
                var unmatched = await app.OpenView(header);
                Assert.False(unmatched.SingleElementSelection);
                Assert.Equal(new[] { "Calendar", "Products" }, AppEnvironment.Rows(unmatched));
            }
        }
    }
}
