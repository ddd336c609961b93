/*
 * Messenger message asking to open a context menu for a list item. The object type and id may be
 * null, while the item position is a required int.
 */
using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class OpenContextMenuMessage : MvxMessage
    {
        public OpenContextMenuMessage(object sender,  ObjectType? objectType, int? objectId, int itemPosition) : base(sender)
        {
            ObjectType = objectType;
            ObjectId = objectId;
            ItemPosition = itemPosition;
        }

        public ObjectType? ObjectType { get; }
        public int? ObjectId { get; }
        public int ItemPosition { get; }
    }
}
