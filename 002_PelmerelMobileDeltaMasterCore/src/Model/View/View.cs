/*
 * Holds the element selections of a report view, one per hierarchy, and builds a readable
 * description from them.
 */
using System.Collections.Generic;
using System.Linq;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	public class View
	{
		public int ID { get; }

		public Dimensions Dimensions { get; }

		public List<ElementSelection> ElementSelections { get; set; }

		public ReportID ReportID { get; }

		public View(int id, Dimensions dimensions, ReportID reportID)
		{
			ID = id;
			Dimensions = dimensions;
			ReportID = reportID;
			ElementSelections = new List<ElementSelection>();
		}

		public ElementSelection SelectionByDimension(Dimension dimension)
		{
			// Returns the first selection whose hierarchy belongs to the given dimension, or null
			// when none matches.
			return ElementSelections.FirstOrDefault(c => c.Hierarchy.Dimension == dimension);
		}

		public ElementSelection SelectionByHierarchy(Hierarchy hierarchy)
		{
			return ElementSelections.FirstOrDefault(c => c.Hierarchy == hierarchy);
		}

		public string Description
		{
			get
			{
				// Only selections flagged VisibleInReducedList take part. Each contributes its
				// header and element display, separated by a space only when both are non-null,
				// and the parts are joined with commas. For example, headers Quarter and Region
				// with displays Q1 and North give "Quarter Q1, Region North". With no visible
				// selections, the localized Total text is returned.
				var visibleElementSelections = ElementSelections.Where(elementSelection => elementSelection.VisibleInReducedList).ToList();
				return visibleElementSelections.Count > 0 ?
					visibleElementSelections.Select(
						elementSelection => elementSelection.Header + (elementSelection.Header != null && elementSelection.ElementDisplay != null ? " " : "") + elementSelection.ElementDisplay).Join(", ") :
					Strings.Total;
			}
		}

		public void Dump()
		{
			LogCore.Log.Debug("View " + ID);
			foreach (var selection in ElementSelections)
			{
				LogCore.Log.Debug("    " + selection.DebuggerDisplay);
			}
		}
	}
}
