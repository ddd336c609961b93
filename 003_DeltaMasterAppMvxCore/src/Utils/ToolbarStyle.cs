/*
 * Lists the six toolbar styles, from Dashboard through Folder.
 */
namespace DeltaMasterApp.Mvx.Core.Utils
{
    public enum ToolbarStyle
    {
        Dashboard,
        Settings,
        ServerSettings,
        Application,
        ReportTree,
        Folder
    }
}
