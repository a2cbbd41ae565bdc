/*
 * Keeps typed, ordered DataObject items on top of CollectionBase, with lookups by position and by
 * Id, and sorts in place using the three comparer classes defined below. The lookup by Id
 * remembers where it last found a match and starts the next search there. Repeated lookups that
 * move forward through the list therefore find their item quickly. The hooks throw
 * ArgumentException for any value that is not a DataObject.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	public class DataObjectList : CollectionBase
	{
		public DataObject this[int i]
		{
			get { return (DataObject) List[i]; }
			set { List[i] = value; }
		}

		public DataObjectList()
		{
		}

		public int Add(DataObject dataObject)
		{
			return List.Add(dataObject);
		}

		public void Remove(DataObject dataObject)
		{
			List.Remove(dataObject);
		}

		public int GetIndex(DataObject dataObject)
		{
			for(int i=0;i<Count;i++)
				if(this[i] == dataObject)
					return i;

			return -1;
		}

		public void Insert(int index, DataObject dataObject)
		{
			List.Insert(index, dataObject);
		}

		/// <summary>
		/// Index of the last successful GetIndexById hit; it is shared state across lookups and is
		/// reset when the list has shrunk below it.
		/// </summary>
		private int oldSearchStart = 0;
		/// <summary>
		/// Starts at the previous hit and wraps around once. Example: with 5 items and a last hit
		/// at 3, an item at index 1 is found after checking 3, 4, 0 and 1, and the start moves to
		/// 1. If no item matches after a full cycle, -1 is returned and the start is left
		/// unchanged.
		/// </summary>
		public int GetIndexById(int id)
		{
			int c = this.Count;
			if(c>0)
			{
				if(oldSearchStart > c-1)
					oldSearchStart = 0;

				int i = oldSearchStart;

				do
				{
					if(this[i].Id == id)
					{
						oldSearchStart = i;
						return i;
					}
					else
					{
						i++;
						if(i>=c)
							i=0;
					}
				} 
				while (i!=oldSearchStart);
			}
			return -1;
		}
		public DataObject GetDataObjectById(int id)
		{
			int i = GetIndexById(id);
			// GetIndexById returns -1 on a miss, which this range check turns into null.
			if( i >= 0 && i < Count )
				return this[i];
			else
				return null;
		}

		/////////////////////////////////////
		/// Sorting
		/////////////////////////////////////

		public void SortByTranslatedAlbumName()
		{
			DataObjectTranslatedAlbumNameComparer comparer = new DataObjectTranslatedAlbumNameComparer();
			// Sorting InnerList reorders the items directly without calling the validation hooks,
			// which is fine because no new values enter the list. ArrayList.Sort is not stable, so
			// items that compare equal may change their relative order.
			InnerList.Sort(comparer);
		}

		public void SortByWidth()
		{
			DataObjectDimensionComparer comparer = new DataObjectDimensionComparer(DataObjectDimensionComparer.CompareFieldFlags.Width);
			InnerList.Sort(comparer);
		}

		public void SortByHeight()
		{
			DataObjectDimensionComparer comparer = new DataObjectDimensionComparer(DataObjectDimensionComparer.CompareFieldFlags.Height);
			InnerList.Sort(comparer);
		}

		public void SortByFormat()
		{
			DataObjectDataComparer comparer = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.Format);
			InnerList.Sort(comparer);
		}

		public void SortByTitle()
		{
			DataObjectDataComparer comparer = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.Title);
			InnerList.Sort(comparer);
		}

		public void SortByDateAdded()
		{
			DataObjectDataComparer comparer = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.DateAdded);
			InnerList.Sort(comparer);
		}

		public void SortByUsername()
		{
			DataObjectDataComparer comparer = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.Username);
			InnerList.Sort(comparer);
		}

		/// <summary>
		/// Reverses the current order, for example to turn an ascending sort into a descending one.
		/// </summary>
		public void Reverse()
		{
			InnerList.Reverse();
		}

		protected override void OnInsert(int index, Object value)
		{
			if(!(value is DataObject))
				throw new ArgumentException("value must be of type DataObject.", "value");
		}

		protected override void OnRemove(int index, Object value)
		{
			if(!(value is DataObject))
				throw new ArgumentException("value must be of type DataObject.", "value");
		}

		protected override void OnSet(int index, Object oldValue, Object newValue)
		{
			if(!(newValue is DataObject))
				throw new ArgumentException("newValue must be of type DataObject.", "newValue");
		}

		protected override void OnValidate(Object value)
		{
			if(!(value is DataObject))
				throw new ArgumentException("value must be of type DataObject.");
		}
	}

	/// <summary>
	/// Orders items by translated album name, breaking ties by title or by file name. Items whose
	/// album name is null go first, ordered by album id and then by Id.
	/// </summary>
	public class DataObjectTranslatedAlbumNameComparer : IComparer
	{
		public DataObjectTranslatedAlbumNameComparer()
		{
		}

		public int Compare(object a, object b)
		{
			if(a is DataObject && b is DataObject)
			{
				return Compare((DataObject) a, (DataObject) b);
			}
			else
			{
				// When either value is not a DataObject, the values are ordered by their ToString
				// text.
				return a.ToString().CompareTo(b.ToString());
			}
		}

		public int Compare(DataObject a, DataObject b)
		{
			if(a.TranslatedAlbumName!=null && b.TranslatedAlbumName!=null)
			{
				int compare = a.TranslatedAlbumName.CompareTo(b.TranslatedAlbumName);
				if(compare == 0)
				{
					// Example: two items in the same album with titles "B" and "A" put "A" first;
					// if either title is null, the original file names decide.
					if(a.MetaDataDefaultValue != null && b.MetaDataDefaultValue != null)
						compare = a.MetaDataDefaultValue.CompareTo(b.MetaDataDefaultValue);
					else
						compare = a.OriginalFilename.CompareTo(b.OriginalFilename);
				}		
				return compare;
			}
			else
			{
				if(a.TranslatedAlbumName==null && b.TranslatedAlbumName==null)
				{
					int compare = a.AlbumId.CompareTo(b.AlbumId);
					if(compare==0)
						compare = a.Id.CompareTo(b.Id);
					return compare;
				}
				else if(a.TranslatedAlbumName==null) return -1;
				else return 1;
			}
		}
	}

	/// <summary>
	/// Orders items by pixel width or height, depending on the flag passed to the constructor.
	/// </summary>
	public class DataObjectDimensionComparer : IComparer
	{
		public enum CompareFieldFlags
		{
			Width = 0x01,
			Height = 0x02
		}

		private CompareFieldFlags compare;

		public DataObjectDimensionComparer(CompareFieldFlags compare)
		{
			this.compare = compare;
		}

		public int Compare(object a, object b)
		{
			if(a is DataObject && b is DataObject)
			{
				return Compare((DataObject) a, (DataObject) b);
			}
			else if(a!=null && b!=null)
			{
				// If either value is null, the object overload returns 0, because null is not a
				// DataObject.
				return a.ToString().CompareTo(b.ToString());
			}
			else
				return 0;
		}

		private int Compare(DataObject a, DataObject b)
		{
			if(a!=null && b!=null)
			{
				switch(compare)
				{
					case CompareFieldFlags.Height:
						return a.Height.CompareTo(b.Height);
					case CompareFieldFlags.Width:
						return a.Width.CompareTo(b.Width);
				}
			}
			else if(a==null)
			{
				return -1;
			}
			else if(b==null)
			{
				return 1;
			}
			// Also reached when the flag is neither Width nor Height, which makes all items
			// compare equal.
			return 0;
		}
	}

	/// <summary>
	/// Orders items by one field chosen at construction: format, file name, title, date added or
	/// user name.
	/// </summary>
	public class DataObjectDataComparer : IComparer
	{
		public enum CompareFieldFlags
		{
			Format = 0x01,
			Name = 0x02,
			Title = 0x03,
			DateAdded = 0x04,
			Username = 0x05,
		}

		private CompareFieldFlags compare;

		public DataObjectDataComparer(CompareFieldFlags compare)
		{
			this.compare = compare;
		}

		public int Compare(object a, object b)
		{
			if(a is DataObject && b is DataObject)
			{
				return Compare((DataObject) a, (DataObject) b);
			}
			else if(a!=null && b!=null)
			{
				return a.ToString().CompareTo(b.ToString());
			}
			else
				return 0;
		}

		public int Compare(DataObject a, DataObject b)
		{
			if(a!=null && b!=null)
			{
				switch(compare)
				{
					case CompareFieldFlags.Format:
						// Formats are only compared when both items are images; otherwise the
						// original file extensions decide, even when one of the two items is an
						// image.
						if(a.IsImage && b.IsImage)
							return a.Format.CompareTo(b.Format);
						else
							return a.OriginalFileExtension.CompareTo(b.OriginalFileExtension);
					case CompareFieldFlags.Name:
						return a.OriginalFilename.CompareTo(b.OriginalFilename);
					case CompareFieldFlags.Title:
						return a.MetaDataDefaultValue.CompareTo(b.MetaDataDefaultValue);
					case CompareFieldFlags.DateAdded:
						return a.DateAdded.CompareTo(b.DateAdded);
					case CompareFieldFlags.Username:
						// string.Compare orders a null user name before any non-null one, so items
						// with unresolved users sort first.
						return string.Compare(a.UserName, b.UserName);
				}
			}
			else if(a==null)
			{
				return -1;
			}
			else if(b==null)
			{
				return 1;
			}
			return 0;
		}
	}
}
