/*
 * Tracks a calculated flag per report for a session, keyed by ReportID value equality. A static
 * Changed callback is shared by all instances.
 */
using System;
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
	public class ReportCalculationStates
	{
		public Dictionary<ReportID, bool> ReportCalculated { get; private set; }
		
		public static Action Changed;

		public bool IsReportCalculated(ReportID reportID)
		{
			bool isCalculated;
			return ReportCalculated.TryGetValue(reportID, out isCalculated) && isCalculated;
		}

		public ReportCalculationStates()
        {
	        ReportCalculated = new Dictionary<ReportID, bool>();
	    }

		/// <summary>
		/// Only invokes the static Changed callback; the ReportCalculated dictionary is left as it
		/// is.
		/// </summary>
		public void Clear ()
        {
			Changed?.Invoke();
        }

	}
}
