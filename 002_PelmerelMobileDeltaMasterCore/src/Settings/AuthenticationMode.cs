/*
 * Ways to authenticate to the server, one of them by client certificate.
 */
using Pelmerel.Mobile.Commons.Core;

namespace Pelmerel.Mobile.DeltaMaster.Core.Settings
{
    public enum AuthenticationMode
    {
        Standard,
        Certificate,
        TwoFactor,
        Anonymous,
        SingleSignOn
    }
}
