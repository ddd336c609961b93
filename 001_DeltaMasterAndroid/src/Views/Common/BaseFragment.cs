/*
 * Gives MvvmCross fragments a view built from a layout resource that each subclass names through
 * FragmentLayoutId. OnCreateView runs the base setup first and then inflates that layout through
 * the fragment's binding context, so bindings in the layout attach to the fragment's view model.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace DeltaMaster.Android.Views.Common
{
    [Register("pelmerel.delamaster.android.views.common.basefragment")]
    public abstract class BaseFragment<TViewModel> : MvxFragment<TViewModel> where TViewModel : class, IMvxViewModel
        {
        protected BaseFragment()
        {
        }
        /// <summary>
        /// Used by the Android runtime when it wraps an existing Java instance, so it must forward
        /// the handle and ownership unchanged.
        /// </summary>
        protected BaseFragment(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                // Passing false leaves attaching the view to the container to the fragment
                // manager, which adds the returned view itself.
                return this.BindingInflate(FragmentLayoutId, container, false);
            }

            protected abstract int FragmentLayoutId { get; }
        }
}
