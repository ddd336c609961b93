/*
 * Builds the context-menu command lists for storable and exportable items, and carries out the
 * actions those menus lead to: downloading to local storage, removing local copies and exporting
 * documents. Each command's CanExecute is computed once, when the array is built, from the item's
 * local availability and the data service's online flag. Download and removal go through
 * ILocalStorage and ask the user via IDialogService. Document export always ends by publishing a
 * DocumentDoneMessage, for success or failure. The action methods are async void, so callers
 * cannot await them and learn the outcome only through messages or storage state.
 */
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Utils;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using System;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Common
{
    public class ContextMenuHelper
    {
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;
        private readonly ILocalStorage _localStorage;
        private readonly IMvxMessenger _messenger;
        private readonly DataService _dataService;

        public ContextMenuHelper(ILoggerFactory loggerFactory, IDialogService dialogService, ILocalStorage localStorage,
                        IMvxMessenger messenger, DataService dataService)
        {
            _logger = loggerFactory.CreateLogger<ContextMenuHelper>();
            _dialogService = dialogService;
            _localStorage = localStorage;
            _messenger = messenger;
            _dataService = dataService;
        }

        /// <summary>
        /// Returns four commands in a fixed order, and availability is queried again for each one.
        /// For example, a Local item while online enables UpdateLocally and RemoveLocally; offline,
        /// only RemoveLocally stays enabled. A Downloading item enables only CancelDownload,
        /// whatever the online flag.
        /// </summary>
        public AlertCommand[] CreateAvailibilityCommandsForObject(IStorable storeItem)
        {
            return new AlertCommand[]
            {
                new AlertCommand { Title = Strings.Download, ActionType = ContextMenuActionType.Download, CanExecute =
                        _localStorage.GetObjectAvailibility(storeItem) == Availibility.RemoteOnly && _dataService.IsOnline},
                new AlertCommand { Title = Strings.UpdateLocally, ActionType = ContextMenuActionType.UpdateLocally, CanExecute =
                        _localStorage.GetObjectAvailibility(storeItem) == Availibility.Local && _dataService.IsOnline},
                new AlertCommand { Title = Strings.CancelDownload, ActionType = ContextMenuActionType.CancelDownload, CanExecute =
                        _localStorage.GetObjectAvailibility(storeItem) == Availibility.Downloading},
                new AlertCommand { Title = Strings.RemoveLocally, ActionType = ContextMenuActionType.RemoveLocally, CanExecute =
                        _localStorage.GetObjectAvailibility(storeItem) == Availibility.Local}
            };
        }

        /// <summary>
        /// Export and print both need the data service to be online. Offline, both entries are
        /// still present but disabled.
        /// </summary>
        public AlertCommand[] CreateExportCommands()
        {
            return new AlertCommand[]
            {
                new AlertCommand { Title = Strings.Export, ActionType = ContextMenuActionType.Export, CanExecute = _dataService.IsOnline },
                new AlertCommand { Title = Strings.Print, ActionType = ContextMenuActionType.Print, CanExecute = _dataService.IsOnline }
            };
        }

        /// <summary>
        /// Only DownloadException is handled here; it supplies the dialog title, the message and
        /// the item to retry.
        /// </summary>
        public async void Download(IStorable @object, Application application, bool update = false)
        {
            try
            {
                await _localStorage.StoreObject(@object, application);
            }
            catch (DownloadException e)
            {
                // Negative is "Yes". Confirming retries the item named in the exception with update
                // forced to true. Each further DownloadException asks again, so retries last as
                // long as the user keeps confirming.
                if (await _dialogService.ShowDialogAsync(e.Title, e.Message, Strings.No, Strings.Yes) == DialogResult.Negative)
                {
                    Download(e.StorableItem, application, true);
                }
            }
        }

        public async void RemoveObject(IStorable @object)
        {
            // Positive is "OK", so removal happens only after explicit confirmation.
            if (await _dialogService.ShowDialogAsync(Strings.RemovingClientApplicationTitle, Strings.RemovingClientApplicationMessage, Strings.OK,
                                                     Strings.Cancel) == DialogResult.Positive)
            {
                _localStorage.RemoveObject(@object);
            }
        }

        public async void LoadDocument(IExportable exportItem, DocumentType documentType, ProvisioningType provisioningType, object sender)
        {
            try
            {
                // Print provisioning always exports as PDF, whatever type was requested. The
                // message reports the type actually used.
                var exportDocumentType = provisioningType == ProvisioningType.Print ? DocumentType.Pdf : documentType;
                var document = await exportItem.Export(exportDocumentType);
                // The exported document is written to the personal folder, and its local path is
                // passed on in the success message.
                var path = document.SaveLocal(FolderType.Personal);
                _messenger.Publish(new DocumentDoneMessage(sender, path, document.FileName, exportDocumentType, true));
            }
            catch (Exception e)
            {
                _logger.LogInformation(e, "LoadDocument failed");
                // A WebServiceException supplies its own title and message when
                // FromWebServiceException returns one. If it returns null, or the exception is of
                // any other type, a generic title with an empty message is shown.
                var error = e is WebServiceException ? ErrorViewModel.FromWebServiceException((WebServiceException)e) ??
                                                        new ErrorViewModel(Strings.DocumentCreationFailedTitle, "") :
                                                        new ErrorViewModel(Strings.DocumentCreationFailedTitle, "");

                await _dialogService.ShowDialogAsync(error.Title, error.Message, Strings.OK);
                // The failure message is published only after the dialog has been dismissed, so
                // the sender waits until then.
                _messenger.Publish(new DocumentDoneMessage(sender, false));
            }
        }
    }
}
