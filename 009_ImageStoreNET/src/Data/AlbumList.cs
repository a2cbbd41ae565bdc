using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// A typed list of albums.
	/// </summary>
	public class AlbumList : CollectionBase
	{
		/// <summary>
		/// A specific album in the album list.
		/// </summary>
		public Album this[int i]
		{
			get
			{
				return (Album) List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		/// <summary>
		/// Default constructor, nothing to talk about...
		/// </summary>
		public AlbumList()
		{
		}
		public AlbumList(Album album)
		{
			Add(album);
		}

		public int Add(Album album)
		{
			return List.Add(album);
		}
		public void Insert (int index, Album album)
		{
			List.Insert (index, album);
		}
		public void AddRange(AlbumList list)
		{
			InnerList.AddRange(list);
		}

		/// <summary>
		/// Returns an album that matches the specified id, or null if album was not found.
		/// Recursive if desired.
		/// </summary>
		/// <param name="id">is the album id to search for.</param>
		/// <param name="recursive">includes child albums if true.</param>
		/// <returns></returns>
		public Album GetAlbumById(int id, bool recursive)
		{
			foreach (Album a in this)
			{
				if (a.Id == id)
				{
					return a;
				}
				if (recursive)
				{
					Album b = a.ChildAlbums.GetAlbumById(id, recursive);
					if (b != null)
					{
						return b;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Sorts the inner list by translated names.
		/// </summary>
		public void SortByTranslatedName()
		{
			AlbumTranslatedNameComparer comparer = new AlbumTranslatedNameComparer();
			InnerList.Sort(comparer);
			// Sort child lists too...
			foreach (Album a in this)
			{
				a.ChildAlbums.SortByTranslatedName();
			}
		}

		/// <summary>
		/// Sorts the inner list by the translated path.
		/// </summary>
		public void SortByTranslatedPath()
		{
			AlbumTranslatedPathComparer comparer = new AlbumTranslatedPathComparer();
			InnerList.Sort(comparer);
			// Sort child lists too...
			foreach (Album a in this)
			{
				a.ChildAlbums.SortByTranslatedPath();
			}
		}

		/// <summary>
		/// Checks if an album is contained in the list.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool Contains(int id, bool recursive)
		{
			return (GetAlbumById(id, recursive) != null);
		}

		public bool RemoveById(int id, bool recursive)
		{
			for (int i = Count-1; i >= 0; i--)
			{
				if (this[i].Id == id)
				{
					RemoveAt(i);
					return true;
				}
				else if (recursive)
				{
					bool removed = this[i].ChildAlbums.RemoveById(id, recursive);
					if (removed)
						return removed;
				}
			}
			return false;
		}

		public AlbumEnumerator GetAlbumEnumerator(bool recursive)
		{
			return new AlbumEnumerator(this, recursive);
		}

		// Type-specific enhancements

		protected override void OnInsert(int index, object value)
		{
			if (! (value is Album))
			{
				throw new ArgumentException("value must be of type Album.", "value");
			}
		}
		protected override void OnRemove(int index, object value)
		{
			if (! (value is Album))
			{
				throw new ArgumentException("value must be of type Album.", "value");
			}
		}
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (! (newValue is Album))
			{
				throw new ArgumentException("newValue must be of type Album.", "newValue");
			}
		}
		protected override void OnValidate(object value)
		{
			if (! (value is Album))
			{
				throw new ArgumentException("value must be of type Album.");
			}
		}
	}

	public class AlbumTranslatedNameComparer : IComparer
	{
		public AlbumTranslatedNameComparer()
		{
		}

		public int Compare(object a, object b)
		{
			if (a is Album && b is Album)
			{
				return Compare((Album) a, (Album) b);
			}
			return a.ToString().CompareTo(b.ToString());
		}
		public int Compare(Album a, Album b)
		{
			if (a.TranslatedName != null && b.TranslatedName != null)
			{
				return a.TranslatedName.CompareTo(b.TranslatedName);
			}
			else if (a.TranslatedName == null && b.TranslatedName == null)
			{
				return a.Id.CompareTo(b.Id);
			}
			else if (a.TranslatedName == null)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}
	}

	public class AlbumTranslatedPathComparer : IComparer
	{
		public AlbumTranslatedPathComparer()
		{
		}

		public int Compare(object a, object b)
		{
			if (a is Album && b is Album)
			{
				return Compare((Album) a, (Album) b);
			}
			return a.ToString().CompareTo(b.ToString());
		}
		public int Compare(Album a, Album b)
		{
			if (a.AlbumTranslatedPath != null && b.AlbumTranslatedPath != null)
			{
				return a.AlbumTranslatedPath.CompareTo(b.AlbumTranslatedPath);
			}
			else if (a.AlbumTranslatedPath == null && b.AlbumTranslatedPath == null)
			{
				return a.Id.CompareTo(b.Id);
			}
			else if (a.AlbumTranslatedPath == null)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}
	}
}
