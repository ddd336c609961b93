/*
 * Bundles a context menu's title, item position and list of AlertCommand entries.
 */
using System.Collections.Generic;

namespace DeltaMasterApp.Mvx.Core.Utils
{
    public class ContextMenuParam
    {
        public string Title { get; set; }

        public int Position { get; set; }

        public List<AlertCommand> Commands { get; set; }
    }
}
