/*
 * Models one application as a leaf of the application tree. Views use it to load its indicator and
 * details, check its offline availability and export it. The numeric SimpleID is wrapped as an
 * ApplicationID, and typed IDs built from it select the bundles fetched through the data service.
 * Services are resolved from the MvvmCross container on each access.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using MvvmCross;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
    public class Application : ApplicationTreeItem, IMainObject, ITitled, IExportable, IStorable
	{
		/// <summary>
		/// A new ApplicationID is made on every read; IDs compare equal by number, not by
		/// reference.
		/// </summary>
		public ApplicationID BasicID => new ApplicationID(SimpleID);

		#region IMainObject

		public ID ID => new ID(BasicID, ObjectType.Application);

		#endregion

		public ApplicationIndicator StaticIndicator { get; set; }

		#region Dynamic Indicator

		public bool HasDynamicIndicator { get; set; }

		public async Task<ApplicationIndicator> GetDynamicIndicatorAsync()
		{
			return (ApplicationIndicator)await DataService.GetObjectBundleByIDAsync(new ID(BasicID, ObjectType.ApplicationIndicator), CachePolicy.CachedAndRemote, DataServiceMode.Online);
		}

		#endregion

		public Availibility Availibility
		{
			get { return LocalStorage.GetObjectAvailibility(this); }
		}

		/// <summary>
		/// Notifies bindings so they read Availibility again, which local storage computes on each
		/// get.
		/// </summary>
		public void UpdateAvailability(StorageOperationState state)
		{
			RaisePropertyChanged(() => Availibility);
		}


		#region Details

		/// <summary>
		/// Details always count as available online; offline they count only when local storage
		/// holds the details bundle.
		/// </summary>
		public bool DetailsAvailable => DataService.Mode == DataServiceMode.Online || LocalStorage.IsDetailAvailable(new ID(BasicID, ObjectType.ApplicationDetails));

		public async Task<ApplicationDetails> GetDetails()
		{
            // When details are unavailable, the method returns null without calling the data
            // service.
            if (DetailsAvailable)
            {
				return (ApplicationDetails)await DataService.GetObjectBundleByIDAsync(new ID(BasicID, ObjectType.ApplicationDetails), CachePolicy.CachedAndRemote, DataServiceMode.Online);
			}

			return null;
		}
		#endregion

		public Application()
		{
			StaticIndicator = new ApplicationIndicator();
		}

		public Application(string title) : this()
		{
			Title = title;
		}

		public async Task<ExportDocument> Export(DocumentType documentType)
		{
			// The export service receives the plain number from BasicID.
			return await Mvx.IoCProvider.Resolve<IExportService>().ExportApplication(BasicID.ID, documentType);
		}

		public string GetItemTypeString()
		{
			return Strings.ExportItemTypeApplication;
		}

		#region Services

		private ILocalStorage LocalStorage => Mvx.IoCProvider.Resolve<ILocalStorage>();
		private DataService.DataService DataService => Mvx.IoCProvider.Resolve<DataService.DataService>();

		#endregion
	}
}
