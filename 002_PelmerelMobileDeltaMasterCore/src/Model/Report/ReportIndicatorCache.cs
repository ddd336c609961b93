/*
 * Keeps one indicator per report, filled either from the server's report indicators for an
 * application or, when the data service is offline, from the indicator value class each report's
 * local details calculated, and raises Changed after every write. GetReportIndicator creates an
 * empty entry the first time a report is asked for, so callers get an object back even for unknown
 * reports. Creating entries, bulk replacement and clearing all happen under one lock so they
 * cannot interleave.
 */
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using DeltaMasterApp.Core.Pgk.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
    public class ReportIndicatorCache
    {
        private readonly IWebService _webService;
        private readonly DataService.DataService _dataService;
        private readonly ILogger _logger;

        private readonly object _lock;

        private readonly ConcurrentDictionary<ReportID, ReportIndicator> _indicatorByReport;

        /// <summary>
        /// Application whose indicators were last requested online; Clear resets it to zero.
        /// </summary>
        private int _applicationId;

        public event Action Changed;

        public ReportIndicatorCache(IWebService webService, DataService.DataService dataService, ILoggerFactory loggerFactory)
        {
            _webService = webService;
            _dataService = dataService;
            _logger = loggerFactory.CreateLogger<ReportIndicatorCache>();
            _indicatorByReport = new ConcurrentDictionary<ReportID, ReportIndicator>();
            _lock = new object();
        }

        /// <summary>
        /// Goes through GetReportIndicator, so asking about an unknown report adds an empty entry
        /// for it as a side effect.
        /// </summary>
        public IndicatorValueClass? GetIndicatorValueClass(ReportID reportId)
        {
            var reportIndicator = GetReportIndicator(reportId);
            return reportIndicator.IndicatorValueClass;
        }

        public ReportIndicator GetReportIndicator(ReportID reportId)
        {
            ReportIndicator ri;
            if (_indicatorByReport.TryGetValue(reportId, out ri))
            {
                return ri;
            }

            lock (_lock)
            {
                // A second check needed if report indicators
                // changed before the lock can be acquired.
                if (_indicatorByReport.TryGetValue(reportId, out ri))
                {
                    return ri;
                }

                // Entries are only created under the lock, so two threads that both miss the
                // lock-free read for the same report end up sharing one instance.
                ri = new ReportIndicator();
                _indicatorByReport[reportId] = ri;
                return ri;
            }
        }

        public void SetIndicatorValueClass(ReportID reportId, IndicatorValueClass valueClass)
        {
            GetReportIndicator(reportId).IndicatorValueClass = valueClass;
            RaiseChanged();
        }

        /// <summary>
        /// Being async void, callers cannot await it; failures are caught here and logged,
        /// WebServiceException as a warning and anything else as an error, leaving whatever entries
        /// were already set.
        /// </summary>
        public async void UpdateInitialReportIndicatorsAsync(
            int applicationId, 
            ApplicationDetails appDetails)
        {
            try
            {
                _logger.Log(
                    LogLevel.Debug,
                    LogScopes.Report,
                    "Start update report indicators");

                if (_dataService.IsOffline)
                {
                    // Offline, every descendant report whose details are available is read, and
                    // Changed is raised once per report that has a calculated class.
                    var reports = appDetails.ReportRoot.GetDescendantReports();
                    foreach (var report in reports)
                    {
                        if (report.DetailsAvailable)
                        {
                            var details = await report.GetReportDetailsAsync();
                            if (details.CalculatedIndicatorValueClass.HasValue)
                            {
                                SetIndicatorValueClass(
                                    report.BasicID,
                                    details.CalculatedIndicatorValueClass.Value);
                            }
                        }
                    }
                }
                else
                {
                    // The request is skipped when the id matches the last one, so calls for
                    // applications 5, 5, then 7 fetch only twice until Clear resets the id.
                    if (_applicationId != applicationId)
                    {
                        _applicationId = applicationId;
                        var indicators = await _webService.GetReportIndicators(applicationId);
                        AddIndicators(indicators);
                    }
                }

                _logger.Log(
                    LogLevel.Debug,
                    LogScopes.Report,
                    "Report indicators updated");
            }
            catch (WebServiceException ex)
            {
                _logger.LogWarning(ex, "Report indicator update failed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Report indicator update failed");
            }
        }

        private void AddIndicators(ReportIndicators indicators)
        {
            if (indicators == null)
            {
                return;
            }

            lock (_lock)
            {
                // Server entries overwrite existing ones by key; reports missing from the response
                // keep their current entries.
                foreach (var reportID in indicators.IndicatorByReport.Keys)
                {
                    _indicatorByReport[reportID] = indicators.IndicatorByReport[reportID];
                }
            }
            RaiseChanged();
        }

        public void Clear()
        {
            // Resetting to zero lets the next online update for any nonzero application id fetch
            // again.
            _applicationId = 0;
            lock (_lock)
            {
                _indicatorByReport.Clear();
            }
            RaiseChanged();
        }

        /// <summary>
        /// Raises the changed event.
        /// </summary>
        private void RaiseChanged()
        {
            Changed?.Invoke();
        }
    }
}
