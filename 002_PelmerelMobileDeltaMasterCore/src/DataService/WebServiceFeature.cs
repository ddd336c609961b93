/*
 * Optional capabilities a web service can have, such as database login, folder views and portal
 * text.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    public enum WebServiceFeature
    {
        LoginToDatabase,
        Disconnect,
        ClientInfo,
        FolderView,
        ViewUpdates,
        SelectApplication,
        ReportBlocksInScaledMode,
        SessionExpiring,
        PortalText
    }
}
