/*
 * Contracts for the data layer. IDataService fetches an object bundle by ID under a cache policy
 * and a target mode. IWebService adds connecting, sessions, settings and application selection,
 * and can be chained to a next service. IReportWebService covers report and folder views, element
 * selection and hierarchy browsing on top of raw proxied requests.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Collections;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
  public interface IDataService
  {
    /// <summary>
    /// A caller that passes only the ID gets CachedAndRemote and Online.
    /// </summary>
    Task<IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode targetMode = DataServiceMode.Online);
  }

  public interface IWebService : IChainableDataService, IDataService
  {
    /// <summary>
    /// The session model can be replaced through the setter; SessionChanged is a separate event
    /// without arguments.
    /// </summary>
    SessionBasedModel SessionBasedModel { get; set; }

    WebServiceFeatures Features { get; }

    Task<ReportIndicators> GetReportIndicators(int applicationID);
    Task<Requirements> GetConnectRequirements(int appId, bool offline);
    Task<string> ConnectApplication(string username, string password);
    void ApplySettings();
    /// <summary>
    /// Apply the given settings to this webservice and to all consumers of the ISettings interface
    /// Caution: undefined with some other than current settings.
    /// </summary>
    void ApplySettings(string host, bool currentSecureConnection, bool currentCheckServerCertificate, string userName, string password, AuthenticationMode authMode, string clientCertificateThumbprint, string accessToken, string refreshToken);
    Task Ping();
    event Action SessionChanged;

    Task SetDisabled(bool value);

    /// <summary>
    /// Like OpenSession, this targets Online unless told otherwise.
    /// </summary>
    Task SelectApplication(int applicationID, DataServiceMode targetMode = DataServiceMode.Online);

    Task OpenSession(DataServiceMode targetMode = DataServiceMode.Online);
    Task<string> GetPortalText();
  }
  /// <summary>
  /// Inheriting the proxied-request contract lets a report service also forward raw AJAX calls and
  /// web-service calls.
  /// </summary>
  public interface IReportWebService : IProxiedAjaxRequestsService
  {
    Task SelectReportAsync(ReportID reportID);
    Task<Model.View.View> GetInitialViewAsync(ReportID reportID);
    /// <summary>
    /// Selections are passed as a read-only collection, and the resulting view comes back.
    /// </summary>
    Task<Model.View.View> SetSelection(ReportID reportId, IReadOnlyCollection<ElementSelection> elementSelections);
    /// <summary>
    /// The application, report, dimension and hierarchy are addressed by integer IDs, while the
    /// parent element ID is a string.
    /// </summary>
    Task<List<Element>> GetChildElements(int applicationID, int reportID, int dimensionID, int hierarchyID, string parentElementID);
    Task<SearchResult> FindElements(int applicationID, int reportID, int dimensionID, int hierarchyID, string searchTerm);
    Task<Hierarchy> GetHierarchy(int applicationID, int reportID, int dimensionID, int hierarchyID);
    Task<Model.View.View> GetCurrentReportView(ReportID reportID);
    Task<ReportIndicators> GetReportIndicatorsUpdate(int applicationId, int folderId);
    Task<Model.View.View> GetFolderView(FolderID folderId);
    /// <summary>
    /// For a folder, a selection change returns FolderUpdates rather than a whole view.
    /// </summary>
    Task<FolderUpdates> SetSelectionForFolder(FolderID folderId, IReadOnlyCollection<ElementSelection> elementSelections);
  }

  /// <summary>
  /// Declares the same GetReportIndicators signature as IWebService, but IWebService does not
  /// inherit this interface.
  /// </summary>
  public interface ISessionBased
  {
    Task<ReportIndicators> GetReportIndicators(int applicationID);
  }
}
