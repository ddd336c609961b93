/*
 * Stores translated strings per culture and looks them up by key. AddString fills a per-culture
 * dictionary that is created on first use. GetString picks a culture through ResourceCulture,
 * takes the template from that culture or otherwise from English, and fills the template's {}
 * placeholders. ResourceCulture walks the preferred languages, or only CultureOverride when it is
 * set, followed by English, and takes the first culture that has any strings stored. Strings must
 * be added before lookups, because ResourceCulture throws when no candidate culture has strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Pelmerel.Mobile.Commons.Core.Localization;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common.Localization
{
	public class StringManager : IStringManager
    {
        private static readonly CultureInfo De = new CultureInfo("de");
        private static readonly CultureInfo En = new CultureInfo("en");
        private static readonly CultureInfo Fallback = En;

        /// <summary>
        /// Kept for diagnostics even when CultureOverride replaces it for lookups.
        /// </summary>
        private readonly CultureInfo[] _preferredLanguages;
        /// <summary>
        /// Maps a culture to a dictionary that maps keys to templates; CultureInfo equality picks
        /// the bucket, so "de" and "de-DE" are separate cultures.
        /// </summary>
        private readonly Dictionary<CultureInfo, Dictionary<string, string>> _strings;
        public CultureInfo CultureOverride { get; set; }

        public StringManager(CultureInfo[] preferredLanguages)
        {
            if (preferredLanguages == null)
            {
                throw new ArgumentNullException(nameof(preferredLanguages));
            }
            _preferredLanguages = preferredLanguages;

            _strings = new Dictionary<CultureInfo, Dictionary<string, string>>();
        }

        /// <summary>
        /// The first culture in PreferredLangauges that has a translation
        /// </summary>
        public CultureInfo ResourceCulture =>
            PreferredLanguages.Union(new [] { Fallback }).First(_strings.ContainsKey);

        
        private CultureInfo[] PreferredLanguages
        {
            get
            {
                // An override replaces the whole preferred list instead of being placed in front
                // of it; English still follows it in ResourceCulture.
                if (CultureOverride == null)
                {
                    return _preferredLanguages;
                }
                return new [] { CultureOverride };
            }
        }

        public string GetString(string key, params string[] insertions)
        {
            // For example, with preferred languages fr and de and strings added only for de and
            // en, de is chosen; a key missing in de is then read from en, and a key missing in
            // both returns "".
            return GetStringWithFallback(key, ResourceCulture, insertions);
        }

        private string GetStringWithFallback(string key, CultureInfo resourceCulture, string[] insertions)
        {
            // A null result means the key is absent in that culture, so English is tried next, and
            // the empty string is the last resort so the result is not null.
            return 
                GetString(key, resourceCulture, insertions) ?? 
                GetString(key, Fallback, insertions        ) ?? 
                "";
        }

        private string GetString(string key, CultureInfo resourceCulture, string[] insertions)
        {
            string template = null;
            Dictionary<string, string> cultureStrings;
            // A missing culture or a missing key leaves template null, which tells the caller to
            // fall back.
            if (_strings.TryGetValue(resourceCulture, out cultureStrings))
            {
                if (cultureStrings.TryGetValue(key, out template))
                {
                    template = ApplyInsertions(template, insertions);
                }
            }
            return template;
        }

        /// <summary>
        /// Matches are found left to right, where "{{" and "}}" are escaped braces and "{}" is a
        /// placeholder; for example "{{}" yields the literal "{}" without consuming any insertion.
        /// </summary>
        private static readonly Regex InsertionRegex = new Regex(@"
            (?<open> {{ ) |
            (?<close> }} ) |
            (?<insertion> {} )",
            RegexOptions.IgnorePatternWhitespace
            );

        /// <summary>
        /// Placeholders are filled in order from insertions, extra placeholders become empty and
        /// extra insertions are ignored; for example "Log file from {}" with ["X"] gives "Log file
        /// from X".
        /// </summary>
        public static string ApplyInsertions(string template, string[] insertions)
        {
            // The evaluator lambda captures this counter and advances it once per placeholder, so
            // each call starts again at the first insertion.
            int insertionsIndex = 0;
            return InsertionRegex.Replace(template, match =>
            {
                if (match.Groups["open"].Success)
                {
                    return "{";
                }
                else if (match.Groups["close"].Success)
                {
                    return "}";
                }
                else
                {
                    if (insertionsIndex >= insertions.Length)
                    {
                        return "";
                    }
                    return insertions[insertionsIndex++];
                }
            });
        }

        /// <summary>
        /// Shortcut for the two built-in cultures that goes through the same path as any other
        /// culture.
        /// </summary>
        public void AddString(string key, string deValue, string enValue)
        {
            AddString(key, De, deValue);
            AddString(key, En, enValue);
        }

        public void AddString(string key, CultureInfo resourceCulture, string value)
        {
            var cultureStrings = GetOrCreateCultureStrings(resourceCulture);
            // Dictionary.Add throws if the key is already present for that culture, so each key
            // can be added only once per culture, and calling Strings.Initialize twice on the same
            // manager fails.
            cultureStrings.Add(key, value);
        }

        private Dictionary<string, string> GetOrCreateCultureStrings(CultureInfo resourceCulture)
        {
            Dictionary<string, string> cultureStrings;
            // Creates the culture bucket on first use, and from then on ResourceCulture can select
            // that culture.
            if (!_strings.TryGetValue(resourceCulture, out cultureStrings))
            {
                cultureStrings = new Dictionary<string, string>();
                _strings.Add(resourceCulture, cultureStrings);
            }
            return cultureStrings;
        }

        public string GetDiagnosticsString()
        {
            // Lists the constructor's languages rather than the override, followed by the culture
            // that lookups would use; this throws too if no candidate culture has strings.
            return $"System languages: {string.Join(",", _preferredLanguages.Select(c => c.Name))}, Used localization: {this.ResourceCulture?.ToString()}";
        }
    }
}
