/*
 * Holds one stored file's record and loads its related data (categories, metadata, IPTC values,
 * history and the uploading user) from the DataFactory singleton on first read, then caches it in
 * a private field. Categories and MetaData return their field right after the factory call, so
 * they depend on PopulateCategories and PopulateMetaData storing the loaded list back on this
 * object. Album names and breadcrumbs resolve through the root album's index, with fixed labels
 * for ids -1, -2 and -3 when no album is indexed. Two IComparer classes order albums by translated
 * name or translated path, putting null values first and ordering two nulls by id.
 */
using System;
using System.Collections.Generic;
using ImageStoreNET.CMS.Data;
using System.Diagnostics;

namespace ImageStoreNET.Classes.Data
{
    [DebuggerDisplay("{FileName} (id = {ID})")]
    public class DataObject : DataObjectBase
    {
        private readonly int _typeID;
        private readonly int _albumId;
        /// <summary>
        /// Cache for TranslatedAlbumName; null means the name has not been resolved yet.
        /// </summary>
        private string _translatedAlbumName;
        private string _translatedAlbumBreadcrumb;
        private readonly string _username;
        private readonly DateTime _dateAdded;
        private readonly int _flag;
        private CategoryList _categories;
        private MetaDataList _metaData;
        private MetaDataList _albumMetaData;
        private readonly string _metaDataDefaultValue;
        /// <summary>
        /// Built on the first read of ArchivedBefore from the metadata; a null reference means not
        /// yet computed.
        /// </summary>
        private Se.AlteTec.NullableDateTime _archivedBefore;
        private Se.AlteTec.NullableDateTime _archivedAfter;
        private IptcValueList _iptcData;
        private string _altText;
        private DataObjectHistoryList _history;
        private User _user;

        public string ShoppingThumbPath;

        public int TypeId
        {
            get { return _typeID; }
        }

        public int AlbumId
        {
            get { return _albumId; }
        }

        /// <summary>
        /// Looked up in the root album's index on every read and not cached; it can be null when
        /// the id is not indexed.
        /// </summary>
        public Album Album
        {
            get { return DataFactory.Instance.RootAlbum.GetIndexedAlbum(AlbumId); }
        }

        public string TranslatedAlbumName
        {
            get
            {
                // Once resolved, the name is cached for the object's lifetime, so a later rename
                // of the album is not seen through this instance.
                if (_translatedAlbumName != null)
                    return _translatedAlbumName;

                Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(AlbumId);

                if (album == null)
                {
                    // With no indexed album, ids -1, -2 and -3 get the upload, archive and orders
                    // labels, translated with an English fallback; any other id yields the
                    // untranslated text "Unknown album".
                    switch (AlbumId)
                    {
                        case -1:
                            _translatedAlbumName = Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum", "Uploaded files");
                            break;
                        case -2:
                            _translatedAlbumName = Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum", "Archived files");
                            break;
                        case -3:
                            _translatedAlbumName = Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum", "Orders");
                            break;
                        default:
                            _translatedAlbumName = "Unknown album";
                            break;
                    }
                    return _translatedAlbumName;
                }

                return _translatedAlbumName = album.TranslatedName;
            }
        }

        public string TranslatedAlbumBreadcrumb
        {
            get
            {
                if (_translatedAlbumBreadcrumb != null)
                    return _translatedAlbumBreadcrumb;

                Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(AlbumId);
                if (album == null)
                {
                    // Without an indexed album the breadcrumb is just the single name, e.g. the
                    // translated uploads label for id -1.
                    _translatedAlbumBreadcrumb = TranslatedAlbumName;
                }
                else
                {
                    _translatedAlbumBreadcrumb = album.CompleteAlbumTranslatedPath;
                }

                return _translatedAlbumBreadcrumb;
            }
        }

        public string UserName
        {
            get { return _username; }
        }

        public DateTime DateAdded
        {
            get { return _dateAdded; }
        }

        public int Flag
        {
            get { return _flag; }
        }

        public CategoryList Categories
        {
            get
            {
                // The field is returned as it stands after PopulateCategories, so the list must be
                // assigned during that call; while it stays null, the load repeats on each read.
                if (_categories == null)
                {
                    DataFactory.Instance.PopulateCategories(this);
                }

                return _categories;
            }
            set { _categories = value; }
        }

