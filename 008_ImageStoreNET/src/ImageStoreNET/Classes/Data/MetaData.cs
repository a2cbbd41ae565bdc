/*
 * One metadata field: its definition (name, description, flags, value type, search condition,
 * linked IPTC key) and its per-language values. Values live in a dictionary keyed by language
 * name. A null language maps to the "" key, and date-typed fields always use the "" key.
 * MetaDataType and IptcKey are loaded lazily from DataFactory by id the first time they are read.
 * Value, DateValue and the indexer all go through MetaDataType, so a type must be resolvable
 * before any value is read or written. GetMetaDataObject copies a stored definition and its values
 * into a new instance bound to a data object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Summary description for MetaData.
    /// </summary>
    public class MetaData
    {
        /// <summary>
        /// A shared instance used only so the static Type property can return the runtime type of
        /// MetaData.
        /// </summary>
        private static readonly MetaData Dummy = new MetaData();

        /// <summary>
        /// Maps each language name to its value. The "" key is the language-neutral entry that null
        /// lookups and date fields use.
        /// </summary>
        private Dictionary<string, string> _values = new Dictionary<string, string>();

        private MetaDataType _metaDataType;

        /// <summary>
        /// Starts at -1, which stops the MetaDataType getter from querying DataFactory because it
        /// only loads for ids above 0.
        /// </summary>
        private int _metaDataId = -1;

        private readonly int _dataObjectId = -1;

        private SearchConditions _searchCondition = SearchConditions.Like;

        private int _iptcKeyID;
        private IptcKey _iptcKey;

        /// <summary>
        /// Captured once when the instance is created, so Value keeps using this culture even if
        /// the thread's UI culture changes later.
        /// </summary>
        string _currentCultureName = CultureInfo.CurrentUICulture.Name;

        public string this[string language]
        {
            // Returns null when the language has no entry. For a date field the requested language
            // is ignored, so every language reads the same "" entry.
            get
            {
                var lang = language ?? "";
                if (MetaDataType.ValueType == MetaDataTypeValueTypes.Date)
                    lang = "";
                if (!_values.ContainsKey(lang))
                    return null;
                return _values[lang];
            }
            set
            {
                var lang = language ?? "";
                // Date fields are stored only under "" so that DateValue, which writes through
                // this[null], and Value agree on a single entry.
                if (MetaDataType.ValueType == MetaDataTypeValueTypes.Date)
                    lang = "";
                
                _values[lang] = value;
            }
        }


        public static Type Type => Dummy.GetType();

        public int MetaDataId
        {
            get
            {
                return _metaDataId;
            }
            set
            {
                _metaDataId = value;
            }
        }

        public int DataObjectId => _dataObjectId;

        /// <summary>
        /// Reads the value for the captured culture and, when that is null or empty, the
        /// language-neutral entry. Example: with {"sv-SE": "", "": "Sunset"} and culture sv-SE, the
        /// first lookup gives "" and the result is "Sunset".
        /// </summary>
        public string Value => this[_currentCultureName].IfNullOrEmpty(this[null]);

        public MetaDataType MetaDataType
        {
            get
            {
                // Loads the type only when none is set and the id is positive, by copying the type
                // of the stored metadata with the same id. If that lookup returns null, the
                // property stays null and the next read tries again.
                if (_metaDataType == null && MetaDataId > 0)
                {
                    MetaData metaData = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(MetaDataId);
                    if (metaData != null)
                    {
                        _metaDataType = metaData.MetaDataType;
                    }
                }
                return _metaDataType;
            }
            set
            {
                _metaDataType = value;
            }
        }

        /// <summary>
        /// Derived from the stored text, so it is kept out of XML serialization to avoid storing
        /// the same date twice.
        /// </summary>
        [XmlIgnore]
        public NullableDateTime DateValue
        {
            get
            {
                // Non-date fields always yield the result of parsing null rather than reading any
                // stored text.
                if (MetaDataType.ValueType == MetaDataTypeValueTypes.Date)
                    return NullableDateTime.Parse(Value);

                return NullableDateTime.Parse(null);
            }
            set
            {
                // For a non-date field the assignment is silently ignored. A date is stored as
                // "yyyy-MM-dd" text and a null date as "", both under the language-neutral key.
                if (MetaDataType.ValueType == MetaDataTypeValueTypes.Date)
                    this[null] = value == null ? "" : value.ToString("yyyy-MM-dd");
            }
        }


        public string Name { get; set; }

        /// <summary>
        /// Uses the translated name for this id when one exists and otherwise falls back to Name.
        /// </summary>
        public string TranslatedName => TranslateClass.GetTranslatedMetaDataName(MetaDataId) ?? Name;

        public string Description { get; set; }

        public bool MustBeEntered { get; set; }

        public bool UseAsAltText { get; set; }

        public bool UseAsSystemAltText { get; set; }

        public bool AlbumMustBeEntered { get; set; }

        public bool DefaultShow { get; set; }

        public SearchConditions SearchCondition
        {
            get => _searchCondition;
            set => _searchCondition = value;
        }

        public int IptcKeyID
        {
            get
            {
                return _iptcKeyID;
            }
            set
            {
                // Clearing the cached key makes the next IptcKey read load the key for the new id.
                // Assigning IptcKey directly leaves this id unchanged.
                _iptcKeyID = value;
                //force reread of IptcKey object
                _iptcKey = null;
            }
        }


        public IptcKey IptcKey
        {
            get
            {
                // Only ids above 0 trigger a load, so an id of 0 means no key. A lookup that
                // returns null is retried on every read.
                if (_iptcKey == null && _iptcKeyID > 0)
                {
                    _iptcKey = DataFactory.Instance.IptcKeys.GetById(_iptcKeyID);
                }
                return _iptcKey;
            }
            set
            {
                _iptcKey = value;
            }
        }

        public MetaData()
        {
        }

        /// <summary>
        /// Creates a new MetaData object, use this if you want to add a description to a object.
        /// </summary>
        /// <param name="metaDataId">MetaDataId</param>
        /// <param name="dataObjectId">DataObjectId</param>
        /// <param name="name">Name</param>
        /// <param name="description">Description</param>
        /// <param name="mustBeEntered">If the description need to be entered or not</param>
        /// <param name="defaultShow">If the description should be shown by default</param>
        /// <param name="metaDataTypeId">Indicates what type the description is, text/textarea etc</param>
        /// <param name="value">Value</param>
        [Obsolete("Value should no longer be added to constructor since value(s) are language specific", true)]
        public MetaData(int metaDataId, int dataObjectId, string name, string description, bool mustBeEntered, bool defaultShow, int metaDataTypeId, string value)
        {
            // Marked obsolete with error set to true, so any call to it fails to compile. It shows
            // how the value ends up under the language-neutral key.
            _metaDataId = metaDataId;
            _dataObjectId = dataObjectId;
            Name = name;
            Description = description;
            MustBeEntered = mustBeEntered;
            DefaultShow = defaultShow;
            _metaDataType = DataFactory.Instance.MetaDataTypeList.GetMetaDataTypeByMetaDataTypeId(metaDataTypeId);
            if (_metaDataType == null)
            {
                throw new ArgumentException("MetaDataType with id " + metaDataTypeId + " is not supported.", "metaDataTypeId");
            }
            this[null] = value;
        }

        /// <summary>
        /// Leaves the value dictionary empty. Values must be added afterwards through the indexer.
        /// </summary>
        public MetaData(int metaDataId, int dataObjectId, string name, string description, bool mustBeEntered, bool defaultShow, int metaDataTypeId)
        {
            _metaDataId = metaDataId;
            _dataObjectId = dataObjectId;
            Name = name;
            Description = description;
            MustBeEntered = mustBeEntered;
            DefaultShow = defaultShow;
            // The type is resolved eagerly here. An unknown type id fails construction with
            // ArgumentException instead of failing later on value access.
            _metaDataType = DataFactory.Instance.MetaDataTypeList.GetMetaDataTypeByMetaDataTypeId(metaDataTypeId);
            if (_metaDataType == null)
            {
                throw new ArgumentException("MetaDataType with id " + metaDataTypeId + " is not supported.");
            }
        }

        /// <summary>
        /// Creates a new MetaData object, use this if you want to create a metadata object that should not be added to a description.
        /// </summary>
        /// <param name="metaDataId">MetaDataId</param>
        /// <param name="name">Name</param>
        /// <param name="description">Description</param>
        /// <param name="mustBeEntered">If the description need to be entered or not</param>
        /// <param name="defaultShow">If the description should be shown by default</param>
        /// <param name="metaDataTypeId">Indicates what type the description is, text/textarea etc</param>
        public MetaData(int metaDataId, string name, string description, bool mustBeEntered, bool defaultShow, int metaDataTypeId)
        {
            // DataObjectId stays -1 with this constructor because the field is readonly and only
            // the constructors that take a data object id set it.
            _metaDataId = metaDataId;
            Name = name;
            Description = description;
            MustBeEntered = mustBeEntered;
            DefaultShow = defaultShow;
            _metaDataType = DataFactory.Instance.MetaDataTypeList.GetMetaDataTypeByMetaDataTypeId(metaDataTypeId);
            if (_metaDataType == null)
            {
                throw new ArgumentException("MetaDataType with id " + metaDataTypeId + " is not supported.", "metaDataTypeId");
            }
        }


        public MetaData(int metaDataId, string name, string description, bool mustBeEntered, bool albumMustBeEntered, bool useAsAltText, bool useAsSystemAltText, bool defaultShow, int metaDataTypeId, int iptcKeyId)
        {
            _metaDataId = metaDataId;
            Name = name;
            Description = description;
            MustBeEntered = mustBeEntered;
            AlbumMustBeEntered = albumMustBeEntered;
            UseAsAltText = useAsAltText;
            UseAsSystemAltText = useAsSystemAltText;
            DefaultShow = defaultShow;
            _metaDataType = DataFactory.Instance.MetaDataTypeList.GetMetaDataTypeByMetaDataTypeId(metaDataTypeId);
            if (_metaDataType == null)
            {
                throw new ArgumentException("MetaDataType with id " + metaDataTypeId + " is not supported.", "metaDataTypeId");
            }
            // A negative id leaves the field at 0, which the IptcKey getter treats as no key.
            // Example: -1 becomes 0.
            if (iptcKeyId >= 0)
            {
                _iptcKeyID = iptcKeyId;
            }
        }

        #region MetaData (Static Methods)
        /// <summary>
        /// Creates a new MetaData object, use this method if you do NOT have all values in memory.
        /// </summary>
        public static MetaData GetMetaDataObject(int metaDataId, int dataObjectId, string value)
        {
            // Returns null when no metadata with this id is stored.
            MetaData metaDataTemp = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metaDataId);
            MetaData md = null;
            if (metaDataTemp != null)
            {
                // Copies the template's values into a new dictionary, so later edits to this
                // instance do not change the template. The copy is made in the object initializer,
                // after the constructor has resolved the type.
                md = new MetaData(metaDataTemp.MetaDataId, dataObjectId, metaDataTemp.Name, metaDataTemp.Description, metaDataTemp.MustBeEntered, metaDataTemp.DefaultShow, metaDataTemp.MetaDataType.MetaDataTypeId) {_values = new Dictionary<string, string>(metaDataTemp._values)};
                // Must come after the dictionary copy, or the copy would replace the passed value.
                // It overwrites only the language-neutral entry and keeps other languages from the
                // template.
                md[null] = value;
                md.UseAsAltText = metaDataTemp.UseAsAltText;
                md.UseAsSystemAltText = metaDataTemp.UseAsSystemAltText;
                md.AlbumMustBeEntered = metaDataTemp.AlbumMustBeEntered;
                md.SearchCondition = metaDataTemp.SearchCondition;
                // Set through the property so that any cached IptcKey is cleared.
                md.IptcKeyID = metaDataTemp.IptcKeyID;
            }
            return md;
        }
        #endregion

        /// <summary>
        /// Creates a new instance clone of this instance.
        /// </summary>
        public MetaData Clone()
        {
            // Copies the definition only. Values, SearchCondition and DataObjectId are not copied,
            // so the clone has an empty dictionary, the Like condition and data object id -1. It
            // also re-resolves the type by id, so MetaDataType must not be null.
            return new MetaData(MetaDataId, Name, Description, MustBeEntered, AlbumMustBeEntered, UseAsAltText, UseAsSystemAltText, DefaultShow, MetaDataType.MetaDataTypeId, _iptcKeyID);
        }

        /// <summary>
        /// Returns the language keys that currently have an entry, including "" for the
        /// language-neutral value. The list is empty when no values exist.
        /// </summary>
        internal List<string> GetDefinedLanguages()
        {
            var list = new List<string>();
            if (_values != null )
                foreach (var item in _values)
                {
                    if ( !list.Contains(item.Key) )
                        list.Add(item.Key);
                }
            return list;

        }
    }
}
