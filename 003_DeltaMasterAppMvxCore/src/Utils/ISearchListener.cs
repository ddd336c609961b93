/*
 * Declares callbacks for a submitted search and for changes of the query text.
 */
namespace DeltaMasterApp.Mvx.Core.Utils
{
    public interface ISearchListener
    {
        void OnSearchSubmit(string text);
        void OnSearchQueryChange(string text);
    }
}
