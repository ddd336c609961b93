using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Media;
using Pelmerel.Mobile.Commons.Core.File;
using Microsoft.Extensions.Logging;
using Environment = System.Environment;

namespace DeltaMaster.Android.CoreServices
{
    /// <summary>Implementation of <see cref="IFileStore"/> for Android, based on methods of <see cref="T:System.IO"/>.</summary>
    public class FileStoreAndroid : IFileStore
    {
        /// <summary>
        /// On Android the Personal folder is the app's private files directory.
        /// </summary>
        private static readonly string _basePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Logs go to a Documents subfolder of the private files directory.
        /// </summary>
        public static readonly string LoggingPath = System.IO.Path.Combine(_basePath, "Documents");

        private readonly ILogger _logger = MvvmCross.Mvx.IoCProvider.GetSingleton<ILoggerFactory>()
            .CreateLogger<FileStoreAndroid>();
        /// <summary>
        /// Only Personal, LogData and InternetCache are mapped; any other FolderType throws in
        /// GetFullPath.
        /// </summary>
        private readonly Dictionary<FolderType, string> _folderMappings = new();

        public FileStoreAndroid()
        {
            InitializeMappings();
        }
        
        private void InitializeMappings()
        {
            _folderMappings[FolderType.Personal] = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            _folderMappings[FolderType.LogData] = LoggingPath;
            _folderMappings[FolderType.InternetCache] = Application.Context.CacheDir.AbsolutePath;
        }
        
        /// <summary>
        /// Tries to open (or create) a file that is suited to be written or to read (or both) and is ready to use as a <see cref="T:System.IO.Stream"/>.
        /// </summary>
        /// <param name="path">The full path to the desired file.</param>
        /// <param name="toWriteOnly">When true, only write access is requested.</param>
        /// <returns>The created <see cref="T:System.IO.Stream"/> or null, if it fails.</returns>
        public Stream TryOpenCreateFileStream(string path, bool toWriteOnly)
        {
            try
            {
                // Writing only truncates an existing file, so a shorter content leaves no old tail;
                // read-write access keeps the content.
                return toWriteOnly ? new FileStream(path, FileMode.Create, FileAccess.Write) : new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as null rather than thrown.
                _logger.LogError(ex, "Error while creating file stream for " + path + ".");
            }
            return null;
        }

        /// <summary>
        /// Tries to create the directory, if it does not exist already.
        /// </summary>
        /// <param name="path">The full path to the directory</param>
        /// <returns>True, if it succeeded.</returns>
        public bool TryCreateDirectory(string path)
        {
            try
            {
                // An existing directory counts as success.
                if (ExistsDirectory(path))
                    return true;

                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while creating directory " + path + ". Could not create it.");
                return false;
            }
        }

        /// <summary>
        /// Tries to copy the file from one location to another.
        /// </summary>
        /// <param name="from">The full path to the file that should be copied.</param>
        /// <param name="to">The full path of the copy.</param>
        /// <param name="overwrite">If true, an existing file is simply overwritten.</param>
        /// <returns>True, if it succeeded.</returns>
        public bool TryCopy(string from, string to, bool overwrite)
        {
            try
            {
                // A missing source is logged and returns false without throwing.
                if (!ExistsFile(from))
                {
                    _logger.LogError("Error during file copy " + from + " : " + to + ". File does not exist!");
                    return false;
                }

                File.Copy(from, to, overwrite);
                
                // Registers the copy with the media scanner so it shows up to other apps and file
                // browsers.
                MediaScannerConnection.ScanFile(Application.Context, new[] { to }, null, null);
                
                return true;
            }
            catch (Exception ex)
            {
                // Also reached when the copy itself fails, e.g. the target exists and overwrite is
                // false.
                _logger.LogError(ex, "Error during file copy " + from + " : " + to + ". File does not exist!");
                return false;
            }
        }

        /// <summary>
        /// Tries to delete the file.
        /// </summary>
        /// <param name="path">The full path to the file that should be deleted.</param>
        /// <returns>True, if it succeeded.</returns>
        public bool TryDeleteFile(string path)
        {
            try
            {
                // Deleting a missing file returns false, unlike File.Delete which would succeed
                // silently.
                if (!ExistsFile(path))
                {
                    _logger.LogError("Error while deleting file " + path + ". File does not exist!");
                    return false;
                }

                File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while deleting file " + path + ". Could not delete it.");
                return false;
            }
        }

