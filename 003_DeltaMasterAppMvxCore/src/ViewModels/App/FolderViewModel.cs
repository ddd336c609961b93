/*
 * Holds one Folder of the report tree and shows errors that concern it. Each error path builds an
 * ErrorViewModel with ReloadWhenDismissed turned off, stores it in the bindable ErrorViewModel
 * property and shows it. It also subscribes through the messenger to ReloadDataMessage. When that
 * message arrives, the subscription is dropped and the parent ApplicationViewModel updates its
 * expired report tree. The folder and the parent are fixed at construction, and the messenger is
 * kept only for these subscriptions.
 */
#region Using Directives

using System;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

#endregion

namespace DeltaMasterApp.Mvx.Core.ViewModels.App
{
    public class FolderViewModel : MvxViewModel
    {
        #region Fields

        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Holds the single ReloadDataMessage subscription: ShowError replaces it and the message
        /// handler drops it.
        /// </summary>
        private MvxSubscriptionToken _reloadDataToken;

        private Folder _folder;
        private ErrorViewModel _errorViewModel;

        #endregion Fields

        #region ViewModel Properties

        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        /// <value>The folder.</value>
        public Folder Folder
        {
            get { return _folder; }
            set
            {
                _folder = value;
                RaisePropertyChanged(() => Folder);
            }
        }

        /// <summary>
        /// Gets or sets the child error view model.
        /// </summary>
        /// <value>The error view model.</value>
        public ErrorViewModel ErrorViewModel
        {
            get { return _errorViewModel; }
            set
            {
                _errorViewModel = value;
                RaisePropertyChanged(() => ErrorViewModel);
            }
        }

        public ApplicationViewModel ParentViewModel { get; }
        #endregion 

        #region Constructors

        public FolderViewModel(Folder folder, ApplicationViewModel parentViewModel, IMvxMessenger messenger)
        {
            Folder = folder;
            ParentViewModel = parentViewModel;
            _messenger = messenger;
        }

        #endregion

        /// <summary>
        /// Clears the indicator of every report item below this folder by setting each to Neutral.
        /// </summary>
        public void ResetChildReportIndicatorValueClasses()
        {
            // Folder must be set here; the constructor stores whatever folder it is given,
            // including null.
            foreach (ReportTreeItem reportTreeItem in Folder.GetDescendants(false))
            {
                reportTreeItem.SetCalculatedIndicatorValueClass(IndicatorValueClass.Neutral);
            }
        }

        public void ShowException(ObjectException exception)
        {
            // The error is marked not to reload when dismissed, but ShowError still sets up the
            // ReloadDataMessage subscription.
            var errorViewModel = ErrorViewModel.FromObjectException(exception);
            errorViewModel.ReloadWhenDismissed = false;
            ShowError(errorViewModel);
        }

        public void ShowException(WebServiceException exception)
        {
            var errorViewModel = ErrorViewModel.FromWebServiceException(exception);
            errorViewModel.ReloadWhenDismissed = false;
            ShowError(errorViewModel);
        }


        /// <summary>
        /// Builds a plain error from a title and a message, with the same no-reload setting as the
        /// exception overloads.
        /// </summary>
        public void ShowError(string title, string message)
        {
            ShowError(new ErrorViewModel(title, message)
            {
                ReloadWhenDismissed = false
            });
        }

        private void ShowError(ErrorViewModel errorViewModel)
        {
            ErrorViewModel = errorViewModel;
            // Only one reload subscription is kept, so a second error before a reload does not
            // add another.
            if (_reloadDataToken != null)
            {
                _messenger.Unsubscribe<ReloadDataMessage>(_reloadDataToken);
            }
            _reloadDataToken = _messenger.Subscribe<ReloadDataMessage>(OnReloadDataMessageArrived);
            ErrorViewModel.Show();
        }

        private async void OnReloadDataMessageArrived(ReloadDataMessage message)
        {
            // Unsubscribes first, so one message leads to one tree update on the parent
            // ApplicationViewModel.
            _messenger.Unsubscribe<ReloadDataMessage>(_reloadDataToken);
            await ParentViewModel.UpdateExpiredReportTree();
        }
    }
}
