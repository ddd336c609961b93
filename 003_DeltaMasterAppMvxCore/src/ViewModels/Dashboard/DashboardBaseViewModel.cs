/*
 * Base for dashboard screens that offers a context menu for the current item, carries out the
 * chosen action, and shows errors that lead back to a reload. ShowContextMenu builds the command
 * list and navigates to the menu, and OnContextMenuActionMessageArrived then handles the user's
 * choice. Export and Print open the export screen, and its reply reaches
 * OnExportActionMessageArrived, which loads the document. The other actions go straight to the
 * helper or local storage. Each message subscription is removed by its own handler, so every
 * request produces at most one reaction. ShowError listens for a reload message that ends in the
 * overridable ReloadData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using DeltaMasterApp.Mvx.Core.Common;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Utils;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Export;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Dashboard
{
    public abstract class DashboardBaseViewModel : MvxViewModel
    {
        protected readonly IMvxMessenger Messenger;
        protected readonly ILogger Logger;
        protected readonly ILoggerFactory LoggerFactory;
        protected readonly IMvxNavigationService MvxNavigationService;

        protected readonly DashboardsViewModel ParentViewModel;

        protected readonly SessionBasedModel SessionBasedModel;
        private readonly ILocalStorage _localStorage;
        private readonly ContextMenuHelper _contextMenuHelper;

        /// <summary>
        /// Each token belongs to a one-shot subscription that its handler removes when the message
        /// arrives.
        /// </summary>
        private MvxSubscriptionToken _contextMenuActionToken;
        private MvxSubscriptionToken _exportActionToken;
        private MvxSubscriptionToken _reloadDataToken;

        private ErrorViewModel _errorViewModel;

        public ErrorViewModel ErrorViewModel
        {
            get => _errorViewModel;

            set
            {
                _errorViewModel = value;
                RaisePropertyChanged(() => ErrorViewModel);
            }
        }

        /// <summary>
        /// Tells whether the view has been shown before.
        /// </summary>
        public bool WasViewAlreadyShown { get; set; }

        /// <summary>
        /// The handlers read these properties when a message arrives, not when the menu opens, so
        /// they act on whatever values are set at that moment.
        /// </summary>
        protected IExportable ExportItem { get; set; }
        protected IStorable StoreableItem { get; set; }
        protected Application AvailabilityApplication { get; set; }

        /// <summary>
        /// ProvisioningType is set by the menu action before the export screen opens. DocumentType
        /// is filled in from the export reply.
        /// </summary>
        protected ProvisioningType ProvisioningType { get; set; }
        protected DocumentType DocumentType { get; set; }

        protected DashboardBaseViewModel(IMvxMessenger messenger, ILoggerFactory loggerFactory,
            DashboardsViewModel parentViewModel, IMvxNavigationService mvxNavigationService,
            SessionBasedModel sessionBasedModel, ILocalStorage localStorage, ContextMenuHelper contextMenuHelper)
        {
            Messenger = messenger;
            // The logger category is always the base type, whichever subclass is built.
            Logger = loggerFactory.CreateLogger<DashboardBaseViewModel>();
            LoggerFactory = loggerFactory;
            MvxNavigationService = mvxNavigationService;
            ParentViewModel = parentViewModel;
            SessionBasedModel = sessionBasedModel;
            _localStorage = localStorage;
            _contextMenuHelper = contextMenuHelper;
        }

        public abstract Task ReloadOnDataServiceModeChange();
        public abstract void UpdateItemsAvailability(StorageOperationState state);

        protected void ShowContextMenu(string menuTitle, int itemPos)
        {
            var contextMenuParam = new ContextMenuParam();
            contextMenuParam.Title = menuTitle;
            contextMenuParam.Position = itemPos;

            // The availability commands for StoreableItem come first and the export commands
            // follow. Only commands whose CanExecute is true are kept, in that order.
            contextMenuParam.Commands = _contextMenuHelper.CreateAvailibilityCommandsForObject(StoreableItem)
                .Concat(_contextMenuHelper.CreateExportCommands())
                .Where(command => { return command.CanExecute; }).ToList();

            // With no executable commands, no menu opens and no subscription is made.
            if (contextMenuParam.Commands.Count > 0)
            {
                MvxNavigationService.Navigate<ContextMenuViewModel, ContextMenuParam>(contextMenuParam);
                // The subscription starts only after navigation begins, and the handler removes it
                // on the first action.
                _contextMenuActionToken =
                    Messenger.Subscribe<ContextMenuActionMessage>(OnContextMenuActionMessageArrived);
            }
        }

        protected void ShowExportViewModel()
        {
            // ItemTypeName comes from ExportItem.GetItemTypeString(), so ExportItem has to be set
            // before this runs; the subscription is already active at that point.
            _exportActionToken = Messenger.Subscribe<ExportActionMessage>(OnExportActionMessageArrived);
            MvxNavigationService.Navigate<ExportViewModel, ExportViewModelParams>(new ExportViewModelParams
            {
                ProvisioningType = ProvisioningType,
                ItemTypeName = ExportItem.GetItemTypeString()
            });
        }

        private void OnContextMenuActionMessageArrived(ContextMenuActionMessage message)
        {
            // The handler unsubscribes first, so one menu yields one action. Action types without
            // a case are ignored.
            Messenger.Unsubscribe<ContextMenuActionMessage>(_contextMenuActionToken);

            switch (message.ActionType)
            {
                case ContextMenuActionType.Export:
                    // Export and Print differ only in the ProvisioningType they store before
                    // opening the same export screen.
                    ProvisioningType = ProvisioningType.Export;
                    ShowExportViewModel();
                    break;

                case ContextMenuActionType.Print:
                    ProvisioningType = ProvisioningType.Print;
                    ShowExportViewModel();
                    break;

                case ContextMenuActionType.Download:
                    // The last argument tells the two paths apart: false here for Download, true
                    // below for UpdateLocally.
                    _contextMenuHelper.Download(StoreableItem, AvailabilityApplication, false);
                    break;

                case ContextMenuActionType.UpdateLocally:
                    _contextMenuHelper.Download(StoreableItem, AvailabilityApplication, true);
                    break;

                case ContextMenuActionType.CancelDownload:
                    // Cancel and remove run through Util.LogExceptions, unlike the download calls
                    // above.
                    Util.LogExceptions(() => { _localStorage.CancelStoringObject(StoreableItem); });
                    break;

                case ContextMenuActionType.RemoveLocally:
                    Util.LogExceptions(() => { _contextMenuHelper.RemoveObject(StoreableItem); });
                    break;
            }
        }

        private void OnExportActionMessageArrived(ExportActionMessage message)
        {
            Messenger.Unsubscribe<ExportActionMessage>(_exportActionToken);
            // A null DocumentType means no format was chosen, so nothing is loaded. The
            // subscription has already been removed.
            if (message.DocumentType == null)
                return;
            DocumentType = message.DocumentType.Value;
            // Uses the ProvisioningType set by the menu action, so Print and Export differ only in
            // that value and share the same format choice. The document goes back to the screen that asked.
            _contextMenuHelper.LoadDocument(ExportItem, DocumentType, ProvisioningType, message.Sender);
        }


        protected void ShowException(ObjectException exception)
        {
            // Both ShowException overloads mark the error to reload when dismissed and differ only
            // in the factory that builds it.
            var errorViewModel = ErrorViewModel.FromObjectException(exception);
            errorViewModel.ReloadWhenDismissed = true;
            ShowError(errorViewModel);
        }

        public void ShowException(WebServiceException exception)
        {
            var errorViewModel = ErrorViewModel.FromWebServiceException(exception);
            errorViewModel.ReloadWhenDismissed = true;
            ShowError(errorViewModel);
        }

        private void ShowError(ErrorViewModel errorViewModel)
        {
            ErrorViewModel = errorViewModel;
            // Any earlier reload subscription is dropped first, so repeated errors leave exactly
            // one subscription and a single ReloadDataMessage triggers one reload.
            if (_reloadDataToken != null)
            {
                Messenger.Unsubscribe<ReloadDataMessage>(_reloadDataToken);
            }

            _reloadDataToken = Messenger.Subscribe<ReloadDataMessage>(OnReloadDataMessageArrived);
            ErrorViewModel.Show();
        }

        protected void HideError()
        {
            ErrorViewModel?.Hide();
        }

        private void OnReloadDataMessageArrived(ReloadDataMessage message)
        {
            Messenger.Unsubscribe<ReloadDataMessage>(_reloadDataToken);
            // Clearing the token stops the next ShowError from unsubscribing a token that is
            // already gone.
            _reloadDataToken = null;
            // IsSessionExpired is passed through unchanged so overrides can respond to an expired
            // session.
            ReloadData(message.IsSessionExpired);
        }

        // This may be overridden by the specialized dashboards
        protected virtual void ReloadData(bool isSessionExpired)
        {
            // The base implementation only hides the error; overrides that call base keep that
            // behaviour.
            HideError();
        }
    }
}
