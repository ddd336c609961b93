/*
 * Extends an Application with a bindable Indicator. The constructor copies the source's ID,
 * dynamic-indicator flag, parent, title and static indicator. SetIndicator first shows the static
 * indicator, then, when the application has a dynamic indicator and details are available,
 * replaces it in the background with the static indicator merged with the dynamic one.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Microsoft.Extensions.Logging;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Dashboard
{
    public class ApplicationExt : Application
    {
        private readonly ILogger _logger;

        private Indicator _indicator;

        public Indicator Indicator
        {
            get { return _indicator; }
            set
            {
                _indicator = value;
                RaisePropertyChanged(() => Indicator);
            }
        }

        public ApplicationExt(Application application, ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<ApplicationExt>();
            SimpleID = application.SimpleID;
            HasDynamicIndicator = application.HasDynamicIndicator;
            Parent = application.Parent;
            Title = application.Title;
            StaticIndicator = application.StaticIndicator;
        }

        /// <summary>
        /// Returns before the dynamic fetch completes; the later assignment to Indicator raises
        /// PropertyChanged so bound views update.
        /// </summary>
        public void SetIndicator()
        {
            Indicator = StaticIndicator;
            if (HasDynamicIndicator && DetailsAvailable)
            {
                SetDynamicIndicatorAsync();
            }
        }

        private async void SetDynamicIndicatorAsync()
        {
            try
            {
                ApplicationIndicator staticIndicator = this.StaticIndicator;
                ApplicationIndicator dynamicIndicator = await GetDynamicIndicatorAsync();
                Indicator = staticIndicator.MergeWith(dynamicIndicator);
            }
            catch (ObjectException ex)
            {
                // An ObjectException is only logged at information level and leaves the static
                // indicator shown.
                _logger.LogInformation(ex, string.Empty);
            }
            catch (System.Exception e)
            {
                _logger.LogError(e, "Error while setting indicator.");
            }
        }
    }
}
