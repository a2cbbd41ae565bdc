/*
 * Raises an error for a download that is too large, and can name the file that caused it. Each
 * shorter constructor passes null for the arguments it lacks and ends in the full constructor.
 */
using System;
using System.IO;

namespace ImageStoreNET.Classes.Handlers
{
    public class DownloadSizeToBigException : Exception
    {
        private FileInfo _originatingFile = null;
        /// <summary>
        /// Set by the full constructor, and can also be set after construction.
        /// </summary>
        public FileInfo OriginatingFile
        {
            get
            {
                return this._originatingFile;
            }
            set
            {
                this._originatingFile = value;
            }
        }
        public DownloadSizeToBigException() : this(null, null)
        {
        }
        public DownloadSizeToBigException(string message) : this(message, null)
        {
        }
        public DownloadSizeToBigException(string message, Exception innerException) : 
                this(message, innerException, null)
        {
        }
        public DownloadSizeToBigException(string message, Exception innerException, FileInfo originatingFile) : 
            base(message, innerException)
        {
            this._originatingFile = originatingFile;
        }
    }
}
