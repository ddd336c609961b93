using System.IO;

namespace DeltaMaster.Android.Test
{
    /// <summary>
    /// Reads the app's assets by name; a missing asset gives null.
    /// </summary>
    public interface IAssetHandler
    {
        Stream GetAssetAsStream(string filename);
        string GetAssetAsString(string filename);
    }
}
