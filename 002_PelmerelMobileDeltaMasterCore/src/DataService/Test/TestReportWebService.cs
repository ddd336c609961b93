/*
 * Implements the report web service and proxied Ajax interfaces without any network traffic. Every
 * member returns an already completed task, and every task that carries a result carries null.
 * Awaiting callers therefore continue at once and must cope with null responses, views, element
 * lists, search results, hierarchies, folder updates and indicators. Arguments are never read, so
 * no call fails or leaves state behind.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Collections;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Test
{
    public class TestReportWebService : IReportWebService, IProxiedAjaxRequestsService
    {
        public Task SelectReportAsync(ReportID reportID)
        {
            // Task.FromResult(0) serves as an already finished plain Task, because Task<int>
            // derives from Task.
            return Task.FromResult(0);
        }

        public Task<HttpResponseMessage> CallWebServiceBaseAsync(string method, byte[] postData)
        {
            // Both this method and GenericAjaxCallBase return a null HttpResponseMessage, so
            // callers must check for null before reading the status or content.
            return Task.FromResult((HttpResponseMessage)null);
        }

        public Task<HttpResponseMessage> GenericAjaxCallBase(string relativeUrl,
                                                             string httpMethod,
                                                             byte[] postData,
                                                             NameValueCollectionCore arguments)
        {
            return Task.FromResult<HttpResponseMessage>(null);
        }

        public Task<HttpWebResponse> CallWebServiceAsync(string method, byte[] postData)
        {
            // This method yields a null HttpWebResponse rather than an HttpResponseMessage,
            // matching its return type.
            return Task.FromResult((HttpWebResponse)null);
        }

        public Task<Model.View.View> GetInitialViewAsync(ReportID reportID)
        {
            // Each view-returning method here gives null, whatever report or folder ID it
            // receives.
            return Task.FromResult((Model.View.View)null);
        }

        public Task<Model.View.View> SetSelection(ReportID reportId, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            return Task.FromResult((Model.View.View) null);
        }

        public Task<List<Element>> GetChildElements(int applicationID, int reportID, int dimensionID, int hierarchyID, string parentElementID)
        {
            // The integer identifiers go unchecked, so any combination, including zero or negative
            // values, returns null.
            return Task.FromResult((List<Element>)null);
        }

        public Task<SearchResult> FindElements(int applicationID, int reportID, int dimensionID, int hierarchyID, string searchTerm)
        {
            return Task.FromResult((SearchResult)null);
        }

        public Task<Hierarchy> GetHierarchy(int applicationID, int reportID, int dimensionID, int hierarchyID)
        {
            return Task.FromResult((Hierarchy) null);
        }

        public Task<Model.View.View> GetCurrentReportView(ReportID reportID)
        {
            return Task.FromResult((Model.View.View)null);
        }

        public Task<Model.View.View> GetFolderView(FolderID folderId)
        {
            return Task.FromResult((Model.View.View)null);
        }

        public Task<FolderUpdates> SetSelectionForFolder(FolderID folderId,
                                                         IReadOnlyCollection<ElementSelection> elementSelections)
        {
            // No folder updates come back, even for a non-empty selection list.
            return Task.FromResult((FolderUpdates) null);
        }

        public Task<ReportIndicators> GetReportIndicatorsUpdate(int applicationId, int folderId)
        {
            // Indicators are null for any application or folder ID.
            return Task.FromResult((ReportIndicators) null);
        }
    }
}
