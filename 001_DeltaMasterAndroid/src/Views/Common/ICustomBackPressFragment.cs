namespace DeltaMaster.Android.Views.Common
{
    /// <summary>
    /// A fragment that handles the back button itself instead of its activity.
    /// </summary>
    public interface ICustomBackPressFragment
    {
        void OnBackPressed();
    }
}
