/*
 * Stores and reads integer settings in the app's default SharedPreferences; a read returns the
 * given default when the key is absent.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using DeltaMasterApp.Mvx.Core.Services;

namespace DeltaMaster.Android.CoreServices
{
    class PersisterService : IPersisterService
    {
        private readonly ISharedPreferences _preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        public int IntDataRead(string key, int defValue)
        {
            return _preferences.GetInt(key, defValue);
        }

        public void IntDataStore(string key, int value)
        {
            var preferenceEdit = _preferences.Edit();
            preferenceEdit.PutInt(key, value);
            // Apply updates the in-memory preferences at once and writes to disk in the
            // background.
            preferenceEdit.Apply();
        }
    }
}
