/*
 * Caches report preview images as PNG files in a ReportPreviewCache folder under the personal
 * directory, one file per PreviewID named by its AsString() value. A preview counts as valid for
 * ObjectLifeTime, twelve hours, measured from the file's last write time. CreatePreview skips ids
 * that already have a valid preview, and GetPreview deletes older files and returns null for them.
 * Clear, CreatePreview, GetPreview and Invalidate share one lock, which serialises their file work
 * within this instance.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Views;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Microsoft.Extensions.Logging;
using MvvmCross;
using DMBitmap = Android.Graphics.Bitmap;

namespace DeltaMaster.Android.ReportView
{
    public class ReportPreviewCache : IReportPreviewCache
    {
        private readonly object _lockObject = new object();

        private readonly string _absoluteStorageDirectory;

        /// <summary>
        /// Protected so a subclass can change the lifetime; GetPreview and HasValidPreview compare
        /// file age against it.
        /// </summary>
        protected TimeSpan ObjectLifeTime;

        private ILogger _logger;

        public ReportPreviewCache()
        {
            _logger = Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<ReportPreviewCache>();

            _absoluteStorageDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ReportPreviewCache");

            ObjectLifeTime = TimeSpan.FromHours(12);

            _logger.LogDebug($"{nameof(ReportPreviewCache)}() absoluteStorageDirectory={_absoluteStorageDirectory}");

            // Creates the folder up front so later writes find it; an existing folder is left as
            // it is.
            Directory.CreateDirectory(_absoluteStorageDirectory);
        }

        public void Clear()
        {
            lock (_lockObject)
            {
                if (Directory.Exists(_absoluteStorageDirectory))
                {
                    // The recursive delete removes every cached preview, and the folder is then
                    // recreated empty.
                    Directory.Delete(_absoluteStorageDirectory, true);
                }

                Directory.CreateDirectory(_absoluteStorageDirectory);
            }
        }

        public void CreatePreview(PreviewID id, View sourceView)
        {
            if (HasValidPreview(id))
                return;

            lock (_lockObject)
            {
                try
                {
                    // A view that has not been laid out yet has zero width or height, and it
                    // produces no preview.
                    if (sourceView.Width < 1 || sourceView.Height < 1)
                        return;

                    // Argb8888 uses four bytes per pixel, so a 1080 by 1920 view needs about 8.3
                    // MB before compression.
                    using var png = DMBitmap.CreateBitmap(sourceView.Width, sourceView.Height, DMBitmap.Config.Argb8888);
                    using var canvas = new Canvas(png);
                    sourceView.Draw(canvas);

                    // CreateNew throws if the file already exists. PNG is lossless, so the quality
                    // value 100 does not change the output.
                    using (var outStream = new FileStream(FilePathForPreview(id), FileMode.CreateNew))
                        png.Compress(DMBitmap.CompressFormat.Png, 100, outStream);
                }
                catch (Exception)
                {
                    // swallow exceptions
                }
            }
        }

        private string FilePathForPreview(PreviewID id)
        {
            return System.IO.Path.Combine(_absoluteStorageDirectory, $"{id.AsString()}.png");
        }

        public DMBitmap GetPreview(PreviewID id)
        {
            lock (_lockObject)
            {
                var path = FilePathForPreview(id);

                if (!File.Exists(path))
                {
                    _logger.LogDebug("ReportPreviewCache.GetPreview: No preview existing for " + id);
                    return null;
                }

                // Age is measured from the last write. For example, a file written at 08:00 UTC is
                // returned at 19:00 (11 hours) but deleted at 21:00 (13 hours).
                if (DateTime.UtcNow - File.GetLastWriteTimeUtc(path) > ObjectLifeTime)
                {
                    Invalidate(id);
                    _logger.LogDebug("ReportPreviewCache.GetPreview: Preview outdated for " + id);
                    return null;
                }

                _logger.LogDebug("ReportPreviewCache.GetPreview: Preview found for " + id);
                // Decodes a new bitmap from disk on every call, so repeated calls return separate
                // bitmaps.
                return BitmapFactory.DecodeFile(path);
            }
        }

        private bool HasValidPreview(PreviewID id)
        {
            var path = FilePathForPreview(id);
            // Uses the same age test as GetPreview but neither deletes nor logs.
            return File.Exists(path) && (DateTime.UtcNow - File.GetLastWriteTimeUtc(path)) < ObjectLifeTime;
        }

        public void Invalidate(PreviewID id)
        {
            lock (_lockObject)
            {
                // A missing file is skipped, so invalidating an id that has no preview does
                // nothing.
                if (File.Exists(FilePathForPreview(id)))
                {
                    File.Delete(FilePathForPreview(id));
                }
            }
        }

        private void StartPurging()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    Purge();
                    // Warten bis ein Bild verfällt.
                    await Task.Delay(ObjectLifeTime);
                    // Im Anschluss erneut probieren aus dem Cacheordner die abgelaufenen Bilder
                    // zu entfernen.
                }
            });
        }

        private void Purge()
        {
            try
            {
                lock (_lockObject)
                {
                    _logger.LogDebug($"{nameof(ReportPreviewCache)}.{nameof(Purge)}()");
                    var utcNow = DateTime.UtcNow;
                    var directoryInfo = new DirectoryInfo(_absoluteStorageDirectory);
                    foreach (var file in directoryInfo.EnumerateFiles())
                    {
                        if (utcNow - file.LastWriteTimeUtc > ObjectLifeTime)
                        {
                            _logger.LogDebug("    purging " + file.Name);
                            file.Delete();
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Purge failed");
            }
        }
    }
}
