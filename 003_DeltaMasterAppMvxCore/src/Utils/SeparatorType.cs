namespace DeltaMasterApp.Mvx.Core.Utils
{
    public enum SeparatorType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no member.
        /// </summary>
        Match = 1, // Just as wide as its parent
        LeftMargin, // Just as wide as its parent but with a margin on the left
        Hidden
    }
}
