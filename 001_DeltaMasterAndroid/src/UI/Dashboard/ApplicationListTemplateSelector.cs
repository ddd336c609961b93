using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;

namespace DeltaMaster.Android.UI.Dashboard
{
    /// <summary>
    /// Group headers and application tiles each get their own row layout; the layout id is the
    /// view type.
    /// </summary>
    public class ApplicationListTemplateSelector : IMvxTemplateSelector
    {
        public int GetItemViewType(object forItemObject)
        {
            return forItemObject is ApplicationGroup ? Resource.Layout.row_applicationgroup : Resource.Layout.row_application;
        }

        public int GetItemLayoutId(int fromViewType)
        {
            return fromViewType;
        }

        public int ItemTemplateId { get; set; }
    }
}
