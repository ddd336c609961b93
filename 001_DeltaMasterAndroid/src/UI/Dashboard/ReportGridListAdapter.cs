/*
 * RecyclerView adapter that gives report grid rows their own GridViewHolder with a fresh binding
 * context, and leaves every other row layout to the default MvvmCross holder.
 */
using Android.Views;
using MvvmCross.DroidX.RecyclerView;

namespace DeltaMaster.Android.UI.Dashboard
{
    public class ReportGridListAdapter : MvxRecyclerAdapter
    {
        public ReportGridListAdapter(MvvmCross.Platforms.Android.Binding.BindingContext.IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The template selector turns the view type into a layout id; only row_reportgrid gets
            // the custom holder, whose Id is set to that layout.
            var layoutId = ItemTemplateSelector.GetItemLayoutId(viewType);

            if (layoutId == Resource.Layout.row_reportgrid)
            {
                var itemBindingContext =
                        new MvvmCross.Platforms.Android.Binding.BindingContext.MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);

                return new GridViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext),
                        itemBindingContext)
                { Id = layoutId };
            }
            else
            {
                return base.OnCreateViewHolder(parent, viewType);
            }
        }
    }
}
