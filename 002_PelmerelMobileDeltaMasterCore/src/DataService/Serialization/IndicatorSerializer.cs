/*
 * Reads and writes the four indicator attributes on an element the caller supplies, so other
 * serializers can embed an indicator in their own elements. The optional prefix keeps names apart:
 * with "kpi-", Title maps to "kpi-title" and the color class to "kpi-color-class".
 */
using System.Xml.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class IndicatorSerializer : SerializerBase
    {
        /// <summary>
        /// Fills and returns the instance passed in, so callers can cast the result back to its
        /// concrete type. Absent attributes give null values.
        /// </summary>
        public Indicator Deserialize(Indicator indicator, XElement indicatorElement, string namePrefix = "")
        {
            indicator.Title = GetStringAttribute(indicatorElement, namePrefix + "title");
            indicator.ViewDescription = GetStringAttribute(indicatorElement, namePrefix + "view-description");
            indicator.ValueClass = IndicatorValueClass.FromNullableInt(GetNullableIntAttribute(indicatorElement, namePrefix + "color-class"));
            indicator.FormattedValue = GetStringAttribute(indicatorElement, namePrefix + "formatted-value");

            return indicator;
        }

        /// <summary>
        /// Null values are omitted, so they read back as null.
        /// </summary>
        public void Serialize(Indicator indicator, XElement indicatorElement, string namePrefix = "")
        {
            SetStringAttribute(indicatorElement, namePrefix + "title", indicator.Title);
            SetStringAttribute(indicatorElement, namePrefix + "view-description", indicator.ViewDescription);
            SetNullableIntAttribute(indicatorElement, namePrefix + "color-class", indicator.ValueClass?.ValueClass);
            SetStringAttribute(indicatorElement, namePrefix + "formatted-value", indicator.FormattedValue);
        }
    }
}
