/*
 * Holds one album's data and lazily loads or caches values derived from it: metadata and
 * conversion formats come from DataFactory, while paths, image counts and physical size are built
 * by walking parent and child albums. The album that DataFactory exposes as RootAlbum also keeps a
 * hashtable of albums by id. AddIndexedAlbum, InsertIndexedAlbum and RemoveIndexedAlbum keep that
 * index, the parent's ChildAlbums list and each child's cached parent link in step. ParentAlbum
 * resolves an id through that root index, so an album's parent must be indexed there before
 * parent-based values such as paths, Level or the recursive image count work.
 */
using System;
using System.Collections;
using System.Web;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class Album
	{
		public const int UploadAlbumIndex = ConstantStore.UploadAlbumID;
		public const int ArchiveAlbumIndex = ConstantStore.ArchiveAlbumID;
		public const int ShoppingAlbumIndex = ConstantStore.ShoppingAlbumID;
		public const int MyFilesAlbumIndex = ConstantStore.PersonalAlbumID;
		public const int FavoriteAlbumIndex = ConstantStore.FavoritesAlbumID;

        /// <summary>
        /// Int32.MinValue means no count has been assigned, so NrOfCategories falls back to the
        /// loaded category list, or to 0 if none is loaded.
        /// </summary>
        private int _nrOfCategories = Int32.MinValue;
		private int _notifyDaysBeforeArchive = -1;
		private int _parentAlbumId = -1;
		private readonly object _conversionFormatsLock = new object();

		public Album(string name, int id)
			: this(name, id, 0, -1)
		{
			
		}

		/// <summary>
		/// Passes -1 for NotifyDaysBeforeArchive and null dates; CreatedDate and ChangedDate then
		/// create empty NullableDateTime objects on first read.
		/// </summary>
		public Album(string name, int id, int nrOfImages, int parentAlbumId)
			: this(name, id, nrOfImages, -1, null, null, null, 0, parentAlbumId, 0, 0)
		{
		}

		public Album(string name, int id, int nrOfImages, int notifyDaysBeforeArchive, string description, NullableDateTime createdDate, NullableDateTime changedDate, byte personal, int parentAlbumId, byte rights, long fileSizeRestriction)
		{
			Name = name;
			Id = id;
			_nrOfImages = nrOfImages;
			_notifyDaysBeforeArchive = notifyDaysBeforeArchive; 
			Description = description;
			_createdDate = createdDate;
			_changedDate = changedDate;
			Personal = personal;
			_parentAlbumId = parentAlbumId;
			Rights = rights;
			FileSizeRestriction = fileSizeRestriction;
		}

		private int _nrOfImages;

		public string Name
		{
			get; set;
		}

		public int Id
		{
			get; set;
		}

		public int NrOfImages
		{
			get { return _nrOfImages; }
			set
			{
				_nrOfImages = value;
				// Assigning any value runs the NrOfImagesRecursive setter, which clears the cached
				// total on this album and on every ancestor, so their next reads recompute.
				NrOfImagesRecursive = -1;
			}
		}

		private int _nrOfImagesRecursive = -1;
		public int NrOfImagesRecursive
		{
			get
			{
				// -1 marks the total as not computed. Example: 3 own images and two children with
				// 2 and 5 images and no grandchildren gives 3 + 2 + 5 = 10.
				if (_nrOfImagesRecursive == -1)
				{
					_nrOfImagesRecursive = NrOfImages;
					foreach(Album a in ChildAlbums)
					{
						_nrOfImagesRecursive += a.NrOfImagesRecursive;
					}
				}
				return _nrOfImagesRecursive;
			}
			set
			{
				// The assigned value is ignored; any assignment only clears the cache up the
				// parent chain.
				_nrOfImagesRecursive = -1;
				if(ParentAlbum != null)
				{
					ParentAlbum.NrOfImagesRecursive = -1;
				}
			}

		}

		private string _translatedName;

		public string TranslatedName
		{
			get
			{
				if (_translatedName == null)
				{
					// When the lookup returns null, Name is returned and the lookup is retried on
					// the next read, because nothing is cached.
					_translatedName = TranslateClass.GetTranslatedAlbumName(Id);
				}
				if (_translatedName == null)
				{
					return Name;
				}
				return _translatedName;
			}
			set { _translatedName = value; }
		}

		private CategoryList _categories;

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

		public int NrOfCategories
		{
			get
			{
				
				// An assigned count wins; otherwise the size of a category list already created
				// through Categories; otherwise 0.
				if (_nrOfCategories == Int32.MinValue && _categories != null)
				{
					return _categories.Count;
				}
				if(_nrOfCategories == Int32.MinValue)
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

	    public int NotifyDaysBeforeArchive
	    {
	        get { return _notifyDaysBeforeArchive; }
            set
	        {
	            _notifyDaysBeforeArchive = value;
	        }
	    }
		 
		public string Description
		{
			get; set;
		}

		private NullableDateTime _createdDate;

		public NullableDateTime CreatedDate
		{
			get
			{
				if(_createdDate == null)
				{
					_createdDate = new NullableDateTime();
				}
				return _createdDate;
			}
		}

		private NullableDateTime _changedDate;

		public NullableDateTime ChangedDate
		{
			get
			{
				if(_changedDate == null)
				{
					_changedDate = new NullableDateTime();
				}
				return _changedDate;
			}
		}

		private MetaDataList _metaData;

		public MetaDataList MetaData
		{
			get
			{
				if(_metaData == null)
				{
					_metaData = new MetaDataList();
					// Loaded only on the first read; assigning null makes the next read load it
					// again.
					DataFactory.Instance.GetMetaDataForAlbum(Id, _metaData);
				}
				return _metaData;
			}
			set
			{
				_metaData = value;
			}
		}

		public byte Personal
		{
			get; set;
		}

		private AlbumList _childAlbums;

		public AlbumList ChildAlbums
		{
			get
			{
				if(_childAlbums == null)
				{
					_childAlbums = new AlbumList();
				}
				return _childAlbums;
			}
			set { _childAlbums = value; }
		}

		public int ParentAlbumId
		{
			get { return _parentAlbumId; }
			set
			{
                if (_parentAlbumId != value)
                {
                    // Dropping the cached parent makes the next ParentAlbum read resolve the new
                    // id.
                    _parentAlbum = null;
                    _parentAlbumId = value;
                }
			}
		}

	    private Album _parentAlbum;

	    public Album ParentAlbum
		{
			get
			{
			    // Ids of 0 or less return null unless AddIndexedAlbum or InsertIndexedAlbum set
			    // the link directly.
			    if (_parentAlbum == null && ParentAlbumId > 0)
			    {
			        _parentAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(ParentAlbumId);
			    }
				return _parentAlbum;
			}
		}

		private string _path;

		public string AlbumPath
		{
			get
			{
				// Excludes the root album. Example: Root > A > B gives "/A/B" for B, while
				// CompleteAlbumPath gives "/Root/A/B". The result is cached on first read and is
				// not reset when Name or ParentAlbumId changes.
				if(_path == null)
				{
					_path = "/" + Name;
					if (ParentAlbum != null && ParentAlbum.ParentAlbum != null)
					{
						_path = ParentAlbum.AlbumPath + _path;
					}
				}
				return _path;
			}
		}

		private string _completeAlbumPath;

		public string CompleteAlbumPath
		{
			get
			{
				if (_completeAlbumPath == null)
				{
					_completeAlbumPath = "/" + Name;
					if (ParentAlbum != null)
					{
						_completeAlbumPath = ParentAlbum.CompleteAlbumPath + _completeAlbumPath;
					}
				}
				return _completeAlbumPath;
			}
		}

		private string _translatedPath;

		public string AlbumTranslatedPath
		{
			get
			{
				if (_translatedPath == null)
				{
					_translatedPath = "/" + TranslatedName;
					if (ParentAlbum != null && ParentAlbum.ParentAlbum != null)
					{
						_translatedPath = ParentAlbum.AlbumTranslatedPath + _translatedPath;
					}
				}
				return _translatedPath;
			}
		}

		private string _completeAlbumTranslatedPath;

		public string CompleteAlbumTranslatedPath
		{
			get
			{
				if (_completeAlbumTranslatedPath == null)
				{
					_completeAlbumTranslatedPath = "/" + TranslatedName;
					if (ParentAlbum != null)
					{
						_completeAlbumTranslatedPath = ParentAlbum.CompleteAlbumTranslatedPath + _completeAlbumTranslatedPath;
					}
				}
				return _completeAlbumTranslatedPath;
			}
		}

		public byte Rights
		{
			get; set;
		}

		private volatile ConversionFormatList _conversionFormats;

		public ConversionFormatList ConversionFormats
		{
			get
			{
				// Double-checked locking: the list is filled in a local variable and published to
				// the volatile field only after loading, so other threads see either null or a
				// complete list.
				if(_conversionFormats == null)
				{
					lock (_conversionFormatsLock)
					{
						if (_conversionFormats == null)
						{
							var list = new ConversionFormatList();
							DataFactory.Instance.GetConversionFormats(list, Id);
							_conversionFormats = list; 
						}
					}
				}
				return _conversionFormats;
			}
			set
			{
				// Setting null forces a reload on the next read; ClearCachedConversionFormats
				// relies on this.
				lock (_conversionFormatsLock)
				{
					_conversionFormats = value;
				}
			}
		}

		public int Level
		{
			get
			{
				if(ParentAlbum == null)
				{
					return 0;
				}
				// The root album is level 0 and its direct children are level 1; each read walks
				// the whole parent chain.
				return ParentAlbum.Level + 1;
			}
		}

		private long? _totalPhysicalSize;

		public long TotalPhysicalSize
		{
			get
			{
				if(!_totalPhysicalSize.HasValue)
				{
					// Adds each image's file size, the sizes of its history versions and each
					// child album's total, recursively. The result is cached until
					// ClearCachedTotalPhysicalSize, which clears only this album and not its
					// ancestors.
					long total = 0;
					var images = AlbumImages;
					foreach(DataObject d in images)
					{
						total += d.PhysicalFileSize;
						if(d.History.Count > 0)
						{
							foreach(DataObjectHistory historyObject in d.History)
							{
								total += historyObject.PhysicalFileSize;
							}
						}
					}

					foreach(Album child in ChildAlbums)
					{
						total += child.TotalPhysicalSize;
					}
					_totalPhysicalSize = total;
				}
				return _totalPhysicalSize.Value;
			}
			set
			{
				_totalPhysicalSize = value;
			}
		}

		public bool HasRightsBelow
		{
			get; set;
		}

		private DataObjectList AlbumImages
		{
			get
			{
				// Queried from DataFactory on every access, without caching.
				return DataFactory.Instance.GetImages(Id, ArchiveSearchOptions.Both, 0, false,false, DataFactory.Instance.SystemUser, false);
			}
		}

		public long FileSizeRestriction
		{
			get; set;
		}

        public int Left { get; set; }

        public int Right { get; set; }

		private bool _haveChildren;

		public bool HaveChildren
		{
			// True if the flag was set, or if child albums are already loaded.
			get { return _haveChildren || ChildAlbums.Count > 0; }
			set
			{
				_haveChildren = value;
			}
		}

		public string Username
		{
			get;set;
		}

		public bool HasRight(EffectiveAlbumRights rights)
		{
			// Bitwise test that passes if any bit is shared. Example: Rights 5 (binary 101) and a
			// requested value of 4 (100) gives true.
			if ((Rights & (byte)rights) > 0)
				return true;

			return false;
		}

		#region Index
		public Album GetIndexedAlbum(int albumId)
		{
			if(albumId == Id)
			{
				return this;
			}
			// Albums that never had children indexed have no index, so only their own id resolves.
			if(_index == null)
			{
				return null;
			}
			return Index[albumId] as Album;
		}

		public bool AddIndexedAlbum(Album a)
		{
			// The parent must be this album or already indexed; otherwise nothing changes and
			// false is returned. Hashtable.Add throws ArgumentException if the id is already
			// indexed.
			Album parent = GetIndexedAlbum(a.ParentAlbumId);
			if(parent != null)
			{
				parent.ChildAlbums.Add(a);
				a._parentAlbum = parent;

				Index.Add(a.Id, a);
				return true;
			}
			return false;
		}

		public bool InsertIndexedAlbum(int index, Album a)
		{
			Album parent = GetIndexedAlbum(a.ParentAlbumId);
			if (parent != null)
			{
				// index is a position within the parent's ChildAlbums list, not within the
				// hashtable.
				parent.ChildAlbums.Insert(index, a);
				a._parentAlbum = parent;

				Index.Add(a.Id, a);
				return true;
			}
			return false;
		}

		public bool RemoveIndexedAlbum(int albumId)
		{
			// The album that holds the index cannot remove itself.
			if(albumId == Id)
			{
				return false;
			}

			Album toRemove = GetIndexedAlbum(albumId);

			if(toRemove == null)
			{
				return false;
			}


			Index.Remove(albumId);
			// Returns the result of removing the album from its parent's child list.
			return toRemove.ParentAlbum.ChildAlbums.RemoveById(albumId, false);
		}

		private Hashtable _index;

		private Hashtable Index
		{
			get
			{
				if(_index == null)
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
				// Returns null rather than an empty collection when no album has been indexed.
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
		#endregion

        public void ClearCachedConversionFormats()
        {
            // Clears this album's formats and those of every descendant, so each one reloads on
            // its next read.
            ConversionFormats = null;
            foreach(Album a in ChildAlbums)
            {
                a.ClearCachedConversionFormats();
            }
        }

		public void ClearCachedTotalPhysicalSize()
		{
			_totalPhysicalSize = null;
		}
	}
}
