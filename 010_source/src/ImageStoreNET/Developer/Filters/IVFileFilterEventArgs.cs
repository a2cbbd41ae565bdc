namespace ImageStoreNET.Developer.Filters
{
	using System;
	using ImageStoreNET.Developer.Core;
	
	/// <summary>
	/// Event arguments carrying the files passed to a file filter.
	/// </summary>
	public class IVFileFilterEventArgs : System.EventArgs
	{
		private IVFileDataCollection _files;

		public IVFileDataCollection Files
		{
			get
			{
				return _files;
			}
		}

		/// <summary>
		/// Leaves Files null, so handlers that read Files must allow for a missing collection.
		/// </summary>
		public IVFileFilterEventArgs() : this(null)
		{
		}

		public IVFileFilterEventArgs(IVFileDataCollection files)
		{
			_files=files;
		}
	}
}
