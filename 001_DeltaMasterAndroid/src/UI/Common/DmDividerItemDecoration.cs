/*
 * RecyclerView divider decoration that draws the app's divider drawable and leaves no gap after
 * the last item.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;

namespace DeltaMaster.Android.UI.Common
{
    public sealed class DmDividerItemDecoration : DividerItemDecoration
    {
        public DmDividerItemDecoration(Context context, int orientation) : base(context, orientation)
        {
            var divider = ContextCompat.GetDrawable(context, Resource.Drawable.divider);
            Drawable = divider;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            // The last adapter position gets an empty rect, so no divider space follows it; with 5
            // items, position 4 gets no offset.
            if (parent.GetChildAdapterPosition(view) == parent.GetAdapter().ItemCount - 1)
            {
                outRect.SetEmpty();
                return;
            }

            base.GetItemOffsets(outRect, view, parent, state);
        }
    }
}
