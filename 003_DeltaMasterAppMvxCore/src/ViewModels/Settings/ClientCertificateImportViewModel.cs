/*
 * Imports a client certificate from a file whose path arrives through Prepare, using the password
 * the user enters. Import passes the path and password to the certificate service. For each of
 * three known failure results it shows a specific error dialog and keeps the screen open, so the
 * user can correct the password and try again. Any other result saves the service, deletes the
 * file, confirms success and closes the screen. Cancel deletes the file and closes without
 * importing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class ClientCertificateImportViewModel : MvxViewModel<string>
    {
        private readonly CertificateBaseService _certificateService;
        private readonly IDialogService _dialogService;
        private readonly IMvxNavigationService _mvxNavigationService;

        /// <summary>
        /// May be null if no parameter was passed. In that case Import does nothing and Cancel only
        /// closes the screen.
        /// </summary>
        private string _certificatePath;
        private string _password;
        private IMvxCommand _cancelCommand;
        private IMvxAsyncCommand _importCertCommand;

        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged(() => Password); }
        }

        public string PasswordTitle => Strings.Password;

        public string ImportInfo => Strings.CertificateImportInfo;

        public string Title => Strings.CertificateImportTitle;

        public string ImportButtonTitle => Strings.OK;

        public string CancelButtonTitle => Strings.Cancel;

        public ClientCertificateImportViewModel(CertificateBaseService certificateService, IDialogService dialogService, IMvxNavigationService mvxNavigationService)
        {
            _certificateService = certificateService;
            _dialogService = dialogService;
            _mvxNavigationService = mvxNavigationService;
        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before the view model is shown, so
        /// the path is set before either command can run.
        /// </summary>
        public override void Prepare(string parameter)
        {
            _certificatePath = parameter;
        }

        public IMvxCommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(Cancel);
                return _cancelCommand;
            }
        }

        private void Cancel()
        {
            // The file at the given path is removed on cancel as well, so a cancelled import does
            // not leave it behind.
            if (_certificatePath != null && File.Exists(_certificatePath))
            {
                File.Delete(_certificatePath);
            }
            _mvxNavigationService.Close(this);
        }

        public IMvxAsyncCommand ImportCertCommand
        {
            get
            {
                _importCertCommand = _importCertCommand ?? new MvxAsyncCommand(Import);
                return _importCertCommand;
            }
        }

        private async Task Import()
        {
            // If the file is missing, nothing happens: no dialog is shown and the screen stays
            // open.
            if (_certificatePath != null && File.Exists(_certificatePath))
            {
                string error;
                var result = _certificateService.TryAddCertificate(_certificatePath, Password, out error);
                switch (result)
                {
                    case CertificateDecodingResult.InvalidFormat:
                        await _dialogService.ShowDialogAsync(Strings.CertificateImportError, Strings.CertificateImportErrorFormat, Strings.OK);
                        break;
                    case CertificateDecodingResult.InvalidFormatOnPlatform:
                        await _dialogService.ShowDialogAsync(Strings.CertificateImportError, Strings.CertificateImportErrorFormatOnPlatform, Strings.OK);
                        break;
                    case CertificateDecodingResult.InvalidPassword:
                        await _dialogService.ShowDialogAsync(Strings.CertificateImportError, Strings.CertificateImportErrorPassword, Strings.OK);
                        break;
                    // Any result other than the three listed failures is handled as success. The
                    // file is deleted only after Save returns, and the screen closes only after
                    // the success dialog task completes.
                    default:
                        _certificateService.Save();
                        File.Delete(_certificatePath);
                        await _dialogService.ShowDialogAsync(Strings.CertificateImportSuccess, Strings.CertificateImportSuccessMessage, Strings.OK);
                        await _mvxNavigationService.Close(this);
                        break;
                }
            }
        }
    }
}
