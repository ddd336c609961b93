/*
 * A titled item that can export itself to a document type and name its item type as a string.
 */
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.Export
{
    public interface IExportable : ITitled
    {
        Task<ExportDocument> Export(DocumentType documentType);

        string GetItemTypeString();
    }
}
