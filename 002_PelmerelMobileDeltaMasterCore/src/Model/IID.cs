/*
 * A typed object ID with a basic ID; the full ID converts to a long and the basic one to an int.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
    public interface IID
    {
        ObjectType ObjectType { get;}
        IBasicID BasicID { get;}
        long AsNumber();
    }

    public interface IBasicID
    {
        int AsNumber();
    }
}
