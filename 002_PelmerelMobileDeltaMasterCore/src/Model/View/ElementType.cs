/*
 * Element kinds: regular, calculated, virtual or time.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
    public enum ElementType
    {
        Regular,
        Calculated,
        Virtual,
        Time
    }
}
