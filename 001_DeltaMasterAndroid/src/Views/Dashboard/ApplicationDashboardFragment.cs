/*
 * Shows the view model's applications and application groups in a recycler view, laid out as a
 * grid or a list depending on the is_grid boolean resource. OnCreateView finds the recycler view
 * and either sets it up at once or waits for the first non-empty ApplicationsAndGroups change
 * before choosing the layout through Setup. In the grid, DmSpanSizeLookup makes each group entry
 * span a whole row, so groups act as headers between application cells. The first visible position
 * is saved to the state bundle and scrolled to when the view is recreated, and GetClickedView
 * hands out the card view of a laid-out item.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using DeltaMaster.Android.UI.Dashboard;
using DeltaMaster.Android.Views.Common;
using DeltaMaster.Android.Views.Dashboard.Common;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace DeltaMaster.Android.Views.Dashboard
{
    [MvxFragmentPresentation(typeof(DashboardsViewModel), Resource.Id.viewpager, false)]
    [Register("deltamaster.android.views.dashboard.ApplicationDashboardFragment")]
    public class ApplicationDashboardFragment : MvxFragment<ApplicationDashboardViewModel>, IClickedViewHandler
    {
        private DeltaMvxRecyclerView _recyclerView;
        /// <summary>
        /// Bundle key for the first visible item position, written in OnSaveInstanceState and read
        /// back in OnCreateView.
        /// </summary>
        private readonly string POSITION = "position";
        /// <summary>
        /// Waits for the first applications; removed once they are set up, or when the view goes.
        /// </summary>
        private PropertyChangedEventHandler _applicationsChangedHandler;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_application_dashboard, null);

            _recyclerView = view.FindViewById<DeltaMvxRecyclerView>(Resource.Id.rv_applications);

            if (_recyclerView != null)
            {
                // With no data yet, this waits for the collection property to be set to applications
                // and builds the layout then, once. Otherwise it sets up at once.
                if (ViewModel.ApplicationsAndGroups == null || ViewModel.ApplicationsAndGroups.Count == 0)
                {
                    // The handler is kept in a field so it can unsubscribe itself here and so
                    // OnDestroyView can remove it if data never arrived.
                    ViewModel.PropertyChanged += _applicationsChangedHandler = (sender, args) =>
                    {
                        if (args.PropertyName == nameof(ViewModel.ApplicationsAndGroups) && ViewModel.ApplicationsAndGroups?.Count > 0)
                        {
                            // Unsubscribing before Setup means a later reassignment of the
                            // collection does not add a second item decoration or replace the
                            // adapter again.
                            ViewModel.PropertyChanged -= _applicationsChangedHandler;
                            Setup();
                        }
                    };
                }
                else
                {
                    Setup();
                }
            }

            if (savedInstanceState != null)
            {
                // A missing key yields -1; together with the check below, -1 and 0 both leave the
                // list at its start, which is already where a new list begins.
                var position = savedInstanceState.GetInt(POSITION, -1);
                if (position > 0)
                {
                    _recyclerView?.ScrollToPosition(position);
                }
            }

            return view;
        }

        private void Setup()
        {
            // The boolean resource can differ by device configuration, so the same code picks a
            // grid or a list per screen.
            if (Resources.GetBoolean(Resource.Boolean.is_grid))
                SetupGrid();
            else
                SetupList();
        }

        private void SetupGrid()
        {
            var layoutManager = new GridLayoutManager(Context, UIHelper.CalculateGridColumnCount(Context));
            // Group entries take every column and applications one, so with 3 columns each group
            // fills its own row.
            layoutManager.SetSpanSizeLookup(new DmSpanSizeLookup(ViewModel, layoutManager));
            _recyclerView.AddItemDecoration(new GridItemDecoration(Context));
            // With clipping off, items scroll through the padding instead of being cut at its
            // edge.
            _recyclerView.SetClipToPadding(false);
            _recyclerView.SetLayoutManager(layoutManager);
            _recyclerView.ItemTemplateSelector = new ApplicationListTemplateSelector();
            _recyclerView.Adapter = new ApplicationGridListAdapter(BindingContext as IMvxAndroidBindingContext);
            // Without real groups there are no header rows, so equal top and bottom padding is
            // applied to the recycler view instead.
            if (!ViewModel.HasRealGroups)
            {
                var topBottomMargin = UIHelper.CalculateGridTopBottomPadding(Context);
                _recyclerView.SetPadding(_recyclerView.PaddingLeft, topBottomMargin, _recyclerView.PaddingRight, topBottomMargin);
            }
        }

        private void SetupList()
        {
            _recyclerView.SetClipToPadding(true);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerView.ItemTemplateSelector = new ApplicationListTemplateSelector();
            _recyclerView.Adapter = new ApplicationListAdapter(BindingContext as IMvxAndroidBindingContext);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            if (_recyclerView?.GetLayoutManager() is LinearLayoutManager linearLayoutManager)
            {
                // The first visible adapter position is stored as is, with any group entries
                // before it counted.
                var position = linearLayoutManager.FindFirstVisibleItemPosition();
                outState.PutInt(POSITION, position);
            }
            else if (_recyclerView?.GetLayoutManager() is GridLayoutManager gridLayoutManager)
            {
                var position = gridLayoutManager.FindFirstVisibleItemPosition();
                // Group entries before the position are subtracted, e.g. for [Group, App, App,
                // Group, App] and first visible 4, the two groups at 0 and 3 give a stored 2.
                position = position - GetHeadersTillPosition(position, true);
                outState.PutInt(POSITION, position);
            }

            base.OnSaveInstanceState(outState);
        }

        public override void OnDestroyView()
        {
            // Removing a handler that already removed itself, or that was never set and is null,
            // changes nothing, so this is harmless whichever path OnCreateView took.
            ViewModel.PropertyChanged -= _applicationsChangedHandler;
            base.OnDestroyView();
        }

        /// <summary>
        /// With headersIncludedInList, counts group entries among the first pos entries, returning
        /// 0 for a negative pos such as -1 from an empty layout.
        /// </summary>
        private int GetHeadersTillPosition(int pos, bool headersIncludedInList)
        {
            if (headersIncludedInList)
            {
                if (pos < 0)
                    return 0;

                // GetRange needs pos to be no larger than the number of entries in the collection.
                return ViewModel
                    .ApplicationsAndGroups
                    .ToList()
                    .GetRange(0, pos)
                    .OfType<ApplicationGroup>()
                    .Count();
            }

            var headerCount = 0;

            // Each group found extends the bound by one, so the scan stops only after pos
            // non-group entries; for [Group, App, App, Group, App] and pos 2 it visits indices 0
            // to 2 and returns 1.
            for (int i = 0, count = pos; i < count; i++)
            {
                var appOrGroup = ViewModel?.ApplicationsAndGroups;
                if (appOrGroup != null && appOrGroup.Count > i && appOrGroup[i] is ApplicationGroup)
                {
                    headerCount++;
                    count++;
                }
            }
            return headerCount;
        }

        /// <summary>
        /// This returns the card view of the item at the given layout position. It returns null
        /// when the recycler view is missing or the item is not laid out, e.g. off screen.
        /// </summary>
        public View GetClickedView(int position)
        {
            return _recyclerView
                ?.FindViewHolderForLayoutPosition(position)
                ?.ItemView
                .FindViewById(Resource.Id.cv_main_view);
        }

        /// <summary>
        /// Gives every ApplicationGroup entry the full span count and every other entry one cell.
        /// </summary>
        private class DmSpanSizeLookup : GridLayoutManager.SpanSizeLookup
        {
            private readonly DeltaMasterApp.Mvx.Core.ViewModels.Dashboard.ApplicationDashboardViewModel _viewModel;
            private readonly GridLayoutManager _layoutManager;

            public DmSpanSizeLookup(DeltaMasterApp.Mvx.Core.ViewModels.Dashboard.ApplicationDashboardViewModel viewModel, GridLayoutManager layoutManager)
            {
                _viewModel = viewModel;
                _layoutManager = layoutManager;
            }

            public override int GetSpanSize(int position)
            {
                var appOrGroup = _viewModel?.ApplicationsAndGroups;
                // A position outside the current collection, or no collection at all, gets a
                // single cell rather than indexing past the end.
                if (appOrGroup == null || position < 0 || position >= appOrGroup.Count)
                    return 1;

                if (appOrGroup[position] is ApplicationGroup)
                    return _layoutManager.SpanCount;
                return 1;
            }
        }
    }
}
