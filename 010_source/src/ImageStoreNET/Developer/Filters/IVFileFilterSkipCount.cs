using EPiServer.Core;
using System.Web;
using ImageStoreNET.Classes.Data;
using System.Web.Hosting;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
    /// <summary>
    /// This IVFileFilter skips any number of files from the top of the collection
    /// </summary>
    public class IVFileFilterSkipCount
    {
        private int _skipCount;

        /// <summary>
        /// Gets and sets the number of files to skip
        /// </summary>
        public int SkipCount
        {
            get { return _skipCount; }
            set { _skipCount = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="skipCount">The number of files that should be skipped</param>
        public IVFileFilterSkipCount(int skipCount)
        {
            _skipCount = skipCount;
        }

        /// <summary>
        /// Performs the actual filtering. This filter removes the first SkipCount files from the collection
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="e">The event args containing the file collection</param>
        public void Filter(object sender, IVFileFilterEventArgs e)
        {
            // A zero or negative count leaves the collection unchanged.
            if (SkipCount > 0)
            {
                IVFileDataCollection files = e.Files;
                // With 10 files and a count of 3, 7 files remain. With 3 files and a count of 5,
                // the collection is cleared.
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
