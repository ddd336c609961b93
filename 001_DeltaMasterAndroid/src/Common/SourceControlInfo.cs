/*
 * Reads the single SourceControlInfoAttribute of whichever assembly calls its properties and
 * exposes the attribute's version and date. The attribute parses its date string once, in its
 * constructor.
 */
using System;

using System.Globalization;
using System.Reflection;

namespace DeltaMaster.Android.Common
{
    /// <summary>
    /// Provides static access to the <see cref="SourceControlInfoAttribute"/> of the calling assembly.
    /// </summary>
    public static class SourceControlInfo
    {
        public static string Version
        {
            // GetCallingAssembly returns the assembly of the code that calls this getter. If that
            // assembly has no attribute, GetSourceControlInfo returns null and this getter throws
            // NullReferenceException.
            get { return GetSourceControlInfo(Assembly.GetCallingAssembly()).Version; }
        }

        public static DateTime DateTimeValue
        {
            get { return GetSourceControlInfo(Assembly.GetCallingAssembly()).DateTimeValue; }
        }

        private static SourceControlInfoAttribute GetSourceControlInfo(Assembly assembly)
        {
            // AllowMultiple is false, so an assembly has at most one such attribute.
            return (SourceControlInfoAttribute) Attribute.GetCustomAttribute(assembly, typeof (SourceControlInfoAttribute), false);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class SourceControlInfoAttribute : Attribute
    {
        public SourceControlInfoAttribute(string version, string isoDateTimeString)
        {
            Version = version;
            // The string is parsed with the invariant culture. This constructor runs when
            // reflection creates the attribute, so an unparsable string throws FormatException at
            // that point rather than at build time.
            DateTimeValue = DateTime.Parse(isoDateTimeString, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only the constructor sets this value.
        /// </summary>
        internal DateTime DateTimeValue { get; private set; }

        /// <summary>
        /// The version (e.g. source control hash)
        /// </summary>
        public string Version { get; set; }
    }
}
