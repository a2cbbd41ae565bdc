using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
	/// <summary>
	/// Filter that can be used to sort the files.
	/// </summary>
	public class IVFileFilterSort : System.Collections.IComparer
	{
		/// <summary>
		/// Holds the value to sort by
		/// </summary>
		private IVFileSortBy	_sortBy;
		/// <summary>
		/// Holds the direction to sort by
		/// </summary>
		private IVSortDirection _sortDirection;

		/// <summary>
		/// Gets and sets what to sort by
		/// </summary>
		public IVFileSortBy SortBy 
		{
			get { return _sortBy; }
			set { _sortBy = value; }
		}

		/// <summary>
		/// Gets and sets the direction to sort by
		/// </summary>
		public IVSortDirection SortDirection
		{
			get { return _sortDirection; }
			set { _sortDirection = value;}
		}

		/// <summary>
		/// Default constructor, sorts by title in ascending order
		/// </summary>
		public IVFileFilterSort() : this(IVFileSortBy.Title, IVSortDirection.Ascending)
		{}

		/// <summary>
		/// Constructor where you sets the column to sort by and the direction to sort by.
		/// </summary>
		/// <param name="sortBy"></param>
		/// <param name="sortDirection"></param>
		public IVFileFilterSort(IVFileSortBy sortBy, IVSortDirection sortDirection)
		{
			_sortBy = sortBy;
			_sortDirection = sortDirection;
		}

		#region IVFileFilter
		/// <summary>
		/// Sorts the data
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		public void Filter(object sender, IVFileFilterEventArgs e) 
		{
			e.Files.Sort(this);
		}
		#endregion

		#region IComparer implementation

		/// <summary>
		/// Compares the two object, assumes they are IVFileData
		/// Calls the compare method that takes an IVFileData instance for each parameter
		/// </summary>
		/// <param name="x">first instance, should be IVFileData</param>
		/// <param name="y">second instance, should be IVFileData</param>
		/// <returns>-1 if x&lt;y, 0 if equal and 1 if x&gt;y</returns>
		public int Compare(object x, object y) 
		{
			// If either item is not an IVFileData, the pair counts as equal, so such items get no
			// defined place in the order.
			if (x is IVFileData && y is IVFileData)
				return Compare((IVFileData)x, (IVFileData)y);
			return 0;
		}

		/// <summary>
		/// Compares two instances of IVFileData
		/// </summary>
		/// <param name="x">first instance</param>
		/// <param name="y">second instance</param>
		/// <returns>-1 if x&lt;y, 0 if equal and 1 if x&gt;y</returns>
		public int Compare(IVFileData x, IVFileData y) 
		{
			int returnValue;

			// In ascending order a null file sorts before any file, and two nulls are equal.
			if(x==null && y==null) 
			{
				returnValue = 0;
			}
			else if (x == null) 
			{
				returnValue = -1;
			}
			else if (y == null) 
			{
				returnValue = 1;
			}
			else switch(SortBy) 
				 {
					 case IVFileSortBy.Title:
						 returnValue = x.Title.CompareTo(y.Title);
						 break;

					 case IVFileSortBy.AlbumName:
						 returnValue = x.AlbumName.CompareTo(y.AlbumName);
                         // Files in the same album fall back to title, so the list groups by album
                         // and then by title.
                         if (returnValue == 0)
                             returnValue = x.Title.CompareTo(y.Title);
						 break;

					 case IVFileSortBy.Created:
						 returnValue = x.Created.CompareTo(y.Created);
						 break;

					 case IVFileSortBy.FileName:
						 returnValue = x.FileName.CompareTo(y.FileName);
						 break;

					 case IVFileSortBy.FileSize:
						 returnValue = x.Length.CompareTo(y.Length);
						 break;

					 case IVFileSortBy.FileExtension:
						 returnValue = x.Extension.CompareTo(y.Extension);
						 break;

					 case IVFileSortBy.Width:
						 returnValue = x.Width.CompareTo(y.Width);
						 break;

					 case IVFileSortBy.Height:
						 returnValue = x.Height.CompareTo(y.Height);
						 break;

					 case IVFileSortBy.IsImage:
						 // Boolean comparison puts false before true, so in ascending order
						 // non-images come first.
						 returnValue = x.IsImage.CompareTo(y.IsImage);
						 break;

					 // Any SortBy value not listed sorts by title, the same as the default
					 // constructor.
					 default:
						 returnValue = x.Title.CompareTo(y.Title);
						 break;
				 }
			// Negates the whole result, including the null cases, so in descending order nulls end
			// up last.
			if (SortDirection == IVSortDirection.Descending)
				returnValue = -returnValue;

			return returnValue;
		}
		#endregion IComparer implementation
	}
}
