/*
 * Shows the client certificates held by the certificate service and lets the user delete them,
 * closing with a flag that says whether anything was removed. If server settings still reference a
 * certificate, deleting it asks for confirmation first and clears those references before removing
 * it. Each deletion saves the store and rebuilds the list by rerunning Initialize, so the
 * displayed collection is replaced rather than edited.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class ClientCertificateStoreViewModel : MvxViewModelResult<BoolParam>
    {
        private readonly IDialogService _dialogService;
        private readonly ICoreSettingsService _settingsService;
        private readonly CertificateBaseService _certificateService;
        private readonly IMvxNavigationService _mvxNavigationService;

        /// <summary>
        /// Set once any certificate has been removed and never reset, so the close result reports
        /// whether at least one deletion happened during this visit.
        /// </summary>
        private bool _didDeleteCertificate;
        private ObservableCollection<CertificateListItem> _certificates;

        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public ObservableCollection<CertificateListItem> Certificates
        {
            get => _certificates;
            set
            {
                _certificates = value;
                RaisePropertyChanged(() => Certificates);
            }
        }

        public ClientCertificateStoreViewModel(CertificateBaseService certificateService, IDialogService dialogService, ICoreSettingsService settingsService, IMvxNavigationService mvxNavigationService)
        {
            _dialogService = dialogService;
            _settingsService = settingsService;
            _certificateService = certificateService;
            _mvxNavigationService = mvxNavigationService;
        }

        public override Task Initialize()
        {
            // Builds a fresh collection on each call; DeleteCertificate relies on this to refresh
            // the view after a removal.
            Certificates = new ObservableCollection<CertificateListItem>(_certificateService.GetCertificates().Select(c => new CertificateListItem(c.Item1, c.Item2)));
            return Task.CompletedTask;
        }

        public string Title => Strings.CertificateStoreTitle;

        private IMvxAsyncCommand<CertificateListItem> _deleteCertificateCommand;
        public IMvxAsyncCommand<CertificateListItem> DeleteCertificateCommand => _deleteCertificateCommand ?? (_deleteCertificateCommand = new MvxAsyncCommand<CertificateListItem>(DoDeleteCertificate));

        private async Task DoDeleteCertificate(CertificateListItem certificateItem)
        {
            // Materialised once so that the same setting objects are checked, changed and written
            // back.
            var settings = _settingsService.GetAll().ToList();
            if (settings.Any(s => s.ClientCertificateThumbprint == certificateItem.Thumbprint))
            {
                var result = await _dialogService.ShowDialogAsync(
                        Strings.CertificateDeletionTitle,
                        Strings.CertificateDeletionMessage,
                        Strings.Yes,
                        Strings.No);

                // Any other answer leaves both the settings and the certificate untouched.
                if (result == DialogResult.Positive)
                {
                    foreach (var setting in settings.Where(s => s.ClientCertificateThumbprint == certificateItem.Thumbprint))
                    {
                        // Settings that pointed at the removed certificate are left with no
                        // thumbprint, so none of them keeps a reference to a missing certificate.
                        setting.ClientCertificateThumbprint = null;
                        _settingsService.Update(setting);
                    }

                    await DeleteCertificate(certificateItem);
                }
            }
            else
            {
                await DeleteCertificate(certificateItem);
            }
        }

        private async Task DeleteCertificate(CertificateListItem certificateItem)
        {
            // The removal is persisted with Save before the list is reloaded, so the reload reads
            // a store without this certificate.
            _certificateService.RemoveCertificateByThumbprint(certificateItem.Thumbprint);
            _certificateService.Save();
            _didDeleteCertificate = true;
            await Initialize();
        }

        private IMvxAsyncCommand _closeCommand;
        public IMvxAsyncCommand CloseCommand => _closeCommand ?? (_closeCommand = new MvxAsyncCommand(Close));

        private async Task Close()
        {
            // Param is true if at least one certificate was deleted; for example, two deletions
            // followed by close still yield a single true.
            await _mvxNavigationService.Close(this, new BoolParam { Param = _didDeleteCertificate });
        }
    }
}
