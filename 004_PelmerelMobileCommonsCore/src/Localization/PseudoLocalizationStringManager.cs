/*
 * Answers every lookup by pseudo-localizing the requested key through PseudoLocalizer and wrapping
 * the result in square brackets, while reporting German as its resource culture.
 */
using System.Globalization;

namespace Pelmerel.Mobile.Commons.Core.Localization
{
    public class PseudoLocalizationStringManager : IStringManager
    {
        PseudoLocalizer pseudoLocalizer = new PseudoLocalizer();

        public CultureInfo CultureOverride { get; set; }
        public CultureInfo ResourceCulture => new CultureInfo("de");

        public string GetString(string name, params string[] insertions)
        {
            // The key text itself is transformed, so a two-character key yields a four-character
            // result including the brackets.
            return "[" + pseudoLocalizer.PseudoLocalize(name) + "]";
        }

        public void AddString(string key, string deValue, string enValue)
        {
        }

        public void AddString(string key, CultureInfo resourceCulture, string value)
        {
        }

        public string GetDiagnosticsString()
        {
            return "PseudoLocalization";
        }
    }
}
