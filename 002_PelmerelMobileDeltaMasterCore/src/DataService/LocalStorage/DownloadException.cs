using System;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage
{
    public class DownloadException : Exception
    {
        /// <summary>
        /// Wraps any failure during a download under one exception type, keeping the cause as inner
        /// exception.
        /// </summary>
        public DownloadException(Exception innerException) : base("Download failed", innerException) { }

        public string Title { get; set; }

        /// <summary>
        /// The object whose download failed, so that it can be tried again.
        /// </summary>
        public IStorable StorableItem { get; set; }
    }
}
