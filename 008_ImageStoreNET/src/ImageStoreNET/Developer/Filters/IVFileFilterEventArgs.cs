using System;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
    /// <summary>
    /// Contains information that is passed to a filter
    /// </summary>
    public class IVFileFilterEventArgs : EventArgs
    {
        /// <summary>
        /// Files is null when built with the parameterless constructor. The filters here read
        /// e.Files without checking, so they need a collection.
        /// </summary>
        IVFileDataCollection _files;

        /// <summary>
        /// The collection of files that will be passed on after filter is done
        /// </summary>
        public IVFileDataCollection Files
        {
            get { return _files; }
        }

        /// <summary>
        /// Creates a new instance of the IVFileFilterEventArgs class
        /// </summary>
        public IVFileFilterEventArgs() : this(null) { }

        /// <summary>
        /// Creates a new instance of the IVFileFilterEventArgs class and sets the files property
        /// </summary>
        /// <param name="files">Set the Files property to this value</param>
        public IVFileFilterEventArgs(IVFileDataCollection files)
        {
            _files = files;
        }
    }
}
