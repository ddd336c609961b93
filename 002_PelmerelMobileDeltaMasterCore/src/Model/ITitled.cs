/*
 * Anything that exposes a read-only title; IExportable builds on it.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
    public interface ITitled
    {
        string Title { get; }
    }
}
