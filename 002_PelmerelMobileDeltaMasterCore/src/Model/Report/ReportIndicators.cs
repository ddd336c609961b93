/*
 * Collects per-report indicators keyed by report ID; each has an optional value class and KPI
 * name, value and filter strings.
 */
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
	public class ReportIndicators
	{
		/// <summary>
		/// The dictionary is created once and the property has no setter, so callers fill it in
		/// place.
		/// </summary>
		public Dictionary<ReportID, ReportIndicator> IndicatorByReport { get; }

        public bool HasResult { get; set; }

		public ReportIndicators()
		{
			IndicatorByReport = new Dictionary<ReportID, ReportIndicator>();
		}
	}

	public class ReportIndicator
	{
		public IndicatorValueClass? IndicatorValueClass { get; set; }

		public string KpiName { get; set; }

		public string KpiValue { get; set; }

		public string KpiFilter { get; set; }
	}
}
