/*
 * Puts file system access behind one interface: opening, creating, copying and deleting files and
 * directories, listing, reading, size and access-time queries. It also resolves paths against
 * named base folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.Commons.Core.File
{
    public interface IFileStore
    {
        Stream TryOpenCreateFileStream(string path, bool toWriteOnly);

        bool TryCreateDirectory(string path);

        bool TryCopy(string from, string to, bool overwrite);

        bool TryDeleteFile(string path);

        bool TryDeleteDirectory(string path, bool recursive);

        IEnumerable<string> GetFiles(string path, string searchPattern);

        Task<string> ReadAllTextAsync(string path);
        
        bool ExistsFile(string path);

        bool ExistsDirectory(string path);
        
        long GetSizeInBytes(string path);

        /// <summary>
        /// Resolves relativePath against the folder chosen by baseFolderType.
        /// </summary>
        string GetFullPath(FolderType baseFolderType, string relativePath);

        bool TryGetLastAccessTime(string path, out DateTime? date);

        bool TrySetLastAccessTime(string path, DateTime newDate);
    }

    /// <summary>
    /// Base folders that GetFullPath can resolve against.
    /// </summary>
    public enum FolderType {
        InternetCache,
        Personal,
        LogData
    }
}
