/*
 * Holds one metadata field, either as a bare definition or as a value bound to a data object. Each
 * parameterized constructor resolves the field's MetaDataType from
 * DataFactory.Instance.MetaDataTypeList and throws when the type id is unknown. DateValue reads
 * and writes the string Value as a date only for Date-typed fields. IptcKey is looked up lazily
 * and cached, and the cache is cleared whenever IptcKeyID changes. GetMetaDataObject copies a
 * stored definition into a new instance bound to a given data object and value.
 */
using System;

using Se.AlteTec;


namespace ImageStoreNET.Classes.Data
{
    public class MetaData
    {
        #region Fields

        // table data
        private int _metaDataId = -1;
        /// <summary>
        /// Only the constructor that also takes a value sets this, so instances from the other
        /// constructors keep -1.
        /// </summary>
        private int _dataObjectId = -1;
        private string _value;

        // from other tables
        private MetaDataType _metaDataType = null;

        private string _name;
        private string _description;
        private bool _mustBeEntered;
        private bool _useAsAltText;
        private bool _useAsSystemAltText;
        private bool _albumMustBeEntered;
        private bool _defaultShow;
        private SearchConditions _searchCondition = SearchConditions.None;
        /// <summary>
        /// 0 or negative means no key is looked up by the IptcKey getter.
        /// </summary>
        private int _iptcKeyID;
        /// <summary>
        /// Cache for IptcKey, filled on first read and cleared by the IptcKeyID setter.
        /// </summary>
        private IptcKey _iptcKey;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Returns the runtime type of a static parameterless instance, which equals
        /// typeof(MetaData); the list classes compare against it exactly, so instances of
        /// subclasses are rejected.
        /// </summary>
        public static Type Type
        {
            get { return _dummy.GetType(); }
        }

        public int MetaDataId
        {
            get { return _metaDataId; }
            set { _metaDataId = value; }
        }

