namespace DeltaMaster.Android.Views.App
{
    /// <summary>
    /// What a report web view tells the screen that hosts it.
    /// </summary>
    public interface IWebCallback
    {
        void Attached();
        void PinchIn();
        void PinchOut();
        void IsNavigable(bool navigable);
        void IsZoomable(bool zoomable);
        void FullReportSupported(bool supported);
    }
}
