/*
 * Stores, reads and removes string values under named keys.
 */
namespace Pelmerel.Mobile.Commons.Core.Security
{
    public interface IKeyStore
    {
        void AddKey(string keyName, string value);

        string GetValue(string keyName);

        void RemoveKey(string keyName);
    }
}
