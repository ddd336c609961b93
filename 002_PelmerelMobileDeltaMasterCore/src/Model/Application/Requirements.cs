/*
 * Bundle holding the ConnectDialog and ConnectPassword flags.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
	public class Requirements : IBundle
	{
		public bool ConnectDialog { get; set; }
		public bool ConnectPassword { get; set; }
	}
}
