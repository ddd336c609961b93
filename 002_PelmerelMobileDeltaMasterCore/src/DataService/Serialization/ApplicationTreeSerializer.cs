/*
 * Converts the application tree between ApplicationTree objects and XML made of nested
 * application-group and application elements. Reading starts from an empty ApplicationTree and
 * adds groups and applications depth first through AddChild; writing walks Children the same way.
 * Each application stores its static indicator as "kpi-"-prefixed attributes through
 * IndicatorSerializer, next to its id, title and has-dynamic-kpi flag.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class ApplicationTreeSerializer : SerializerBase, ISerializer
    {
        #region ISerializer implementation

        public IBundle Deserialize(TextReader textReader)
        {
            return DeserializeTyped(textReader);
        }

        public ApplicationTree DeserializeTyped(Stream xmlStream)
        {
            // The StreamReader is disposed at the end of the using block, and that also closes the
            // stream that was passed in.
            using (var streamReader = new StreamReader(xmlStream))
            {
                return DeserializeTyped(streamReader);
            }
        }

        public ApplicationTree DeserializeTyped(TextReader reader)
        {
            var doc = XDocument.Parse(reader.ReadToEnd());

            var applicationTree = new ApplicationTree();
            // The tree is passed where an ApplicationGroup is expected, so the root element acts
            // as the top-level group.
            AddChildren(doc.Root, applicationTree);

            return applicationTree;
        }

        private void AddChildren(XElement parentElement, ApplicationGroup parent)
        {
            // Namespaces are ignored and other elements are skipped; children are added in
            // document order.
            foreach (var childElement in parentElement.Elements().Where(e => e.Name.LocalName == "application" || e.Name.LocalName == "application-group"))
            {
                if (childElement.Name.LocalName == "application")
                {
                    // "id" is required, and a missing has-dynamic-kpi counts as false. Deserialize
                    // returns the same ApplicationIndicator it was given, so the cast succeeds.
                    parent.AddChild(new Application
                    {
                        SimpleID = GetIntAttribute(childElement, "id"),
                        Title = GetStringAttribute(childElement, "title"),

                        StaticIndicator = (ApplicationIndicator)new IndicatorSerializer().Deserialize(new ApplicationIndicator(), childElement, "kpi-"),
                        HasDynamicIndicator = GetNullableBoolAttribute(childElement, "has-dynamic-kpi") ?? false
                    });
                }
                else
                {
                    var newApplicationGroup = new ApplicationGroup
                    {
                        SimpleID = GetIntAttribute(childElement, "id"),
                        Title = GetStringAttribute(childElement, "title")
                    };

                    // A group is added to its parent before its own children are read.
                    parent.AddChild(newApplicationGroup);
                    AddChildren(childElement, newApplicationGroup);
                }
            }
        }

        public void Serialize(IBundle value, TextWriter textWriter)
        {
            Serialize((ApplicationTree)value, textWriter);
        }

        public void Serialize(ApplicationTree value, TextWriter textWriter)
        {
            var xmlApplicationTree = new XElement((XNamespace)XmlNamespace + "application-tree");
            AddChildrenForSerialization(value, xmlApplicationTree);

            var doc = new XDocument(xmlApplicationTree);

            doc.Save(textWriter);
        }

        private void AddChildrenForSerialization(ApplicationGroup parent, XElement parentElement)
        {
            foreach (var child in parent.Children)
            {
                // Any child that is not an Application is cast to ApplicationGroup below, which
                // throws for any other type.
                var application = child as Application;
                if (application is object)
                {
                    var xmlApplication = new XElement((XNamespace)XmlNamespace + "application");
                    xmlApplication.SetAttributeValue("id", application.SimpleID.ToString());
                    xmlApplication.SetAttributeValue("title", application.Title);

                    // Null indicator fields are left out. has-dynamic-kpi is always written, so
                    // the false fallback on read only matters for documents that lack it.
                    new IndicatorSerializer().Serialize(application.StaticIndicator, xmlApplication, "kpi-");
                    SetBoolAttribute(xmlApplication, "has-dynamic-kpi", application.HasDynamicIndicator);

                    parentElement.Add(xmlApplication);
                }
                else
                {
                    var applicationGroup = (ApplicationGroup)child;
                    var xmlApplicationGroup = new XElement((XNamespace)XmlNamespace + "application-group");
                    xmlApplicationGroup.SetAttributeValue("id", applicationGroup.SimpleID.ToString());
                    xmlApplicationGroup.SetAttributeValue("title", applicationGroup.Title);

                    parentElement.Add(xmlApplicationGroup);

                    AddChildrenForSerialization(applicationGroup, xmlApplicationGroup);
                }
            }
        }

        #endregion ISerializer implementation
    }
}
