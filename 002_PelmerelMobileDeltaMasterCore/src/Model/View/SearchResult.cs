/*
 * Carries the IDs of elements a search found, plus a context tree containing them that Hierarchy
 * merges into its own elements.
 */
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	public class SearchResult
	{
		public List<string> FoundElementIDs;

		public Element ContextTreeRoot;
	}
}
