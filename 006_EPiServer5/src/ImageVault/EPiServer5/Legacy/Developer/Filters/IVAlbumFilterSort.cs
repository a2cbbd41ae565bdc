/*
 * Sorts album lists by a chosen field and direction. Filter is meant to handle an album filter
 * event: it sorts the event's album list in place and passes this object as the comparer. The
 * untyped Compare forwards pairs of IVAlbumData to the typed Compare. The typed Compare orders
 * nulls first, picks the field from SortBy and negates the result for descending order. SortBy and
 * SortDirection can be changed between sorts.
 */
using System;
using System.Collections.Generic;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.Security;
using System.Collections;
using ImageStoreNET.Developer.Filters;


namespace ImageVault.EPiServer5.Legacy.Developer.Filters
{
	/// <summary>
	/// A filter to sort album lists. 
	/// </summary>
	internal class IVAlbumFilterSort : IComparer
	{
		IVAlbumSortBy _sortBy;
		IVSortDirection _sortDirection;
    
        public IVAlbumSortBy SortBy
        {
            get { return _sortBy; }
            set { _sortBy = value; }
        }
        
        public IVSortDirection SortDirection
        {
            get { return _sortDirection; }
            set { _sortDirection = value; }
        }


        /// <summary>
        /// Creates a IVAlbumFilterSort instance.
        /// </summary>
        public IVAlbumFilterSort() :this(IVAlbumSortBy.None, IVSortDirection.Ascending){
        }

        /// <summary>
        /// Creates a IVAlbumFilterSort instance.
        /// </summary>
        /// <param name="sortBy">A enum to set the field to sort by.</param>
        /// <param name="sortDirection">A enum to set sort direction</param>
        public IVAlbumFilterSort(IVAlbumSortBy sortBy, IVSortDirection sortDirection)
        {
            _sortBy = sortBy;
            _sortDirection = sortDirection;
        }

        public void Filter(object sender, IVAlbumFilterEventArgs e)
        {
            // Sorts in place through Compare(object, object) below.
            e.Albums.Sort(this);
        }

        
        #region IComparer Members

        public int Compare(object x, object y)
        {
            if (x is IVAlbumData && y is IVAlbumData)
            {
                return this.Compare((IVAlbumData)x, (IVAlbumData)y);
            }
            else
            {
                // A pair where either item is not an IVAlbumData counts as equal.
                return 0;
            }
        }

        #endregion

		#region IComparer.Compare
		
        ///<summary>
		///An implementation of the IComparer interface.
		///Do not use this method yourself.
		///</summary>
		
		public Int32 Compare(IVAlbumData x, IVAlbumData y)
		{
			Int32 compareResult = 0;
            if (x == null && y == null)
            {
                compareResult = 0;
            }
            else if (x == null)
            {
                // A null sorts before an album in ascending order; the negation below moves nulls
                // last when descending.
                compareResult = -1;
            }
            else if (y == null)
            {
                compareResult = 1;
            }
            else
            {
                switch (SortBy)
                {
                    case IVAlbumSortBy.None:
                        // None orders by album id, the same as the default case.
                        compareResult = (x.Id).CompareTo(y.Id);
                        break;
                    case IVAlbumSortBy.Name:
                        // String.CompareTo uses the current culture's comparison rules.
                        compareResult = x.Name.CompareTo(y.Name);
                        break;
                    case IVAlbumSortBy.NrOfFiles:
                        compareResult = (x.NrOfFiles).CompareTo(y.NrOfFiles);
                        break;
                    case IVAlbumSortBy.ParentAlbum:
                        // Albums are grouped by parent name, then ordered by their own name within
                        // that parent; e.g. two albums under parent "A" named "x" and "b" give "b"
                        // before "x".
                        compareResult = x.ParentAlbum.Name.CompareTo(y.ParentAlbum.Name);
                        if (compareResult == 0)
                        {
                            compareResult = x.Name.CompareTo(y.Name);
                        }
                        break;
                    case IVAlbumSortBy.Path:
                        compareResult = x.Path.CompareTo(y.Path);
                        break;
                    default:
                        compareResult = (x.Id).CompareTo(y.Id);
                        break;
                }
            }
			if (SortDirection == IVSortDirection.Descending)
			{
				// The negation flips every case, including the null ordering; e.g. 1 becomes -1.
				compareResult = -compareResult;
			}
			return compareResult;
		} 
		
		#endregion
		
		
	}
}
