// Stands in for Mono.Android's Android.App, Android.OS and Android.Print. Activities and fragments
// carry their state (content views, fragment manager, arguments) and the lifecycle methods 001
// overrides; Instrumentation lets a host call that lifecycle as Android would. Nothing is shown,
// posted or printed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using LifecycleState = AndroidX.Lifecycle.Lifecycle.State;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
    }

    public class Application : Context
    {
        static Context _context;

        /// <summary>The app's context; a plain Application unless the host sets another.</summary>
        public static Context Context
        {
            get => _context ??= new Application();
            set => _context = value;
        }

        public Application() { }
        protected Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) { }

        /// <summary>Called by the host once, before the launcher activity starts.</summary>
        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        Window _window;
        FragmentManager _fragmentManager;

        public Window Window => _window ??= new Window(this);
        public FragmentManager FragmentManager => _fragmentManager ??= new FragmentManager(this);
        public Intent Intent { get; set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void Finish() => IsFinishing = true;
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>Inflates the layout into the window's content view, replacing what was there.</summary>
        public void SetContentView(int layoutResID)
        {
            var content = (ViewGroup)Window.DecorView;
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
    }

    /// <summary>Calls an activity's lifecycle methods as the Android framework does, and moves the
    /// AndroidX lifecycle state of a FragmentActivity along with them.</summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            activity.OnCreate(icicle);
            SetState(activity, LifecycleState.Created);
        }

        public void CallActivityOnResume(Activity activity)
        {
            activity.OnResume();
            SetState(activity, LifecycleState.Resumed);
        }

        public void CallActivityOnPause(Activity activity)
        {
            SetState(activity, LifecycleState.Started);
            activity.OnPause();
        }

        public void CallActivityOnDestroy(Activity activity)
        {
            SetState(activity, LifecycleState.Destroyed);
            activity.OnDestroy();
        }

        static void SetState(Activity activity, LifecycleState state)
        {
            if (activity is AndroidX.Fragment.App.FragmentActivity fragmentActivity)
                fragmentActivity.Lifecycle.CurrentState = state;
        }
    }

    public abstract class ActionBar : Java.Lang.Object { }

    /// <summary>The framework fragment (not AndroidX), as used by the dialog fragments.</summary>
    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public View View { get; internal set; }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity activity) { Activity = activity; }
        internal Activity Activity { get; }
        public IList<Fragment> Fragments { get; } = new List<Fragment>();
        public Fragment FindFragmentByTag(string tag) => Fragments.LastOrDefault(f => f.Tag == tag);

        /// <summary>The stand-in's hook for a presenter: a dialog fragment was shown (true) or
        /// dismissed (false).</summary>
        internal event Action<DialogFragment, bool> DialogShown;
        internal void OnDialogShown(DialogFragment dialog, bool shown) => DialogShown?.Invoke(dialog, shown);
    }

    public class DialogFragment : Fragment
    {
        public bool Cancelable { get; set; } = true;
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>Adds the fragment to the manager and creates its dialog and view, as showing does
        /// on Android; nothing is displayed.</summary>
        public void Show(FragmentManager manager, string tag)
        {
            // Here the dialog and view are created at once; Android commits a fragment transaction
            // and creates them later, on the main thread.
            Activity = manager.Activity;
            Tag = tag;
            manager.Fragments.Add(this);
            Dialog = OnCreateDialog(null);
            if (Dialog != null)
                Dialog.Dismissed += Dismiss;
            View = OnCreateView(LayoutInflater.From(Activity), null, null);
            manager.OnDialogShown(this, true);
        }

        public void Dismiss()
        {
            if (Activity?.FragmentManager.Fragments.Remove(this) == true)
                Activity.FragmentManager.OnDialogShown(this, false);
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }

        /// <summary>Also dismisses the dialog fragment that shows this dialog.</summary>
        public void Dismiss() => Dismissed?.Invoke();
        internal event Action Dismissed;
    }

    /// <summary>Keeps what the builder was given, so a host can read the dialog and press its buttons.</summary>
    public class AlertDialog : Dialog
    {
        AlertDialog(Context context) : base(context) { }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public View View { get; private set; }
        public string PositiveButtonText { get; private set; }
        public EventHandler<DialogClickEventArgs> PositiveButtonHandler { get; private set; }
        public string NegativeButtonText { get; private set; }
        public EventHandler<DialogClickEventArgs> NegativeButtonHandler { get; private set; }

        /// <summary>Presses a button as a user would (which: -1 positive, -2 negative): its handler
        /// runs, then the dialog is dismissed.</summary>
        public void PerformClick(int which)
        {
            (which == -1 ? PositiveButtonHandler : NegativeButtonHandler)?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }
            /// <summary>
            /// The theme argument is ignored, whereas Android applies it to the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }

            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetView(View view) { _dialog.View = view; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.PositiveButtonText = text;
                _dialog.PositiveButtonHandler = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.NegativeButtonText = text;
                _dialog.NegativeButtonHandler = handler;
                return this;
            }

            /// <summary>
            /// Each call returns the same dialog, unlike Android, which builds a new one per call.
            /// </summary>
            public AlertDialog Create() => _dialog;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { M = 23, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 33, unlike Android, which reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new();

        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public bool GetBoolean(string key) => _values.TryGetValue(key, out var value) && value is true;
        public void PutInt(string key, int value) => _values[key] = value;
        public int GetInt(string key, int defaultValue) => _values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
    }

    /// <summary>There is no message loop; posted work is dropped.</summary>
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Reports success as Android does for an accepted post, yet the action never runs; Android
        /// runs it later on the handler's looper.
        /// </summary>
        public bool Post(Action action) => true;
    }

    public sealed class CancellationSignal : Java.Lang.Object
    {
        /// <summary>
        /// Always false, unlike Android, where it turns true once the signal is cancelled.
        /// </summary>
        public bool IsCanceled => false;
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        public Java.IO.FileDescriptor FileDescriptor { get; } = new Java.IO.FileDescriptor();
    }
}

