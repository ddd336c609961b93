/*
 * Lookup policy for IDataService bundle requests; CachedAndRemote is the default there.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    public enum CachePolicy
    {
        CachedOnly,
        CachedAndRemote
    }
}
