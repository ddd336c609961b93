/*
 * Carries a view together with collections of report and folder updates, each holding an id and a
 * title.
 */
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	public class FolderUpdates
	{
		public View View { get; set; }

		public IReadOnlyCollection<ReportTreeItemUpdate> Reports { get; set; }

		public IReadOnlyCollection<ReportTreeItemUpdate> Folders { get; set; }
	}
}
