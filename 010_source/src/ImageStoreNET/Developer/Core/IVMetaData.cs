/*
 * Wraps a MetaData record and exposes its fields as read-only properties. Most properties copy a
 * field from the wrapped record on first read and return that copy afterwards, while IsMandatory
 * reads the record every time. An instance is built in one of two ways: from an existing record
 * through the internal constructor, or from a field id looked up through the DataFactory
 * singleton. In the second case the value is set on a clone of the record that was found.
 */
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core {
    public class IVMetaData {
        /// <summary>
        /// Every property reads from this record, so it must be set before any property is used;
        /// both constructors either set it or throw.
        /// </summary>
        internal MetaData _metaData;

        private int _id;
        private string _value;
        private string _name;
        private string _description;
        private string _originalName;

        #region properties:
        public int Id {
            get {
                // Zero doubles as the not-yet-read marker, so a record whose MetaDataId is 0 is
                // read again on every call.
                if( _id == 0 ) {
                    _id = _metaData.MetaDataId;
                }
                return _id;
            }
        }
        public string Value {
            get {
                if( _value == null ) {
                    _value = _metaData.Value;
                }
                return _value;
            }
        }
        public string Name {
            get {
                if( _name == null ) {
                    _name = _metaData.TranslatedName;
                }
                return _name;
            }
        }
        public string Description {
            get {
                if( _description == null ) {
                    _description = _metaData.Description;
                }
                return _description;
            }
        }
        public bool IsMandatory {
            get {
                return _metaData.MustBeEntered || _metaData.AlbumMustBeEntered;
            }
        }
        public string OriginalName {
            get {
                if( _originalName == null ) {
                    _originalName = _metaData.Name;
                }
                return _originalName;
            }
        }
        #endregion

        #region internal constructors:
        internal IVMetaData( MetaData metaData ) {
            if( metaData == null ) {
                throw new System.NullReferenceException( "Parameter metaData can not be null" );
            }
            _metaData = metaData;
        }
        #endregion

        #region public constructors:
        /// <summary>
        /// Creates a new meta data object. 
        /// </summary>
        /// <param name="id">The metadatafield id.</param>
        /// <param name="value">The value of this meta data.</param>
        public IVMetaData( int id, string value ) {
            MetaData md = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId( id );
            if( md == null ) {
                throw new System.ArgumentException( "MetaData was not found", "id" );
            }
            // The value is assigned to the clone, not to the record returned by the lookup.
            _metaData = md.Clone();
            _metaData[null] = value;
        }
        #endregion
    }
}
