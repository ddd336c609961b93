/*
 * Declares sharing or opening a document, given its path, file name and DocumentType, as awaitable
 * tasks.
 */
namespace DeltaMasterApp.Mvx.Core.Services
{
    using System.Threading.Tasks;

    using Pelmerel.Mobile.DeltaMaster.Core.Export;

    public interface IShareService
    {
        Task ShareDocument(string path, string fileName, DocumentType type);
        Task OpenDocument(string path, string fileName, DocumentType type);
    }
}
