using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MvvmCross;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.Commons.Core.Logging
{
	/// <summary>
	/// Encapsulates a log scope with a name and potential child scopes.
	/// </summary>
	public class LogScope : IEnumerable<LogScope>
	{
		public string Name { get; private set; }
		public LogScope Parent { get; private set; }
        public List<LogScope> Children { get; private set; }
		public bool? Enabled { get; set; }
		/// <summary>
		/// Walks up until a scope has an explicit value, so a child inherits its nearest set
		/// ancestor. With nothing set up to the root, the scope is disabled.
		/// </summary>
		public bool EffectivelyEnabled
		{
			get
			{
				var scope = this;
				while (scope != null) {
					if (scope.Enabled.HasValue)
					{
						return scope.Enabled.Value;
					}
					else
					{
						scope = scope.Parent;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The first name is the global "default" name.
		/// </summary>
		/// <value>The full name.</value>
		public string FullName {
			// Joins names from the root down with dots, e.g. "Root.Net.Http". Every full name
			// starts with the root's name.
			get {
				var scope = this;
				string fullName = null;
				while (scope != null) {
					fullName = scope.Name + (fullName == null ? "" : "." + fullName);
					scope = scope.Parent;
				}
				return fullName;
			}
		}

		/// <summary>
		/// Create a root scope with the specified name.
		/// </summary>
		public LogScope(string name)
		{
			Name = name;
			Parent = null;
			Children = new List<LogScope>();
		}

		/// <summary>
		/// The child is not detached from a previous parent, so adding it twice lists it under both
		/// parents while Parent names only the last one.
		/// </summary>
		public void Add(LogScope child) {
			Children.Add(child);
			child.Parent = this;
		}

		public IEnumerator<LogScope> GetEnumerator()
		{
            return Children.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
            return Children.GetEnumerator();
		}
	}

	/// <summary>
	/// Defines a hierarchy of log scopes and their enabled or disabled state.
	/// Usually each app has one instance of this.
	/// </summary>
	public class LogScopes
	{
		/// <summary>
		/// Adds the specified scope directly under the root scope.
		/// </summary>
		public void Add(LogScope scope) {
			rootScope.Add(scope);
		}

		/// <summary>
		/// Adds the scopes directly under the root scope.
		/// </summary>
		public void AddRange(IEnumerable<LogScope> scopes)
		{
			foreach (var scope in scopes)
			{
				Add(scope);
			}
		}

		/// <summary>
		/// Searches for the scope having the specified fullname.
		/// </summary>
		/// <returns>The scope by full name.</returns>
		public LogScope GetScopeByFullName(IEnumerable<string> fullName, bool ignoreCase = false)
		{
			// The leading root name is optional: "Net.Http" and "Root.Net.Http" both resolve. An
			// empty sequence returns null.
			LogScope scope = null;
			foreach (var namePart in fullName)
			{
				if (scope == null) {
					scope = rootScope;
					// Matches the root by name only in the first position; later parts are
					// searched among children.
					if (string.Compare(namePart, rootScope.Name, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture) == 0)
					{
						continue;
					}
				}
				// Takes the first child with the name, so a duplicate sibling name is never
				// reached.
				scope = scope.Children.FirstOrDefault(child => 
					string.Compare(child.Name, namePart, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture) == 0);
				if (scope == null)
				{
					break;
				}
			}

			return scope;
		}

        /// <summary>
        /// Searches for a scope having the specified name.
        /// </summary>
        public LogScope GetScopeByName(string name, bool ignoreCase = false)
		{
			// A depth-first search that visits the root first, so the shallowest match along the
			// first branch wins, not the shallowest match overall.
			return FindScopeRec(rootScope, scope =>
				string.Compare(scope.Name, name, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture) == 0
			);
        }

		private LogScope FindScopeRec(LogScope root, Predicate<LogScope> predicate)
		{
			if (predicate(root))
			{
				return root;
			}
			else
			{
				// Select is lazy, so FirstOrDefault stops searching after the first branch that
				// finds a match.
				return root.Children.Select(child => FindScopeRec(child, predicate)).FirstOrDefault(found => found != null);
			}
		}

		/// <summary>
		/// Resets the enabling of the scopes.
		/// </summary>
		public void ResetEnabling()
		{
			// After a reset, every scope resolves to disabled until it is configured again.
			TraverseScopes((scope, i) =>
			{
				scope.Enabled = null;
			});
		}

		private void TraverseScopes(Action<LogScope, int> action)
		{
           	// Passes level 0 for the root; children get their depth, which LogStatus ignores.
           	TraverseScopesRec(rootScope, 0, action);
		}

		private void TraverseScopesRec(LogScope root, int level, Action<LogScope, int> action)
		{
			action(root, level);
			foreach (var child in root.Children)
			{
				TraverseScopesRec(child, level + 1, action);
			}
		}

		/// <summary>
		/// Configures the enabling of the scopes with a simple scope string.
		/// The scope string can be something like "+Foo -Foo.Bar" to enable the Foo scope but disable the Foo.Bar scope.
		/// </summary>
		public void ConfigureEnabling(string scopesString)
		{
			// A null string leaves the current settings unchanged; call ResetEnabling first for a
			// fresh start.
			if (scopesString == null)
			{
				return;
			}

			// Each token is an optional sign followed by dotted words, e.g. "-Foo.Bar". Tokens are
			// applied in order, so a later token overrides an earlier one for the same scope.
			var regex = new Regex(@"
(?<enabled>[+-?]?) 
 \s* 
((?<namePart> \w+) \.)*
(?<lastNamePart> \w+ )",
			RegexOptions.IgnorePatternWhitespace
			);

			var matches = regex.Matches(scopesString);
			foreach (Match match in matches)
			{
				var names = match.Groups["namePart"].Captures.Cast<Capture>().Select(capture => capture.Value).Concat(new[] { match.Groups["lastNamePart"].Value }).ToArray();
				var enabled = match.Groups["enabled"].Value;

				// Names are matched case-insensitively. Unknown names are ignored without any
				// error.
				var scope = GetScopeByFullName(names, true);
				if (scope != null)
				{
					// No sign or "+" enables, "-" disables, and any other captured sign clears the
					// value back to inherited.
					scope.Enabled = enabled == "" || enabled == "+"  ? true : enabled == "-" ? false : (bool?)null;
				}
			}
		}

		public void LogStatus()
		{
			// Resolves the logger through the MvvmCross IoC on each call, so ILoggerFactory must
			// already be registered.
			var logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<LogScopes>();
			logger.LogDebug("Log Scopes:");

			// "o" marks an unset value. The effective value is never unset, so it prints only "+"
			// or "-".
			Func<bool?, string> enabledToString = enabled => enabled.HasValue ? enabled.Value ? "+" : "-" : "o";
			TraverseScopes((scope, i) =>
			{
				logger.LogDebug("    " + enabledToString(scope.EffectivelyEnabled) + "(" + enabledToString(scope.Enabled) + ") " + scope.FullName);
			});
		}

		/// <summary>
		/// The root name "Root" is accepted, but not required, as the first part of a full name.
		/// </summary>
		private LogScope rootScope = new LogScope("Root");
	}
}
