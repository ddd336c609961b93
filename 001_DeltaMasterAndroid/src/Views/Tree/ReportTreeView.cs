/*
 * Hosts the report tree screen as an activity bound to ReportTreeModel: creation inflates the tree
 * layout and sets up its list, and the status bar takes the colour of the modal toolbar.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportTree;

namespace DeltaMaster.Android.Views.Tree
{
    /// <summary>
    /// The report tree of the current application.
    /// </summary>
    [Activity(Label = "Reports", Theme = "@style/Theme.Settings")]
    public class ReportTreeView : BaseFragmentActivity<ReportTreeModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.reporttree_view);
            // A RecyclerView without a layout manager lays out no rows; this one stacks them
            // vertically.
            FindViewById<DeltaMvxRecyclerView>(Resource.Id.recyclerView).SetLayoutManager(new LinearLayoutManager(this));
        }

        protected override Color GetStatusBarColor()
        {
            return new Color(ContextCompat.GetColor(this, Resource.Color.dm_modal_toolbar));
        }
    }
}
