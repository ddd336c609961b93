/*
 * Whether a document is being provided for export or for printing.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Export
{
    public enum ProvisioningType
    {
        Export,
        Print
    }
}
