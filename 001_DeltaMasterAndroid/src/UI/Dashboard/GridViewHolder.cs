using Android.Views;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace DeltaMaster.Android.UI.Dashboard
{
    /// <summary>
    /// Holds one grid tile and its own binding context.
    /// </summary>
    public class GridViewHolder : MvxRecyclerViewHolder
    {
        public GridViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
        }
    }
}
