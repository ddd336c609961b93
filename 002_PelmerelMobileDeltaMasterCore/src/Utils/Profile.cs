/*
 * Build profiles: development, ad-hoc distribution or app store distribution.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Utils
{
    public enum Profile
    {
        Development,
        AdHocDistribution,
        AppStoreDistribution
    }
}