        /// <summary>
        /// Returns the category list without touching DataFactory and creates an empty one if none
        /// is loaded. Once it is created, Categories sees a non-null list and no longer loads from
        /// the factory.
        /// </summary>
        public CategoryList NoneAutoPopulatedCategories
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

        public MetaDataList MetaData
        {
            get
            {
                if (_metaData == null)
                {
                    // The true argument selects this variant; AlbumMetaData passes false for its
                    // own.
                    DataFactory.Instance.PopulateMetaData(this, true);
                }

                return _metaData;
            }
            set { _metaData = value; }
        }

        /// <summary>
        /// Like NoneAutoPopulatedCategories, this returns or creates the metadata list with no
        /// factory load, and afterwards MetaData will not load either.
        /// </summary>
        public MetaDataList NoneAutoPopulatedMetaData
        {
            get
            {
                if (_metaData == null)
                {
                    _metaData = new MetaDataList();
                }

                return _metaData;
            }
        }

        public MetaDataList AlbumMetaData
        {
            get
            {
                // The code treats PopulateMetaData as writing into MetaData. So it reads the
                // current list first (which loads it with true if needed), loads the false variant
                // into MetaData and captures it, then puts the saved list back. Changing that
                // order would leave MetaData holding the album variant.
                if (_albumMetaData == null)
                {
                    MetaDataList tmpMetaData = MetaData;
                    DataFactory.Instance.PopulateMetaData(this, false);
                    _albumMetaData = MetaData;
                    MetaData = tmpMetaData;
                }

                return _albumMetaData;
            }
        }

        public string MetaDataDefaultValue
        {
            get
            {
                // A null or empty stored value falls back to the original file name.
                if (!string.IsNullOrEmpty(_metaDataDefaultValue))
                    return _metaDataDefaultValue;
                return OriginalFilename;
            }
        }

        public Se.AlteTec.NullableDateTime ArchivedBefore
        {
            get
            {
                // Scans the metadata once and caches the result. If several entries have the
                // ArchivedBefore type, the last one wins; with none, the fresh NullableDateTime is
                // kept. ReferenceEquals bypasses any overloaded == on the type.
                if (ReferenceEquals(_archivedBefore, null))
                {
                    _archivedBefore = new Se.AlteTec.NullableDateTime();
                    foreach (MetaData md in MetaData)
                    {
                        if (md.MetaDataType.MetaDataTypeEnum == MetaDataTypes.ArchivedBefore)
                        {
                            _archivedBefore = md.DateValue;
                        }
                    }
                }
                return _archivedBefore;
            }
        }

        public Se.AlteTec.NullableDateTime ArchivedAfter
        {
            get
            {
                if (ReferenceEquals(_archivedAfter, null))
                {
                    _archivedAfter = new Se.AlteTec.NullableDateTime();
                    foreach (MetaData md in MetaData)
                    {
                        if (md.MetaDataType.MetaDataTypeEnum == MetaDataTypes.ArchivedAfter)
                        {
                            _archivedAfter = md.DateValue;
                        }
                    }
                }
                return _archivedAfter;
            }
        }

        public bool IsArchived
        {
            get
            {
                // An object counts as archived when the ArchivedAfter date has passed or the
                // ArchivedBefore date is still ahead, compared with local time. Example at noon:
                // ArchivedAfter 11:00 gives true; ArchivedBefore 13:00 alone gives true;
                // ArchivedBefore 11:00 alone gives false.
                if (ArchivedBefore.IsNull && ArchivedAfter.IsNull)
                    return false;

                DateTime now = DateTime.Now;

                if (!ArchivedAfter.IsNull && ArchivedAfter.DateTime < now)
                    return true;

                if (!ArchivedBefore.IsNull && ArchivedBefore.DateTime > now)
                    return true;

                return false;
            }
        }

        public IptcValueList IptcData
        {
            get
            {
                // The empty list is assigned before GetIptcData runs. This means the load happens
                // only once, even when it adds nothing, and a read of IptcData during the call
                // does not start another load.
                if (_iptcData == null)
                {
                    _iptcData = new IptcValueList();
                    DataFactory.Instance.GetIptcData(this);
                }

                return _iptcData;
            }
        }

