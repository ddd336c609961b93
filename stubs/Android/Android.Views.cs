// Stands in for Mono.Android's Android.Views (+ .Animations, .InputMethods) and Android.Animation.
// Views keep their id, tag, visibility, layout params and children, and LayoutInflater reads the
// app's layout XML (DeviceStorage.ResourcesDir/layout/NAME.xml) into such views so FindViewById
// finds what the code looks up. Nothing is measured, drawn, animated or bound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum FocusSearchDirection { Up = 33, Down = 130 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }
    public enum StatusBarVisibility { Visible = 0 }
    [Flags] public enum SystemUiFlags { Visible = 0, LightStatusBar = 0x2000 }
    [Flags] public enum WindowManagerFlags { Secure = 0x2000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public Context Context { get; }
        public Resources Resources => (Context ?? Application.Context).Resources;
        public int Id { get; set; } = NoId;
        public object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; } = true;
        public int Width => 0;
        public int Height => 0;
        public int Left => 0;
        public int Top => 0;
        public int Right => 0;
        public int Bottom => 0;
        public int PaddingLeft { get; private set; }
        public int PaddingRight { get; private set; }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingRight = right;
        }

        public bool Post(Action action) => true;
        /// <summary>Runs the runnable at once (there is no message loop).</summary>
        public bool Post(Java.Lang.IRunnable action) { action.Run(); return true; }
        public bool PostDelayed(Action action, long delayMillis) => true;
        public void StartAnimation(Animations.Animation animation) { }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator();
        IOnClickListener _onClick;
        public void SetOnClickListener(IOnClickListener l) => _onClick = l;
        /// <summary>A tap, as a user's: the click listener hears it; true if there is one.</summary>
        public bool PerformClick() { _onClick?.OnClick(this); return _onClick != null; }
        public event EventHandler<LongClickEventArgs> LongClick;
        public bool PerformLongClick() { LongClick?.Invoke(this, new LongClickEventArgs(true)); return LongClick != null; }
        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public void GetLocationOnScreen(int[] outLocation) { }
        public virtual void Draw(Canvas canvas) { }
        public virtual void SetBackgroundColor(Color color) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public virtual void ScrollTo(int x, int y) { }

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public interface IOnClickListener
        {
            void OnClick(View v);
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child)
        {
            child.LayoutParameters ??= GenerateDefaultLayoutParams();
            _children.Add(child);
        }

        public virtual void RemoveView(View view) => _children.Remove(view);
        public virtual void RemoveAllViews() => _children.Clear();
        public void SetClipToPadding(bool clipToPadding) { }

        protected internal virtual LayoutParams GenerateDefaultLayoutParams() =>
            new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View FindViewTraversal(int id) =>
            base.FindViewTraversal(id) ?? _children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    /// <summary>Reads layout XML into stand-in views. The file name comes from
    /// ResourceIdMap.Resolve, android:id values from ResourceIdMap.IdOf; a tag names a view type
    /// (short names are looked up in Android.Widget, Android.Views and Android.Webkit, dotted names
    /// by full .NET name or [Register] name, ignoring case); unknown tags become a ViewGroup when they
    /// have children or end in "Layout", else a View.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> ViewTypes = new();

        LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => From(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var layout = Load(ResourceIdMap.Resolve?.Invoke(resource)
                ?? throw new InvalidOperationException($"No layout name for resource id {resource}: set Android.Runtime.ResourceIdMap.Resolve."));
            if (layout.Name.LocalName == "merge")
            {
                AddChildren(layout, root ?? throw new InvalidOperationException("<merge/> needs a root to attach to."));
                return root;
            }
            var view = Create(layout, root);
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        static XElement Load(string name) => XDocument.Load(System.IO.Path.Combine(DeviceStorage.ResourcesDir, "layout", name + ".xml")).Root;

        void AddChildren(XElement element, ViewGroup group)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "include" && Load(Reference(child.Attribute("layout")?.Value)) is { } included
                    && included.Name.LocalName == "merge")
                    AddChildren(included, group);
                else
                    group.AddView(Create(child, group));
            }
        }

        View Create(XElement element, ViewGroup parent)
        {
            var id = element.Attribute(AndroidNs + "id")?.Value;
            if (element.Name.LocalName == "include")
                element = Load(Reference(element.Attribute("layout")?.Value));
            var name = element.Name.LocalName;
            var type = FindViewType(name) ?? (element.HasElements || name.EndsWith("Layout") ? typeof(ViewGroup) : typeof(View));
            var attrs = new EmptyAttributeSet();
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is { } withAttrs
                ? withAttrs.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { Context, attrs }, null)
                : type.GetConstructor(new[] { typeof(Context) }).Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { Context }, null));

            if ((id ?? element.Attribute(AndroidNs + "id")?.Value) is { } idValue)
                view.Id = (ResourceIdMap.IdOf ?? throw new InvalidOperationException("Set Android.Runtime.ResourceIdMap.IdOf to read android:id."))(Reference(idValue));
            switch (element.Attribute(AndroidNs + "visibility")?.Value)
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (parent != null)
            {
                var layoutParams = parent.GenerateDefaultLayoutParams();
                layoutParams.Width = Size(element.Attribute(AndroidNs + "layout_width")?.Value);
                layoutParams.Height = Size(element.Attribute(AndroidNs + "layout_height")?.Value);
                view.LayoutParameters = layoutParams;
            }
            if (view is ViewGroup group)
                AddChildren(element, group);
            return view;
        }

        /// <summary>"@+id/name", "@id/name" or "@layout/name" give "name".</summary>
        static string Reference(string value) => value?.Substring(value.IndexOf('/') + 1);

        static int Size(string value) => value switch
        {
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            _ => 0,
        };

        static Type FindViewType(string name)
        {
            lock (ViewTypes)
            {
                if (ViewTypes.TryGetValue(name, out var known))
                    return known;
                var fullNames = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                    .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                        && (fullNames.Any(n => string.Equals(n, t.FullName, StringComparison.OrdinalIgnoreCase))
                            || string.Equals(t.GetCustomAttribute<RegisterAttribute>()?.Name, name, StringComparison.OrdinalIgnoreCase)));
                if (type != null)
                    ViewTypes[name] = type;
                return type;
            }
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        sealed class EmptyAttributeSet : IAttributeSet
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        public const int IdAndroidContent = 0x01020002;

        internal Window(Context context) { DecorView = new ViewGroup(context) { Id = IdAndroidContent }; }

        public View DecorView { get; }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Color color) { }
        public void SetBackgroundDrawableResource(int resId) { }
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions ActionMasked { get; set; }
        public int PointerCount => 0;
        public float GetX(int pointerIndex) => 0;
        public float GetY(int pointerIndex) => 0;
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        public ViewPropertyAnimator Alpha(float value) => this;
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener) => this;
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public void SetAnimationListener(IAnimationListener listener) { }

        public interface IAnimationListener
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id) => new Animation();
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }

    public class InputMethodManager : Java.Lang.Object
    {
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener
        {
            void OnAnimationEnd(Animator animation);
        }
    }

    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationEnd(Animator animation) { }
    }
}
