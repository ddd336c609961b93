/*
 * File formats for exports: PDF, Excel, Word or PowerPoint.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Export
{
    public enum DocumentType
    {
        Pdf,
        Excel,
        Word,
        PowerPoint
    }
}
