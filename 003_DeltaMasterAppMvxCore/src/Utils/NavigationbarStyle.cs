/*
 * Lists the navigation bar styles: Dashboard, Application and Folder.
 */
namespace DeltaMasterApp.Mvx.Core.Utils
{
    public enum NavigationbarStyle
    {
        Dashboard, 
        Application,
        Folder
    }
}
