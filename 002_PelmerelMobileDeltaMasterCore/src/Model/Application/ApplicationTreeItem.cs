/*
 * Base for groups and applications in the application tree, with a depth-first walk over
 * descendants.
 */
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
    public class ApplicationTreeItem : MvxViewModel
	{
		public int SimpleID { get; set; }

		public string Title { get; set; }

		public ApplicationGroup Parent { get; set; }

		/// <summary>
		/// Yields in pre-order: this item if includeSelf is set, then each child followed by that
		/// child's subtree. An item that is not a group yields at most itself.
		/// </summary>
		public IEnumerable<ApplicationTreeItem> GetDescendants(bool includeSelf)
		{
			if (includeSelf)
			{
				yield return this;
			}

			if (this is ApplicationGroup)
			{
				foreach (ApplicationTreeItem child in ((ApplicationGroup) this).Children)
				{
					foreach (ApplicationTreeItem descendant in child.GetDescendants(true))
					{
						yield return descendant;
					}
				}
			}
		}
	}
}
