/*
 * Declares printing a PDF given by its path and file name.
 */
namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IPrintService
    {
        void PrintPdf(string path, string fileName);
    }
}
