/*
 * Declares placing a context menu from the clicked item position and the menu item count.
 */
using DeltaMasterApp.Mvx.Core.Utils;

namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IContextMenuPositionService
    {
        ContextMenuPosition GetContextMenuPosition(int clickedItemPosition, int contextMenuItemCount);
    }
}
