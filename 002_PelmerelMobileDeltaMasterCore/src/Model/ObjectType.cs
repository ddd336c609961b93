/*
 * Kinds of model objects, numbered from 1, so a default value of 0 matches no member.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
    public enum ObjectType
    {
        ApplicationTree = 1,
        Application = 2,
        ApplicationIndicator = 3,
        ApplicationDetails = 4,
        Folder = 5,
        Report = 6,
        ReportIndicator = 7,
        ReportDetails = 8
    }
}
