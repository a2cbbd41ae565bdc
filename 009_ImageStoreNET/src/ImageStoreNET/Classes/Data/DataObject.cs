/*
 * Holds one stored file record on top of DataObjectBase: album, uploader, date, type and flag are
 * fixed by the constructor, while categories, metadata, IPTC values and history are loaded through
 * DataFactory.Instance the first time each is read. Derived values such as the album label, user
 * name, archive dates and alt text are worked out on first access and cached in fields. An
 * instance that has cached them does not see later metadata changes. The archive dates and alt
 * text are read from MetaData, so reading them loads metadata first.
 */
using System;

using Se.AlteTec;
using WebSupergoo.ImageGlue5;

namespace ImageStoreNET.Classes.Data
{
	public class DataObject : DataObjectBase
	{
		int _type_id;
		int _albumId;
		int _userId;
		DateTime _dateAdded;
		int _flag;

		/// <summary>
		/// Null in these fields means not yet resolved; the matching getter fills each on first
		/// read and keeps it.
		/// </summary>
		string _translatedAlbumName = null;
		string _userName = null;
		CategoryList _categories = null;
		MetaDataList _metaData = null;
		MetaDataList _albumMetaData = null;
		IptcValueList _iptcData;
		string _altText = null;
		string _metaDataDefaultValue = null;

		NullableDateTime _archivedBefore = null;
		NullableDateTime _archivedAfter = null;

		private DataObjectHistoryList _history;

		private bool _isTempImage = false;

		public string ShoppingThumbPath = null;

		public int TypeId
		{
			get { return _type_id; }
		}

		public int AlbumId
		{
			get { return _albumId; }
		}

		public Album Album
		{
			get { return DataFactory.Instance.RootAlbum.GetIndexedAlbum(AlbumId); }
		}

		/// <summary>
		/// When no album is indexed for AlbumId, the ids -1, -2 and -3 get fixed translated labels
		/// and any other id gets the literal "Unknown album". The label is cached, so a later
		/// rename is not seen by this instance.
		/// </summary>
		public string TranslatedAlbumName
		{
			get
			{
				if(_translatedAlbumName == null)
				{
					Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(AlbumId);
					if(album == null)
					{
						switch(AlbumId)
						{
							case -1:
								_translatedAlbumName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum", "Uploaded files");
								break;
							case -2:
								_translatedAlbumName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum", "Archived files");
								break;
							case -3:
								_translatedAlbumName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum", "Orders");
								break;
							default: 
								_translatedAlbumName = "Unknown album";
								break;
						}
					}
					else
						_translatedAlbumName = album.TranslatedName;
				}
				return _translatedAlbumName;
			}
		}

		public int UserId
		{
			get { return _userId; }
		}

		/// <summary>
		/// On a failed lookup this assigns null to DataFactory.Instance.Users and repeats the
		/// lookup once. If both lookups fail, the name stays null and the lookup runs again on the
		/// next read.
		/// </summary>
		public string UserName
		{
			get
			{
				if(_userName == null)
				{
					Identity identity = DataFactory.Instance.Users.GetIdentityByIdentityId(UserId);
					if(identity == null)
					{
						DataFactory.Instance.Users = null;
						identity = DataFactory.Instance.Users.GetIdentityByIdentityId(UserId);
					}
					if(identity != null)
					{
						_userName = identity.ID;
					}
				}
				return _userName;
			}
		}

		public DateTime DateAdded
		{
			get { return _dateAdded; }
		}

		public int Flag
		{
			get { return _flag; }
		}

		/// <summary>
		/// Shares _categories with NoneAutoPopulatedCategories. Once that getter has created an
		/// empty list, this one no longer asks the factory to populate it.
		/// </summary>
		public CategoryList Categories
		{
			get
			{
				if(_categories==null)
				{
					DataFactory.Instance.PopulateCategories(this);
				}
				return _categories;
			}
			set
			{
				_categories = value;
			}
		}

		public CategoryList NoneAutoPopulatedCategories
		{
			get
			{
				if(_categories==null)
				{
					_categories = new CategoryList();
				}
				return _categories;
			}
		}

		/// <summary>
		/// Shares _metaData with NoneAutoPopulatedMetaData. The getter returns whatever the field
		/// holds after PopulateMetaData(this, true) has run.
		/// </summary>
		public MetaDataList MetaData
		{
			get
			{
				if(_metaData==null)
				{
					DataFactory.Instance.PopulateMetaData(this, true);
				}
				return _metaData;
			}
			set
			{
				_metaData = value;
			}
		}

		public MetaDataList NoneAutoPopulatedMetaData
		{
			get
			{
				if(_metaData==null)
				{
					_metaData = new MetaDataList();
				}
				return _metaData;
			}
		}

