/*
 * Opens files bundled as Android assets through the given AssetManager, either as a stream or as
 * UTF-8 text. GetAssetAsString builds on GetAssetAsStream, and both return null instead of
 * throwing when the asset cannot be opened.
 */
using System;
using System.IO;
using System.Text;
using Android.Content.Res;

namespace DeltaMaster.Android.Test
{
    public class AssetHandler : IAssetHandler
    {
        private readonly AssetManager _assetManager;

        public AssetHandler(AssetManager assetManager)
        {
            _assetManager = assetManager;
        }

        public Stream GetAssetAsStream(string filename)
        {
            try
            {
                return _assetManager.Open(filename);
            }
            catch (Exception)
            {
                // Any failure to open, such as a missing file, becomes null, so callers must check
                // for it.
                return null;
            }
        }

        public string GetAssetAsString(string filename)
        {
            Stream stream = GetAssetAsStream(filename);

            if (stream != null)
            {
                // Disposing the reader also closes the asset stream.
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            else
                return null;
        }
    }
}
