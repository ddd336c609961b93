/*
 * Row models for the list on the view screen: one class per kind of row that ViewViewModel puts
 * into its Items collection. Tree rows wrap a TreeItem of the view tree, and search rows show a
 * search field, a hint or spinner, or one search hit. Element and search-result rows keep a link
 * back to the view model. After changing an element's selection they call UpdateItems or
 * UpdateSearchItems, so the list is rebuilt and every row shows the new state.
 */
using Pelmerel.Mobile.Commons.Core.DataStructures;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using DeltaMasterApp.Mvx.Core.Utils;

namespace DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView
{
    /// <summary>
    /// Common base with no data, so one ObservableCollection can hold rows of every kind.
    /// </summary>
    public class ViewBaseItem
    {
    }

    public class ViewBaseTreeItem : ViewBaseItem
    {
        public TreeItem TreeItem { get; set; }
    }
    /// <summary>
    /// Search-field row; ViewViewModel passes itself as FocusListener, so focusing the field opens
    /// the search bar.
    /// </summary>
    public class ViewSearchItem : ViewBaseItem
    {
        public IFocusListener FocusListener { get; set; }
    }

    /// <summary>
    /// A single row shown in place of results: a hint text, an activity indicator while a search
    /// runs, or both hidden.
    /// </summary>
    public class ViewSearchProxyItem : ViewBaseItem
    {
        public string Hint { get; set; }
        public bool HintVisible { get; set; }
        public bool ActivityIndicatorVisible { get; set; }
    }

    public class ViewSearchResultItem : ViewBaseItem
    {
        public SelectableElement SelectableElement { get; set; }
        public ViewViewModel ViewViewModel { get; set; }
        /// <summary>
        /// Setting false does nothing. Only setting true, when CanSingleSelect allows it, picks the
        /// element alone and rebuilds the search results.
        /// </summary>
        public bool IsSelected
        {
            get => SelectableElement.IsSelected;
            set
            {
                if (value == true && SelectableElement.CanSingleSelect())
                {
                    SelectableElement.SingleSelect();
                    ViewViewModel.UpdateSearchItems();
                }
            }
        }

        /// <summary>
        /// Adding is tried first. An element that can be neither added nor removed stays as it is,
        /// and no refresh happens.
        /// </summary>
        public void AddOrRemoveSelection()
        {
            if (SelectableElement.CanAddToSelection)
            {
                SelectableElement.AddToSelection();
                ViewViewModel.UpdateSearchItems();
            }
            else if (SelectableElement.CanRemoveFromSelection)
            {
                SelectableElement.RemoveFromSelection();
                ViewViewModel.UpdateSearchItems();
            }
        }
    }
    /// <summary>
    /// Header row for one element selection in the all-hierarchies tree; the search and hierarchy
    /// commands take this row as their argument.
    /// </summary>
    public class ViewSelectionItem : ViewBaseTreeItem
    {
        public ElementSelection ElementSelection { get; set; }
    }

    /// <summary>
    /// An element row of the view tree; changing its selection redraws the tree.
    /// </summary>
    public class ViewElementItem : ViewBaseTreeItem
    {
        public SelectableElement SelectableElement { get; set; }
        public ViewViewModel ViewViewModel { get; set; }

        /// <summary>
        /// Checking the row picks the element alone, as in the search results.
        /// </summary>
        public bool IsSelected
        {
            get => SelectableElement.IsSelected;
            set
            {
                if (value && SelectableElement.CanSingleSelect())
                {
                    SelectableElement.SingleSelect();
                    ViewViewModel.UpdateItems();
                }
            }
        }

        public void AddOrRemoveSelection()
        {
            if (SelectableElement.CanAddToSelection)
            {
                SelectableElement.AddToSelection();
                ViewViewModel.UpdateItems();
            }
            else if (SelectableElement.CanRemoveFromSelection)
            {
                SelectableElement.RemoveFromSelection();
                ViewViewModel.UpdateItems();
            }
        }
    }

    /// <summary>
    /// The placeholder row shown at Level while an element's children load.
    /// </summary>
    public class ViewLoadingItem : ViewBaseTreeItem
    {
        public int Level { get; set; }
    }
}
