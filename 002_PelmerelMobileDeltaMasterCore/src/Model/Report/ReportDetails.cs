/*
 * Wraps a report's HTML and exposes values read from its meta tags. Parsing happens once, on the
 * first read of any derived property. It fills private fields that the getters then return.
 */
using System.Text.RegularExpressions;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
	public class ReportDetails : IBundle
	{
        private bool _initialized;

		public string Html { get; }

		private IndicatorValueClass? _calculatedIndicatorValueClass;
		public IndicatorValueClass? CalculatedIndicatorValueClass
		{
			get
			{
                LazyInit();
				return _calculatedIndicatorValueClass;
			}
		}

		private string _initialViewDescription;
		public string InitialViewDescription
		{
			get
			{
                LazyInit();
				// Falls back to the localized Total text when the tag is absent or its content is
				// empty.
				return !string.IsNullOrEmpty(_initialViewDescription) ? _initialViewDescription : Utils.Strings.Total;
			}
		}

        private string _kpiName;
        public string KPIName
        {
            get
            {
                LazyInit();
                return _kpiName;
            }
        }

        private string _kpiValue;
		public string KPIValue
        {
            get
            {
                LazyInit();
                return _kpiValue;
            }
		}

        private string _kpiFilter;
		public string KPIFilter
		{
			get
			{
                LazyInit();
				return _kpiFilter;
			}
		}

		public ReportDetails(string html)
		{
			Html = html;
		}

        private void LazyInit()
        {
            if (!_initialized)
            {
                InitFromHtml(Html);
                _initialized = true;
            }
        }
        private void InitFromHtml(string html)
		{
			// Matches only meta tags whose name attribute comes before content, separated by
			// whitespace, with double-quoted values. IgnorePatternWhitespace makes the spaces and
			// line breaks inside the pattern itself insignificant.
			var r = new Regex(@"<meta 
				\s* name=""(?<name> [^""]*)"" 
				\s* content=""(?<content> [^""]*)""", RegexOptions.IgnorePatternWhitespace);
			var matches = r.Matches(html);
			foreach (Match match in matches)
			{
			    string name = match.Groups["name"].Value;
				string content = match.Groups["content"].Value;
				// When a name appears more than once, the last matching tag wins.
				if (name == "pelmerel.initial-view-description")
				{
					_initialViewDescription = content;
				}

				if (name == "pelmerel.report-indicator.color-class")
				{
					// int.Parse throws on non-numeric content. Because _initialized is set only
					// after parsing finishes, such a throw leaves it false and the next property
					// read parses again.
					_calculatedIndicatorValueClass = IndicatorValueClass.FromNullableInt(int.Parse(content));
				}

				if (name == "pelmerel.report-indicator.kpi-name") {
					_kpiName = content;
				}
				if (name == "pelmerel.report-indicator.kpi-value")
				{
					_kpiValue = content;
				}
				if (name == "pelmerel.report-indicator.kpi-filter")
				{
					_kpiFilter = content;
				}
			}
		}
	}
}
