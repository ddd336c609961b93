/*
 * Connectors, each identified by an ID, expose named methods that take JSON arguments; the
 * registry routes a call by connector ID and method name.
 */
using Newtonsoft.Json.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.Report.WebControl
{
    public interface IAppConnector
    {
        int ID { get; set; }

        bool ContainsMethod(string methodName);
        void CallMethod(string methodName, JObject arguments);
    }

    public interface IAppConnectors
    {
        void RegisterConnector(IAppConnector connector);
        void UnregisterConnector(IAppConnector connector);
        void CallMethod(int connectorID, string methodName, JObject arguments);
    }
}
