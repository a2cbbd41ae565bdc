/*
 * Event data that gives a filter handler the file collection to work on; the parameterless
 * constructor leaves Files null.
 */
using System;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
	/// <summary>
	/// Event arguments carrying the files to filter.
	/// </summary>
	public class IVFileFilterEventArgs : EventArgs
	{
		public IVFileFilterEventArgs()
			: this(null)
		{
		}

        private IVFileDataCollection _files;
        public IVFileDataCollection Files
        {
            get { return _files; }
        }

		public IVFileFilterEventArgs(IVFileDataCollection files)
		{
			_files = files;
		}
	}
}
