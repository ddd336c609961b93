/*
 * Test setting for how many reports to supply, from none up to many.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Test
{
    public enum ReportsMode
    {
        None,
        One,
        Some,
        Many
    }
}
