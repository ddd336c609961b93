/*
 * Declares the application's named log scopes and arranges them in a tree: OfflineStorage with DB,
 * DataService with WebService and its Responses, UI, and Report with WebView, Connector and
 * Preview. The static properties stay null until GetScopes runs, and each call builds new scope
 * objects and reassigns the properties to them.
 */
using Pelmerel.Mobile.Commons.Core.Logging;

namespace Pelmerel.Mobile.DeltaMaster.Core.Diagnostics
{
    public static class LogScopes
    {

        public static LogScope OfflineStorage { get; private set; }
        public static LogScope OfflineStorageDB { get; private set; }

        public static LogScope DataService { get; private set; }
        public static LogScope WebService { get; private set; }
        public static LogScope WebServiceResponses { get; private set; }
        public static LogScope UI { get; private set; }
        public static LogScope ReportPreview { get; private set; }
        public static LogScope Report { get; private set; }
        public static LogScope ReportWebView { get; private set; }
        public static LogScope ReportConnector { get; private set; }

        public static void Init()
        {

        }

        /// <summary>
        /// The assignments happen inside the array initializer, so building the returned roots also
        /// publishes every scope. Children carry short names such as "DB" rather than their
        /// property names.
        /// </summary>
        public static LogScope[] GetScopes() => new LogScope[]
        {
            OfflineStorage = Scope(
                nameof(OfflineStorage),
                OfflineStorageDB = Scope("DB")),
            DataService = Scope(
                nameof(DataService),
                WebService = Scope(
                    nameof(WebService),
                    WebServiceResponses = Scope("Responses"))),
            UI = Scope(nameof(UI)),
            Report = Scope(
                nameof(Report),
                ReportWebView = Scope("WebView"),
                ReportConnector = Scope("Connector"),
                ReportPreview = Scope("Preview")
            )
        };

        /// <summary>
        /// Creates a scope and adds the given children in order.
        /// </summary>
        private static LogScope Scope(string name, params LogScope[] children)
        {
            var scope = new LogScope(name);
            foreach (var child in children)
            {
                scope.Add(child);
            }

            return scope;
        }
    }
}
