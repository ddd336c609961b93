/*
 * Hands each list row's embedded report web view to the row's data. After the base class inflates
 * the template, the web view found by id is stored on the data context if that context is a
 * ReportViewModel; otherwise nothing happens.
 */
using Android.Content;
using Android.Views;
using DeltaMaster.Android.ReportView;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using MvvmCross.Platforms.Android.Binding.Views;

namespace DeltaMaster.Android.Widgets
{
    public class CustomListItemView : MvxListItemView
    {
        public CustomListItemView(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object dataContext, ViewGroup parent, int templateId)
            : base(context, layoutInflaterHolder, dataContext, parent, templateId)
        {
            var webControl = Content.FindViewById<ExtendedWebView>(Resource.Id.ReportsListItemViewWebView);
            var reportViewModel = dataContext as ReportViewModel;
            if (reportViewModel == null || webControl == null)
                return;

            reportViewModel.WebView = webControl;
        }
    }
}
