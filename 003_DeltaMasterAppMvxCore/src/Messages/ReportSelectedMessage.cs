/*
 * Messenger message for a report selection, carrying the report index, the report tree item id and
 * the open node ids. Subscribers receive the same list instance the sender passed in.
 */
using System.Collections.Generic;
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ReportSelectedMessage : MvxMessage
    {
        public int ReportIndex { get; }
		public List<int> OpenNodes { get; }
        public int ReportTreeItemId { get; }

        public ReportSelectedMessage(object sender, int reportIndex, List<int> openNodes, int reportTreeItemId) : base(sender)
        {
            ReportIndex = reportIndex;
			OpenNodes = openNodes;
            ReportTreeItemId = reportTreeItemId;
        }
    }
}
