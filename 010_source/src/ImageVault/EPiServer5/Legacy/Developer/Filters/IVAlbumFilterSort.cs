/*
 * Orders IVAlbumData objects by one key chosen through SortBy: id, name, file count, parent album
 * name or path. The Filter method is meant to be attached to an album filter event, and it sorts
 * the event's album list with this comparer. SortDirection flips every comparison result, so
 * descending order is the exact reverse of ascending order, including where nulls fall.
 */
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;
using System;
using System.Collections;

namespace ImageVault.EPiServer5.Legacy.Developer.Filters
{

	/// <summary>
	/// Sorting filter of albums by name
	/// </summary>
	internal class IVAlbumFilterSort : IComparer
	{

        private IVAlbumSortBy _sortBy;
        private IVSortDirection _sortDirection;

        /// <summary>
        /// How to sort
        /// </summary>
        public IVAlbumSortBy SortBy
        {
            set
            {
                _sortBy = value;
            }
            get
            {
                return _sortBy;
            }
        }

        /// <summary>
        /// Direction of sorting; ascending or descending.
        /// </summary>
        public IVSortDirection SortDirection
        {
            set
            {
                _sortDirection = value;
            }
            get
            {
                return _sortDirection;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IVAlbumFilterSort()
            : this(IVAlbumSortBy.None, IVSortDirection.Ascending)
        {
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public IVAlbumFilterSort(IVAlbumSortBy sortBy, IVSortDirection sortDirection)
        {
            // The parameterless constructor passes None and Ascending, which sorts by ascending
            // Id.
            _sortBy = sortBy;
            _sortDirection = sortDirection;
        }

        /// <summary>
        /// Filter function to be called from destination filter event. This function sorts the albums. 
        /// </summary>
        public void Filter(object sender, IVAlbumFilterEventArgs e)
        {
            // Passes this object as the comparer to the album list's Sort, so SortBy and
            // SortDirection must be set before the event fires.
            e.Albums.Sort(this);
        }

        /// <summary>
        /// Implements the IComparer interface
        /// </summary>
        public int Compare(object x, object y)
        {
            // Any pair where one side is not an IVAlbumData compares as equal (0).
            if (x is IVAlbumData && y is IVAlbumData)
            {
                return Compare((IVAlbumData)x, (IVAlbumData)y);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Compares two albums
        /// </summary>
        public int Compare(IVAlbumData x, IVAlbumData y)
        {
            int result;
            // In ascending order null comes before any album, and two nulls are equal. Descending
            // order reverses this.
            if (x == null && y == null)
            {
                result = 0;
            }
            else if (x == null)
            {
                result = -1;
            }
            else if (y == null)
            {
                result = 1;
            }
            else
            {
                switch (SortBy)
                {
                    // None, and any value not listed below, compare by Id.
                    case IVAlbumSortBy.None:
                    {
                        result = x.Id.CompareTo(y.Id);
                        break;
                    }
                    case IVAlbumSortBy.Name:
                    {
                        result = x.Name.CompareTo(y.Name);
                        break;
                    }
                    case IVAlbumSortBy.NrOfFiles:
                    {
                        int x_nrOfFiles = x.NrOfFiles;
                        result = x_nrOfFiles.CompareTo(y.NrOfFiles);
                        break;
                    }
                    case IVAlbumSortBy.ParentAlbum:
                    {
                        // Compares parent names first and album names only on a tie. For example,
                        // two albums under "Root" named "A" and "B" sort A before B.
                        result = x.ParentAlbum.Name.CompareTo(y.ParentAlbum.Name);

                        if (result == 0)
                        {
                            result = x.Name.CompareTo(y.Name);
                        }
                        break;
                    }
                    case IVAlbumSortBy.Path:
                    {
                        result = x.Path.CompareTo(y.Path);
                        break;
                    }
                    default:
                    {
                        result = x.Id.CompareTo(y.Id);
                        break;
                    }
                }
            }

            // Negation reverses every case. For example, Ids 3 and 5 give -1 in ascending order
            // and 1 in descending order.
            if (SortDirection == IVSortDirection.Descending)
                result = -result;

            return result;
        }

	}
}
