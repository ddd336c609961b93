/*
 * Builds the about page's texts once, in the constructor, from the version service and localized
 * strings, and closes the page through the navigation service.
 */
using DeltaMasterApp.Mvx.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;

namespace DeltaMasterApp.Mvx.Core.ViewModels.About
{
    /// <summary>
    /// The about page: the app's version, its build details and the copyright notice.
    /// </summary>
    public class AboutViewModel : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public string Title => Strings.About;
        public string Version { get; }
        public string VersionDetails { get; }
        public string Copyright { get; }

        public AboutViewModel(IMvxNavigationService navigationService, IVersionService versionService)
        {
            _navigationService = navigationService;
            Version = Strings.Version + " " + versionService.GetAppVersion();
            VersionDetails = versionService.GetVersionDetails();
            Copyright = Strings.Copyright(versionService.GetBuildTime().Year.ToString());
        }

        private IMvxCommand _closeCommand;
        /// <summary>
        /// Created on first use and then reused, so bindings always see the same command instance.
        /// </summary>
        public IMvxCommand CloseCommand => _closeCommand ??= new MvxCommand(() => _navigationService.Close(this));
    }
}
