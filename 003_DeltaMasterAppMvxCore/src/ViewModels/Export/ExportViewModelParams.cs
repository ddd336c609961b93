/*
 * Carries the mode (export or print) and the item name into ExportViewModel.Prepare.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Export;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Export
{
    public class ExportViewModelParams
    {
        public ProvisioningType ProvisioningType { get; set; }
        public string ItemTypeName { get; set; }
    }
}
