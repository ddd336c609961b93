using Android.Content;
using Android.Runtime;
using Android.Util;
using MvvmCross.DroidX.RecyclerView;

namespace DeltaMaster.Android.Views.Common
{
    /// <summary>
    /// The app's bindable recycler view, as its layouts name it.
    /// </summary>
    [Register("deltamaster.android.views.common.DeltaMvxRecyclerView")]
    public class DeltaMvxRecyclerView : MvxRecyclerView
    {
        public DeltaMvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
