/*
 * Models a report leaf in the report tree. Its KPI texts, indicator class and calculated flag live
 * in session-wide caches resolved from the MvvmCross IoC container. The KPI getters read the
 * cached ReportIndicator for this report's ID and fall back to the values given at construction.
 * The setters write into the cache and raise change notifications. Detail availability and the
 * calculated state depend on the data service mode. Export fetches the current report view when
 * none is loaded.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
    using System.Threading.Tasks;

    using Pelmerel.Mobile.DeltaMaster.Core.Utils;

	public class Report : ReportTreeItem
	{
		public ReportID BasicID { get; set; }

		public override ID ID
		{
			get { return new ID(BasicID, ObjectType.Report); }
		}

		public int Index { get; set; }

		public IndicatorValueClass? PrecalculatedIndicatorValueClass { get; set; }

		public bool IsPrecalculated { get; set; }

		public bool ShowInFolder { get; set; }

		public IList<int> ShowInFolders { get; set; }

		public bool HasWeather { get; set; }

		public string BaseKPIName { get; }

		/// <summary>
		/// Returns the cached KPI name when it is non-null, otherwise the constructor value.
		/// Setting it writes into the cache entry and leaves BaseKPIName unchanged.
		/// </summary>
		public string KPIName {
		    get { return ReportIndicator.KpiName ?? this.BaseKPIName; }
		    set
		    {
		        ReportIndicator.KpiName = value;
		        this.RaisePropertyChanged(() => this.KPIName);
		    }
		}

		public string BaseKPIValue { get; }

		public string KPIValue {
		    get {
		        return ReportIndicator.KpiValue ?? this.BaseKPIValue;
		    }
		    set
		    {
		        ReportIndicator.KpiValue = value;
		        this.RaisePropertyChanged(() => this.KPIValue);
		    }
		}

		public string BaseKPIFilter { get; }

		public string KPIFilter {
		    get { return ReportIndicator.KpiFilter ?? this.BaseKPIFilter; }

		    set
		    {
		        ReportIndicator.KpiFilter = value;
		        this.RaisePropertyChanged(() => this.KPIFilter);
		    }
		}

        /// <summary>
        /// Looked up in the session cache by BasicID on each access, so BasicID must be set before
        /// any KPI property is read or written.
        /// </summary>
        private ReportIndicator ReportIndicator => _sessionBasedModel.ReportIndicatorCache.GetReportIndicator(this.BasicID);


        /// <summary>
        /// Reports are leaves: each read returns a new empty array.
        /// </summary>
        public override IList<ReportTreeItem> Children
		{
			get { return new ReportTreeItem[0]; }
		}

		/// <summary>
		/// Online mode always counts as available; offline it depends on stored details.
		/// </summary>
		public override bool DetailsAvailable
		{
		    get
		    {
		        return this._dataService.Mode == DataServiceMode.Online || LocalStorage.IsDetailAvailable(new ID(this.BasicID, ObjectType.ReportDetails));
		    }
		}

		/// <summary>
		/// This method may come from local storage, even if in Online mode.
		/// </summary>

		public async Task<ReportDetails> GetReportDetailsAsync()
		{

			// Requests the details with the cached-and-remote policy and an explicit Online mode.
			// The result is cast, so a bundle of another type throws InvalidCastException.
			return (ReportDetails)await this._dataService.GetObjectBundleByIDAsync(new ID(BasicID, ObjectType.ReportDetails), CachePolicy.CachedAndRemote, DataServiceMode.Online);
		}

		public bool IsCalculated {
		    get
		    {
		        // True when the report is precalculated, whenever the service is offline, or when
		        // the session state records true for this ID. A missing dictionary entry counts as
		        // false.
		        return this.IsPrecalculated || this._dataService.Mode == DataServiceMode.Offline || this._sessionBasedModel.ReportCalculationStates.IsReportCalculated(BasicID);
            }
            // Writes to the session dictionary. While IsPrecalculated is true or the service is
            // offline, the getter returns true regardless of the stored value.
            set { this._sessionBasedModel.ReportCalculationStates.ReportCalculated[this.BasicID] = value; }
		}

		public IndicatorValueClass IndicatorValueClass
		{
			get
			{
			    // Priority order: the session-cached calculated class, then the precalculated
			    // class, then Neutral.
			    return this._sessionBasedModel.ReportIndicatorCache.GetIndicatorValueClass(this.BasicID) ?? this.PrecalculatedIndicatorValueClass ?? IndicatorValueClass.Neutral;
			}
		}

		private readonly SessionBasedModel _sessionBasedModel;
        private readonly DataService.DataService _dataService;

		public Report(string kpiName, string kpiValue, string kpiFilter)
		{
			this.BaseKPIName = kpiName;
			this.BaseKPIValue = kpiValue;
			this.BaseKPIFilter = kpiFilter;
            // Dependencies are resolved here, so SessionBasedModel and DataService must be
            // registered in the IoC container before any Report is constructed.
            this._sessionBasedModel = Mvx.IoCProvider.Resolve<SessionBasedModel>();
            this._dataService = Mvx.IoCProvider.Resolve<DataService.DataService>();
		}

		public override string GetItemTypeString()
		{
			return Strings.ExportItemTypeReport;
		}

		public override void SetCalculatedIndicatorValueClass(IndicatorValueClass? value)
        {
            // A null value is skipped, so the earlier cached class stays in place and no change
            // notification is raised.
            if (value != null)
            {
                this._sessionBasedModel.ReportIndicatorCache.SetIndicatorValueClass(this.BasicID, value.Value);
                this.RaisePropertyChanged(() => this.IndicatorValueClass);
            }
        }

		public override string ToString()
		{
			return $"[Report: ID={BasicID} Title={Title}]";
		}

		public override async Task<ExportDocument> Export(DocumentType documentType)
		{
			var view = View ?? await ReportWebService.GetCurrentReportView(BasicID);
			return await ExportService.ExportReport(BasicID.ApplicationID, BasicID.RelativeReportID, documentType, view?.ElementSelections);
		}

		/// <summary>
		/// Null or empty KPI strings are skipped, so this update never clears a name, value or
		/// filter that was set earlier.
		/// </summary>
		public void UpdateKpiValues(ReportIndicator indicator)
		{
		    this.SetCalculatedIndicatorValueClass(indicator.IndicatorValueClass);

			if (!string.IsNullOrEmpty(indicator.KpiName))
			{
				this.KPIName = indicator.KpiName;
			}

			if (!string.IsNullOrEmpty(indicator.KpiValue))
			{
				this.KPIValue = indicator.KpiValue;
			}

			if (!string.IsNullOrEmpty(indicator.KpiFilter))
			{
				this.KPIFilter = indicator.KpiFilter;
			}
		}

		public void UpdateKpiValues(Report otherReport)
		{
		    // Copies the other report's effective values into a temporary indicator. These values
		    // already include that report's own cache and base fallbacks.
		    UpdateKpiValues(new ReportIndicator
		    {
		        IndicatorValueClass = otherReport.IndicatorValueClass,
                KpiFilter = otherReport.KPIFilter,
                KpiName = otherReport.KPIName,
                KpiValue = otherReport.KPIValue
		    });
		}

		/// <summary>
		/// Changes no data; it only tells listeners to re-read the indicator class and the three
		/// KPI properties.
		/// </summary>
		public void RaiseKpiValuesChanged()
		{
			this.RaisePropertyChanged(() => IndicatorValueClass);
			this.RaisePropertyChanged(() => KPIName);
			this.RaisePropertyChanged(() => KPIValue);
			this.RaisePropertyChanged(() => KPIFilter);
		}
	}
}
