/*
 * Decides whether the server API version given at construction offers a feature. It looks up the
 * minimum version each known feature needs in a fixed table and compares that minimum to the
 * version using ApiVersion's <= operator.
 */
using System;
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    public class WebServiceFeatures
    {
        private readonly Dictionary<WebServiceFeature, ApiVersion> _features = new Dictionary<WebServiceFeature, ApiVersion>();
        private readonly ApiVersion _version;

        public WebServiceFeatures(ApiVersion version)
        {
            // A null version is rejected up front, because every later comparison uses it.
            if (version == null)
                throw new ArgumentNullException("version");
            _version = version;
            Initialize();
        }

        private void Initialize()
        {
            // Minimum versions per feature; FolderView and ViewUpdates share version 2.6.
            _features[WebServiceFeature.LoginToDatabase] = new ApiVersion(2, 2);
            _features[WebServiceFeature.Disconnect] = new ApiVersion(2, 3);
            _features[WebServiceFeature.ClientInfo] = new ApiVersion(2, 4);
            _features[WebServiceFeature.FolderView] = new ApiVersion(2, 6);
            _features[WebServiceFeature.ViewUpdates] = new ApiVersion(2, 6);
            _features[WebServiceFeature.SelectApplication] = new ApiVersion(2, 7);
            _features[WebServiceFeature.ReportBlocksInScaledMode] = new ApiVersion(2, 8);
            _features[WebServiceFeature.SessionExpiring] = new ApiVersion(4, 0);
            _features[WebServiceFeature.PortalText] = new ApiVersion(4, 1);
        }

        public bool IsFeatureSupported(WebServiceFeature feature)
        {
            // Features missing from the table are unsupported for every version, and the
            // ContainsKey check keeps the indexer from throwing KeyNotFoundException.
            return _features.ContainsKey(feature) && _features[feature] <= _version;
        }
    }
}
