/*
 * Converts a Requirements object to and from a "requirements" XML element that carries two
 * booleans, connect-dialog and connect-password. Every write emits both as "True" or "False", and
 * every read requires both.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class RequirementsSerializer : SerializerBase, ISerializer
    {
        public IBundle Deserialize(TextReader textReader)
        {
            return DeserializeTyped(textReader);
        }

        public Requirements DeserializeTyped(TextReader reader)
        {
            // Any parse failure is rethrown as SerializationException, including a missing
            // attribute or a value other than true or false in any letter case.
            try
            {
                var doc = XDocument.Parse(reader.ReadToEnd());

                var requirements = new Requirements
                {
                    ConnectDialog = GetBoolAttribute(doc.Root, "connect-dialog"),
                    ConnectPassword = GetBoolAttribute(doc.Root, "connect-password")
                };

                return requirements;
            }
            catch (Exception ex)
            {
                throw new SerializationException(ex);
            }
        }

        public void Serialize(IBundle value, TextWriter textWriter)
        {
            Serialize((Requirements)value, textWriter);
        }

        public void Serialize(Requirements requirements, TextWriter textWriter)
        {
            var reqElement = new XElement((XNamespace)XmlNamespace + "requirements");
            SetBoolAttribute(reqElement, "connect-dialog", requirements.ConnectDialog);
            SetBoolAttribute(reqElement, "connect-password", requirements.ConnectPassword);

            var doc = new XDocument(reqElement);

            doc.Save(textWriter);
        }
    }
}
