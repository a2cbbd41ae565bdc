using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
    /// <summary>
    /// Provides a filter that filters out the first x images
    /// </summary>
	public class IVFileFilterSkipCount
    {
        int _skipCount;

        /// <summary>
        /// Gets or sets the number of files that will be skipped first
        /// </summary>
        public int SkipCount
        {
            get { return _skipCount; }
            set { _skipCount = value; }
        }

        /// <summary>
        /// Creates a new instance of IVFileFilterSkipCount and sets the SkipCount property to value skipCount
        /// </summary>
        /// <param name="skipCount">The number of images to skip</param>
        public IVFileFilterSkipCount(int skipCount)
        {
            _skipCount = skipCount;
        }

        /// <summary>
        /// Filterfunction, skips the first SkipCount files
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Files to filter</param>
        public void Filter(object sender, IVFileFilterEventArgs e)
        {
            // Zero or negative skips nothing. Example: SkipCount 2 on 5 files leaves the last 3.
            if (SkipCount > 0)
            {
                IVFileDataCollection files = e.Files;

                // When SkipCount is at least the file count, every file is removed. Clear is used
                // instead of removing a range that runs past the end.
                if (files.Count > SkipCount)
                {
                    files.RemoveRange(0, SkipCount);
                }
                else
                {
                    files.Clear();
                }
            }
        }
    }
}
