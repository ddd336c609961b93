/*
 * Trims a known prefix or suffix, and shortens long strings with an ellipsis.
 */
namespace Pelmerel.Mobile.Commons.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Only one occurrence is removed, and the comparison is culture-sensitive.
        /// </summary>
        public static string StripPrefix(this string @string, string prefix)
        {
            if (!@string.StartsWith(prefix)) return @string;
            return @string.Substring(prefix.Length, @string.Length - prefix.Length);
        }

        public static string StripSuffix(this string @string, string suffix)
        {
            if (!@string.EndsWith(suffix)) return @string;
            return @string.Substring(0, @string.Length - suffix.Length);
        }

        /// <summary>
        /// The result may reach maxLength + 3 characters: "abcdef" with 3 gives "abc...".
        /// </summary>
        public static string WithEllipsisIfLongerThan(this string @string, int maxLength)
        {
            return @string.Length <= maxLength ? @string : @string.Substring(0, maxLength) + "...";
        }
    }
}
