using Android.Views;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace DeltaMaster.Android.UI.Dashboard
{
    /// <summary>
    /// The applications as grid tiles; each tile row gets a grid holder with its layout id.
    /// </summary>
    public class ApplicationGridListAdapter : MvxRecyclerAdapter
    {
        public ApplicationGridListAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            return new GridViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext) { Id = viewType };
        }
    }
}
