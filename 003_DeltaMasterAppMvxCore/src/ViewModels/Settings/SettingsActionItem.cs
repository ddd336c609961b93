/*
 * A tappable settings row that can be disabled, show an arrow or link to a URL.
 */
namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class SettingsActionItem : SettingsBaseItem
    {
        public string Url { get; set; }

        public bool Enabled { get; set; }

        public bool HasArrow { get; set; }
    }
}
