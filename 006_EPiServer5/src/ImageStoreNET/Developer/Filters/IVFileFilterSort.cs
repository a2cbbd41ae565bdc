/*
 * Sorts file lists: Filter is an event handler that sorts the event's Files in place, using this
 * object as the IComparer. The sort key and direction are set through the constructor or the
 * properties before sorting, and the default is Title ascending. A null file sorts first when
 * ascending and last when descending.
 */
using System;
using System.Collections;
using ImageStoreNET.Developer.Core;
namespace ImageStoreNET.Developer.Filters {
    public class IVFileFilterSort:IComparer
    {
        private IVFileSortBy _sortBy;
        private IVSortDirection _sortDirection;
        public IVFileSortBy SortBy {
            set { _sortBy = value; }
            get { return _sortBy; }
        }
        public IVSortDirection SortDirection {
            set { _sortDirection = value; }
            get { return _sortDirection; }
        }

        public IVFileFilterSort() : this(IVFileSortBy.Title, IVSortDirection.Ascending) {}
        
        public IVFileFilterSort(IVFileSortBy sortBy, IVSortDirection sortDirection) {
            _sortBy = sortBy;
            _sortDirection = sortDirection;
        }

        /// <summary>
        /// Sorts e.Files in place with the current SortBy and SortDirection.
        /// </summary>
        public void Filter(object sender, IVFileFilterEventArgs e) {
            e.Files.Sort(this);
        }

        #region "IComparer (from IVFileFilterSort) implementation"

        public int Compare(object x, object y) {
            if (x is IVFileData && y is IVFileData) {
                return Compare((IVFileData)x, (IVFileData)y);
            } 
            // A pair that is not two IVFileData counts as equal, so such items keep no defined
            // order.
            return 0;
        }

        public int Compare(IVFileData x, IVFileData y) {
            // Returns 0 before the direction is applied, leaving the sort order to the list.
            if (SortBy == IVFileSortBy.None) return 0;
            int retVal = 0;
            if (x == null && y == null) {
                retVal = 0;
            } else if (x == null) {
                retVal = -1;
            } else if (y == null) {
                retVal = 1;
            } else { 
                switch (SortBy) {
                    case IVFileSortBy.Title:
                        retVal = x.Title.CompareTo(y.Title);
                        break;
                    case IVFileSortBy.AlbumName:
                        retVal = x.AlbumName.CompareTo(y.AlbumName);
                        // Files in the same album are then ordered by title.
                        if (retVal == 0) {
                            retVal = x.Title.CompareTo(y.Title);
                        }
                        break;
                    case IVFileSortBy.Created:
                        retVal = x.Created.CompareTo(y.Created);
                        break;
                    case IVFileSortBy.FileName:
                        retVal = x.FileName.CompareTo(y.FileName);
                        break;
                    case IVFileSortBy.FileSize:
                        retVal = x.Length.CompareTo(y.Length);
                        break;
                    case IVFileSortBy.FileExtension:
                        retVal = x.Extension.CompareTo(y.Extension);
                        break;
                    case IVFileSortBy.Width:
                        retVal = x.Width.CompareTo(y.Width);
                        break;
                    case IVFileSortBy.Height:
                        retVal = x.Height.CompareTo(y.Height);
                        break;
                    case IVFileSortBy.IsImage:
                        retVal = x.IsImage.CompareTo(y.IsImage);
                        break;
                    // Any unlisted sort key falls back to title order.
                    default:
                        retVal = x.Title.CompareTo(y.Title);
                        break;
                }
            }
            // Negating the result reverses the order, e.g. widths 100 and 200 compare negative
            // ascending and positive descending.
            if (SortDirection == IVSortDirection.Descending) {
                retVal = -retVal;
            }
            return retVal;
        }
        #endregion
    }
}
