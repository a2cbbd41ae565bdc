/*
 * Trims the filter event's file collection in place, keeping only the first Count files. A Count
 * of zero or less leaves the list unchanged.
 */
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
    public class IVFileFilterCount
    {
        int _count;

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public IVFileFilterCount(int count)
        {
            _count = count;
        }

        public void Filter( object sender, IVFileFilterEventArgs e )
        {
            if ( Count > 0 )
            {
                IVFileDataCollection files = e.Files;

                if ( files.Count > Count )
                {
                    // With 10 files and Count 3, this removes 7 entries starting at index 3.
                    files.RemoveRange( Count, files.Count - Count );
                }
            }
        }
    }
}
