/*
 * Holds localized templates in a dictionary per culture and resolves them by key. ResourceCulture
 * is the first culture that has any strings, taken from CultureOverride alone if it is set, else
 * from the preferred list, with English appended as the last choice. GetString looks the key up in
 * that culture, then in English, and otherwise returns an empty string. It fills {} placeholders
 * in order. Strings must be registered through AddString before any lookup, because with no
 * candidate culture present First throws InvalidOperationException.
 */
using System.Text.RegularExpressions;
using Pelmerel.Mobile.Commons.Core.Localization;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelmerel.Mobile.Commons.Core.Localization
{
    public class StringManagerCore : IStringManager
    {
        private readonly CultureInfo[] _preferredLanguages;
        private readonly Dictionary<CultureInfo, Dictionary<string, string>> _strings;

        public CultureInfo CultureOverride { get; set; }

        public StringManagerCore(CultureInfo[] preferredLanguages)
        {
            if (preferredLanguages == null)
            {
                throw new ArgumentNullException(nameof(preferredLanguages));
            }
            _preferredLanguages = preferredLanguages;
            _strings = new Dictionary<CultureInfo, Dictionary<string, string>>();
        }

        public CultureInfo ResourceCulture
        {
            get
            {
                // Cultures match by equality, so a preferred "de-DE" does not pick strings added
                // under "de".
                var preferredCultures = PreferredLanguages.Union(new[] { Fallback });
                return preferredCultures.First(_strings.ContainsKey);
            }
        }

        private CultureInfo[] PreferredLanguages
        {
            get { return CultureOverride == null ? _preferredLanguages : new[] { CultureOverride }; }
        }

        public string GetString(string key, params string[] insertions)
        {
            return GetStringWithFallback(key, ResourceCulture, insertions);
        }

        private string GetStringWithFallback(string key, CultureInfo resourceCulture, string[] insertions)
        {
            return GetString(key, resourceCulture, insertions) ??
                   GetString(key, Fallback, insertions) ??
                   "";
        }

        /// <summary>
        /// Returns null when the culture or the key is missing, which lets the ?? chain fall
        /// through.
        /// </summary>
        private string GetString(string key, CultureInfo resourceCulture, string[] insertions)
        {
            string template = null;
            if (_strings.TryGetValue(resourceCulture, out Dictionary<string, string> cultureStrings))
            {
                if (cultureStrings.TryGetValue(key, out template))
                {
                    template = ApplyInsertions(template, insertions);
                }
            }
            return template;
        }

        public static string ApplyInsertions(string template, string[] insertions)
        {
            int insertionsIndex = 0;
            // The pattern ignores its own spaces, so it matches {{, }} or {}. Example: "{} of {}
            // {{n}}" with ["5"] becomes "5 of  {n}", because the second placeholder has no
            // insertion and becomes empty. Surplus insertions are ignored.
            return InsertionRegex.Replace(template, match =>
            {
                if (match.Groups["open"].Success)
                {
                    return "{";
                }
                if (match.Groups["close"].Success)
                {
                    return "}";
                }

                if (insertionsIndex >= insertions.Length)
                {
                    return "";
                }

                return insertions[insertionsIndex++];
            });
        }

        public void AddString(string key, string deValue, string enValue)
        {
            AddString(key, De, deValue);
            AddString(key, En, enValue);
        }

        public void AddString(string key, CultureInfo resourceCulture, string value)
        {
            var cultureStrings = GetOrCreateCultureStrings(resourceCulture);
            // Dictionary.Add throws ArgumentException when the key is already registered for this
            // culture.
            cultureStrings.Add(key, value);
        }

        private Dictionary<string, string> GetOrCreateCultureStrings(CultureInfo resourceCulture)
        {
            if (!_strings.TryGetValue(resourceCulture, out Dictionary<string, string> cultureStrings))
            {
                cultureStrings = new Dictionary<string, string>();
                _strings.Add(resourceCulture, cultureStrings);
            }
            return cultureStrings;
        }

        /// <summary>
        /// Lists the constructor's languages even when CultureOverride is set, while the used
        /// localization reflects the override.
        /// </summary>
        public string GetDiagnosticsString()
        {
            // An empty preferred language list gives an empty list of system languages.
            return "System languages: " + string.Join(",", _preferredLanguages.Select(c => c.Name)) + ", Used localization: " + ResourceCulture;
        }

        private static readonly CultureInfo De = new CultureInfo("de");
        private static readonly CultureInfo En = new CultureInfo("en");
        /// <summary>
        /// Static initializers run in textual order, so Fallback must stay below En or it would
        /// read null.
        /// </summary>
        private static readonly CultureInfo Fallback = En;

        private static readonly Regex InsertionRegex = new Regex(
            @"(?<open> {{ ) | (?<close> }} ) | (?<insertion> {} )",
            RegexOptions.IgnorePatternWhitespace
            );
    }
}
