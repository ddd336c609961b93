/*
 * Lets the user pick one client certificate from the certificate service's store and hands the
 * chosen thumbprint back to whoever navigated here. Prepare receives the current thumbprint, and
 * Initialize builds the list and marks the matching item. Item clicks move the single selection,
 * and Close returns the last chosen thumbprint as the navigation result. CertificateListItem
 * carries a title, a thumbprint and a plain selection flag.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Mvx.Core.Utils;
using DeltaMasterApp.Mvx.Core.ViewModels.Diagnostics;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class ClientCertificateSelectionViewModel : MvxViewModel<string, string>
    {
        private readonly CertificateBaseService _certificateService;
        private readonly IMvxNavigationService _mvxNavigationService;

        private string _selectedCertificateThumbprint;
        private ObservableCollection<CertificateListItem> _certificates;

        private IMvxCommand<CertificateListItem> _itemClickedCommand;
        private IMvxCommand _closeCommand;
        
        public ObservableCollection<CertificateListItem> Certificates { get => _certificates; set { _certificates = value; RaisePropertyChanged(() => Certificates); } }

        public string Title => Strings.CertificateSelected;

        public ClientCertificateSelectionViewModel(CertificateBaseService certificateService, IMvxNavigationService mvxNavigationService)
        {
            _certificateService = certificateService;
            _mvxNavigationService = mvxNavigationService;
        }

        public override void Prepare(string parameter)
        {
            // Stored before Initialize runs, which reads it to pre-mark the matching entry; it is
            // also the result returned if the user closes without clicking anything.
            _selectedCertificateThumbprint = parameter;
        }

        public override Task Initialize()
        {
            // Each certificate tuple is read as (thumbprint, title), matching the
            // CertificateListItem constructor order.
            var certificateList = _certificateService.GetCertificates().Select(c => new CertificateListItem(c.Item1, c.Item2)).ToList();
            var selectedCertificate = certificateList.FirstOrDefault(c => c.Thumbprint == _selectedCertificateThumbprint);

            // A null or unknown thumbprint matches nothing, so the list then starts with no item
            // marked.
            if (selectedCertificate != null)
            {
                selectedCertificate.IsSelected = true;
            }

            Certificates = new ObservableCollection<CertificateListItem>(certificateList);

            return Task.CompletedTask;
        }

        public IMvxCommand<CertificateListItem> ItemClickedCommand => _itemClickedCommand ?? (_itemClickedCommand = new MvxCommand<CertificateListItem>(DoItemClicked));

        private void DoItemClicked(CertificateListItem item)
        {
            _selectedCertificateThumbprint = item.Thumbprint;

            // At most one item is flagged at a time, so clearing the first flagged one keeps the
            // selection single.
            var selectedItem = Certificates.FirstOrDefault(c => c.IsSelected);
            if (selectedItem != null)
            {
                selectedItem.IsSelected = false;
            }

            item.IsSelected = true;

            // CertificateListItem raises no change notification of its own, so the collection
            // property is re-announced to let bindings read the new flags.
            RaisePropertyChanged(() => Certificates);
        }

        public IMvxCommand CloseCommand => _closeCommand ?? (_closeCommand = new MvxCommand(Close));

        private void Close()
        {
            // Returns the thumbprint as the navigation result; if nothing was clicked, this is the
            // value passed to Prepare, which may be null.
            _mvxNavigationService.Close(this, _selectedCertificateThumbprint);
        }
    }

    public class CertificateListItem
    {
        public string Title { get; }
        public string Thumbprint { get; }
        public bool IsSelected { get; set; }

        public CertificateListItem(string thumbprint, string title)
        {
            Thumbprint = thumbprint;
            Title = title;
        }
    }
}
