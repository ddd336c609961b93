/*
 * Lists the seven context menu actions, from Download and Export through Close.
 */
namespace DeltaMasterApp.Mvx.Core.ViewModels.Common
{
    public enum ContextMenuActionType
    {
        Download,
        Export,
        Print,
        CancelDownload,
        UpdateLocally,
        RemoveLocally,
        Close
    }
}
