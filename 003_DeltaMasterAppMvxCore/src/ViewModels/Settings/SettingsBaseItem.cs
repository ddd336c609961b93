/*
 * Base settings row with optional text, a separator style that defaults to Match, and a foot-note
 * flag. Instances without text separate groups in the list.
 */
using DeltaMasterApp.Mvx.Core.Utils;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class SettingsBaseItem
    {
        public string Text { get; set; }

        public SeparatorType SeparatorType { get; set; }

        public bool IsFootNote { get; set; }

        public SettingsBaseItem()
        {
            SeparatorType = SeparatorType.Match;
            IsFootNote = false;
        }
	}
}
