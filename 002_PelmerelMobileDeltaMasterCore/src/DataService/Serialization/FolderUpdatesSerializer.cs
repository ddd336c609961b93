/*
 * Reads a folder update response in one of two shapes. In the first, the root holds a view plus
 * reports and folders lists of update-data entries; in the second, the root itself is the view.
 * ViewSerializer turns the view into FolderUpdates.View. Each update-data entry becomes a
 * ReportTreeItemUpdate with an ID and title.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class FolderUpdatesSerializer : SerializerBase
    {
        public FolderUpdates Deserialize(Stream xmlStream)
        {
            var xmlElement = XDocument.Load(xmlStream).Root;
            var folderUpdates = new FolderUpdates();

            if (xmlElement != null)
            {
                // The view is normally deserialized from <view></view> element
                XElement viewElement = xmlElement.Element(XName.Get("view", XmlNamespace));
                if (viewElement != null)
                {
                    folderUpdates.View = new ViewSerializer().DeserializeView(viewElement);
                    // In the wrapped shape, both reports and folders must be present, because
                    // CreateFolderUpdates calls Elements directly on the element it receives.
                    folderUpdates.Reports = CreateFolderUpdates(xmlElement.Element(XName.Get("reports", XmlNamespace)));
                    folderUpdates.Folders = CreateFolderUpdates(xmlElement.Element(XName.Get("folders", XmlNamespace)));
                }
                // The view is deserialized from the root element in cases where "view" elements
                // are not wrapped in a "folderupdates" element
                else
                {
                    folderUpdates.View = new ViewSerializer().DeserializeView(xmlElement);
                    // The bare shape gets empty lists rather than null.
                    folderUpdates.Reports = new List<ReportTreeItemUpdate>();
                    folderUpdates.Folders = new List<ReportTreeItemUpdate>();
                }
            }

            return folderUpdates;
        }

        private IReadOnlyCollection<ReportTreeItemUpdate> CreateFolderUpdates(XElement xmlTitles)
        {
            // For example, <update-data id="12" title="Sales"/> gives Id 12 and Title "Sales".
            // Children with other names or namespaces are ignored, and a missing id throws.
            return xmlTitles.Elements(XName.Get("update-data", XmlNamespace))
                .Select(xmlElement => new ReportTreeItemUpdate { Id = GetIntAttribute(xmlElement, "id"), Title = GetStringAttribute(xmlElement, "title") })
                .ToList();
        }
    }
}
