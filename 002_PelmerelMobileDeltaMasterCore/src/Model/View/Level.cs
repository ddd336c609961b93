/*
 * Describes one level of a hierarchy by index, name, element count and an optional enabled flag.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{	
	[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
	public class Level
	{
		public int Index { get; set; }

		public string Name { get; set; }

		public long ElementCount { get; set; }

		public bool? Enabled { get; set; }

		public string DebuggerDisplay
		{
			get { return "Level " + Name; }
		}
	}
}
