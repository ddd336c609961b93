// Stands in for MvvmCross' Android view presenter (MvvmCross.Platforms.Android.Presenters) and for
// the part of the Android framework that starts activities and commits fragment transactions. It
// finds a view model's view by the view's generic type argument, creates it and calls the lifecycle
// Android would call; it keeps the shown screens in a stack, with the framework dialog fragments
// that the app shows itself on its activities. Nothing is rendered or bound.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using FragmentActivity = AndroidX.Fragment.App.FragmentActivity;
using SupportFragment = AndroidX.Fragment.App.Fragment;

namespace MvvmCross.Platforms.Android.Presenters
{
    /// <summary>A shown activity, fragment or dialog fragment. Hidden is set while a fragment
    /// replaced on the back stack, or an activity under another one, is out of sight.</summary>
    public sealed class MvxAndroidScreen
    {
        internal MvxAndroidScreen(string kind, object view, IMvxViewModel viewModel, Activity host)
        {
            Kind = kind;
            View = view;
            ViewModel = viewModel;
            Host = host;
        }

        /// <summary>"activity", "fragment" or "dialog".</summary>
        public string Kind { get; }
        public object View { get; }
        public Type ViewType => View.GetType();
        public IMvxViewModel ViewModel { get; }
        /// <summary>The activity itself, or the activity a fragment or dialog is attached to.</summary>
        public Activity Host { get; }
        public int ContainerId { get; internal set; }
        public bool Hidden { get; internal set; }
        internal bool NoHistory { get; set; }
        internal View ContentView { get; set; }

        public override string ToString() => $"{Kind} {ViewType.Name}" + (ViewModel == null ? "" : $" ({ViewModel.GetType().Name})");
    }

    public class MvxAndroidViewPresenter : IMvxViewPresenter, IMvxAndroidCurrentTopActivity
    {
        static readonly Type[] ViewBases = { typeof(MvxActivity<>), typeof(MvxFragment<>) };

        readonly Instrumentation _instrumentation = new Instrumentation();
        readonly List<MvxAndroidScreen> _screens = new List<MvxAndroidScreen>();
        readonly List<(Type ViewModelType, Type ViewType)> _views;

        /// <summary>Views are the non-abstract classes in these assemblies that derive from
        /// MvxActivity&lt;T&gt; or MvxFragment&lt;T&gt;.</summary>
        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            _views = androidViewAssemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Select(t => (ViewModelType: ViewModelTypeOf(t), ViewType: t))
                .Where(v => v.ViewModelType != null)
                .ToList();
        }

        /// <summary>Raised when a screen is shown, before its lifecycle methods run.</summary>
        public event EventHandler<MvxAndroidScreen> ScreenShown;

        /// <summary>Raised when a screen is gone for good.</summary>
        public event EventHandler<MvxAndroidScreen> ScreenClosed;

        /// <summary>Bottom first.</summary>
        public IReadOnlyList<MvxAndroidScreen> Screens
        {
            get { lock (_screens) return _screens.ToList(); }
        }

        /// <summary>The top activity, as IMvxAndroidCurrentTopActivity.</summary>
        public Activity Activity => TopActivityScreen?.View as Activity;

        /// <summary>The view model of the topmost screen in sight.</summary>
        public IMvxViewModel TopViewModel
        {
            get { lock (_screens) return _screens.LastOrDefault(s => !s.Hidden && s.ViewModel != null)?.ViewModel; }
        }

        MvxAndroidScreen TopActivityScreen
        {
            get { lock (_screens) return _screens.LastOrDefault(s => s.Kind == "activity"); }
        }

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance
                ?? (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            var viewType = FindViewType(request.ViewModelType)
                ?? throw new InvalidOperationException($"No view found for {request.ViewModelType.FullName}.");

            if (typeof(Activity).IsAssignableFrom(viewType))
                StartActivity(viewType, viewModel);
            else
                ShowFragment(viewType, viewModel);
            return Task.FromResult(true);
        }

        /// <summary>Creates and starts an activity as Android does for an intent that names it: the
        /// previous top activity pauses (and finishes when it was started with noHistory), the new
        /// one is created and resumed.</summary>
        public Activity StartActivity(Type activityType, IMvxViewModel viewModel = null, bool noHistory = false, Intent intent = null)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Intent = intent;
            if (viewModel != null)
                ((IMvxAndroidView)activity).ViewModel = viewModel;
            var previous = TopActivityScreen;
            var screen = new MvxAndroidScreen("activity", activity, viewModel, activity) { NoHistory = noHistory };
            activity.FragmentManager.DialogShown += (dialog, shown) => OnDialogShown(activity, dialog, shown);
            Push(screen);

