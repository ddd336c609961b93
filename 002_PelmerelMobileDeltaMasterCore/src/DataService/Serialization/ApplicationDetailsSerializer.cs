/*
 * Converts the report tree of one application between ApplicationDetails objects and XML. Reading
 * takes the start report, start folder and confidentiality attributes from the root. It then walks
 * report and report-folder elements recursively, building Report and Folder nodes under ReportRoot
 * and linking each node to its parent. Writing mirrors that walk in Children order and puts an
 * application-id on every item but no id on the root. When serialized output is read back, each
 * item's ID therefore comes from its own element. On read, element names are matched by local name
 * only; on write, they get the service namespace.
 */
using System;
using System.IO;
using System.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using System.Xml.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class ApplicationDetailsSerializer : SerializerBase, ISerializer
    {
        /// <summary>
        /// Untyped ISerializer entry point; it returns the ApplicationDetails built by
        /// DeserializeTyped.
        /// </summary>
        public IBundle Deserialize(TextReader textReader)
        {
            return DeserializeTyped(textReader);
        }

        public ApplicationDetails DeserializeTyped(TextReader reader)
        {
            // Any failure while reading is rethrown as SerializationException with the original as
            // inner exception: malformed XML, a missing required attribute, or a non-numeric ID or
            // index.
            try
            {
                var doc = XDocument.Parse(reader.ReadToEnd());

                var applicationID = GetNullableIntAttribute(doc.Root, "id");     // is missing if an application n + 1 is opened the, n th time

                var applicationDetails = new ApplicationDetails
                {
                    StartReportID = GetNullableIntAttribute(doc.Root, "start-report-id"),  // may be null
                    StartFolderID = GetNullableIntAttribute(doc.Root, "start-folder-id"),  // may be null
                    ConfidentialityLevel = GetNullableIntAttribute(doc.Root, "confidentiality-level") // may be null
                };

                // When the root id is present it overrides the application-id of every nested
                // report and folder. When it is null, each item element must carry its own
                // application-id or parsing throws.
                AddApplicationChildrenForDeserialization(doc.Root, applicationDetails.ReportRoot, applicationID);

                return applicationDetails;
            }
            catch (Exception ex)
            {
                throw new SerializationException(ex);
            }
        }

        private void AddApplicationChildrenForDeserialization(XElement parentElement, Folder parentFolder, int? applicationID)
        {
            // Elements other than report and report-folder are skipped, and the remaining ones are
            // added to Children in document order.
            foreach (var childElement in parentElement.Elements().Where(e => e.Name.LocalName == "report" || e.Name.LocalName == "report-folder"))
            {
                if (childElement.Name.LocalName == "report")
                {
                    var relativeReportID = GetIntAttribute(childElement, "id");
                    // Here "id", "index" and "is-pre-calculated" are required, while has-weather
                    // and show-in-folder fall back to false when absent. For example,
                    // show-in-folders="3,7" becomes the list [3, 7], and without that attribute
                    // the list stays null.
                    parentFolder.Children.Add(new Model.Report.Report(GetStringAttribute(childElement, "kpi-name"), GetStringAttribute(childElement, "kpi-value"), GetStringAttribute(childElement, "kpi-filter"))
                    {
                        BasicID = new ReportID(applicationID ?? GetIntAttribute(childElement, "application-id"), relativeReportID),
                        Title = GetStringAttribute(childElement, "title"),
                        HasWeather = GetNullableBoolAttribute(childElement, "has-weather") != null && GetBoolAttribute(childElement, "has-weather"),
                        Index = GetIntAttribute(childElement, "index"),
                        Parent = parentFolder,
                        PrecalculatedIndicatorValueClass = IndicatorValueClass.FromNullableInt(GetNullableIntAttribute(childElement, "kpi-color-class")),
                        IsPrecalculated = GetBoolAttribute(childElement, "is-pre-calculated"),
                        ShowInFolder = GetNullableBoolAttribute(childElement, "show-in-folder") != null && GetBoolAttribute(childElement, "show-in-folder"),
                        ShowInFolders = GetStringAttribute(childElement, "show-in-folders")
                            ?.Split(',')
                            .Select(int.Parse)
                            .ToList()
                    });
                }
                else
                {
                    // A folder takes its relative ID from "id" and recurses with the same
                    // applicationID, so a root id applies at every depth.
                    var folder = new Folder(new FolderID(applicationID ?? GetIntAttribute(childElement, "application-id"), Int32.Parse(childElement.Attribute("id").Value)))
                    {
                        Title = GetStringAttribute(childElement, "title"),
                        Parent = parentFolder,
                        InitialViewDescription = GetStringAttribute(childElement, "initial-view-description")
                    };

                    parentFolder.Children.Add(folder);

                    AddApplicationChildrenForDeserialization(childElement, folder, applicationID);
                }
            }
        }

        public void Serialize(IBundle value, TextWriter textWriter)
        {
            Serialize((ApplicationDetails)value, textWriter);
        }

        public void Serialize(ApplicationDetails applicationDetails, TextWriter textWriter)
        {
            // SetNullableIntAttribute leaves out null values, so a null StartReportID,
            // StartFolderID or ConfidentialityLevel reads back as null.
            var xmlApplicationDetails = new XElement((XNamespace)XmlNamespace + "application-details");
            SetNullableIntAttribute(xmlApplicationDetails, "start-report-id", applicationDetails.StartReportID);
            SetNullableIntAttribute(xmlApplicationDetails, "start-folder-id", applicationDetails.StartFolderID);
            SetNullableIntAttribute(xmlApplicationDetails, "confidentiality-level", applicationDetails.ConfidentialityLevel);

            AddApplicationChildrenForSerialization(applicationDetails.ReportRoot, xmlApplicationDetails);

            var doc = new XDocument(xmlApplicationDetails);

            doc.Save(textWriter);
        }

        private void AddApplicationChildrenForSerialization(Folder parentFolder, XElement parentElement)
        {
            XNamespace defaultNamespace = XmlNamespace;

            foreach (var child in parentFolder.Children)
            {
                // Any child that is not a Report is treated as a Folder, and the cast below throws
                // for any other type.
                if (child is Model.Report.Report report)
                {
                    var xmlReport = new XElement(defaultNamespace + "report");

                    // The element is attached before its attributes are set, which is fine because
                    // later calls modify that same XElement. Booleans are written as "True" or
                    // "False" through ToString, and bool.Parse accepts both on read.
                    parentElement.Add(xmlReport);

                    // ID
                    xmlReport.SetAttributeValue("id", report.BasicID.RelativeReportID.ToString());
                    // Writing the application ID on each item lets the output be read back without
                    // a root id.
                    xmlReport.SetAttributeValue("application-id", report.BasicID.ApplicationID.ToString());

                    // Index
                    xmlReport.SetAttributeValue("index", report.Index.ToString());

                    // Title
                    xmlReport.SetAttributeValue("title", report.Title);

                    // KPI
                    xmlReport.SetAttributeValue("kpi-name", report.BaseKPIName);
                    // SetAttributeValue with a null value leaves the attribute out, so a null
                    // title or KPI field reads back as null.
                    xmlReport.SetAttributeValue("kpi-value", report.BaseKPIValue);
                    xmlReport.SetAttributeValue("kpi-filter", report.BaseKPIFilter);

                    // Has weather
                    xmlReport.SetAttributeValue("has-weather", report.HasWeather.ToString());

                    // Color class
                    SetNullableIntAttribute(xmlReport, "kpi-color-class", report.PrecalculatedIndicatorValueClass?.ValueClass);

                    // Is pre-calculated
                    xmlReport.SetAttributeValue("is-pre-calculated", report.IsPrecalculated.ToString());

                    // ShowInFolder
                    xmlReport.SetAttributeValue("show-in-folder", report.ShowInFolder.ToString());

                    // ShowInFolders
                    if (report.ShowInFolders != null)
                        xmlReport.SetAttributeValue("show-in-folders", string.Join(",", report.ShowInFolders));
                }
                else
                {
                    var folder = (Folder)child;

                    var xmlFolder = new XElement(defaultNamespace + "report-folder");

                    parentElement.Add(xmlFolder);

                    // ID
                    xmlFolder.SetAttributeValue("id", folder.BasicID.RelativeFolderID.ToString());
                    xmlFolder.SetAttributeValue("application-id", folder.BasicID.ApplicationID.ToString());

                    // Title
                    xmlFolder.SetAttributeValue("title", folder.Title);
                    // A null initial view description is likewise omitted and reads back as null.
                    xmlFolder.SetAttributeValue("initial-view-description", folder.InitialViewDescription);

                    // Recursion depth follows the nesting of folders.
                    AddApplicationChildrenForSerialization(folder, xmlFolder);
                }
            }
        }
    }
}
