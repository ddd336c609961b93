/*
 * Groups application tree items and links each added child back to the group as its parent.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
    public class ApplicationGroup : ApplicationTreeItem
	{
		private List<ApplicationTreeItem> _children;

		public IList<ApplicationTreeItem> Children
		{
			// Each read wraps the list in a read-only view, so children can be added only through
			// AddChild, which also sets Parent.
			get { return new ReadOnlyCollection<ApplicationTreeItem>(_children); }
			// The setter copies the given items and leaves their Parent as it was.
			set { _children = new List<ApplicationTreeItem>(value); }
		}

		public ApplicationGroup()
		{
			_children = new List<ApplicationTreeItem>();
		}

		public void AddChild(ApplicationTreeItem item)
		{
			_children.Add(item);
			item.Parent = this;
		}
	}
}