            var paused = previous == null || previous.Hidden ? new List<MvxAndroidScreen>() : Pause(previous);
            _instrumentation.CallActivityOnCreate(activity, null);
            if (activity.IsFinishing)
            {
                // Finished in OnCreate, as an activity that only passes its intent on does: it is
                // destroyed unseen, and the activity it covered resumes.
                screen.Hidden = true;
                Finish(screen, true);
                return activity;
            }
            viewModel?.ViewCreated();
            Resume(screen);
            paused.ForEach(s => s.ViewModel?.ViewDisappeared());
            if (previous?.NoHistory == true)
                Finish(previous, true);
            return activity;
        }

        /// <summary>Attaches the fragment to the activity named by its presentation attribute (the
        /// attribute whose host is shown, else the first; with no such activity, the top one),
        /// replacing what its container showed, then creates its view into that container.</summary>
        void ShowFragment(Type fragmentType, IMvxViewModel viewModel)
        {
            var attributes = fragmentType.GetCustomAttributes<MvxFragmentPresentationAttribute>(true).ToList();
            var top = TopActivityScreen;
            var attribute = attributes.FirstOrDefault(a => a.ActivityHostViewModelType?.IsInstanceOfType(top?.ViewModel) == true)
                ?? attributes.FirstOrDefault(a => HostFor(a.ActivityHostViewModelType) != null) ?? attributes.FirstOrDefault();
            var host = HostFor(attribute?.ActivityHostViewModelType) ?? top
                ?? throw new InvalidOperationException($"No activity to show {fragmentType.Name} in.");
            var activity = (FragmentActivity)host.View;
            var containerId = attribute?.FragmentContentId ?? Window.IdAndroidContent;
            var container = activity.FindViewById<ViewGroup>(containerId)
                ?? throw new InvalidOperationException($"No view found for id {containerId} in {activity.GetType().Name} for {fragmentType.Name}.");

            foreach (var replaced in ScreensOf(activity).Where(s => s.Kind == "fragment" && s.ContainerId == containerId && !s.Hidden).ToList())
            {
                Hide(replaced, container);
                if (attribute?.AddToBackStack != true)
                    Destroy(replaced, true);
            }

            var fragment = (MvxFragment)Activator.CreateInstance(fragmentType);
            fragment.ViewModel = viewModel;
            fragment.Activity = activity;
            fragment.Tag = fragmentType.FullName;
            activity.SupportFragmentManager.Fragments.Add(fragment);
            var screen = new MvxAndroidScreen("fragment", fragment, viewModel, activity) { ContainerId = containerId };
            Push(screen);

            fragment.OnCreate(null);
            screen.ContentView = fragment.OnCreateView(activity.LayoutInflater, container, null);
            AddOnce(container, screen.ContentView);
            viewModel?.ViewCreated();
            Resume(screen);
        }

        void OnDialogShown(Activity activity, DialogFragment dialog, bool shown)
        {
            if (shown)
                Push(new MvxAndroidScreen("dialog", dialog, null, activity));
            else if (Screens.FirstOrDefault(s => s.View == dialog) is { } screen)
                Remove(screen);
        }

        /// <summary>Pops the view model's screen: a fragment leaves its container (and the fragment
        /// it replaced on the back stack comes back), an activity finishes with its fragments (and the
        /// activity under it resumes). ViewDestroy is the caller's.</summary>
        public Task<bool> Close(IMvxViewModel viewModel)
        {
            MvxAndroidScreen screen;
            lock (_screens)
                screen = _screens.LastOrDefault(s => s.ViewModel == viewModel);
            if (screen == null)
                return Task.FromResult(false);

            if (screen.Kind == "activity")
            {
                Finish(screen, false);
                return Task.FromResult(true);
            }

            var container = screen.Kind == "fragment" ? screen.Host.FindViewById<ViewGroup>(screen.ContainerId) : null;
            if (!screen.Hidden)
                Hide(screen, container);
            Destroy(screen, false);
            var revealed = container == null ? null
                : ScreensOf(screen.Host).LastOrDefault(s => s.Kind == "fragment" && s.ContainerId == screen.ContainerId);
            if (revealed != null)
            {
                AddOnce(container, revealed.ContentView);
                if (!ScreensOf(screen.Host).First(s => s.Kind == "activity").Hidden)
                    Resume(revealed);
            }
            return Task.FromResult(true);
        }

        /// <summary>Finishes the activity and its fragments; the activity under it resumes if the
        /// finished one was on top. The view models of its fragments are destroyed with them, that of
        /// the activity only when destroyViewModel is set.</summary>
        void Finish(MvxAndroidScreen activityScreen, bool destroyViewModel)
        {
            var wasTop = TopActivityScreen == activityScreen;
            var activity = (Activity)activityScreen.View;
            activity.Finish();
            if (!activityScreen.Hidden)
                Pause(activityScreen).ForEach(s => s.ViewModel?.ViewDisappeared());
            foreach (var fragment in ScreensOf(activity).Where(s => s.Kind != "activity").Reverse())
                Destroy(fragment, true);
            _instrumentation.CallActivityOnDestroy(activity);
            Remove(activityScreen);
            if (destroyViewModel)
                activityScreen.ViewModel?.ViewDestroy(true);

            var revealed = TopActivityScreen;
            if (wasTop && revealed != null)
            {
                Resume(revealed);
            }
        }

        /// <summary>The activity with the fragments and dialogs in sight on it goes out of sight;
        /// their view models get ViewDisappearing. Gives the screens paused, whose view models are
        /// due ViewDisappeared.</summary>
        List<MvxAndroidScreen> Pause(MvxAndroidScreen activityScreen)
        {
            var paused = ScreensOf(activityScreen.Host).Where(s => s.Kind != "activity" && !s.Hidden).Reverse().ToList();
            paused.ForEach(PauseOne);
            _instrumentation.CallActivityOnPause((Activity)activityScreen.View);
            activityScreen.ViewModel?.ViewDisappearing();
            activityScreen.Hidden = true;
            paused.Add(activityScreen);
            return paused;
        }

        static void PauseOne(MvxAndroidScreen fragment)
        {
            (fragment.View as SupportFragment)?.OnPause();
            fragment.ViewModel?.ViewDisappearing();
            fragment.Hidden = true;
        }

        /// <summary>The screen (with, for an activity, its fragments and dialogs that are not
        /// replaced) comes into sight: ViewAppearing, OnResume, ViewAppeared.</summary>
        void Resume(MvxAndroidScreen screen)
        {
            screen.Hidden = false;
            screen.ViewModel?.ViewAppearing();
            if (screen.Kind == "activity")
                _instrumentation.CallActivityOnResume((Activity)screen.View);
            else
                (screen.View as SupportFragment)?.OnResume();
            screen.ViewModel?.ViewAppeared();
            if (screen.Kind == "activity")
            {
                foreach (var child in ScreensOf(screen.Host).Where(s => s.Kind != "activity" && s.Hidden && !IsReplaced(s)))
                    Resume(child);
            }
        }

        bool IsReplaced(MvxAndroidScreen fragment) =>
            ScreensOf(fragment.Host).SkipWhile(s => s != fragment).Skip(1).Any(s => s.Kind == "fragment" && s.ContainerId == fragment.ContainerId);

        void Hide(MvxAndroidScreen fragment, ViewGroup container)
        {
            PauseOne(fragment);
            if (fragment.ContentView != null)
                container?.RemoveView(fragment.ContentView);
            fragment.ViewModel?.ViewDisappeared();
        }

        /// <summary>Destroys a fragment or dialog that is out of sight and removes it from its
        /// activity's fragment manager and from the stack.</summary>
        void Destroy(MvxAndroidScreen fragment, bool destroyViewModel)
        {
            if (fragment.View is SupportFragment view)
            {
                view.OnDestroyView();
                view.OnDestroy();
                ((FragmentActivity)fragment.Host).SupportFragmentManager.Fragments.Remove(view);
            }
            Remove(fragment);
            if (destroyViewModel)
                fragment.ViewModel?.ViewDestroy(true);
        }

        static void AddOnce(ViewGroup container, View view)
        {
            if (view == null)
                return;
            for (var i = 0; i < container.ChildCount; i++)
                if (container.GetChildAt(i) == view)
                    return;
            container.AddView(view);
        }

        void Push(MvxAndroidScreen screen)
        {
            lock (_screens)
                _screens.Add(screen);
            ScreenShown?.Invoke(this, screen);
        }

        void Remove(MvxAndroidScreen screen)
        {
            lock (_screens)
                _screens.Remove(screen);
            ScreenClosed?.Invoke(this, screen);
        }

        List<MvxAndroidScreen> ScreensOf(Activity activity)
        {
            lock (_screens)
                return _screens.Where(s => s.Host == activity).ToList();
        }

        /// <summary>The topmost activity whose view model is a hostViewModelType.</summary>
        MvxAndroidScreen HostFor(Type hostViewModelType)
        {
            if (hostViewModelType == null)
                return null;
            lock (_screens)
                return _screens.LastOrDefault(s => s.Kind == "activity" && hostViewModelType.IsInstanceOfType(s.ViewModel));
        }

        /// <summary>The view whose view model type is viewModelType or, failing that, its nearest
        /// base type.</summary>
        Type FindViewType(Type viewModelType)
        {
            for (var type = viewModelType; type != null; type = type.BaseType)
            {
                var view = _views.FirstOrDefault(v => v.ViewModelType == type).ViewType;
                if (view != null)
                    return view;
            }
            return null;
        }

        static Type ViewModelTypeOf(Type viewType)
        {
            for (var type = viewType.BaseType; type != null; type = type.BaseType)
                if (type.IsGenericType && ViewBases.Contains(type.GetGenericTypeDefinition()))
                    return type.GetGenericArguments()[0];
            return null;
        }
    }
}
