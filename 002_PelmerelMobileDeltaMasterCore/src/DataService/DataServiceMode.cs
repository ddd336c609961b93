/*
 * Target for data-service calls; IDataService and IWebService default to Online.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    public enum DataServiceMode
    {
        Online,
        Offline,
    }
}
