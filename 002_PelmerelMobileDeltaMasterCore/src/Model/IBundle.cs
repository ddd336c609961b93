namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
	/// <summary>
	/// Marks an object that is loaded, stored and cached as one bundle by its ID.
	/// </summary>
	public interface IBundle
	{
	}
}
