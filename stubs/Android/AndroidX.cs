// Stands in for the AndroidX libraries 001 uses (Core, AppCompat, Fragment, Lifecycle, RecyclerView,
// ViewPager) and Google Material's FloatingActionButton. Fragments and fragment managers carry the
// state a host needs to show them; lists and pagers hold no items and lay nothing out.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>The stand-in device grants every permission.</summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
        /// <summary>
        /// Any id gives 0, and GetDrawable gives null, where AndroidX loads the resource and throws
        /// for an unknown id.
        /// </summary>
        public static int GetColor(Context context, int id) => 0;
        public static Drawable GetDrawable(Context context, int id) => null;
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Only the escaped file name follows the authority, while AndroidX maps the path through
        /// the provider's configured roots and throws for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeDataString(System.IO.Path.GetFileName(file.Path)));
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// No dialog opens and no result ever arrives, unlike Android, which later reports to the
        /// permission-result callback; the same holds for Fragment.RequestPermissions.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace AndroidX.Core.View
{
    internal static class ViewCompat { }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.Lifecycle
{
    public class Lifecycle : Java.Lang.Object
    {
        public State CurrentState { get; set; } = State.Initialized;

        public sealed class State : Java.Lang.Object
        {
            readonly int _order;
            State(int order) { _order = order; }

            public static readonly State Destroyed = new State(0);
            public static readonly State Initialized = new State(1);
            public static readonly State Created = new State(2);
            public static readonly State Started = new State(3);
            public static readonly State Resumed = new State(4);

            public bool IsAtLeast(State state) => _order >= state._order;
        }
    }
}

namespace AndroidX.Fragment.App
{
    /// <summary>A host attaches a fragment by setting Activity (and Tag) and adding it to the
    /// activity's SupportFragmentManager.Fragments, then calls the public lifecycle methods.</summary>
    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        public Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity { get; set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; set; }
        public Context Context => Activity;
        public Resources Resources => (Context ?? Application.Context).Resources;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public void RequestPermissions(string[] permissions, int requestCode) { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity activity) { Activity = activity; }
        internal FragmentActivity Activity { get; }
        public IList<Fragment> Fragments { get; } = new List<Fragment>();
        public Fragment FindFragmentByTag(string tag) => Fragments.LastOrDefault(f => f.Tag == tag);
    }

    public class FragmentActivity : Activity
    {
        FragmentManager _supportFragmentManager;
        public FragmentManager SupportFragmentManager => _supportFragmentManager ??= new FragmentManager(this);
        public AndroidX.Lifecycle.Lifecycle Lifecycle { get; } = new AndroidX.Lifecycle.Lifecycle();
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        Adapter _adapter;
        LayoutManager _layoutManager;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public Adapter GetAdapter() => _adapter;
        public void SetAdapter(Adapter adapter) => _adapter = adapter;
        public LayoutManager GetLayoutManager() => _layoutManager;
        public void SetLayoutManager(LayoutManager layout) => _layoutManager = layout;
        public void AddItemDecoration(ItemDecoration decor) { }
        public void ScrollToPosition(int position) { }
        /// <summary>
        /// With nothing laid out, these lookups give null and NoPosition for any input, as do
        /// AdapterPosition and FindFirstVisibleItemPosition, where AndroidX reports the laid-out
        /// item.
        /// </summary>
        public ViewHolder FindViewHolderForLayoutPosition(int position) => null;
        public int GetChildAdapterPosition(View child) => NoPosition;

        public abstract class Adapter : Java.Lang.Object
        {
            public virtual int ItemCount => 0;
            public virtual ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => null;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int AdapterPosition => NoPosition;
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public class State : Java.Lang.Object { }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.SetEmpty();
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }

        public int FindFirstVisibleItemPosition() => RecyclerView.NoPosition;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }

        public int SpanCount { get; }
        /// <summary>
        /// The lookup is dropped, so span sizes are never asked for.
        /// </summary>
        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) { }

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation) { }
        public Drawable Drawable { get; set; }
    }

    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Start = 16, End = 32;
        public const int ActionStateSwipe = 1, ActionStateDrag = 2;

        public ItemTouchHelper(Callback callback) { }
        /// <summary>
        /// Nothing is attached, so the callback never hears a move or swipe, unlike AndroidX.
        /// </summary>
        public void AttachToRecyclerView(RecyclerView recyclerView) { }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) { }

            /// <summary>The idle, swipe and drag states each take 8 bits: both directions in the idle byte,
            /// swipe directions in the swipe byte, drag directions in the drag byte.</summary>
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) =>
                (swipeFlags | dragFlags) | swipeFlags << (ActionStateSwipe * 8) | dragFlags << (ActionStateDrag * 8);
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public virtual void NotifyDataSetChanged() { }
    }

    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter { get; set; }
        /// <summary>
        /// Handlers are dropped, so the event never fires, and SetCurrentItem leaves the page
        /// unchanged, while AndroidX raises the event when a page is selected.
        /// </summary>
        public event EventHandler<PageSelectedEventArgs> PageSelected { add { } remove { } }
        public void SetCurrentItem(int item, bool smoothScroll) { }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}

namespace Com.Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : View
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
