/*
 * Reads the indicator results of several reports from report-kpi children of the root. Each child
 * gives an application ID, a report ID, a value class and KPI name, value and filter. Results land
 * in IndicatorByReport keyed by ReportID, and the root's has-result flag is required.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class ReportIndicatorsSerializer : SerializerBase
    {
        public ReportIndicators Deserialize(TextReader reader)
        {
            var doc = XDocument.Parse(reader.ReadToEnd());

            if (doc.Root == null)
                return null;

            var ret = new ReportIndicators();

            // Children are matched by local name only; other elements are skipped.
            foreach (var childElement in doc.Root.Elements().Where(e => e.Name.LocalName == "report-kpi").ToArray())
            {
                var reportID = new ReportID
                (
                    GetIntAttribute(childElement, "application-id"),
                    GetIntAttribute(childElement, "report-id")
                );

                // Entries without indicator-value-class are skipped. For example,
                // application-id="3" report-id="5" indicator-value-class="2" stores class 2 under
                // ReportID(3, 5).
                var indicatorValueClass = GetNullableIntAttribute(childElement, "indicator-value-class");

                if (indicatorValueClass != null)
                    ret.IndicatorByReport[reportID] = new ReportIndicator
                    {
                        IndicatorValueClass = new IndicatorValueClass(indicatorValueClass.Value),
                        KpiName = GetStringAttribute(childElement, "kpi-name"),
                        KpiValue = GetStringAttribute(childElement, "kpi-value"),
                        KpiFilter = GetStringAttribute(childElement, "kpi-filter")
                    };
            }

            ret.HasResult = GetBoolAttribute(doc.Root, "has-result");

            return ret;
        }
    }
}
