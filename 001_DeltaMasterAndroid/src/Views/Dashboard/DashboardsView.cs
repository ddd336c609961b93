/*
 * Hosts a ViewPager with one dashboard page per view model in DashboardsViewModel's list, and
 * binds that list and the current page to this activity. When the list changes, the pages are
 * built the first time and updated after that; OnResume repeats both checks. It also places
 * context menus, by finding the clicked view in the current page's fragment and passing its screen
 * location to UIHelper. It imports a settings file waiting in SplashScreen.SettingsFileIntent,
 * asking for storage permission first and reloading applications afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.App;
using AndroidX.Fragment.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.ViewPager.Widget;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.ViewPager;
using MvvmCross.ViewModels;
using DeltaMaster.Android.UI.Dashboard;
using DeltaMaster.Android.Utils;
using DeltaMaster.Android.Views.Common;
using DeltaMaster.Android.Views.Dashboard.Common;
using DeltaMaster.Android.Views.Tree;
using DeltaMaster.Android.Widgets;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using DeltaMasterApp.Mvx.Core.ViewModels;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using AndroidX.Lifecycle;
using Microsoft.Extensions.Logging;
using ICSharpCode.SharpZipLib.Zip;
using Xamarin.Essentials;

namespace DeltaMaster.Android.Views.Dashboard
{
    [Activity(Label = "Dashboard", Theme = "@style/Theme.Dashboard")]
    public class DashboardsView : BaseFragmentActivity<DashboardsViewModel>, IContextMenuPositionService, IScreenService
    {
        #region Fields

        /// <summary>
        /// Request code matched in OnRequestPermissionsResult to pick out the storage request from
        /// other permission results.
        /// </summary>
        private const int RequestReadExternalStorage = 1;

        /// <summary>
        /// Null until InitUI builds the pages; the null checks use this to choose between a first
        /// build and an update. Index i matches DashboardViewModels[i].
        /// </summary>
        private List<MvxViewPagerFragmentInfo> _fragments;

        private ViewPager _viewPager;
        
        private HorizontalListView _viewBar;

        private IEnumerable<DashboardBaseViewModel> _dashboardViewModels;

        private int _currentPage;

        /// <summary>
        /// UpdateReports sets this to false so that the page change caused by its own
        /// SetCurrentItem leaves the view bar open. The next PageSelected event sets it back to
        /// true.
        /// </summary>
        private bool _shouldViewbarBeHidden = true;

        #endregion

        #region Properties

        public IEnumerable<DashboardBaseViewModel> DashboardViewModels
        {
            get { return _dashboardViewModels; }
            // The binding calls this setter, so each new list from the view model rebuilds or
            // updates the pages.
            set
            {
                _dashboardViewModels = value;
                DashboardViewModelsUpdated();
            }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            // A page change coming from the view model scrolls the pager with animation.
            set
            {
                _currentPage = value;
                ScrollToPage(CurrentPage);
            }
        }

        #endregion

        #region Methods

        #region Activity Implementation

        protected override void OnCreate(Bundle bundle)
        {
            // Turns off the activity's enter animation before it is created.
            this.OverridePendingTransition(0, 0);
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.dashboards_view);

            _viewPager = FindViewById<ViewPager>(Resource.Id.viewpager);
            _viewPager.PageSelected += ViewPager_PageSelected;

            _viewBar = FindViewById<HorizontalListView>(Resource.Id.viewbar);
        }

        protected override Color GetStatusBarColor()
        {
            return Color.Transparent;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            var bindingSet = this.CreateBindingSet<DashboardsView, DashboardsViewModel>();

            // Binds the two properties so the view model's list and page reach the setters above.
            bindingSet.Bind<DashboardsView>(this)
                        .For(v => v.DashboardViewModels)
                        .To(vm => vm.DashboardViewModels);

            bindingSet.Bind<DashboardsView>(this)
                        .For(v => v.CurrentPage)
                        .To(vm => vm.CurrentPage);
            

            bindingSet.Apply();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.ToolbarViewModel.Style = ToolbarStyle.Dashboard;
            ViewModel.NavigationbarViewModel.Style = NavigationbarStyle.Dashboard;

            // If InitUI ran while _viewPager was still null, it left _fragments null; this builds
            // the pages now.
            if (ViewModel.DashboardViewModels != null && _fragments == null)
            {
                InitUI();
            }

            // The view model raises this flag when its reports changed while the activity was not
            // showing; it is cleared once they are applied.
            if (ViewModel.DashboardViewModels != null && ViewModel.AreReportsUpdated)
            {
                UpdateReports();
                ViewModel.AreReportsUpdated = false;
            }
        }

        private void DashboardViewModelsUpdated()
        {
            if (ViewModel.DashboardViewModels != null)
            {
                // Started without awaiting, so the page update below does not wait for a settings
                // import.
                HandlePossibleSettingsImport();
                if (_fragments == null)
                {
                    InitUI();
                }
                else
                {
                    UpdateReports();
                }
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.HideViewBar();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // After a configuration change such as rotation, the view bar scrolls back to its
            // selected item.
            if (_viewBar != null && ViewModel != null && ViewModel.IsViewBarVisible)
            {
                _viewBar.ScrollToItem(ViewModel.ViewBarSelectionIndex);
            }
        }

        #endregion

        private void InitUI()
        {
            if (_viewPager != null)
            {
                _fragments = new List<MvxViewPagerFragmentInfo>();

                foreach(DashboardBaseViewModel viewModel in ViewModel.DashboardViewModels)
                {
                    _fragments.Add(CreateDashboardFragmentInfo(viewModel));
                }

                // Enabling every page makes all dashboards reachable by swiping.
                var adapter = new DMPagerAdapter(this, SupportFragmentManager, _fragments);
                adapter.EnabledPageCount = _fragments.Count;
                _viewPager.Adapter = adapter;
                // The initial page is set without animation; later scrolls through ScrollToPage
                // animate.
                _viewPager.SetCurrentItem(ViewModel.CurrentPage, false);
            }
        }

        private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            if (_shouldViewbarBeHidden)
            {
                ViewModel.HideViewBar();
            }
            else
            {
                _shouldViewbarBeHidden = true;
            }
            PageChanged(e.Position);
        }

        private void PageChanged(int page)
        {
            ViewModel.PageChangedCommand?.Execute(page);
        }

        public override void OnBackPressed ()
        {
            // A report dashboard view open in the root frame handles Back itself; otherwise the
            // activity's default Back runs.
            var reportDashboardFragment = this.GetFragment<ReportDashboardViewFragment>();
            if (reportDashboardFragment != null)
            {
                reportDashboardFragment.OnBackPressed();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Brings the pages in line with the current view models while keeping page 0. Example: 4
        /// pages and 2 view models trim to 2 and replace page 1; 2 pages and 4 view models replace
        /// page 1 and append pages 2 and 3.
        /// </summary>
        private void UpdateReports()
        {
            if (_viewPager != null)
            {
                var adapter = (DMPagerAdapter)_viewPager.Adapter;

                if (ViewModel.DashboardViewModels.Count == 1)
                {
                    // With only one dashboard left, the view model is told page 0 is current
                    // before the extra pages are removed.
                    PageChanged(0);
                    ReduceFragmentsToCount(1);
                }
                else
                {
                    if (_fragments.Count > ViewModel.DashboardViewModels.Count)
                    {
                        ReduceFragmentsToCount(ViewModel.DashboardViewModels.Count);
                    }

                    // Starts at 1, so the first page's fragment info is never replaced here.
                    for (int i = 1; i < ViewModel.DashboardViewModels.Count; i++)
                    {
                        if (_fragments.Count > i)
                        {
                            _fragments[i] = CreateDashboardFragmentInfo(ViewModel.DashboardViewModels[i]);
                        }
                        else
                        {
                            _fragments.Add(CreateDashboardFragmentInfo(ViewModel.DashboardViewModels[i]));
                        }
                    }
                }
                adapter.EnabledPageCount = _fragments.Count;
                adapter.NotifyDataSetChanged();
                _shouldViewbarBeHidden = false;
                // Runs last, after the adapter knows the new page count, so the target page
                // exists.
                _viewPager.SetCurrentItem(ViewModel.CurrentPage, false);
            }
        }

        private void ReduceFragmentsToCount(int count)
        {
            // Removes from the end down to index count. Example: 4 pages trimmed to 1 remove
            // indexes 3, 2 and 1.
            for (int i = _fragments.Count - 1; i > count - 1; i--)
            {
                _fragments.RemoveAt(i);
            }
        }

        private MvxViewPagerFragmentInfo CreateDashboardFragmentInfo(DashboardBaseViewModel viewModel)
        {
            (string title, string tag) = viewModel.GetFragmentTitleAndTag();
            return new MvxViewPagerFragmentInfo(title, tag, viewModel.GetFragmentType(),
                new MvxViewModelInstanceRequest(viewModel));
        }

        public void ScrollToPage(int pageNumber)
        {
            _viewPager?.SetCurrentItem(pageNumber, true);
        }

        public ContextMenuPosition GetContextMenuPosition(int clickedItemPosition, int contextMenuItemCount)
        {
            // Finds the current page's fragment by the same tag used when its page was created.
            // Only fragments that implement IClickedViewHandler can report a clicked view; for
            // others this returns null.
            var currentFragment = SupportFragmentManager.FindFragmentByTag(ViewModel.DashboardViewModels[ViewModel.CurrentPage].GetFragmentTitleAndTag().tag) as IClickedViewHandler;
            if (currentFragment != null)
            {
                var selectedView = currentFragment.GetClickedView(clickedItemPosition);


                // Filled with the view's screen coordinates as x at index 0 and y at index 1, the
                // form UIHelper expects.
                int[] location = new int[2];
                selectedView.GetLocationOnScreen(location);
                return UIHelper.CalculateContextMenuPositionDashboard(this, location, contextMenuItemCount);
            }

            return null;
        }

        public int GetViewBarItemXPosition(int itemPosition)
        {
            // Returns 0 when the view bar is missing or the item is not laid out.
            var item = _viewBar?.FindViewForLayoutPosition(itemPosition);
            if (item != null)
            {
                var location = new int[2];
                item.GetLocationOnScreen(location);
                return location[0];
            }
            return 0;
        }

        private async void HandlePossibleSettingsImport()
        {
            // Only a settings file intent left by SplashScreen starts an import.
            if (SplashScreen.SettingsFileIntent == null)
                return;

            if (ContextCompat.CheckSelfPermission(this, global::Android.Manifest.Permission.ReadExternalStorage) == Permission.Denied)
            {
                // The import is retried from OnRequestPermissionsResult once the user answers.
                ActivityCompat.RequestPermissions(this, new string[] { global::Android.Manifest.Permission.ReadExternalStorage }, RequestReadExternalStorage);
                return;
            }

            var settingsService = MvvmCross.Mvx.IoCProvider.Resolve<ICoreSettingsService>();

            bool success;
            // If the intent's path lacks the .dmsettings extension, the AbsolutePath extra is
            // tried instead; if neither has it, the pending intent is dropped.
            if (System.IO.Path.GetExtension(SplashScreen.SettingsFileIntent.Data.Path) != ".dmsettings")
            {
                var absolutePath = SplashScreen.SettingsFileIntent.Extras?.GetString("AbsolutePath");
                if (System.IO.Path.GetExtension(absolutePath) != ".dmsettings")
                {
                    Toast.MakeText(this, Strings.SettingsApplicationUnsupportedFileType, ToastLength.Long).Show();
                    SplashScreen.SettingsFileIntent = null;
                    return;
                }
                success = settingsService.ApplyFromXmlSingleSettings(absolutePath);
            }
            else
            {
                var filePath = SplashScreen.SettingsFileIntent.Data.Path;

                if (filePath.StartsWith("/document/raw:")) //Android 12 file import
                {
                    // 14 is the length of the prefix, so what remains is the file system path
                    // after it.
                    filePath = filePath.Remove(0, 14);
                }

                success = settingsService.ApplyFromXmlSingleSettings(filePath);
            }

            settingsService.ApplyLogSettings(false);
            Toast.MakeText(this, success ? Strings.SettingsAppliedTitle : Strings.SettingsApplicationFailedTitle, ToastLength.Long).Show();

            // Applications reload with the cache invalidated so the imported settings take effect.
            // The pending intent is cleared only after the reload finishes.
            await ViewModel.ReloadAllApplications(invalidateCache: true);
            SplashScreen.SettingsFileIntent = null;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == RequestReadExternalStorage)
            {
                // A grant with exactly one result retries the import; a denial or an empty result
                // drops the pending file and reports failure.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    HandlePossibleSettingsImport();
                }
                else
                {
                    SplashScreen.SettingsFileIntent = null;
                    Toast.MakeText(this, Strings.SettingsApplicationFailedTitle, ToastLength.Long).Show();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
        #endregion
    }
}
