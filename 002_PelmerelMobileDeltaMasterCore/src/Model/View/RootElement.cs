/*
 * Marks the top element of a hierarchy's tree; it adds nothing to Element beyond its type.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	public class RootElement : Element
	{
		public RootElement()
		{
		}
	}
}
