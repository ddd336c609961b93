/*
 * Forwards the position request to the top activity when it implements the same interface, and
 * returns null when it does not.
 */
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;

namespace DeltaMaster.Android.CoreServices
{
    class ContextMenuPositionService : IContextMenuPositionService
    {
        public ContextMenuPosition GetContextMenuPosition(int clickedItemPosition, int contextMenuItemCount)
        {
            return (ActivityHelper.GetTopActivity() as IContextMenuPositionService)?.GetContextMenuPosition(clickedItemPosition, contextMenuItemCount);
        }
    }
}
