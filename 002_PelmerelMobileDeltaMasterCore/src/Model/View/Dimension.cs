/*
 * A dimension of a view: its numeric ID, name and hierarchies.
 */
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	public class Dimension
	{
		public int ID { get; set; }

		public string Name { get; set; }

		public List<Hierarchy> Hierarchies { get; set; }
	}
}
