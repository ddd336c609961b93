/*
 * Device orientation values: landscape or portrait.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Report
{
    public enum DeviceOrientation
    {
        Landscape,
        Portrait
    }
}