namespace Android.Print
{
    public enum PrintContentType { Document = 0, Photo = 1 }

    public sealed class PrintAttributes : Java.Lang.Object { }

    public sealed class PageRange : Java.Lang.Object
    {
        public static readonly PageRange AllPages = new PageRange();
    }

    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder(string name) { }
            public Builder SetContentType(PrintContentType type) => this;
            /// <summary>
            /// The name and content type are dropped; Android's PrintDocumentInfo keeps both.
            /// </summary>
            public PrintDocumentInfo Build() => new PrintDocumentInfo();
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);
        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        public abstract class LayoutResultCallback : Java.Lang.Object
        {
            public virtual void OnLayoutCancelled() { }
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) { }
        }

        public abstract class WriteResultCallback : Java.Lang.Object
        {
            public virtual void OnWriteFinished(PageRange[] pages) { }
            public virtual void OnWriteFailed(string error) { }
        }
    }

    /// <summary>There is no printer: a job is spooled as Android's print spooler does (layout, then
    /// all pages written by the adapter) and kept as the last job.</summary>
    public class PrintManager : Java.Lang.Object
    {
        public static (string Name, byte[] Document) LastJob { get; private set; }

        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var spool = new System.IO.MemoryStream();
            var destination = new ParcelFileDescriptor();
            destination.FileDescriptor.Stream = spool;
            // Layout and write run synchronously here and their callbacks' results are ignored, so
            // a failed write still becomes the last job. Android calls the adapter asynchronously,
            // and those callbacks drive the job.
            documentAdapter.OnLayout(null, attributes, new CancellationSignal(), new LayoutDone(), null);
            documentAdapter.OnWrite(new[] { PageRange.AllPages }, destination, new CancellationSignal(), new WriteDone());
            LastJob = (printJobName, spool.ToArray());
        }

        sealed class LayoutDone : PrintDocumentAdapter.LayoutResultCallback { }
        sealed class WriteDone : PrintDocumentAdapter.WriteResultCallback { }
    }
}
