/*
 * Messenger message that delivers a selected Hierarchy from its sender to the subscribers of the
 * MvvmCross messenger.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class HierarchySelectedMessage : MvxMessage
    {
        public HierarchySelectedMessage(object sender, Hierarchy hierarchy)
            : base(sender)
        {
            Hierarchy = hierarchy;
        }

        public Hierarchy Hierarchy { get; }
    }
}
