using Android.Views;

namespace DeltaMaster.Android.Views.Dashboard.Common
{
    /// <summary>
    /// A dashboard page that can hand out the tile view at a list position, e.g. to place a
    /// context menu beside it.
    /// </summary>
    public interface IClickedViewHandler
    {
        View GetClickedView(int position);
    }
}
