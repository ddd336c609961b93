using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	public class Dimensions : List<Dimension>
	{
		public Dimensions(IEnumerable<Dimension> dimensions) : base(dimensions)
		{
		}

		/// <summary>
		/// Searches the hierarchies of all dimensions; null when none matches.
		/// </summary>
		public Hierarchy FirstHierarchyOrDefault(Func<Hierarchy, bool> predicate)
		{
			return this.SelectMany(dimension => dimension.Hierarchies).FirstOrDefault(predicate);
		}
	}
}
