/*
 * Cache of report previews that can be cleared as a whole or invalidated one PreviewID at a time.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Report
{
    public interface IReportPreviewCacheCore
    {
        void Clear();
        void Invalidate(PreviewID id);
    }
}
