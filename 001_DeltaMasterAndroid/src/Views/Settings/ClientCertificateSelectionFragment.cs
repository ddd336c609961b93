/*
 * Fragment for the client certificate selection view model, shown in the settings activity's main
 * content area above the settings list. It enters with a slide from the right and is added to the
 * back stack. Going back reverses the slide through the pop animations, which are listed after the
 * enter and exit animations in the presentation attribute.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using DeltaMasterApp.Mvx.Core.ViewModels.Settings;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace DeltaMaster.Android.Views.Settings;

/// <summary>
/// Lists the stored client certificates to pick one for a server, inside the settings activity.
/// </summary>
[MvxFragmentPresentation(typeof(SettingsListViewModel), Resource.Id.main_content, true, Resource.Animation.slide_in_right_left, Resource.Animation.slide_out_right_left, Resource.Animation.slide_in_left_right, Resource.Animation.slide_out_left_right)]
[Register("deltamaster.android.views.settings.ClientCertificateSelectionFragment")]
public class ClientCertificateSelectionFragment : MvxFragment<ClientCertificateSelectionViewModel>
{
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Called for the base fragment setup; its returned view is ignored.
        base.OnCreateView(inflater, container, savedInstanceState);
        // Binds the layout to ClientCertificateSelectionViewModel and inflates it with no parent,
        // leaving placement in the container to the fragment manager.
        return this.BindingInflate(Resource.Layout.clientcertificateselection_view, null);
    }
}
