/*
 * Turns data-service failures into a title and message for display, and holds whether an inline
 * error view is visible. Static factories take an ObjectException's inner exception, or a
 * WebServiceException directly, and choose localized strings by exception type. Show either makes
 * the error visible or, for an expired session, raises a dialog and dismisses itself at once.
 * Dismissing hides the view and, when a reload was requested or the session expired, publishes a
 * ReloadDataMessage through the messenger carrying the expired flag.
 */
using System;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using DeltaMasterApp.Mvx.Core.Messages;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Exceptions;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Strings = Pelmerel.Mobile.DeltaMaster.Core.Utils.Strings;
using DeltaMasterApp.Core.Services;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Common
{
    public class ErrorViewModel : MvxViewModel
    {
        private bool _errorVisible;
        public bool ErrorVisible
        {
            get { return _errorVisible; }
            private set { _errorVisible = value; RaisePropertyChanged(() => ErrorVisible); }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            private set { _title = value; RaisePropertyChanged(() => Title); }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            private set { _message = value; RaisePropertyChanged(() => Message); }
        }

        private bool _reloadWhenDismissed;
        public bool ReloadWhenDismissed
        {
            get { return _reloadWhenDismissed; }
            set { _reloadWhenDismissed = value; RaisePropertyChanged(() => ReloadWhenDismissed); }
        }

        private bool _showIcon;
        public bool ShowIcon
        {
            get => _showIcon;
            set { _showIcon = value; RaisePropertyChanged(() => ShowIcon); }
        }

        /// <summary>
        /// Set only by the three-argument constructor and false otherwise; it changes what both
        /// Show and dismissal do.
        /// </summary>
        private bool IsSessionExpired { get; }

        public ErrorViewModel(string title, string message)
        {
            this.Title = title;
            this.Message = message;
        }

        public ErrorViewModel(string title, string message, bool isSessionExpired) :
            this(title, message)
        {
            IsSessionExpired = isSessionExpired;
        }

        private MvxCommand _closeErrorViewCommand;

        public IMvxCommand CloseErrorViewCommand
        {
            get
            {
                // Created on first access and cached, so every binding receives the same command
                // instance.
                _closeErrorViewCommand = _closeErrorViewCommand ?? new MvxCommand(DoCloseErrorView);
                return _closeErrorViewCommand;
            }
        }

        private void DoCloseErrorView()
        {
            Hide();

            // An expired session publishes a reload even when ReloadWhenDismissed is false; the
            // flag in the message lets receivers tell the two cases apart.
            if (ReloadWhenDismissed || IsSessionExpired)
            {
                // The messenger is resolved from the IoC container at the moment of dismissal, not
                // injected.
                MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>()
                    .Publish(new ReloadDataMessage(this, IsSessionExpired));
            }
        }

        public void Show()
        {
            // An expired session never sets ErrorVisible; it shows a dialog and then dismisses
            // itself, which publishes the reload message.
            if (IsSessionExpired)
            {
                try
                {
                    // The dialog task is not awaited, so dismissal runs without waiting for the
                    // user; an MvxException from a failed resolve is swallowed so the dismissal
                    // step still happens.
                    MvvmCross.Mvx.IoCProvider.Resolve<IDialogService>().ShowDialogAsync(Strings.SessionExpiredTitle, Strings.SessionExpiredDialogMessage, Strings.OK);
                }
                catch (MvxException) { }

                DoCloseErrorView();
                return;
            }

            ErrorVisible = true;
        }

        public void Hide()
        {
            ErrorVisible = false;
        }

        /// <summary>
        /// For callers that need only the two texts; the view model is built by FromObjectException
        /// and then discarded.
        /// </summary>
        public static void ShowMessageForException(ObjectException ex, Action<string, string> showTitleAndMessage)
        {
            var viewModel = FromObjectException(ex);
            showTitleAndMessage.Invoke(viewModel.Title, viewModel.Message);
        }

        public static ErrorViewModel FromObjectException(ObjectException ex)
        {
            // Only the inner exception is inspected; a null inner exception falls to the default
            // case, giving the generic title with an empty message.
            switch (ex.InnerException)
            {
                case WebServiceException exception:
                    return FromWebServiceException(exception) ?? new ErrorViewModel(Strings.ObjectExceptionTitle, "");
                // Cancellation gets its own texts rather than the generic object-error title.
                case OperationCanceledException _:
                    return new ErrorViewModel(Strings.OperationCancelledTitle,
                        Strings.OperationCancelledMessage);
                default:
                    return new ErrorViewModel(Strings.ObjectExceptionTitle, "");
            }
        }

        /// <summary>
        /// Checks run top to bottom and the first matching type wins, so moving a check below a
        /// type it derives from would hide its message. Null input returns null; any other
        /// unmatched exception gets the generic title with an empty message.
        /// </summary>
        public static ErrorViewModel FromWebServiceException(WebServiceException exception)
        {
            if (exception is NoHostException)
            {
                // With no servers configured (ServerCount 0) a missing host is treated as a first
                // start and shows the welcome texts instead; the icon is hidden in both branches.
                return ServicesCore.Settings.ServerCount != 0
                    ? new ErrorViewModel(Strings.NoHostTitle,
                        Strings.NoHostMessage)
                    {
                        ShowIcon = false,
                    }
                    : new ErrorViewModel(Strings.WelcomeTitle,
                        Strings.WelcomeMessage)
                    {
                        ShowIcon = false,
                    };
            }

            if (exception is NoCredentialException)
            {
                // Same rule as a missing host: zero configured servers shows the welcome texts
                // rather than a credential error.
                return ServicesCore.Settings.ServerCount != 0
                    ? new ErrorViewModel(Strings.NoCredentialTitle,
                        Strings.NoCredentialMessage)
                    {
                        ShowIcon = false,
                    }
                    : new ErrorViewModel(Strings.WelcomeTitle,
                        Strings.WelcomeMessage)
                    {
                        ShowIcon = false,
                    };
            }

            if (exception is NoClientCertificateException)
            {
                return new ErrorViewModel(Strings.NoClientCertificateTitle,
                    Strings.NoClientCertificateMessage)
                {
                    ShowIcon = false,
                };
            }

            if (exception is NoDatabaseCredentialException)
            {
                return new ErrorViewModel(Strings.NoDatabaseCredentialTitle,
                    Strings.NoDatabaseCredentialMessage)
                {
                    ShowIcon = false,
                };
            }

            if (exception is NetworkNotAvailableException)
            {
                return new ErrorViewModel(Strings.NetworkNotAvailableTitle,
                    Strings.NetworkNotAvailableMessage);
            }

            if (exception is NetworkException)
            {
                return new ErrorViewModel(Strings.NotReachedTitle, Strings.NotReachedMessage);
            }

            if (exception is AuthenticationFailedException)
            {
                // The mode is read from the exception's Data dictionary; a missing entry counts as
                // Standard and gets the standard message, while a value of another type makes the
                // cast throw.
                var authMode = exception.Data.Contains("authenticationMode")
                    ? (Pelmerel.Mobile.DeltaMaster.Core.Settings.AuthenticationMode)exception.Data["authenticationMode"]
                    : Pelmerel.Mobile.DeltaMaster.Core.Settings.AuthenticationMode.Standard;

                if (authMode != Pelmerel.Mobile.DeltaMaster.Core.Settings.AuthenticationMode.Standard)
                {
                    return new ErrorViewModel(Strings.AuthenticationFailedTitle,
                        Strings.AuthenticationNonStandardFailedMessage);
                }

                return new ErrorViewModel(Strings.AuthenticationFailedTitle,
                    Strings.AuthenticationFailedMessage);
            }

            if (exception is ObjectNotExistingException)
            {
                return new ErrorViewModel(Strings.ObjectDeletedTitle, Strings.ObjectDeletedMessage);
            }

            if (exception is NoReportsInApplicationException)
            {
                return new ErrorViewModel(Strings.NoReportsInApplicationTitle,
                    Strings.NoReportsInApplicationMessage);
            }

            if (exception is ServerException)
            {
                // The server's own title and message are shown unchanged instead of local strings.
                return new ErrorViewModel(
                    ((ServerException)exception).ServerError.Title,
                    ((ServerException)exception).ServerError.Message);
            }

            if (exception is ApiIncompatibleException)
            {
                // Only the Downwards direction selects the downward text; any other direction
                // value gets the upward text.
                return new ErrorViewModel(Strings.IncompatibleTitle,
                    ((ApiIncompatibleException)exception).AppIncompatibilityDirection == ApiIncompatibleException.Direction.Downwards
                        ? Strings.AppDownwardIncompatibleMessage
                        : Strings.AppUpwardIncompatibleMessage);
            }

            if (exception is SessionExpiredException)
            {
                // The only branch that passes true for the expired session, which makes Show raise
                // a dialog instead of the inline error.
                return new ErrorViewModel(Strings.SessionExpiredTitle, Strings.SessionExpiredMessage, true);
            }

            if (exception is RequestTimeoutException)
            {
                return new ErrorViewModel(Strings.RequestTimeoutTitle, Strings.RequestTimeoutMessage);
            }

            if (exception is InvalidUrlException)
            {
                return new ErrorViewModel(Strings.InvalidUrlTitle, Strings.InvalidUrlMessage);
            }

            if (exception != null)
            {
                return new ErrorViewModel(Strings.ObjectExceptionTitle, "");
            }

            // Reached only for null input, so callers of this method must handle a null result.
            return null;
        }
    }
}
