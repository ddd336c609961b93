/*
 * Holds an item id and title, as listed in the report and folder collections of FolderUpdates.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	public class ReportTreeItemUpdate
	{
		public int Id { get; set; }

		public string Title { get; set; }		
	}
}
