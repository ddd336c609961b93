/*
 * Prepare keeps the navigation parameters. Initialize then loads the application's details, builds
 * a Tree of TreeItems from its report root, reopens the folders listed in the parameters and
 * selects the current report or folder. The flat Items list that the view binds to is rebuilt from
 * the tree's visible items after each expansion change. When a report is chosen, the folder
 * numbers still open go back in the selection message, in the same form OpenNodes accepts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.Messages;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Pelmerel.Mobile.Commons.Core.DataStructures;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;

namespace DeltaMasterApp.Mvx.Core.ViewModels.App.ReportTree
{
    /// <summary>
    /// Opens the report tree of an application at the current report or folder.
    /// </summary>
    public class ReportTreeModelParams
    {
        public int ApplicationId { get; set; }
        public int CurrentTreeItemId { get; set; }
        public int CurrentFolderId { get; set; }
        /// <summary>
        /// Numbers of the folders to show expanded; null counts as none.
        /// </summary>
        public List<int> OpenNodes { get; set; }
        /// <summary>
        /// The report's Index, not its ID. It is matched only when IsFolderSelected is false.
        /// </summary>
        public int CurrentReportIndex { get; set; }
        public bool IsFolderSelected { get; set; }
    }

    /// <summary>
    /// The folders and reports of the current application as a tree. Choosing a report or a
    /// folder closes the tree with true and then announces the choice, so the caller, which
    /// subscribes once the tree has closed, receives it.
    /// </summary>
    public class ReportTreeModel : MvxViewModel<ReportTreeModelParams, BoolParam>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxMessenger _messenger;
        private readonly DataService _dataService;
        private ReportTreeModelParams _parameter;
        private Tree _tree;

        private ObservableCollection<TreeItem> _items;
        public ObservableCollection<TreeItem> Items
        {
            get => _items;
            private set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Null until Initialize has built the tree.
        /// </summary>
        public TreeItem SelectedItem => _tree?.SelectedItem;

        public ReportTreeModel(IMvxNavigationService navigationService, IMvxMessenger messenger, DataService dataService)
        {
            _navigationService = navigationService;
            _messenger = messenger;
            _dataService = dataService;
        }

        public override void Prepare(ReportTreeModelParams parameter)
        {
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            var details = (ApplicationDetails)await _dataService.GetObjectBundleByIDAsync(new ID(new ApplicationID(_parameter.ApplicationId), ObjectType.ApplicationDetails));
            _tree = new Tree();
            // Only items whose details are available enter the tree, at every level, so a folder
            // whose children all lack details stays in the tree but empty.
            foreach (var child in details.ReportRoot.Children.Where(c => c.DetailsAvailable))
            {
                _tree.Add(CreateItem(child));
            }
            var openNodes = _parameter.OpenNodes ?? new List<int>();
            // The flag is OR-ed, so an item that is already expanded is never closed here. Of the
            // items visited, only folders whose number is in OpenNodes are opened.
            _tree.RootItem.TraverseTree(item => item.Expanded |= item.ModelObject is Folder folder && openNodes.Contains(folder.BasicID.AsNumber()), item => true);
            // With IsFolderSelected, the folder numbered CurrentFolderId is wanted; otherwise the
            // report with CurrentReportIndex. The null check below covers the case where nothing
            // matches.
            _tree.SelectedItem = _tree.FindItem(_tree.RootItem, item => _parameter.IsFolderSelected
                ? item.ModelObject is Folder folder && folder.BasicID.AsNumber() == _parameter.CurrentFolderId
                : item.ModelObject is Report report && report.Index == _parameter.CurrentReportIndex);
            if (_tree.SelectedItem != null)
            {
                // Runs before UpdateItems so that the visible list reflects whatever this changes.
                _tree.EnsureItemIsVisible(_tree.SelectedItem, out _);
            }
            UpdateItems();
        }

        private TreeItem CreateItem(ReportTreeItem reportTreeItem)
        {
            // Recurses depth-first, so the whole filtered subtree is built before the item is
            // returned to its parent.
            var item = new TreeItem(_tree) { ModelObject = reportTreeItem };
            foreach (var child in reportTreeItem.Children.Where(c => c.DetailsAvailable))
            {
                item.Add(CreateItem(child));
            }
            return item;
        }

        private void UpdateItems()
        {
            _tree.UpdateVisibleItems();
            // A new collection replaces the old one and the setter raises PropertyChanged; the
            // bound list is never edited in place.
            Items = new ObservableCollection<TreeItem>(_tree.VisibleItems);
        }

        /// <summary>
        /// Collected only from visible items, so an expanded folder inside a closed one is not
        /// reported.
        /// </summary>
        private List<int> OpenNodes => _tree.VisibleItems.Where(item => item.Expanded && item.ModelObject is Folder)
                                                         .Select(item => ((Folder)item.ModelObject).BasicID.AsNumber()).ToList();

        private IMvxCommand<TreeItem> _itemClickedCommand;
        /// <summary>
        /// A report is chosen; a folder opens or closes.
        /// </summary>
        public IMvxCommand<TreeItem> ItemClickedCommand => _itemClickedCommand ??= new MvxCommand<TreeItem>(async item =>
        {
            if (item.ModelObject is Report report)
            {
                await _navigationService.Close(this, new BoolParam { Param = true });
                // The message carries the report's index, the folders open right now and the
                // report's own number.
                _messenger.Publish(new ReportSelectedMessage(this, report.Index, OpenNodes, report.BasicID.AsNumber()));
            }
            else if (item.CanChangeExpansion)
            {
                // Items is a snapshot of the visible items, so it has to be rebuilt after every
                // toggle; a folder whose expansion cannot change ignores the click.
                _tree.SetItemExpanded(item, !item.Expanded);
                UpdateItems();
            }
        });

        private IMvxCommand<TreeItem> _folderSelectedCommand;
        /// <summary>
        /// Shows the folder's dashboard page.
        /// </summary>
        public IMvxCommand<TreeItem> FolderSelectedCommand => _folderSelectedCommand ??= new MvxCommand<TreeItem>(async item =>
        {
            if (item.ModelObject is Folder folder)
            {
                await _navigationService.Close(this, new BoolParam { Param = true });
                // The folder's number goes into both message arguments.
                _messenger.Publish(new FolderSelectedMessage(this, folder.BasicID.AsNumber(), folder.BasicID.AsNumber()));
            }
        });

        private IMvxCommand _closeCommand;
        /// <summary>
        /// Closes with false, whereas a choice closes with true.
        /// </summary>
        public IMvxCommand CloseCommand => _closeCommand ??= new MvxCommand(() => _navigationService.Close(this, new BoolParam { Param = false }));
    }
}
