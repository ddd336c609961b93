/*
 * Drives the screen that chooses elements of a report's view. Prepare stores the parameters, and
 * Initialize loads the view of a folder or a report. When a header names a hierarchy of the view,
 * the screen works on that hierarchy alone; otherwise it shows every element selection. Either way
 * it builds a Tree of TreeItems, and UpdateItems flattens the visible part into row models in
 * Items. Children are loaded on expansion, a search replaces Items with hit rows, and the
 * hierarchy picker reports back through a messenger subscription. Closing first checks that no
 * selection holds both an ancestor and its descendant, then publishes ViewSelectedMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Pelmerel.Mobile.Commons.Core.DataStructures;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView
{
    public class ViewViewModel : MessageHandlerViewModel<ViewViewModelParams, Object>, ISearchListener, IFocusListener
    {
        private readonly ILogger _logger;
        private readonly IViewLoader _viewLoader;
        private readonly IDeviceService _deviceService;
        private readonly IScreenService _screenService;

        /// <summary>
        /// Token of the current HierarchySelectedMessage subscription; null until the hierarchy
        /// picker is first opened.
        /// </summary>
        private MvxSubscriptionToken _hierarchySelectedToken;
        private HierarchyViewModel _hierarchyViewModel;
        /// <summary>
        /// Toolbar style and title saved when the hierarchy picker opens, and put back when it
        /// closes.
        /// </summary>
        private ToolbarStyle _lastToolbarStyle;
        private string _lastToolbarTitle;
        private bool _hierarchyVisible;


        private Pelmerel.Mobile.DeltaMaster.Core.Model.View.View _view;
        private ElementSelection _elementSelection;
        private TreeItem _elementSelectionItem;
        private ObservableCollection<ViewBaseItem> _items;
        /// <summary>
        /// Two X positions from the screen service, for bar item SelectionIndex and the item after
        /// it; set by CalculatePosition.
        /// </summary>
        private int[] _selectionPositionX;
        private bool _toolbarVisible;
        private bool _searchVisible;
        private bool _searchFocused;
        /// <summary>
        /// Created by ShowContent during Initialize; UpdateItems reads it, so it has to exist
        /// before any list rebuild.
        /// </summary>
        private Tree _tree;
        /// <summary>
        /// Null until the first search finishes; UpdateSearchItems then shows an empty list instead
        /// of a no-results hint.
        /// </summary>
        private List<SelectableElement> _searchResult;
        private string _header;
        private bool _isFolderSelected;
        private ReportID _reportId;
        public HierarchyViewModel HierarchyViewModel
        {
            get => _hierarchyViewModel;
            set
            {
                _hierarchyViewModel = value;
                RaisePropertyChanged(() => HierarchyViewModel);
            }
        }
        /// <summary>
        /// Setting true saves whatever style and title the toolbar has at that moment and switches
        /// to the hierarchy look. Setting false restores the values saved by the last true.
        /// </summary>
        public bool HierarchyVisible
        {
            get => _hierarchyVisible;
            set
            {
                _hierarchyVisible = value;

                if (value)
                {
                    _lastToolbarStyle = ToolbarViewModel.Style;
                    _lastToolbarTitle = ToolbarViewModel.Title;
                    ToolbarViewModel.Style = ToolbarStyle.ServerSettings;
                    ToolbarViewModel.Title = Strings.Hierarchy;
                }
                else
                {
                    ToolbarViewModel.Style = _lastToolbarStyle;
                    ToolbarViewModel.Title = _lastToolbarTitle;
                }

                RaisePropertyChanged(() => HierarchyVisible);
            }
        }
        public Pelmerel.Mobile.DeltaMaster.Core.Model.View.View View
        {
            get => _view;
            set
            {
                _view = value;
                RaisePropertyChanged(() => View);
            }
        }
        public ElementSelection ElementSelection
        {
            get => _elementSelection;
            set
            {
                _elementSelection = value;
                RaisePropertyChanged(() => ElementSelection);
            }
        }
        public TreeItem ElementSelectionItem
        {
            get => _elementSelectionItem;
            set
            {
                _elementSelectionItem = value;
                RaisePropertyChanged(() => ElementSelectionItem);
            }
        }
        public ObservableCollection<ViewBaseItem> Items
        {
            get => _items;
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }
        public int[] SelectionPositionX
        {
            get => _selectionPositionX;
            set
            {
                _selectionPositionX = value;
                RaisePropertyChanged(() => SelectionPositionX);
            }
        }
        public bool ToolbarVisible
        {
            get => _toolbarVisible;
            set
            {
                _toolbarVisible = value;
                RaisePropertyChanged(() => ToolbarVisible);
            }
        }
        public bool SearchVisible
        {
            get => _searchVisible;
            set
            {
                _searchVisible = value;
                RaisePropertyChanged(() => SearchVisible);
            }
        }
        public bool SearchFocused
        {
            get => _searchFocused;
            set
            {
                _searchFocused = value;
                RaisePropertyChanged(() => SearchFocused);
            }
        }
        public string CancelButtonText => Strings.Cancel;
        /// <summary>
        /// True only when a header was given and it matches a hierarchy name of the view. It
        /// decides which tree is built and which selections ShouldClose checks.
        /// </summary>
        public bool SingleElementSelection { get; private set; }
        /// <summary>
        /// Index of the tapped view bar item, taken from the parameters; CalculatePosition uses it.
        /// </summary>
        public int SelectionIndex { get; private set; }

        public ViewViewModel(IMvxMessenger messenger, ILoggerFactory loggerFactory, IDialogService dialogService, IViewLoader viewLoader, IDeviceService deviceService, IScreenService screenService, IMvxNavigationService mvxNavigationService, ILocalStorage localStorage, DataService dataService) : base(messenger, dialogService, mvxNavigationService, localStorage, dataService)
        {
            _logger = loggerFactory.CreateLogger<ViewViewModel>();
            _viewLoader = viewLoader;
            _deviceService = deviceService;
            _screenService = screenService;
        }

        /// <summary>
        /// MvvmCross calls this before Initialize, so these fields are set before any of them is
        /// read.
        /// </summary>
        public override void Prepare(ViewViewModelParams parameter)
        {
            SelectionIndex = parameter.Index;
            _header = parameter.Header;
            _isFolderSelected = parameter.IsFolderSelected;
            _reportId = parameter.ReportId;
        }

        public async override Task Initialize()
        {
            // A non-null header asks for single selection, which holds only if the header names a
            // hierarchy of the view (below). An empty header keeps the default title.
            SingleElementSelection = _header != null;
            ToolbarViewModel.Title = Strings.View;

            ToolbarVisible = true;

            if (!string.IsNullOrEmpty(_header))
            {
                ToolbarViewModel.Title = _header;
            }
            // Needs SelectionIndex, which Prepare has already set.
            CalculatePosition();

            Pelmerel.Mobile.DeltaMaster.Core.Model.View.View view;
            if (_isFolderSelected)
            {
                // A selected folder loads the folder view, passing null; otherwise the current
                // view of the report is loaded.
                view = await _viewLoader.GetFolderView(null);
            }
            else
            {
                view = await _viewLoader.GetCurrentViewAsync(_reportId);
            }

            View = view;
            var viewButtons = new List<ReportViewButton>();
            // Matches by hierarchy name, so ElementSelection is null when nothing matches or no
            // header was given. Without a match every selection of the view is shown.
            ElementSelection = View.ElementSelections.FirstOrDefault(s => s.Hierarchy.Name == _header);
            SingleElementSelection &= ElementSelection != null;
            if (SingleElementSelection)
            {
                // The hierarchy button appears only if the selection's dimension has more than one
                // hierarchy.
                if (CanChangeHierarchy(ElementSelection))
                {
                    viewButtons.Add(ReportViewButton.Hierarchy);
                }
                if (ElementSelection?.NextElement != null)
                {
                    viewButtons.Add(ReportViewButton.Next);
                }
                if (ElementSelection?.PreviousElement != null)
                {
                    viewButtons.Add(ReportViewButton.Prev);
                }
            }

            // In all-hierarchies mode this stays an empty list, so the toolbar shows no view
            // buttons.
            ToolbarViewModel.ViewButtons = viewButtons;

            // ShowContent creates _tree, so it must come before UpdateItems.
            ShowContent();
            UpdateItems();
        }

        public void CalculatePosition()
        {
            SelectionPositionX = new[]
            {
                _screenService.GetViewBarItemXPosition(SelectionIndex),
                _screenService.GetViewBarItemXPosition(SelectionIndex + 1)
            };
        }

        private void ShowContent()
        {
            _tree = new Tree();
            if (SingleElementSelection)
            {
                ShowCurrentHierarchy();
            }
            else
            {
                ShowAllHierarchies();
            }
        }

        /// <summary>
        /// One collapsed row per element selection of the view, each holding the element subtree of
        /// its hierarchy.
        /// </summary>
        private void ShowAllHierarchies()
        {
            _tree.RootItem.SetChildren(View.ElementSelections.Select(elementSelection =>
            {
                var elementSelectionItem = new TreeItem(_tree) { ModelObject = elementSelection, Expanded = false };
                UpdateHierarchyInElementSelection(elementSelectionItem, elementSelection);
                return elementSelectionItem;
            }));
        }

        private void ShowCurrentHierarchy()
        {
            _tree.RootItem.SetChildren(CreateElementChildrenRec(ElementSelection.Hierarchy.RootElement, _tree, ElementSelection));
        }

        /// <summary>
        /// A disabled selection gets no element children.
        /// </summary>
        private void UpdateHierarchyInElementSelection(TreeItem elementSelectionItem, ElementSelection elementSelection)
        {
            if (elementSelection.Enabled)
            {
                elementSelectionItem.SetChildren(CreateElementChildrenRec(elementSelection.Hierarchy.RootElement, elementSelectionItem.OwnerTree, elementSelection));
            }
        }

        /// <summary>
        /// Builds one TreeItem per child of parentElement and recurses into children that are
        /// already loaded. Select is deferred, so the items are only created when the caller
        /// enumerates the result.
        /// </summary>
        private IEnumerable<TreeItem> CreateElementChildrenRec(Element parentElement, Tree tree, ElementSelection selection)
        {
            return parentElement.Children.Select(element =>
            {
                // A top-level element opens on its own only if it is the sole top-level element
                // with children and those children are loaded. Example: with A having loaded
                // children and B none, A starts expanded; if B also had children, both would start
                // collapsed.
                bool expanded = element.Level.Index == 0 && element.HasChildren && element.ChildrenAvailable && element.Parent.Children.All(topLevelElement => topLevelElement == element || !topLevelElement.HasChildren);
                var elementItem = new TreeItem(tree)
                {
                    ModelObject = new SelectableElement { Element = element, Selection = selection },
                    Expanded = expanded,
                };
                if (element.HasChildren)
                {
                    if (element.ChildrenAvailable)
                    {
                        elementItem.SetChildren(CreateElementChildrenRec(element, tree, selection));
                    }
                    else
                    {
                        // Marks that children exist but are not loaded, so expanding this row goes
                        // through LoadChildren.
                        elementItem.SetChildrenPresentButNotAvailable();
                    }
                }
                return elementItem;
            });
        }

        /// <summary>
        /// Rebuilds the whole list from the tree's visible items. The search-field row is added
        /// only on tablets, while a selection is chosen, search is allowed and the search bar is
        /// closed.
        /// </summary>
        public void UpdateItems(bool search = true)
        {
            _tree.UpdateVisibleItems();
            var views = new List<ViewBaseItem>();
            if (ElementSelection != null && search && _deviceService.IsTablet() && !SearchVisible)
            {
                views.Add(new ViewSearchItem { FocusListener = this });
            }

            var currentLevel = 0;
            foreach (var treeItem in _tree.VisibleItems)
            {
                if (treeItem.ModelObject is ElementSelection elementSelection)
                {
                    views.Add(new ViewSelectionItem { TreeItem = treeItem, ElementSelection = elementSelection });
                }
                else if (treeItem.ModelObject is SelectableElement selectableElement)
                {
                    views.Add(new ViewElementItem { TreeItem = treeItem, SelectableElement = selectableElement, ViewViewModel = this });
                    // Remembers the level of the last element row, so a loading row gets the level
                    // of the element above it. Example: expanding an unloaded element at level 2
                    // gives a ViewLoadingItem with Level 2.
                    currentLevel = selectableElement.Element.Level.Index;
                }
                else
                {
                    // Any item without a selection or element model, such as the waiting child
                    // from ToggleItemExpansionAsync, becomes a loading row.
                    views.Add(new ViewLoadingItem { TreeItem = treeItem, Level = currentLevel });
                }
            }

            // Items is replaced, not changed in place, so bound views get a single
            // property-changed event.
            Items = new ObservableCollection<ViewBaseItem>(views);
        }

        /// <summary>
        /// Shows the search hits as rows; an empty result gives a single no-results hint row, and
        /// no search yet gives an empty list.
        /// </summary>
        public void UpdateSearchItems()
        {
            var items = new List<ViewBaseItem>();
            if (_searchResult != null)
            {
                if (_searchResult.Count == 0)
                {
                    items.Add(new ViewSearchProxyItem { Hint = Strings.NoResultsHint, HintVisible = true, ActivityIndicatorVisible = false });
                }
                foreach (var element in _searchResult)
                {
                    items.Add(new ViewSearchResultItem { SelectableElement = element, ViewViewModel = this });
                }
            }
            Items = new ObservableCollection<ViewBaseItem>(items);
        }
        /// <summary>
        /// Replaces the whole list with a single hint or spinner row.
        /// </summary>
        public void UpdateSearchProxy(string hint, bool hintVisible, bool activityIndicatorVisible)
        {
            var items = new List<ViewBaseItem>();

            items.Add(new ViewSearchProxyItem { Hint = hint, HintVisible = hintVisible, ActivityIndicatorVisible = activityIndicatorVisible });

            Items = new ObservableCollection<ViewBaseItem>(items);
        }
        MvxCommand _searchCancelClickedCommand;
        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public ICommand SearchCancelClickedCommand => _searchCancelClickedCommand = _searchCancelClickedCommand ??
                                                       new MvxCommand(() => SetupSearchBar(false));
        IMvxCommand<string> _searchSubmitClickedCommand;
        public IMvxCommand<string> SearchSubmitClickedCommand => _searchSubmitClickedCommand = _searchSubmitClickedCommand ??
                                                                   new MvxCommand<string>(OnSearchSubmit);

        IMvxCommand<string> _searchQueryChangedCommand;
        public IMvxCommand<string> SearchQueryChangedCommand => _searchQueryChangedCommand = _searchQueryChangedCommand ??
                                                                   new MvxCommand<string>(OnSearchQueryChange);



        MvxAsyncCommand<ViewBaseItem> _itemClickedCommand;
        public ICommand ItemClickedCommand => _itemClickedCommand = _itemClickedCommand ??
                                                   new MvxAsyncCommand<ViewBaseItem>(DoSelectItem);
        /// <summary>
        /// Only tree rows react to a tap, and only when their item allows changing expansion;
        /// search rows select through their own members.
        /// </summary>
        private async Task DoSelectItem(ViewBaseItem selectedItem)
        {
            if (selectedItem is ViewBaseTreeItem baseItem && baseItem.TreeItem is TreeItem item)
            {
                if (item.CanChangeExpansion)
                {
                    await ToggleItemExpansionAsync(item);
                }
            }
        }

        MvxCommand _closeClickedCommand;
        public ICommand CloseClickedCommand => _closeClickedCommand = _closeClickedCommand ??
                                                   new MvxCommand(Close);

        /// <summary>
        /// Publishes before closing, so listeners receive this view model while it still holds the
        /// chosen selections.
        /// </summary>
        public void Close()
        {
            if (ShouldClose())
            {
                Messenger.Publish(new ViewSelectedMessage(this));
                MvxNavigationService.Close(this);
            }
        }

        private async Task ToggleItemExpansionAsync(TreeItem item)
        {
            try
            {
                item.Expanded = !item.Expanded;

                // Mark any un-populated item as waiting for data
                if (item.Expanded && item.HasChildren && !item.ChildrenAvailable)
                {
                    // Shows a placeholder child right away, so the list gets a loading row while
                    // the children load.
                    item.SetWaitingChild(new TreeItem(item.OwnerTree));
                    UpdateItems();
                }

                // Only an expanded item whose children are missing starts a load; collapsing, or
                // expanding an already loaded item, only redraws.
                if (item.Expanded && item.HasChildren && !item.ChildrenAvailable)
                {
                    var children = await LoadChildren(item);
                    item.SetChildren(children);
                    UpdateItems();
                }
                else
                {
                    UpdateItems();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while expanding item.");
            }
        }

        /// <summary>
        /// Expects the item's model to be a SelectableElement; any other model makes the cast
        /// throw, which ToggleItemExpansionAsync catches. Loads the element's children for the
        /// view's report, then builds their items with the same selection.
        /// </summary>
        private async Task<IEnumerable<TreeItem>> LoadChildren(TreeItem item)
        {
            var selectableElement = (SelectableElement)item.ModelObject;
            await selectableElement.Element.EnsureChildrenAvailable(View.ReportID);

            return CreateElementChildrenRec(selectableElement.Element, item.OwnerTree, selectableElement.Selection);
        }

        /// <summary>
        /// Returns false if any checked selection holds both an ancestor and its descendant, and
        /// shows a dialog without waiting for it. In all-hierarchies mode the message also names
        /// the hierarchy of the first such selection.
        /// </summary>
        public bool ShouldClose()
        {
            if (View == null)
            {
                return true;
            }

            var ancestorDescendantPairSelectionUsed = AllElementSelections().FirstOrDefault(selection => selection.HasAncestorDescendantPair());
            if (ancestorDescendantPairSelectionUsed == null)
            {
                return true;
            }
            DialogService.ShowDialogAsync(Strings.AncestorAndDescendantSelectedTitle, Strings.AncestorAndDescendantSelectedMessage + (SingleElementSelection ? "" : "\n" + Strings.AncestorAndDescendantSelectedHierarchy(ancestorDescendantPairSelectionUsed.Hierarchy.Name)), Strings.OK);
            return false;
        }

        /// <summary>
        /// Single mode checks only the current selection; otherwise every selection of the view.
        /// </summary>
        private IEnumerable<ElementSelection> AllElementSelections()
        {
            if (SingleElementSelection)
            {
                return new[] {ElementSelection};
            }
            else
            {
                return View.ElementSelections;
            }
        }

        /// <summary>
        /// Checked in order: a visible picker is closed first, then the hierarchy button opens the
        /// picker, and otherwise the screen closes.
        /// </summary>
        protected override void ToolbarLeftButtonClicked()
        {
            base.ToolbarLeftButtonClicked();

            if (HierarchyVisible)
            {
                HierarchyVisible = false;
                UpdateItems();
            }
            else if(ToolbarViewModel.ViewButtons != null && ToolbarViewModel.ViewButtons.Contains(ReportViewButton.Hierarchy))
            {
                ShowHierarchies();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Next: moves the selection to the next element if there is one, then closes, which still
        /// passes through ShouldClose.
        /// </summary>
        protected override void ToolbarRight2ButtonClicked()
        {
            base.ToolbarRight2ButtonClicked();

            if (ElementSelection.NextElement != null)
            {
                ElementSelection.SetElement(ElementSelection.NextElement);
            }
            Close();
        }
        /// <summary>
        /// Previous: same as Next, but moves to the previous element.
        /// </summary>
        protected override void ToolbarRight1ButtonClicked()
        {
            base.ToolbarRight1ButtonClicked();

            if (ElementSelection.PreviousElement != null)
            {
                ElementSelection.SetElement(ElementSelection.PreviousElement);
            }
            Close();
        }

        /// <summary>
        /// async void because it is bound as a command handler, so errors from the search are
        /// caught here; the search row then asks for a new search.
        /// </summary>
        public async void OnSearchSubmit(string text)
        {
            SearchFocused = false;
            try
            {
                await SearchFor(text);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while searching.");
                UpdateSearchProxy(Strings.StartSearchingHint, true, false);
            }
        }

        /// <summary>
        /// Shows a spinner row and searches the current selection's hierarchy for the report. Each
        /// hit is wrapped with the view's selection for that hierarchy, and the hits are sorted by
        /// display name.
        /// </summary>
        private async Task SearchFor(string searchTerm)
        {
            UpdateSearchProxy("", false, true);
            var hierarchyToSearch = ElementSelection.Hierarchy;
            var elements = await hierarchyToSearch.Search(searchTerm, View.ReportID);
            _searchResult = elements.Select(a => new SelectableElement { Element = a, Selection = View.SelectionByHierarchy(hierarchyToSearch) }).OrderBy(a => a.Element.DisplayName).ToList();
            UpdateSearchItems();
        }

        /// <summary>
        /// Clearing the text goes back to the tree without the search-field row; any other text
        /// shows the start-searching hint until the search is submitted.
        /// </summary>
        public void OnSearchQueryChange(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                UpdateItems(search: false);
            }
            else
            {
                UpdateSearchProxy(Strings.StartSearchingHint, true, false);
            }
        }

        /// <summary>
        /// Only gaining focus opens the search bar; losing focus changes nothing.
        /// </summary>
        public void OnFocusChange(bool hasFocus)
        {
            if (hasFocus)
            {
                SetupSearchBar(true);
            }
        }

        /// <summary>
        /// Toolbar and search bar are never visible together. The search-field row is listed only
        /// while the bar is closed.
        /// </summary>
        public void SetupSearchBar(bool enabled)
        {
            ToolbarVisible = !enabled;
            SearchVisible = enabled;

            if (enabled)
            {
                SearchFocused = true;
            }

            UpdateItems(search: !enabled);
        }

        MvxCommand<ViewSelectionItem> _searchClickedCommand;
        public IMvxCommand<ViewSelectionItem> SearchClickedCommand => _searchClickedCommand = _searchClickedCommand ??
                                                    new MvxCommand<ViewSelectionItem>(DoSearch);

        /// <summary>
        /// In all-hierarchies mode, this sets which selection the search runs on.
        /// </summary>
        private void DoSearch(ViewSelectionItem item)
        {
            ElementSelection = item.ElementSelection;
            SetupSearchBar(true);
        }

        MvxCommand<ViewSelectionItem> _hierarchyClickedCommand;
        public IMvxCommand<ViewSelectionItem> HierarchyClickedCommand => _hierarchyClickedCommand = _hierarchyClickedCommand ??
                                                   new MvxCommand<ViewSelectionItem>(DoHierarchy);

        /// <summary>
        /// Keeps the row's TreeItem so that HierarchyChanged can rebuild that subtree after a new
        /// hierarchy is chosen.
        /// </summary>
        private void DoHierarchy(ViewSelectionItem item)
        {
            ElementSelection = item.ElementSelection;
            ElementSelectionItem = item.TreeItem;
            ShowHierarchies();
        }

        private void ShowHierarchies()
        {
            HierarchyViewModel = new HierarchyViewModel(Messenger);
            HierarchyViewModel.Init(ElementSelection);
            HierarchyVisible = true;
            // Subscribes on every opening of the picker, after dropping the subscription of an
            // earlier opening. The token is also released when a different hierarchy is picked
            // and when the screen is destroyed.
            if (_hierarchySelectedToken != null)
            {
                Messenger.Unsubscribe<HierarchySelectedMessage>(_hierarchySelectedToken);
            }
            _hierarchySelectedToken = Messenger.Subscribe<HierarchySelectedMessage>(OnHierarchySelectedMessageArrived);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            if (_hierarchySelectedToken != null)
            {
                Messenger.Unsubscribe<HierarchySelectedMessage>(_hierarchySelectedToken);
            }
        }

        /// <summary>
        /// Picking the same hierarchy keeps the picker and its subscription and only redraws. A
        /// different one unsubscribes, loads its elements, switches the selection, closes the
        /// picker and rebuilds the tree. The finally block redraws whether it succeeds or fails.
        /// </summary>
        private async void OnHierarchySelectedMessageArrived(HierarchySelectedMessage message)
        {
            var oldHierarchy = ElementSelection.Hierarchy;
            var newHierarchy = message.Hierarchy;
            try
            {
                if (newHierarchy != oldHierarchy)
                {
                    Messenger.Unsubscribe<HierarchySelectedMessage>(_hierarchySelectedToken);
                    await newHierarchy.EnsureElementsAvailable(View.ReportID); // Has to happen before "ChangeHierarchy" execution, because otherwise the "owner element" of the selection is null which is not allowed (especially for the root element selection).
                    ElementSelection.ChangeHierarchy(newHierarchy);
                    // Closing the picker restores the toolbar, so the title set below for single
                    // mode is not overwritten.
                    HierarchyVisible = false;

                    HierarchyChanged();

                    if (SingleElementSelection)
                    {
                        ToolbarViewModel.Title = ElementSelection.Hierarchy.Name;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while selecting hierarchy.");
            }
            finally
            {
                UpdateItems();
            }
        }

        /// <summary>
        /// Single mode rebuilds the whole tree; otherwise only the subtree under the row stored by
        /// DoHierarchy.
        /// </summary>
        private void HierarchyChanged()
        {
            if (SingleElementSelection)
            {
                ShowCurrentHierarchy();
            }
            else
            {
                UpdateHierarchyInElementSelection(ElementSelectionItem, ElementSelection);
            }
        }

        /// <summary>
        /// Example: a dimension with only one hierarchy gives false, so no hierarchy button is
        /// offered.
        /// </summary>
        public static bool CanChangeHierarchy(ElementSelection elementSelection)
        {
            return elementSelection.Hierarchy.Dimension.Hierarchies.Count > 1;
        }
    }
}
