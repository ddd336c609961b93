/*
 * Backs a diagnostics screen that displays the app's log text, can send the log as an email
 * attachment and closes itself through the navigation service. The text is fetched from the
 * diagnostic service each time the view appears. The title and button labels come from localized
 * strings.
 */
using System;
using DeltaMasterApp.Mvx.Core.Common;
using DeltaMasterApp.Mvx.Core.Services;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.ViewModels;
using Pelmerel.Mobile.Commons.Core;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Diagnostics
{
    public class LogViewModel : MvxViewModel
    {
        readonly ILogger _logger;
        readonly IMailService _mailService;
        private readonly IMvxNavigationService _mvxNavigationService;
        private readonly IDiagnosticService _diagnosticService;

        public LogViewModel(ILoggerFactory loggerFactory,
            IMailService mailService,
            IMvxNavigationService mvxNavigationService,
            IDiagnosticService diagnosticService)
        {
            _logger = loggerFactory.CreateLogger<LogViewModel>();
            _mailService = mailService;
            _mvxNavigationService = mvxNavigationService;
            _diagnosticService = diagnosticService;
        }

        public string Title => Strings.Log;

        public string EmailText => Strings.LogView_SendAsMail;

        public string DoneText => Strings.Done;

        private string _logText;

        public string LogText
        {
            get { return _logText; }
            set
            {
                // SetProperty raises PropertyChanged only when the value differs from the current
                // one.
                SetProperty(ref _logText, value);
            }
        }

        public override async void ViewAppeared()
        {
            // Runs on every appearance and replaces any earlier text once loading finishes.
            LogText = await _diagnosticService.GetLogTextAsync();
        }

        private MvxCommand _emailCommand;

        public IMvxCommand EmailCommand
        {
            get
            {
                // Created once and reused on later reads.
                _emailCommand = _emailCommand ?? new MvxCommand(DoEmail);
                return _emailCommand;
            }
        }

        private void DoEmail()
        {
            try
            {
                _mailService.SendLogAsEmailAttachment();                
            }
            catch (Exception ex)
            {
                // Mail failures are only logged; this view model shows the user no message.
                _logger.LogError(ex, "Error while sending mail.");
            }
        }
        
        private MvxCommand _doneCommand;

        public IMvxCommand DoneCommand
        {
            get
            {
                _doneCommand = _doneCommand ?? new MvxCommand(() =>
                {
                    // Closes this view model without returning a result.
                    _mvxNavigationService.Close(this);
                });

                return _doneCommand;
            }
        }
    }
}
