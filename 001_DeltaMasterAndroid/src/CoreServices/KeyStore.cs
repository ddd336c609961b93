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
            // Blocks the calling thread until the write is done, so a read right after sees the value.
            SecureStorage.SetAsync(keyName, value).GetAwaiter().GetResult();
        }

        public string GetValue(string keyName)
        {
            // Blocks the calling thread until secure storage answers.
            return SecureStorage.GetAsync(keyName).GetAwaiter().GetResult();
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