		/// <summary>
		/// Reads MetaData first, which loads the regular list if needed, then takes what MetaData
		/// holds after PopulateMetaData(this, false) as the album list. Finally it puts the saved
		/// list back, so the regular MetaData of this object is not left replaced by the album
		/// list.
		/// </summary>
		public MetaDataList AlbumMetaData
		{
			get
			{
				if(_albumMetaData==null)
				{
					// Store and cache current MetaData
					MetaDataList oldMetaData = MetaData;

					// Fetch only Albummetadata
					DataFactory.Instance.PopulateMetaData(this, false);
					_albumMetaData = MetaData;

					// Restore old metadata
					MetaData = oldMetaData;
				}
				return _albumMetaData;
			}
		}

		public string MetaDataDefaultValue
		{
			get
			{
				// The comparers sort titles by this value, so items without a default value sort
				// by file name.
				if(_metaDataDefaultValue==null)
					return OriginalFilename;
				return _metaDataDefaultValue;
			}
		}
		
		/// <summary>
		/// If several metadata entries have the ArchivedBefore type, the last one wins. An item
		/// without such an entry caches an empty NullableDateTime.
		/// </summary>
		public NullableDateTime ArchivedBefore
		{
			get
			{
				if(_archivedBefore==null)
				{
					_archivedBefore = new NullableDateTime();

					// Find isArchived-date
					foreach(MetaData metaData in MetaData)
					{
						if(metaData.MetaDataType.MetaDataTypeEnum == MetaDataTypes.ArchivedBefore)
						{
							_archivedBefore = metaData.DateValue;
						}
					}
				}
				return _archivedBefore;
			}
		}

		public NullableDateTime ArchivedAfter
		{
			get
			{
				if(_archivedAfter==null)
				{
					_archivedAfter = new NullableDateTime();

					// Find isArchived-date
					foreach(MetaData metaData in MetaData)
					{
						if(metaData.MetaDataType.MetaDataTypeEnum == MetaDataTypes.ArchivedAfter)
						{
							_archivedAfter = metaData.DateValue;
						}
					}
				}
				return _archivedAfter;
			}
		}

		/// <summary>
		/// Example at noon: an after-date of yesterday makes the item archived, and so does a
		/// before-date of tomorrow. An after-date of tomorrow on its own does not.
		/// </summary>
		public bool IsArchived
		{
			get
			{
				// Not archived, if both before and after is null
				if(ArchivedBefore.IsNull && ArchivedAfter.IsNull)
					return false;
				
				DateTime now = DateTime.Now;
				
				// Archived, if after-date has passed
				if(!ArchivedAfter.IsNull && ArchivedAfter.DateTime < now)
					return true;
				
				// Archived, if before-date has not passed
				if(!ArchivedBefore.IsNull && ArchivedBefore.DateTime > now)
					return true;

				// Not archived
				return false;
			}
		}

		public IptcValueList IptcData
		{
			get
			{
				if(_iptcData == null)
				{
					// The list is stored before GetIptcData runs, so any read of IptcData during
					// that call gets this list instead of starting another load.
					_iptcData = new IptcValueList();
					DataFactory.Instance.GetIptcData(this);
				}
				return _iptcData;
			}
		}

		/// <summary>
		/// The last entry marked UseAsAltText wins; only when there is none is the last
		/// UseAsSystemAltText entry used. If neither exists, the result stays null and the scan
		/// repeats on every read.
		/// </summary>
		public string AltText
		{
			get
			{
				if( _altText == null )
				{
					// Use ALT-text from metadata if available
					foreach( MetaData metaData in MetaData )
					{
						if( metaData.UseAsAltText )
						{
							_altText = metaData.Value;
						}
					}

					// Use default metadata if alt-text wasn't found
					if( _altText == null )
					{
						foreach( MetaData metaData in MetaData )
						{
							if( metaData.UseAsSystemAltText )
							{
								_altText = metaData.Value;
							}
						}
					}
				}

				return _altText;
			}
		}


		public bool IsTempImage
		{
			get { return _isTempImage; }
			set { _isTempImage = value; }
		}


		public DataObjectHistoryList History
		{
			get
			{
				// An empty history is treated like a missing one, so an item without history
				// queries the factory on every read.
				if(_history == null || _history.Count == 0)
				{
					_history = new DataObjectHistoryList();
					DataFactory.Instance.PopulateDataObjectHistory(this, _history);
				}
				return _history;
			}
			// Any assignment only clears the cache; the assigned list itself is not kept.
			set{ _history = null; }
		}

		public DataObject(
			int id, 
			int album_id, 
			int user_id, 
			DateTime dateAdded, 
			string filename, 
			int type_id, 
			string originalFilename, 
			int flag,
			string formatInfo,
			string metaDataDefaultValue)
			: base(id, filename, originalFilename, formatInfo)
		{
			_albumId = album_id;
			_userId = user_id;
			_dateAdded = dateAdded;
			_type_id = type_id;
			_flag = flag;
			_metaDataDefaultValue = metaDataDefaultValue;
		}

		public string GetValueByGroup(GroupByTypes type)
		{
			switch(type)
			{
				case GroupByTypes.Album:
					return TranslatedAlbumName;
				case GroupByTypes.User:
					return UserName;
				default:
					return null;
			}
		}
	}
}
