/*
 * Contract for localized text: lookup by key with positional insertions, registration per culture
 * or as a German and English pair, and a culture override.
 */
using Pelmerel.Mobile.Commons.Core.Localization;
using System.Globalization;

namespace Pelmerel.Mobile.Commons.Core.Localization
{
    public interface IStringManager
    {
        CultureInfo ResourceCulture { get; }

        CultureInfo CultureOverride { get; set; }

        string GetString(string name, params string[] insertions);

        void AddString(string key, string deValue, string enValue);

        void AddString(string key, CultureInfo resourceCulture, string value);

        string GetDiagnosticsString();
    }
}
