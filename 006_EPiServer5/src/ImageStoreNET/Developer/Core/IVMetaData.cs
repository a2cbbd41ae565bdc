using System;
using System.Resources;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	/// <summary>
	/// This class represents a metadata
	/// </summary>
	public class IVMetaData
	{
        /// <summary>
        /// _metaData is the underlying record. The private fields below cache its values on first
        /// read.
        /// </summary>
        internal MetaData _metaData;
        private Int32 _id;
        private String _value;
        private String _name;
        private String _description;
        private String _originalName;

		/// <summary>
		/// Language dependent metadata value
		/// </summary>		
		public String this[String language]
		{
			get { return _metaData[language]; }
			set { _metaData[language] = value; }
		}
        ///<summary>
        ///The metadata id
        ///</summary>
        public Int32 Id
        {
            get
            {
                // Zero also means "not loaded yet", so a record whose id is 0 is read again on
                // every call.
                if (_id == 0)
                {
                    _id = _metaData.MetaDataId;
                }
                return _id;
            }
        }
		/// <summary>
		/// The metadata value.
		/// </summary>
		public String Value
		{
			// A null value is never cached and is read from the record each time.
			get{ return _value ?? (_value = _metaData.Value); }
		}
		
        /// <summary>
		/// The metadata value.
		/// </summary>
		public String DefaultValue
		{
            // DefaultValue is the entry stored under a null language, which the two-argument
            // constructor also writes.
            get { return this[null]; }
			set { this[null] = value; }
		}

        /// <summary>
		/// The metadata name.
		/// </summary>
		public String Name
		{
			get{ return _name ?? (_name = _metaData.TranslatedName); }
		}

		/// <summary>
		/// The metadata description.
		/// </summary>
		public String Description
		{
			get
			{
				if (_description == null)
				{
					_description = _metaData.Description;
				}
				return _description; 
			}
		}

        /// <summary>
		/// Get if metadata is mandatory or not.
		/// </summary>
		public Boolean IsMandatory
		{
			get
			{
                return _metaData.MustBeEntered || _metaData.AlbumMustBeEntered;
			}
		}   

        /// <summary>
		/// Get the metadata name.
		/// </summary>
		public String OriginalName
		{
			get 
			{
				if (_originalName == null)
				{
					_originalName = _metaData.Name;
				}
				return _originalName; 
			}
		}

        internal IVMetaData(MetaData metaData) {
            if (metaData == null) {
                // Callers get a NullReferenceException here, not an ArgumentNullException.
                throw new NullReferenceException("Parameter metaData can not be null");
            }
            this._metaData = metaData;
        }

        public IVMetaData(Int32 id, String value) : this(id, value, null) {
        }

        /// <summary>
        /// Throws ArgumentException when the id has no definition.
        /// </summary>
        public IVMetaData(Int32 id, String value, String language) {
            MetaData md = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(id);
            if (md == null) {
                throw new ArgumentException("MetaData was not found", "id");
            }
            // The value is written to the clone, not to the record returned by the lookup.
            this._metaData = md.Clone();
            _metaData[language] = value;
        }
		
	}	
}
