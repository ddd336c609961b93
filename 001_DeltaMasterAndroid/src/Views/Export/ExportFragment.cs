/*
 * Runs the export screen in two stages on one fragment: a document choice view gives way to a
 * loading view, and inside it a creating-document layout gives way to a done layout with actions.
 * Each switch is driven by a boolean on the view model. When the boolean is already true as the
 * view is created, the switch is applied directly without animation; otherwise a PropertyChanged
 * handler waits for it to become true and plays a slide-in for the first stage or a crossfade for
 * the second. The two listener classes hide the outgoing view once its animation ends, and
 * OnDestroyView detaches both handlers.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using AndroidX.Core.Content;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using DeltaMaster.Android.Views.Dashboard.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Export;

namespace DeltaMaster.Android.Views.Export
{
    [MvxFragmentPresentation(typeof(DashboardsViewModel), Resource.Id.content_frame, true)]
    [MvxFragmentPresentation(typeof(ApplicationViewModel), Resource.Id.application_container, true)]
    [Register("deltamaster.android.views.export.ExportFragment")]
    public class ExportFragment : MvxFragment<ExportViewModel>
    {
        /// <summary>
        /// Loaded once per view and shared by every slide; its listener is replaced on each
        /// ChangeViewsAnimatedSlide call.
        /// </summary>
        private Animation _slideInRightLeft;
        private View _chooseDocumentView;
        private View _documentLoadView;
        private View _creatingDocumentLayout;
        private View _documentActionLayout;
        /// <summary>
        /// Solid primary background color given to the outgoing view during a slide.
        /// </summary>
        private ColorDrawable _exitingBackground;
        private System.ComponentModel.PropertyChangedEventHandler _documentLoadVisibleChangedHandler;
        private System.ComponentModel.PropertyChangedEventHandler _documentDoneVisibleChangedHandler;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_export, null);

            _chooseDocumentView = view.FindViewById(Resource.Id.chooseDocumentView);
            _documentLoadView = view.FindViewById(Resource.Id.documentLoadView);
            _creatingDocumentLayout = view.FindViewById(Resource.Id.creatingDocumentLayout);
            _documentActionLayout = view.FindViewById(Resource.Id.documentActionLayout);

            _slideInRightLeft = AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_right_left);
            _exitingBackground = new ColorDrawable(new Color(ContextCompat.GetColor(Context, Resource.Color.dm_background_primary)));

            if (ViewModel.DocumentLoadVisible)
            {
                _chooseDocumentView.Visibility = ViewStates.Gone;
                _documentLoadView.Visibility = ViewStates.Visible;
            }

            // On recreation with loading already visible, the views are set directly and no
            // handler is added, so no slide plays.
            if (ViewModel.DocumentLoadVisible)
            {
                _documentLoadView.Visibility = ViewStates.Visible;
                _chooseDocumentView.Visibility = ViewStates.Gone;
            }
            else
            {
                // The handler is not removed after firing, so each change of DocumentLoadVisible
                // to true replays the slide; a change to false is ignored.
                ViewModel.PropertyChanged += _documentLoadVisibleChangedHandler = (object sender, System.ComponentModel.PropertyChangedEventArgs args) =>
                    {
                        if (args.PropertyName == "DocumentLoadVisible" && ViewModel.DocumentLoadVisible)
                            ChangeViewsAnimatedSlide(_documentLoadView, _chooseDocumentView);
                    };
            }

            // Same pattern for the second stage: already done means the action layout shows
            // immediately, otherwise the crossfade waits for DocumentDoneVisible to become true.
            if (ViewModel.DocumentDoneVisible)
            {
                _documentActionLayout.Visibility = ViewStates.Visible;
                _creatingDocumentLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                ViewModel.PropertyChanged += _documentDoneVisibleChangedHandler = (object sender, System.ComponentModel.PropertyChangedEventArgs args) =>
                    {
                        if (args.PropertyName == "DocumentDoneVisible" && ViewModel.DocumentDoneVisible)
                            ChangeViewsAnimatedFade(_documentActionLayout, _creatingDocumentLayout);
                    };
            }

            return view;
        }

        public override void OnDestroyView()
        {
            // The view model may outlive this view, so its handlers, which hold the views, go with it;
            // OnCreateView adds them again for a new view.
            ViewModel.PropertyChanged -= _documentLoadVisibleChangedHandler;
            ViewModel.PropertyChanged -= _documentDoneVisibleChangedHandler;
            base.OnDestroyView();
        }

        private void ChangeViewsAnimatedSlide(View enteringView, View exitingView)
        {
            exitingView.Background = _exitingBackground;
            // The exiting view stays visible under the sliding view and is set to Gone only when
            // the slide animation ends.
            _slideInRightLeft.SetAnimationListener(new AnimationListener { View = exitingView });
            enteringView.Visibility = ViewStates.Visible;
            enteringView.StartAnimation(_slideInRightLeft);
        }

        private void ChangeViewsAnimatedFade(View enteringView, View exitingView)
        {
            // Starting from alpha 0 lets the entering view fade in over 100 ms while the exiting
            // view fades out over the same 100 ms.
            enteringView.Alpha = 0;
            enteringView.Visibility = ViewStates.Visible;
            // Clearing the listener keeps an earlier listener on this view's animator from hiding
            // the entering view when its fade ends.
            enteringView.Animate().Alpha(1).SetDuration(100).SetListener(null);

            // The exiting view ends at alpha 0 and is then set to Gone so it no longer takes
            // layout space or touches.
            exitingView.Animate().Alpha(0).SetDuration(100).SetListener(new AnimatorListener { View = exitingView });
        }

        /// <summary>
        /// View animation listener that sets its target view to Gone when the slide animation
        /// finishes; start and repeat are ignored.
        /// </summary>
        private class AnimationListener : Java.Lang.Object, Animation.IAnimationListener
        {
            public View View { private get; set; }

            public void OnAnimationEnd(Animation animation)
            {
                View.Visibility = ViewStates.Gone;
            }

            public void OnAnimationRepeat(Animation animation)
            {
            }

            public void OnAnimationStart(Animation animation)
            {
            }
        }

        /// <summary>
        /// Property animator listener that sets its target view to Gone when the fade finishes.
        /// </summary>
        private class AnimatorListener : global::Android.Animation.AnimatorListenerAdapter
        {
            public View View { private get; set; }

            public override void OnAnimationEnd(global::Android.Animation.Animator animation)
            {
                base.OnAnimationEnd(animation);
                View.Visibility = ViewStates.Gone;
            }
        }
    }
}
