using System;
using System.Collections;

using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// This class represents an image album. Each user has a set of albums wherein he/she
	/// can put images to be edited through the user interface.
	/// </summary>
	public class Album
	{
		// Below are private data fields
		private string _name = null;
		private int _id = 0;
		private int _nrOfImages = 0;
		/// <summary>
		/// -1 means "not computed yet". The getter fills it on first read, and any assignment to
		/// NrOfImagesRecursive resets it.
		/// </summary>
		private int _nrOfImagesRecursive = -1;
		private string _translatedName = null;
		private CategoryList _categories = null;
		/// <summary>
		/// int.MinValue means "never set". While unset, NrOfCategories falls back to the count of a
		/// loaded category list, or 0.
		/// </summary>
		private int _nrOfCategories = int.MinValue;
		private int _notifyDaysBeforeArchive = -1;
		private string _description = null;
		private NullableDateTime _createdDate = null;
		private NullableDateTime _changedDate = null;
		private MetaDataList _metaData = null;
		private byte _personal = 0;
		private AlbumList _childAlbums = null;
		private int _parentAlbumId = -1;
		private Album _parentAlbum = null;
		private string _path = null;
		private string _translatedPath = null;
		private byte _rights = 0;
		private long _fileSizeRestriction = 0;
		private ConversionFormatList _conversionFormats = null;

		/// <summary>
		/// The name of the album.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		/// <summary>
		/// The id with which the album is identified in the database.
		/// </summary>
		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		/// <summary>
		/// The number of images in the album.
		/// </summary>
		public int NrOfImages
		{
			get
			{
				return _nrOfImages;
			}
			set
			{
				_nrOfImages = value;
				// Assigning any value runs the NrOfImagesRecursive setter, which discards the
				// cached total here and in every ancestor.
				NrOfImagesRecursive = -1;
			}
		}
		/// <summary>
		/// The number of images in the album and all sub albums
		/// </summary>
		public int NrOfImagesRecursive
		{
			get
			{
				// The total is this album's own count plus the recursive totals of all children.
				// For example, 3 own images with children holding 2 and 5 gives 10.
				if (_nrOfImagesRecursive == -1)
				{
					_nrOfImagesRecursive = NrOfImages;
					foreach (Album a in ChildAlbums)
					{
						_nrOfImagesRecursive += a.NrOfImagesRecursive;
					}
				}
				return _nrOfImagesRecursive;
			}
			set
			{
				// The assigned value is ignored; any assignment only invalidates. The reset walks
				// up through ParentAlbum, so each ancestor recomputes on its next read.
				_nrOfImagesRecursive = -1; // runs own code again for this album and parent albums
				if (ParentAlbum != null)
				{
					ParentAlbum.NrOfImagesRecursive = -1; // runs own code again for parent albums
				}
			}
		}

		/// <summary>
		/// The translated name of the album
		/// </summary>
		public string TranslatedName
		{
			get
			{
				if (_translatedName == null)
				{
					// A null lookup result is not cached, so the lookup is retried on every read
					// while Name is returned.
					_translatedName = TranslateClass.GetTranslatedAlbumName(Id);
				}
				if (_translatedName == null)
				{
					return Name;
				}
				return _translatedName;
			}
			set
			{
				_translatedName = value;
			}
		}
		/// <summary>
		/// The image categories that are valid for images in this album.
		/// </summary>
		public CategoryList Categories
		{
			get
			{
				if (_categories == null)
				{
					_categories = new CategoryList();
				}
				return _categories;
			}
		}

		/// <summary>
		/// Number of categories to be able to create readonly albums
		/// </summary>
		public int NrOfCategories
		{
			get
			{
				// An explicit value wins. Reading never creates the category list, so an album
				// whose categories were never loaded reports 0.
				if (_nrOfCategories == int.MinValue && _categories != null)
				{
					return _categories.Count;
				}
				if (_nrOfCategories == int.MinValue)
				{
					return 0;
				}
				return _nrOfCategories;
			}
			set
			{
				_nrOfCategories = value;
			}
		}
		/// <summary>
		/// The number of days images will live in this album until it is considered to be 
		/// archived.
		/// </summary>
		public int NotifyDaysBeforeArchive
		{
			get
			{
				return _notifyDaysBeforeArchive;
			}
			set
			{
				_notifyDaysBeforeArchive = value;
			}
		}
		/// <summary>
		/// The description of the album.
		/// </summary>
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}
		/// <summary>
		/// The date this album was created in the database.
		/// </summary>
		public NullableDateTime CreatedDate
		{
			get
			{
				if (_createdDate == null)
				{
					_createdDate = new NullableDateTime();
				}
				return _createdDate;
			}
		}
		/// <summary>
		/// The date this album was last edited in the database.
		/// </summary>
		public NullableDateTime ChangedDate
		{
			get
			{
				if (_changedDate == null)
				{
					_changedDate = new NullableDateTime();
				}
				return _changedDate;
			}
		}
		/// <summary>
		/// The subjective meta data stored for the album.
		/// </summary>
		public MetaDataList MetaData
		{
			get
			{
				if (_metaData == null)
				{
					_metaData = new MetaDataList();
					// Loaded from the database on first read. Assigning null forces a reload on
					// the next read.
					DataFactory.Instance.GetMetaDataForAlbum(Id, _metaData);
				}
				return _metaData;
			}
			set
			{
				_metaData = value;
			}
		}
		/// <summary>
		/// The personal attribute is set if the album is personal (i.e. will only be 
		/// available for a specific user).
		/// </summary>
		public byte Personal
		{
			get
			{
				return _personal;
			}
			set
			{
				_personal = value;
			}
		}
		/// <summary>
		/// The child albums of this album
		/// </summary>
		public AlbumList ChildAlbums
		{
			get
			{
				if (_childAlbums == null)
				{
					_childAlbums = new AlbumList();
				}
				return _childAlbums;
			}
			set
			{
				_childAlbums = value;
			}
		}
		/// <summary>
		/// The Id of the parent album.
		/// </summary>
		public int ParentAlbumId
		{
			get
			{
				return _parentAlbumId;
			}
			set
			{
				// The cached parent is dropped only when the id actually changes, so the next
				// ParentAlbum read resolves it again.
				if (_parentAlbumId != value)
				{
					_parentAlbum = null;
					_parentAlbumId = value;
				}
			}
		}
		/// <summary>
		/// The parent album of this album.
		/// </summary>
		public Album ParentAlbum
		{
			get
			{
				// Ids of 0 or below mean "no parent". The parent is resolved through the root
				// album's index, so it is null until that index holds the id.
				if (_parentAlbum == null && ParentAlbumId > 0)
				{
					_parentAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(ParentAlbumId);
				}
				return _parentAlbum;
			}
		}
		/// <summary>
		/// The path to this album in the album hierarchy.
		/// </summary>
		public string AlbumPath
		{
			get
			{
				if (_path == null)
				{
					_path = "/" + Name;
					// The root is left out of the path. For root > A > B, A gets "/A" and B gets
					// "/A/B". The value is cached and not recomputed when Name or the parent
					// changes.
					if (ParentAlbum != null && ParentAlbum.ParentAlbum != null) // We don't want to include "root" in the path
					{
						_path = ParentAlbum.AlbumPath + _path;
					}
				}
				return _path;
			}
		}
		/// <summary>
		/// The path to this album in the album hierarchy,
		/// but using the translated names for all albums.
		/// </summary>
		public string AlbumTranslatedPath
		{
			get
			{
				if (_translatedPath == null)
				{
					_translatedPath = "/" + TranslatedName;
					if (ParentAlbum != null && ParentAlbum.ParentAlbum != null) // We don't want to include "root" in the path
					{
						_translatedPath = ParentAlbum.AlbumTranslatedPath + _translatedPath;
					}
				}
				return _translatedPath;
			}
		}
		/// <summary>
		/// User or group rights this user has to add, remove and/or edit images and conversions
		/// </summary>
		public byte Rights
		{
			get
			{
				return _rights;
			}
			set
			{
				_rights = value;
			}
		}
		/// <summary>
		/// Conversion formats available for this album
		/// </summary>
		public ConversionFormatList ConversionFormats
		{
			get
			{
				if (_conversionFormats == null)
				{
					_conversionFormats = new ConversionFormatList();
					// Loaded on first read. ClearCachedConversionFormats sets this to null so the
					// next read reloads it.
					DataFactory.Instance.GetConversionFormats( _conversionFormats, this.Id );
				}
				return _conversionFormats;
			}
			set
			{
				_conversionFormats = value;
			}
		}
		public int Level
		{
			get
			{
				if (ParentAlbum == null)
				{
					return 0;
				}
				// An album with no resolvable parent is level 0, and each parent step adds 1.
				return ParentAlbum.Level + 1;
			}
		}

		public long TotalPhysicalSize
		{
			get
			{
				long totalSize = 0;
				// Not cached: every read queries the images again and recurses into all child
				// albums. Sizes of history entries are added to each image's own size.
				DataObjectList allImages = AlbumImages;
				foreach (DataObject i in allImages)
				{
					totalSize += i.PhysicalFileSize;
                    
					if ( i.History.Count > 0 )
					{
						foreach ( DataObjectHistory h in i.History )
						{
							totalSize += h.PhysicalFileSize;
						}
					}
				}
				foreach (Album a in ChildAlbums)
				{
					totalSize += a.TotalPhysicalSize;
				}
				return totalSize;
			}
		}
		private DataObjectList AlbumImages
		{
			get
			{
				// Queried as the system user and across both archived and non-archived images, so
				// the total does not depend on the caller.
				return DataFactory.Instance.GetImages( this.Id, ArchiveSearchOptions.Both, 0, false, false, Identity.SystemUser, true );
			}
		}

		public long FileSizeRestriction
		{
			get
			{
				return _fileSizeRestriction;
			}
			set
			{
				_fileSizeRestriction = value;
			}
		}

		/// <summary>
		/// Indexed constructor of this class.
		/// </summary>
		/// <param name="a">is the album to wrap indexing with</param>
		/// <param name="deep">if true the child albums list will be created, otherwise its initialized to null.</param>
		public Album(Album a, bool deep, Album parentAlbum)
		{
			// The source is copied through its getters, so lazy values on a (translated name,
			// metadata, conversion formats, paths) are loaded there first. The category and child
			// lists are assigned, not cloned. _nrOfCategories, the index and Left/Right are not
			// copied.
			Id = a.Id;
			Name = a.Name;
			_nrOfImages = a.NrOfImages;
			_nrOfImagesRecursive = a.NrOfImagesRecursive;
			_translatedName = a.TranslatedName;
			_categories = a.Categories;
			_notifyDaysBeforeArchive = a.NotifyDaysBeforeArchive;
			_description = a.Description;
			_createdDate = a.CreatedDate;
			_changedDate = a.ChangedDate;
			_metaData = a.MetaData;
			_personal = a.Personal;
			if (deep)
			{
				// When deep is false, _childAlbums stays null and ChildAlbums hands out a new
				// empty list. The recursive image count copied above still includes a's children.
				_childAlbums = a.ChildAlbums;
			}
			_parentAlbumId = a.ParentAlbumId;
			_parentAlbum = parentAlbum;
			_path = a.AlbumPath;
			_translatedPath = a.AlbumTranslatedPath;
			_rights = a.Rights;
			_fileSizeRestriction = a.FileSizeRestriction;
			_conversionFormats = a.ConversionFormats;
		}
		/// <summary>
		/// Constructor of this class.
		/// </summary>
		public Album(string name, int id)
			: this(name, id, 0, -1)
		{
		}
		/// <summary>
		/// -1 for parentAlbumId means no parent, and -1 for notifyDaysBeforeArchive means "not
		/// set".
		/// </summary>
		public Album(string name, int id, int nrOfImages, int parentAlbumId)
			: this(name, id, nrOfImages, -1, null, null, null, 0, parentAlbumId, 0, 0)
		{
		}
		public Album(string name, int id, int nrOfImages, int notifyDaysBeforeArchive, string description, NullableDateTime createdDate, NullableDateTime changedDate, byte personal, int parentAlbumId, byte rights, long fileSizeRestriction)
		{
			_name = name;
			_id = id;
			_nrOfImages = nrOfImages;
			_notifyDaysBeforeArchive = notifyDaysBeforeArchive;
			_description = description;
			_createdDate = createdDate;
			_changedDate = changedDate;
			_personal = personal;
			_parentAlbumId = parentAlbumId;
			_rights = rights;
			_fileSizeRestriction = fileSizeRestriction;
		}

		/// <summary>
		/// Checks if the set of effective rights has this right
		/// </summary>
		/// <param name="rights">The rights to check, several can be ored together</param>
		/// <returns></returns>
		public bool HasRight(EffectiveAlbumRights rights)
		{
			// True when any requested bit is present, not all of them. Rights 0x05 checked against
			// 0x06 gives true.
			int t = Rights & (byte) rights;
			return t > 0;
		}

		/// <summary>
		/// Returns the album in this instance or child albums with albumId Id.
		/// This method is indexed since it accesses a hashtable in the root album.
		/// </summary>
		/// <param name="albumId"></param>
		/// <returns></returns>
		public Album GetIndexedAlbum(int albumId)
		{
			// The album's own id is matched without the index. Other ids resolve only on an album
			// whose index has been created, which happens on the first add or insert.
			if (albumId == Id)
			{
				return this;
			}
			if (_index == null)
			{
				return null;
			}
			else
			{
				return Index[albumId] as Album;
			}
		}

		/// <summary>
		/// Adds an album to this instance. The child album must be an indexed album since it it indexed and added to the
		/// parents child album list.
		/// </summary>
		/// <param name="a"></param>
		/// <returns>true if successful.</returns>
		public bool AddIndexedAlbum(Album a)
		{
			// The parent must be this album or already indexed, so parents have to be added before
			// their children. Hashtable.Add throws ArgumentException for an id that is already
			// indexed.
			Album parent = GetIndexedAlbum(a.ParentAlbumId);
			if (parent != null)
			{
				parent.ChildAlbums.Add(a);
				a._parentAlbum = parent;
				Index.Add(a.Id, a);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Inserts an album in a specific position to this instance. The child album must be an indexed album since it it indexed and added to the
		/// parents child album list.
		/// </summary>
		/// <param name="a"></param>
		/// <returns>true if successful.</returns>
		public bool InsertIndexedAlbum(int index, Album a)
		{
			// The index is the position in the parent's child list, not in the hashtable.
			Album parent = GetIndexedAlbum(a.ParentAlbumId);
			if (parent != null)
			{
				parent.ChildAlbums.Insert(index, a);
				a._parentAlbum = parent;
				Index.Add(a.Id, a);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the album with albumId from the index and from the child album list.
		/// This may be a time consuming operation...
		/// Cannot remove the current instance.
		/// </summary>
		/// <param name="albumId"></param>
		/// <returns></returns>
		public bool RemoveIndexedAlbum(int albumId)
		{
			// The album the index lives on cannot remove itself.
			if (albumId == Id)
			{
				return false;
			}
			Album a = GetIndexedAlbum(albumId);
			if (a == null)
			{
				return false;
			}
			Index.Remove(albumId);
			// Only the direct parent's child list is searched, using the parent set when the album
			// was indexed.
			return a.ParentAlbum.ChildAlbums.RemoveById(albumId, false);
		}

		/// <summary>
		/// Created on first use. The public accessors below return null, not an empty collection,
		/// while no album has been indexed.
		/// </summary>
		private Hashtable Index
		{
			get
			{
				if (_index == null)
				{
					_index = new Hashtable();
				}
				return _index;
			}
		}
		public ICollection IndexedAlbumIds
		{
			get
			{
				if (_index == null)
				{
					return null;
				}
				return _index.Keys;
			}
		}
		public IDictionaryEnumerator GetIndexEnumerator()
		{
			if (_index == null)
			{
				return null;
			}
			return _index.GetEnumerator();
		}

		private Hashtable _index = null;
		/// <summary>
		/// Left and Right bound the album's span in the hierarchy. An album with no children has
		/// Right = Left + 1, for example 4 and 5.
		/// </summary>
		public int Left
		{
			get { return _left; }
			set { _left = value; }
		}
		public int Right
		{
			get { return _right; }
			set { _right = value; }
		}
		private int _left;
		private int _right;
		public bool HaveChildren
		{
			get
			{
				return !(Left + 1 == Right);
			}
		}

		/// <summary>
		/// Clears the conversion formats so that the list is reloaded from database next time, for this album and all children
		/// </summary>
		public void ClearCachedConversionFormats()
		{
			// Setting null makes the next ConversionFormats read reload from the database. The
			// clear applies to every descendant.
			ConversionFormats = null;
			foreach (Album a in ChildAlbums)
			{
				a.ClearCachedConversionFormats();
			}
		}
	}
}
