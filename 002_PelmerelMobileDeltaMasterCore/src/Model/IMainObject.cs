using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Export;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
	/// <summary>
	/// An application, folder or report: an object that can be stored offline and exported.
	/// </summary>
	public interface IMainObject : IStorable, IExportable
	{
	}
}
