using DeltaMasterApp.Mvx.Core.ViewModels.Settings;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace DeltaMaster.Android.UI.Settings
{
    /// <summary>
    /// Server entries and action rows of the settings list each get their own row layout; the
    /// layout id is the view type.
    /// </summary>
    public class SettingsTemplateSelector : IMvxTemplateSelector
    {
        public int GetItemViewType(object forItemObject)
        {
            return forItemObject is SettingsServerItem ? Resource.Layout.row_settings_server : Resource.Layout.row_settings_action;
        }

        public int GetItemLayoutId(int fromViewType)
        {
            return fromViewType;
        }

        public int ItemTemplateId { get; set; }
    }
}
