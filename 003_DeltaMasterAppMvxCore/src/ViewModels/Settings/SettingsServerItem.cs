/*
 * A settings row holding one server's settings, which the server settings editor opens.
 */
using DeltaMasterApp.Mvx.Core.Utils;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class SettingsServerItem : SettingsBaseItem
    {
        public ServerSettings ServerSettings { get; set; }
    }
}
