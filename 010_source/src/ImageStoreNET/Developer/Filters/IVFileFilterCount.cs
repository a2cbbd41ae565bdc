using System;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
	/// <summary>
	///Allow just a given number of files in the list. Ordering
	/// </summary>
	public class IVFileFilterCount
	{
		private int _count;

		/// <summary>
		/// Gets and sets the maximum number of allowed IVFileData in the list
		/// </summary>
		public int Count
		{
			get { return _count; }
			set { _count = value; }
		}

		/// <summary>
		/// Constructor sets nrOfFiles to allow
		/// </summary>
		/// <param name="count">number of IVFileData to allow</param>
		public IVFileFilterCount(int count) 
		{
			_count = count; 
		}

		/// <summary>
		/// Limits the list
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
        public void Filter(object sender, IVFileFilterEventArgs e)
        {

            // A count of zero or less turns the filter off and keeps every file.
            if (this.Count > 0)
            {
                IVFileDataCollection files = e.Files;
                if (files.Count > this.Count)
                {
                    // Keeps the first Count files in their current order, so any sorting must run
                    // first. With Count 10 and 25 files, the 15 files from index 10 onward are
                    // removed.
                    files.RemoveRange(this.Count, (files.Count - this.Count));
                }
            }
        }
	}
}
