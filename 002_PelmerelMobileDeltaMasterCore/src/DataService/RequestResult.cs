/*
 * Outcome of a request: success, or database credentials still required.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    public enum RequestResult
    {
        Ok,
        DatabaseCredentialsRequired
    }
}
