/*
 * Asks the top activity for a view-bar item's x position, and returns 0 when it cannot answer.
 */
using DeltaMasterApp.Mvx.Core.Services;

namespace DeltaMaster.Android.CoreServices
{
    class ScreenService : IScreenService
    {
        public int GetViewBarItemXPosition(int itemPosition)
        {
            return (ActivityHelper.GetTopActivity() as IScreenService)?.GetViewBarItemXPosition(itemPosition) ?? 0;
        }
    }
}
