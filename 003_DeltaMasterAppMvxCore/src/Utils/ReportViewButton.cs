/*
 * Lists the report view buttons: Hierarchy, Prev and Next.
 */
namespace DeltaMasterApp.Mvx.Core.Utils
{
    public enum ReportViewButton
    {
        Hierarchy,
        Prev,
        Next
    }
}
