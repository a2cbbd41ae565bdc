using System;
using System.Collections.Generic;
using System.Collections;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
    /// <summary>
    /// Provides a filter that sorts images depending on image properties
    /// </summary>
    public class IVFileFilterSort : IComparer
    {
        IVFileSortBy _sortBy;
        IVSortDirection _sortDirection;

        /// <summary>
        /// Gets or sets what property the sorting will be based on
        /// </summary>
        public IVFileSortBy SortBy
        {
            get { return _sortBy; }
            set { _sortBy = value; }
        }

        /// <summary>
        /// Gets or sets in what order the sort will be done (Ascending or Descending)
        /// </summary>
        public IVSortDirection SortDirection
        {
            get { return _sortDirection; }
            set { _sortDirection = value; }
        }

        /// <summary>
        /// Creates a new instance of IVFileFilterSort with default SortBy and SortDirection properties
        /// </summary>
        public IVFileFilterSort()
            : this(IVFileSortBy.Title, IVSortDirection.Ascending)
        {
        }

        /// <summary>
        /// Creates a new instance of IVFileFilterSort with the given SortBy and SortDirection properties
        /// </summary>
        public IVFileFilterSort( IVFileSortBy sortBy, IVSortDirection sortDirection )
        {
            _sortBy = sortBy;
            _sortDirection = sortDirection;
        }

        /// <summary>
        /// Filterfunction, sorts the supplied files depending on sort properties
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Files to sort</param>
        public void Filter(object sender, IVFileFilterEventArgs e)
        {
            // Sorts e.Files in place using this comparer.
            e.Files.Sort(this);
        }

        /// <summary>
        /// Implementation of the IComparer.Compare function
        /// </summary>
        public int Compare(object x, object y)
        {
            // Any pair that is not two IVFileData compares as equal.
            if (x is IVFileData && y is IVFileData)
            {
                return Compare((IVFileData)x, (IVFileData)y);
            }

            return 0;
        }

        /// <summary>
        /// Compare 2 files and return a signed int depending on sort properties
        /// </summary>
        public int Compare(IVFileData x, IVFileData y)
        {
            int retVal;

            // Null files sort before non-null ones. The direction is applied only in the last
            // branch, so nulls stay first even when Descending.
            if (x == null && y == null)
            {
                retVal = 0;
            }
            else if (x == null)
            {
                retVal = -1;
            }
            else if (y == null)
            {
                retVal = 1;
            }
            else
            {
                switch (SortBy)
                {
                    case IVFileSortBy.Title:
                        {
                            // CompareTo on a null Title, AlbumName, FileName or Extension of x
                            // throws NullReferenceException.
                            retVal = x.Title.CompareTo(y.Title);
                        }
                        break;

                    case IVFileSortBy.AlbumName:
                        {
                            retVal = x.AlbumName.CompareTo(y.AlbumName);
                            // Files in the same album are ordered by Title.
                            if (retVal == 0)
                            {
                                retVal = x.Title.CompareTo(y.Title);
                            }
                        }
                        break;

                    case IVFileSortBy.Created:
                        {
                            retVal = x.Created.CompareTo(y.Created);
                        }
                        break;

                    case IVFileSortBy.FileName:
                        {
                            retVal = x.FileName.CompareTo(y.FileName);
                        }
                        break;

                    case IVFileSortBy.FileSize:
                        {
                            retVal = x.Length.CompareTo(y.Length);
                        }
                        break;

                    case IVFileSortBy.FileExtension:
                        {
                            retVal = x.Extension.CompareTo(y.Extension);
                        }
                        break;

                    case IVFileSortBy.Width:
                        {
                            retVal = x.Width.CompareTo(y.Width);
                        }
                        break;

                    case IVFileSortBy.Height:
                        {
                            retVal = x.Height.CompareTo(y.Height);
                        }
                        break;
                    case IVFileSortBy.IsImage:
                        {
                            // False sorts before true when ascending.
                            retVal = x.IsImage.CompareTo(y.IsImage);
                        }
                        break;


                    // Unrecognised SortBy values fall back to Title.
                    default:
                        {
                            retVal = x.Title.CompareTo(y.Title);
                        }
                        break;
                }


                // Negating the result reverses the order for every key.
                if (SortDirection == IVSortDirection.Descending)
                {
                    retVal = -retVal;
                }
            }
            return retVal;
        }
    }
}
