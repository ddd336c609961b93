/*
 * Holds X and Y coordinates and the callout type for a context menu.
 */
namespace DeltaMasterApp.Mvx.Core.Utils
{
    public class ContextMenuPosition
    {
        public int X { get; set; }

        public int Y { get; set; }

        public CalloutType CalloutType { get; set; }
    }
}
