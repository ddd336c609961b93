using Pelmerel.Mobile.Commons.Core.Security;
using Xamarin.Essentials;

namespace DeltaMaster.Android.CoreServices
{
    /// <summary>
    /// Wraps Xamarin.Essentials secure storage behind the synchronous IKeyStore contract.
    /// </summary>
    public class KeyStore : IKeyStore
    {
        public void AddKey(string keyName, string value)
        {
            // The write is not awaited, so a read right after may not see the value yet.
            _ = SecureStorage.SetAsync(keyName, value);
        }

        public string GetValue(string keyName)
        {
            // Blocks the calling thread until secure storage answers.
            var value = SecureStorage.GetAsync(keyName).GetAwaiter().GetResult();
            return value;
        }

        public void RemoveKey(string keyName)
        {
            SecureStorage.Remove(keyName);
        }

        public KeyStore()
        {
        }
    }
}
