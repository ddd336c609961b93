/*
 * Wraps one AuthenticationMode value in a settable parameter object.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Settings;

namespace DeltaMasterApp.Mvx.Core.Settings
{
    public class AuthenticationModeParam
    {
        public AuthenticationMode Param { get; set; }
    }
}
