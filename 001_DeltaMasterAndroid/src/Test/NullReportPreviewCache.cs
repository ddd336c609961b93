/*
 * Preview cache whose Clear and Invalidate do nothing, so calls to them have no effect.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using MvvmCross;

namespace DeltaMaster.Android.Test
{
    public class NullReportPreviewCache : IReportPreviewCacheCore
    {
        public void Clear()
        {
        }

        public void Invalidate(PreviewID id)
        {
        }
    }
}
