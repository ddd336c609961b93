/*
 * Declares storing and reading int values by string key, with a default for reads.
 */
namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IPersisterService
    {
        void IntDataStore(string key, int value);
        int IntDataRead(string key, int defvalue);
    }
}
