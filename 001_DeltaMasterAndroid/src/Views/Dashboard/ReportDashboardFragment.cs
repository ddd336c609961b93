/*
 * Shows one application folder's reports as a page of the dashboards pager. Wide screens get a
 * grid with padding and decoration, other screens a plain list. Each created view registers its
 * recycler view in a static map by application and folder; GetClickedView uses it to give
 * DashboardsView an item's view for placing context menus.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Android.Views;
using DeltaMaster.Android.UI.Dashboard;
using DeltaMaster.Android.Utils;
using DeltaMaster.Android.Views.Common;
using DeltaMaster.Android.Views.Dashboard.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace DeltaMaster.Android.Views.Dashboard
{
    [MvxFragmentPresentation(typeof(DashboardsViewModel), Resource.Id.viewpager, false)]
    [Register("deltamaster.android.views.dashboard.ReportDashboardFragment")]
    public class ReportDashboardFragment : MvxFragment<ReportDashboardViewModel>, IClickedViewHandler
    {

        /// <summary>
        /// The map is static, with one entry per application and folder key. Recreating a page
        /// overwrites its entry, and destroying the page's view removes it.
        /// </summary>
        private static readonly Dictionary<string, DeltaMvxRecyclerView> RecyclerViews =
            new Dictionary<string, DeltaMvxRecyclerView>();

        /// <summary>
        /// Built from the same parts as the report dashboard tag, so one folder maps to one entry.
        /// </summary>
        private string RecyclerViewKey => $"{ViewModel.Application.BasicID.ID}-{ViewModel.Folder.BasicID.RelativeFolderID}";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflated with no parent; the pager attaches the returned view.
            var view = this.BindingInflate(Resource.Layout.dashboard_report_children_fragment, null);
            var recyclerView = view.FindViewById<DeltaMvxRecyclerView>(Resource.Id.report_dashboard_recyclerview);

            UIHelper.SetupRecyclerView(Context, recyclerView);

            // Only wide screens swap in the grid decoration, padding and adapter; narrow screens
            // keep whatever adapter the layout's binding supplies.
            if (Resources.GetBoolean(Resource.Boolean.isWideScreen))
            {
                recyclerView.AddItemDecoration(new GridItemDecoration(Context));
                var sidePadding = UIHelper.CalculateGridTopBottomPadding(Context);
                recyclerView.SetPadding(recyclerView.PaddingLeft, sidePadding, recyclerView.PaddingRight,
                    sidePadding);
                recyclerView.Adapter = new ReportGridListAdapter(BindingContext as IMvxAndroidBindingContext);
            }

            RecyclerViews[RecyclerViewKey] = recyclerView;

            return view;
        }

        public override void OnDestroyView()
        {
            // Removed before the base teardown so the map never keeps a view that is no longer
            // shown.
            RecyclerViews.Remove(RecyclerViewKey);
            base.OnDestroyView();
        }

        public View GetClickedView(int position)
        {
            // A fragment whose view is not created has no entry, and then null is returned.
            if (RecyclerViews.ContainsKey(RecyclerViewKey))
            {
                // FindViewHolderForLayoutPosition returns null for items not laid out, e.g. off
                // screen, and so does this then.
                return RecyclerViews[RecyclerViewKey].FindViewHolderForLayoutPosition(position)?.ItemView.FindViewById(Resource.Id.report_dashboard_view);
            }

            return null;
        }
    }
}
