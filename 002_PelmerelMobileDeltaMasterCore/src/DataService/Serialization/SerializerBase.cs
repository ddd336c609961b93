/*
 * Shared base for the serializers. It holds the service namespace and helpers that read and write
 * unqualified attributes as strings, ints, longs and booleans.
 */
using System.Xml;
using System.Xml.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class SerializerBase
    {
        public const string XmlNamespace = "http://www.vendor.example/2014/deltamaster/mobile-service";
        /// <summary>
        /// Binds the prefix "m" to the service namespace for XPath-style queries, and each instance
        /// builds its own manager.
        /// </summary>
        public XmlNamespaceManager NamespaceManager;

        public SerializerBase()
        {

            NamespaceManager = new XmlNamespaceManager(new NameTable());
            NamespaceManager.AddNamespace("m", XmlNamespace);
        }

        protected string GetStringAttribute(XElement element, string name)
        {
            // Returns null when either the element or the attribute is missing.
            return element?.Attribute(name)?.Value;
        }

        protected int? GetNullableIntAttribute(XElement element, string name)
        {
            // An absent attribute gives null; a present but non-numeric value throws
            // FormatException.
            return element?.Attribute(name) == null ? null : (int?)GetIntAttribute(element, name);
        }

        protected int GetIntAttribute(XElement element, string name)
        {
            // The attribute is required: when it is missing, int.Parse receives null and throws
            // ArgumentNullException.
            return int.Parse(element?.Attribute(name)?.Value);
        }

        protected long GetLongAttribute(XElement element, string name)
        {
            return long.Parse(element?.Attribute(name)?.Value);
        }

        protected bool? GetNullableBoolAttribute(XElement element, string name)
        {
            return element?.Attribute(name) == null ? null : (bool?)GetBoolAttribute(element, name);
        }

        protected bool GetBoolAttribute(XElement element, string name)
        {
            // bool.Parse ignores letter case and surrounding whitespace, so "True", "true" and "
            // false " all parse; any other text throws FormatException.
            return bool.Parse(element?.Attribute(name)?.Value);
        }

        protected void SetStringAttribute(XElement element, string name, string value)
        {
            // A null value is skipped, leaving the attribute absent so the getter returns null.
            if (value != null)
                element.SetAttributeValue(name, value);
        }

        protected void SetNullableIntAttribute(XElement element, string name, int? value)
        {
            if (value != null)
                element.SetAttributeValue(name, value.Value.ToString());
        }

        protected void SetBoolAttribute(XElement element, string name, bool value)
        {
            // Always written, as "True" or "False".
            element.SetAttributeValue(name, value.ToString());
        }
    }
}
