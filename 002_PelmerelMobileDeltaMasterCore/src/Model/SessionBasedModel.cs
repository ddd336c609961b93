using System;
using Microsoft.Extensions.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
	/// <summary>
	/// State kept for the app's session: report indicators, calculation states and the device id
	/// the web service sends with each request.
	/// </summary>
	public class SessionBasedModel
	{
		public ReportIndicatorCache ReportIndicatorCache { get; }

		public ReportCalculationStates ReportCalculationStates { get; } = new ReportCalculationStates();

		public Guid DeviceID { get; } = Guid.NewGuid();

		/// <summary>
		/// Raised when the report indicators change.
		/// </summary>
		public event Action Changed;

		public SessionBasedModel(IWebService webService, DataService.DataService dataService, ILoggerFactory loggerFactory)
		{
			ReportIndicatorCache = new ReportIndicatorCache(webService, dataService, loggerFactory);
			ReportIndicatorCache.Changed += () => Changed?.Invoke();
			webService.SessionBasedModel = this;
		}
	}
}
