/*
 * Handles report details as raw text, not XML: reading passes the whole reader content to the
 * ReportDetails constructor, and writing emits the Html property unchanged.
 */
using System.IO;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class ReportDetailsSerializer : SerializerBase, ISerializer
    {
        public IBundle Deserialize(TextReader textReader)
        {
            return DeserializeTyped(textReader.ReadToEnd());
        }

        public ReportDetails DeserializeTyped(string content)
        {
            return new ReportDetails(content);
        }

        public void Serialize(IBundle value, TextWriter textWriter)
        {
            Serialize((ReportDetails)value, textWriter);
        }

        public void Serialize(ReportDetails reportDetails, TextWriter textWriter)
        {
            textWriter.Write(reportDetails.Html);
            // Flush pushes buffered text through to the underlying writer before returning.
            textWriter.Flush();
        }
    }
}
