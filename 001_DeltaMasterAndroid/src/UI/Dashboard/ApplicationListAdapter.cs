using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace DeltaMaster.Android.UI.Dashboard
{
    /// <summary>
    /// The applications and their groups as a list.
    /// </summary>
    public class ApplicationListAdapter : MvxRecyclerAdapter
    {
        public ApplicationListAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }
    }
}