        /// <summary>
        /// Tries to delete the folder.
        /// </summary>
        /// <param name="path">The full path to the directory that should be deleted.</param>
        /// <param name="recursive">True, if all subdirectories and files should be deleted as well.</param>
        /// <returns>True, if it succeeded.</returns>
        public bool TryDeleteDirectory(string path, bool recursive)
        {
            try
            {
                // A missing directory returns false.
                if (!ExistsDirectory(path))
                {
                    _logger.LogError("Error while deleting directory " + path + ". Directory does not exist!");
                    return false;
                }

                // Without recursive, a non-empty directory throws and is reported as false.
                Directory.Delete(path, recursive);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while deleting directory " + path + ". Could not delete it.");
                return false;
            }
        }

        /// <summary>
        /// Gets all files directly in one directory which match a specified search pattern.
        /// </summary>
        /// <param name="path">The full path to the directory whose files should be returned.</param>
        /// <param name="searchPattern">A search pattern to filter the found files.</param>
        /// <returns>The enumerated file names (excl. path).</returns>
        public IEnumerable<string> GetFiles(string path, string searchPattern)
        {
            // Null arguments give an empty result instead of an exception.
            if (path == null || searchPattern == null)
                return Enumerable.Empty<string>();
            try
            {
                // Enumeration is lazy, so errors raised while iterating happen in the caller,
                // outside this catch; the returned names are full paths.
                return Directory.EnumerateFiles(path, searchPattern);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while enumerating files of folder " + path + " with search pattern " + searchPattern + ".");
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Checks whether a file exists.
        /// </summary>
        /// <param name="path">The full path to the file.</param>
        /// <returns>True, if the file exists.</returns>
        public bool ExistsFile(string path)
        {
            // Null path is treated as missing.
            return path != null && File.Exists(path);
        }

        /// <summary>
        /// Checks whether a directory exists.
        /// </summary>
        /// <param name="path">The full path to the directory.</param>
        /// <returns>True, if the directory exists.</returns>
        public bool ExistsDirectory(string path)
        {
            return path != null && Directory.Exists(path);
        }

        /// <summary>
        /// Reads a file asynchronously.
        /// </summary>
        /// <param name="path">The full path to the file.</param>
        /// <returns>The file content in a string.</returns>
        public async Task<string> ReadAllTextAsync(string path)
        {
            try
            {
                if (!ExistsFile(path))
                {
                    _logger.LogError("Error reading file {Path}. File does not exist!", path);
                    return null;
                }

                // Asynchronous and sequential-scan options suit a single forward read; other
                // readers are allowed meanwhile.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
                using (var reader = new StreamReader(stream))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while reading file {Path}!", path);
                return null;
            }
        }

        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        /// <param name="path">The Path where the file is located</param>
        /// <returns>The size of the file in bytes.</returns>
        public long GetSizeInBytes(string path)
        {
            try
            {
                // Any failure, including a missing file, yields 0, so an empty file and an error
                // look alike.
                return new FileInfo(path).Length;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the full path from a base folder type and a relative subpath.
        /// </summary>
        /// <param name="baseFolderType">The base folder type.</param>
        /// <param name="relativePath">The relative path to the file, including subfolders and the files name itself.</param>
        /// <returns>The full path.</returns>
        public string GetFullPath(FolderType baseFolderType, string relativePath)
        {
            // A relative path that is itself absolute replaces the base folder entirely.
            return System.IO.Path.Combine(_folderMappings[baseFolderType], relativePath);
        }

        /// <summary>
        /// Tries to get the last access time of a file.
        /// </summary>
        /// <param name="path">The full path to the file.</param>
        /// <param name="date">The last access time if this methods return true.</param>
        /// <returns>True, if it succeeded.</returns>
        public bool TryGetLastAccessTime(string path, out DateTime? date)
        {
            date = null;
            try
            {
                // A missing file does not throw here but returns a fixed placeholder time, so true
                // does not prove the file exists.
                date = File.GetLastAccessTimeUtc(path);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while getting last access time " + path + "!");
                return false;
            }
        }

        /// <summary>
        /// Tries to set the last access time of a file.
        /// </summary>
        /// <param name="path">The full path to the file.</param>
        /// <param name="newDate">The new last access time to be set.</param>
        /// <returns>True, if it succeeded.</returns>
        public bool TrySetLastAccessTime(string path, DateTime newDate)
        {
            try
            {
                // The given time is treated as local time, while the getter returns UTC.
                File.SetLastAccessTime(path, newDate);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while setting last access time " + path + "!");
                return false;
            }
        }
    }
}
