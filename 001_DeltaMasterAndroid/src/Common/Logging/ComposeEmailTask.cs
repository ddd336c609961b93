using MvvmCross.Plugin.Email;

namespace DeltaMaster.Android.Common.Logging
{
    /// <summary>
    /// Opens the device's mail composer, e.g. with the log attached.
    /// </summary>
    public class ComposeEmailTask : MvxComposeEmailTask
    {
    }
}
