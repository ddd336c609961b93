using Android.Graphics;
using Android.Views;
using Pelmerel.Mobile.DeltaMaster.Core.Report;

namespace DeltaMaster.Android.ReportView
{
    /// <summary>
    /// Report previews drawn from a report's view, kept per preview id.
    /// </summary>
    public interface IReportPreviewCache : IReportPreviewCacheCore
    {
        void CreatePreview(PreviewID id, View sourceView);
        Bitmap GetPreview(PreviewID id);
    }
}
