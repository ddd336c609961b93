/*
 * Messenger message announcing a folder selection, carrying both the folder id and the id of its
 * folder tree item.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class FolderSelectedMessage : MvxMessage
    {
        public int FolderId { get; }
        public int FolderTreeItemId { get; }

        public FolderSelectedMessage(object sender, int folderId, int folderTreeItemId)
            : base(sender)
        {
            FolderId = folderId;
            FolderTreeItemId = folderTreeItemId;
        }
    }
}