        public string AltText
        {
            get
            {
                if (_altText == null)
                {
                    // Entries flagged UseAsAltText take priority, with the last such entry
                    // winning. UseAsSystemAltText entries are tried only if none is found. If
                    // neither exists, the field stays null and the scan repeats on every read.
                    foreach (MetaData md in MetaData)
                    {
                        if (md.UseAsAltText)
                            _altText = md.Value;
                    }

                    if (_altText == null)
                    {
                        foreach (MetaData md in MetaData)
                        {
                            if (md.UseAsSystemAltText)
                                _altText = md.Value;
                        }
                    }
                }
                return _altText;
            }
        }

        public bool IsTempImage { get; set; }
        public DataObjectHistoryList History
        {
            get
            {
                // An empty loaded list is treated like no list, so an object without history
                // queries the factory on every read.
                if (_history == null || _history.Count == 0)
                {
                    _history = new DataObjectHistoryList();
                    DataFactory.Instance.PopulateDataObjectHistory(this, _history);
                }
                return _history;
            }
            set
            {
                // The assigned value is ignored; any assignment only drops the cache, so the next
                // read reloads.
                _history = null;
            }
        }

        public User User
        {
            get
            {
                // The lookup runs only when a user name is stored; a null result is not cached, so
                // it is retried on the next read.
                if (_user == null && !string.IsNullOrEmpty(_username))
                {
                    _user = DataFactory.Instance.ISecurity.GetUser(_username);
                }

                return _user;
            }
        }

        public DataObject(int id, int albumId, string username, DateTime dateAdded, string filename,
            int typeID, string originalFilename, int flag, string metaDataDefaultValue, 
            DataObjectFormatInformation formatInfo)
            : base(id, filename, originalFilename, formatInfo)
        {
            _albumId = albumId;
            _username = username;
            _dateAdded = dateAdded;
            _typeID = typeID;
            _flag = flag;
            _metaDataDefaultValue = metaDataDefaultValue;
        }

        /// <summary>
        /// Creates a bare object that has only an id; file names and format information are null in
        /// the base.
        /// </summary>
        internal DataObject(int id)
            : base(id, null, null, null)
        {
        }

        /// <summary>
        /// Supplies the text to group by: the translated album name for Album, the user name for
        /// User, and null for any other type.
        /// </summary>
        public string GetValueByGroup(GroupByTypes type)
        {
            switch (type)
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

    #region Album Name compararator
    public class AlbumTranslatedNameComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Two albums are compared by translated name; any other pair falls back to comparing the
        /// results of ToString().
        /// </summary>
        public int Compare(Object a, Object b)
        {
            if (a is Album && b is Album)
            {
                return Compare((Album)a, (Album)b);
            }
            else
            {
                return a.ToString().CompareTo(b.ToString());
            }
        }

        /// <summary>
        /// Null names sort before non-null ones, and two null names order by Id. For example, null
        /// against "Archive" gives -1, and two null names with ids 4 and 9 give a negative result.
        /// String CompareTo uses the current culture.
        /// </summary>
        public int Compare(Album a, Album b)
        {
            if (a.TranslatedName != null && b.TranslatedName != null)
                return a.TranslatedName.CompareTo(b.TranslatedName);
            else if (a.TranslatedName == null && b.TranslatedName == null)
                return a.Id.CompareTo(b.Id);
            else if (a.TranslatedName == null)
                return -1;
            else
                return 1;
        }
    }
    #endregion Image Name compararator

    #region Album Path compararator
    public class AlbumTranslatedPathComparer : System.Collections.IComparer
    {
        public int Compare(Object a, Object b)
        {
            if (a is Album && b is Album)
            {
                return Compare((Album)a, (Album)b);
            }
            else
            {
                return a.ToString().CompareTo(b.ToString());
            }
        }

        /// <summary>
        /// Applies the same ordering rules as the name comparer to AlbumTranslatedPath.
        /// </summary>
        public int Compare(Album a, Album b)
        {
            if (a.AlbumTranslatedPath != null && b.AlbumTranslatedPath != null)
                return a.AlbumTranslatedPath.CompareTo(b.AlbumTranslatedPath);
            else if (a.AlbumTranslatedPath == null && b.AlbumTranslatedPath == null)
                return a.Id.CompareTo(b.Id);
            else if (a.AlbumTranslatedPath == null)
                return -1;
            else
                return 1;
        }
    }
    #endregion Image Name compararator

}
