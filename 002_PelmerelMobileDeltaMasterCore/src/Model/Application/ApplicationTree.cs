/*
 * Root group of the application tree, identified by the shared singleton tree ID.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
	public class ApplicationTree : ApplicationGroup, IBundle
	{
		public ID ID => new ID(ApplicationTreeID.BasicID, ObjectType.ApplicationTree);
	}
}
