/*
 * Pads every grid tile by the same amount on all four sides, so two neighbouring tiles end up one
 * full margin apart.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace DeltaMaster.Android.UI.Dashboard
{
    /// <summary>
    /// Even spacing around every grid tile.
    /// </summary>
    public class GridItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly int _halfSpacing;

        public GridItemDecoration(Context context)
        {
            // Half the report margin offset in pixels, using integer division. For example, 17 px
            // gives 8 px on each side and 16 px between tiles.
            _halfSpacing = context.Resources.GetDimensionPixelSize(Resource.Dimension.report_margin_offset) / 2;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            outRect.Left = outRect.Right = outRect.Top = outRect.Bottom = _halfSpacing;
        }
    }
}
