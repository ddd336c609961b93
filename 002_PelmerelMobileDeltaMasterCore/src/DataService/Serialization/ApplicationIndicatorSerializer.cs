/*
 * Reads and writes one application indicator as an "application-kpi" root element.
 * IndicatorSerializer handles title, view description, color class and formatted value as
 * unprefixed attributes, and this class adds the boolean has-result. Parse errors here surface
 * unwrapped.
 */
using System.IO;
using System.Xml.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class ApplicationIndicatorSerializer : SerializerBase, ISerializer
    {
        public void Serialize(IBundle value, TextWriter textWriter)
        {
            Serialize((ApplicationIndicator)value, textWriter);
        }

        public void Serialize(ApplicationIndicator value, TextWriter textWriter)
        {
            var xmlApplicationKPI = new XElement((XNamespace)XmlNamespace + "application-kpi");

            new IndicatorSerializer().Serialize(value, xmlApplicationKPI);
            // Written as "True" or "False", which GetBoolAttribute parses back.
            xmlApplicationKPI.SetAttributeValue("has-result", value.HasResult.ToString());

            var doc = new XDocument(xmlApplicationKPI);

            doc.Save(textWriter);
        }

        public IBundle Deserialize(TextReader textReader)
        {
            return DeserializeTyped(textReader);
        }

        public ApplicationIndicator DeserializeTyped(TextReader reader)
        {
            XNamespace defaultNamespace = XmlNamespace;

            var doc = XDocument.Parse(reader.ReadToEnd());

            // The lookup needs both the name and the service namespace. If either differs, the
            // result is null, the indicator fields stay null, and reading has-result then throws.
            XElement applicationKPI = doc.Element(defaultNamespace + "application-kpi");

            var indicator = new ApplicationIndicator();
            new IndicatorSerializer().Deserialize(indicator, applicationKPI);

            indicator.HasResult = GetBoolAttribute(applicationKPI, "has-result");

            return indicator;
        }
    }
}
