/*
 * Caches the current report view, the last folder view fetched from the report web service and the
 * report id recorded by SelectReportAsync. While the data service is offline, every call returns
 * null or does nothing. ApplyViewAsync sends changed selections for the recorded report id and
 * needs a view already loaded, so it must follow a view load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

namespace DeltaMasterApp.Mvx.Core.Services
{
	public class ViewLoader : IViewLoader
	{
		private readonly IReportWebService _reportWebService;
		private readonly Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService _dataService;
		private View _view;
		private ReportID _reportId;
		private View _folderView;

		public ViewLoader(IReportWebService reportWebService, Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService dataService)
		{
			_reportWebService = reportWebService;
			_dataService = dataService;
		}

		public async Task SelectReportAsync(ReportID reportId)
		{
			if (_dataService.IsOffline)
			{
				return;
			}

			await _reportWebService.SelectReportAsync(reportId);
			_reportId = reportId;
			_view = null;
		}

		public async Task<View> GetCurrentViewAsync(ReportID reportId)
		{
			if (_dataService.IsOffline)
			{
				return null;
			}

			// The cached view is reused only when its report number matches; a cached view for
			// report 5 asked for report 7 triggers a fetch that replaces the cache.
			if (_view != null && _view.ReportID.AsNumber() == reportId.AsNumber())
			{
				return _view;
			}

			_view = await _reportWebService.GetCurrentReportView(reportId);
			return _view;
		}

		public async Task<View> ReloadAndGetCurrentViewAsync(ReportID reportId)
		{
			if (_dataService.IsOffline)
			{
				return null;
			}

			// Always fetches, bypassing the cache, and replaces it.
			_view = await _reportWebService.GetCurrentReportView(reportId);
			return _view;
		}

		public async Task ApplyViewAsync()
		{
			if (_dataService.IsOffline)
			{
				return;
			}

			var changedSelections = _view.ElementSelections.Where(a => a.Changed).ToList();
			// Only selections flagged Changed are sent; with none, no request is made and the
			// cache stays as is.
			if (changedSelections.Count > 0)
			{
				_view = await _reportWebService.SetSelection(_reportId, changedSelections);
			}
		}

		public void ClearData()
		{
			_view = null;
			_reportId = null;
		}

		public async Task<View> GetFolderView(FolderID id)
		{
			if (_dataService.IsOffline)
			{
				return null;
			}

			// A null id returns the last fetched folder view without a request.
			if (id == null)
			{
				return _folderView;
			}

			_folderView = await _reportWebService.GetFolderView(id);
			return _folderView;
		}

		public async Task<FolderUpdates> ApplyFolderView(FolderID id, IReadOnlyCollection<ElementSelection> elementSelections)
		{
			if (_dataService.IsOffline)
			{
				return null;
			}

			return await _reportWebService.SetSelectionForFolder(id, elementSelections);
		}
	}
}
