/*
 * Gates the start of the app behind a code lock. When the view appears, it asks ICodeLockService
 * whether a code is set and the lock has timed out, and if so it keeps prompting through
 * IDialogService until the password matches. In every case it ends in DoInit, which closes this
 * screen and opens DashboardsViewModel.
 */
using DeltaMasterApp.Core.Services;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using System.Linq.Expressions;
using DeltaMasterApp.Mvx.Core.Services;

namespace DeltaMasterApp.Mvx.Core.ViewModels
{
    public class BoolParam
    {
        public bool Param { get; set; }
    }

    public class CodeLockViewModel : MvxViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IMvxNavigationService _mvxNavigationService;
        private readonly ICodeLockService _codeLockService;

        private bool _codeLockForegroundVisible;

        /// <summary>
        /// This is switched on before the first prompt, and no shown path switches it off again,
        /// because the screen closes itself after a match.
        /// </summary>
        public bool CodeLockForegroundVisible
        {
            get => _codeLockForegroundVisible;
            set { _codeLockForegroundVisible = value; RaisePropertyChanged(() => CodeLockForegroundVisible); }
        }

        public CodeLockViewModel(IDialogService dialogService, IMvxNavigationService mvxNavigationService, ICodeLockService codeLockService)
        {
            _dialogService = dialogService;
            _mvxNavigationService = mvxNavigationService;
            _codeLockService = codeLockService;
        }

        public async override void ViewAppeared()
        {
            base.ViewAppeared();

            // HasTimedOut is only consulted when the awaited IsCodeSet returns true, because &&
            // short-circuits.
            if (await _codeLockService.IsCodeSet() && _codeLockService.HasTimedOut())
            {
                CodeLockForegroundVisible = true;
                var passwordMatched = false;
                var tryAgain = false;
                // The loop is left only through the return after a match. Each failed try sets
                // tryAgain, so every later prompt is the error variant that shows
                // Strings.PasswordWasIncorrect.
                while (!passwordMatched)
                {
                    CodeLockDialogResult result;
                    if (!tryAgain)
                    {
                        result = await _dialogService.ShowCodeLockDialogAsync(Strings.PasswordCheckCaption,
                                                                              Strings.PasswordCheckMessage, Strings.OK);
                    }
                    else
                    {
                        result = await _dialogService.ShowCodeLockDialogWithErrorAsync(Strings.PasswordCheckCaption,
                                                                                Strings.PasswordWasIncorrect,
                                                                              Strings.PasswordCheckMessage, Strings.OK);
                    }

                    if (await _codeLockService.IsCodeMatching(result.Password))
                    {
                        passwordMatched = true;
                        await DoInit();
                        return;
                    }
                    tryAgain = true;
                }
                return;
            }
             await DoInit();
        }

        private async Task DoInit()
        {
            // The lock screen is closed before the dashboards are opened, so it does not stay on
            // the navigation stack beneath them.
            await _mvxNavigationService.Close(this);
            await _mvxNavigationService.Navigate<DashboardsViewModel>();
        }
    }
}
