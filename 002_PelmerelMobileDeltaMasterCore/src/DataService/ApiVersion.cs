/*
 * Holds a two-part version parsed from text, with comparison operators that all go through
 * CompareTo, so every relation agrees.
 */
using System;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    /// <summary>
    /// A server API version "major.minor", ordered by major, then minor.
    /// </summary>
    public class ApiVersion : IComparable<ApiVersion>
    {
        public int Major { get; }

        public int Minor { get; }

        public ApiVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public static ApiVersion FromString(string version)
        {
            var parts = version.Split('.');
            // A missing minor part counts as 0, so "3" parses as 3.0. Parts after the second are
            // ignored, so "3.1.7" gives 3.1. A non-numeric part makes int.Parse throw.
            return new ApiVersion(int.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 0);
        }

        public int CompareTo(ApiVersion other)
        {
            // Example: 2.9 against 3.0 differs in major, so 2.9 is smaller even though 9 > 0.
            return Major != other.Major ? Major.CompareTo(other.Major) : Minor.CompareTo(other.Minor);
        }

        public static bool operator <(ApiVersion a, ApiVersion b) => a.CompareTo(b) < 0;

        public static bool operator >(ApiVersion a, ApiVersion b) => a.CompareTo(b) > 0;

        public static bool operator <=(ApiVersion a, ApiVersion b) => a.CompareTo(b) <= 0;

        public static bool operator >=(ApiVersion a, ApiVersion b) => a.CompareTo(b) >= 0;

        public override string ToString() => Major + "." + Minor;
    }
}