        public int DataObjectId
        {
            get { return _dataObjectId; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Meta data type. Use this instead of calling DataFactory.Instance.MetaDataTypeList.
        /// </summary>
        public MetaDataType MetaDataType
        {
            get { return _metaDataType; }
        }

        /// <summary>
        /// Value as NullableDateTime. To be used by MetaDataType 'Date'.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public NullableDateTime DateValue
        {
            get
            {
                // For any other value type the getter returns the result of parsing null, whatever
                // Value holds.
                if (this.MetaDataType.ValueType == MetaDataTypeValueTypes.Date)
                {
                    return NullableDateTime.Parse(this.Value);
                }
                else
                {
                    return NullableDateTime.Parse(null);
                }
            }
            // The setter does nothing for non-Date fields, so assigning there leaves Value
            // unchanged.
            set
            {
                if (this.MetaDataType.ValueType == MetaDataTypeValueTypes.Date)
                {
                    if (value == null)
                    {
                        // A null date is stored as an empty string, not as null.
                        this.Value = "";
                    }
                    else
                    {
                        // Stored with a four-digit year and two-digit month and day joined by
                        // hyphens, the same string the getter parses back.
                        this.Value = value.ToString("yyyy-MM-dd");
                    }
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string TranslatedName
        {
            get
            {
                // The translation is keyed by MetaDataId; when it returns null the untranslated
                // Name is used instead.
                string ret = TranslateClass.GetTranslatedMetaDataName(MetaDataId);
                if (ret == null)
                {
                    return Name;
                }
                else
                {
                    return ret;
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public bool MustBeEntered
        {
            get { return _mustBeEntered; }
            set { _mustBeEntered = value; }
        }

        /// <summary>
        /// True if MetaData is to be used as Alt-text when outputting an image.
        /// </summary>
        public bool UseAsAltText
        {
            get { return _useAsAltText; }
            set { _useAsAltText = value; }
        }

        /// <summary>
        /// True if MetaData is to be used as Alt-text when outputting an image and there is no Alt-text set manually on the image.
        /// </summary>
        public bool UseAsSystemAltText
        {
            get { return _useAsSystemAltText; }
            set { _useAsSystemAltText = value; }
        }

        public bool AlbumMustBeEntered
        {
            get { return _albumMustBeEntered; }
            set { _albumMustBeEntered = value; }
        }

        public bool DefaultShow
        {
            get { return _defaultShow; }
            set { _defaultShow = value; }
        }

        /// <summary>
        /// Indicates how meta data shall appear in the search solution. Default = SearchConditions.None.
        /// </summary>
        public SearchConditions SearchCondition
        {
            get { return _searchCondition; }
            set { _searchCondition = value; }
        }

        public int IptcKeyID
        {
            get { return _iptcKeyID; }
            set
            {
                // Changing the id drops the cached key so the next IptcKey read fetches the
                // matching one.
                _iptcKeyID = value;
                _iptcKey = null;
            }
        }

        /// <summary>
        /// Use this instead of calling DataFactory.Instance.IptcKeys.GetById(_iptcKeyID);
        /// </summary>
        public IptcKey IptcKey
        {
            get
            {
                // A lookup happens only for a positive id; if it returns null, nothing is cached
                // and every later read repeats the lookup.
                if (_iptcKey == null && _iptcKeyID > 0)
                {
                    _iptcKey = DataFactory.Instance.IptcKeys.GetById(_iptcKeyID);
                }

                return _iptcKey;
            }
        }

        #endregion Properties

        #region Constructors

        public MetaData()
        {
        }
        
        /// <summary>
        /// Builds a value-carrying instance for one data object. Throws ArgumentException when
        /// metaDataType_id is not in the type list, after the earlier fields have already been
        /// assigned.
        /// </summary>
        public MetaData(int metaDataId, int dataObjectId, string name, string description, bool mustBeEntered, bool defaultShow, int metaDataType_id, string value)
        {
            _metaDataId = metaDataId;
            _dataObjectId = dataObjectId;
            _name = name;
            _description = description;
            _mustBeEntered = mustBeEntered;
            _defaultShow = defaultShow;
            _metaDataType = DataFactory.Instance.MetaDataTypeList.GetMetaDataTypeByMetaDataTypeId(metaDataType_id);
            if (_metaDataType == null)
            {
                throw new ArgumentException("MetaDataType with id " + metaDataType_id + " is not supported.", "metaDataType_id");
            }

            _value = value;
        }

        /// <summary>
        /// Builds a definition without a data object: DataObjectId stays -1 and Value stays null.
        /// </summary>
        public MetaData(int metaDataId, string name, string description, bool mustBeEntered, bool defaultShow, int metaDataType_id)
        {
            _metaDataId = metaDataId;

            _name = name;
            _description = description;
            _mustBeEntered = mustBeEntered;
            _defaultShow = defaultShow;
            _metaDataType = DataFactory.Instance.MetaDataTypeList.GetMetaDataTypeByMetaDataTypeId(metaDataType_id);
            if (_metaDataType == null)
            {
                throw new ArgumentException("MetaDataType with id " + metaDataType_id + " is not supported.", "metaDataType_id");
            }
        }

        /// <summary>
        /// Definition constructor that also carries the alt-text, album and IPTC settings; the key
        /// id goes straight to the field, and the key itself is loaded only when IptcKey is first
        /// read.
        /// </summary>
        public MetaData(int metaDataId, string name, string description, bool mustBeEntered, bool albumMustBeEntered, bool useAsAltText, bool useAsSystemAltText, bool defaultShow, int metaDataType_id, int iptcKeyId)
        {
            _metaDataId = metaDataId;

            _name = name;
            _description = description;
            _mustBeEntered = mustBeEntered;
            _albumMustBeEntered = albumMustBeEntered;
            _useAsAltText = useAsAltText;
            _useAsSystemAltText = useAsSystemAltText;
            _defaultShow = defaultShow;
            _metaDataType = DataFactory.Instance.MetaDataTypeList.GetMetaDataTypeByMetaDataTypeId(metaDataType_id);
            if (_metaDataType == null)
            {
                throw new ArgumentException("MetaDataType with id " + metaDataType_id + " is not supported.", "metaDataType_id");
            }
            _iptcKeyID = iptcKeyId;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns null when no definition has this id. Otherwise it copies the definition's
        /// settings into a new instance with the given data object id and value. SearchCondition
        /// and IptcKeyID are set afterwards because this constructor does not take them.
        /// </summary>
        public static MetaData GetMetaDataObject(int metaDataId, int dataObject_id, string value)
        {
            MetaData metaData = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metaDataId);

            MetaData metaDataObject = null;
            if (metaData != null)
            {
                metaDataObject = new MetaData(metaData.MetaDataId, dataObject_id, metaData.Name, metaData.Description, metaData.MustBeEntered, metaData.DefaultShow, metaData.MetaDataType.MetaDataTypeId, value);
                metaDataObject.UseAsAltText = metaData.UseAsAltText;
                metaDataObject.UseAsSystemAltText = metaData.UseAsSystemAltText;
                metaDataObject.AlbumMustBeEntered = metaData.AlbumMustBeEntered;
                metaDataObject.SearchCondition = metaData.SearchCondition;
                metaDataObject.IptcKeyID = metaData.IptcKeyID;
            }

            return metaDataObject;
        }

        #endregion Methods

        #region Private fields

        /// <summary>
        /// Built with the parameterless constructor, so creating it does not touch DataFactory.
        /// </summary>
        private static MetaData _dummy = new MetaData();

        #endregion Private fields

    }
}
