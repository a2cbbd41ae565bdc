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
			// Goes straight to InnerList, so the OnInsert and OnValidate type checks are not run
			// for these items.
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
			// Depth-first, parent before children. The first match in that order is returned.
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
			// Each child list is sorted separately, so albums are only reordered among their
			// siblings.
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
			// Scans from the end. An item's children are searched before the item in front of it,
			// and only the first match found is removed.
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
			// These hooks reject anything that is not an Album, including null.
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

	/// <summary>
	/// This class is used to enumerate the album hierarchy. All albums in the hierarchy
	/// with subalbums will be included when the MoveNext() method is called on a
	/// AlbumEnumerator created with the recursive flag turned on.
	/// </summary>
	public class AlbumEnumerator : IEnumerator
	{
		private AlbumList RootList = null;
		/// <summary>
		/// AlbumPath holds the ancestors that were descended into. PathPositions holds each one's
		/// position in its own list, and both are indexed by level.
		/// </summary>
		private AlbumList AlbumPath = new AlbumList();
		private ArrayList PathPositions = new ArrayList();
		private bool Recursive = false;
		private int CurrentPos = -1;
		private AlbumList CurrentAlbumList = null;
		private int _level = 0;

		/// <summary>
		/// Creates an AlbumEnumerator from the supplied list of albums.
		/// </summary>
		/// <param name="list">is the list of albums to enumerate.</param>
		/// <param name="recursive">enumerates the album hierarchy if true and not only the supplied list.</param>
		public AlbumEnumerator(AlbumList list, bool recursive)
		{
			RootList = list;
			Recursive = recursive;
		}

		public object Current
		{
			get
			{
				return CurrentAlbum;
			}
		}
		/// <summary>
		/// Get the current album.
		/// </summary>
		public Album CurrentAlbum
		{
			get
			{
				if (CurrentAlbumList != null && CurrentPos >= 0 && CurrentPos < CurrentAlbumList.Count)
				{
					return CurrentAlbumList[CurrentPos];
				}
				return null;
			}
		}

		public int Level
		{
			get
			{
				return _level;
			}
		}

		/// <summary>
		/// Steps the enumerator to the next album. If no more albums, the result is false.
		/// Must be called before requesting the first album.
		/// </summary>
		/// <returns></returns>
		public bool MoveNext()
		{
			// With no current album, enumeration starts at the first root-level album. This is why
			// MoveNext must come before the first read.
			if (CurrentAlbum == null)
			{
				if (RootList != null && RootList.Count > 0)
				{
					CurrentAlbumList = RootList;
					CurrentPos = 0;
					_level = 0;
					return true;
				}
				return false;
			}
			// Pre-order: a parent is returned before its children, and a non-empty child list is
			// entered before moving to a sibling.
			if (Recursive && CurrentAlbum.ChildAlbums != null && CurrentAlbum.ChildAlbums.Count > 0)
			{
				PathPositions.Add(CurrentPos);
				AlbumPath.Add(CurrentAlbum);
				_level++;
				CurrentAlbumList = CurrentAlbum.ChildAlbums;
				CurrentPos = 0;
				return true;
			}
			CurrentPos++;
			// Climbs back up while the current list is exhausted. It resumes just after the saved
			// position of the ancestor whose children were finished.
			while (CurrentPos >= CurrentAlbumList.Count)
			{
				if (Level > 0)
				{
					_level--;
					if (Level == 0)
					{
						CurrentAlbumList = RootList;
					}
					else
					{
						// The list holding this ancestor is its parent's child list, so this
						// relies on ParentAlbum resolving.
						Album a = AlbumPath[Level];
						CurrentAlbumList = a.ParentAlbum.ChildAlbums;
					}
					AlbumPath.RemoveAt(Level);
					CurrentPos = (int) PathPositions[Level];
					PathPositions.RemoveAt(Level);
					CurrentPos++;
				}
				else
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Sets the enumerator to its initial position, which is before
		/// the first album (i.e. MoveNext must be called next).
		/// </summary>
		public void Reset()
		{
			_level = 0;
			CurrentPos = -1;
			CurrentAlbumList = null;
			PathPositions = new ArrayList();
			AlbumPath = new AlbumList();
		}
	}
}
