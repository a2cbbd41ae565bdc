/*
 * Event handler that drops the first SkipCount files from e.Files, and drops them all when there
 * are no more files than that; a SkipCount of zero or less leaves the list as it is.
 */
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
	public class IVFileFilterSkipCount
	{
		private int _skipCount;

		public int SkipCount
		{
			get { return _skipCount; }
			set { _skipCount = value; }
		}
	
		public IVFileFilterSkipCount( int skipCount )
		{
			_skipCount = skipCount;
		}

		public void Filter( object sender, IVFileFilterEventArgs e )
		{
			if( this.SkipCount > 0 )
			{
				IVFileDataCollection files = e.Files;

				// For example, 10 files with SkipCount 3 leave 7, while 3 files with SkipCount 3
				// leave none.
				if( files.Count > this.SkipCount )
				{
					files.RemoveRange( 0, this.SkipCount );
				}
				else
				{
					files.Clear();
				}
			}
		}
	}
}
