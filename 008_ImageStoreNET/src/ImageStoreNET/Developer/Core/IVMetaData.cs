using System;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
    /// <summary>
    /// A metadata element defines a tag that is saved with the image
    /// </summary>
    public class IVMetaData
    {
        internal MetaData _metaData;

        int _id = 0;
        string _value;
        string _name;
        string _description;

        /// <summary>
        /// Gets the id of the metadata element.
        /// </summary>
        public int Id
        {
            get
            {
                // Zero marks "not yet read", so an element with id 0 is read from the wrapped
                // MetaData on every call.
                if (_id == 0)
                {
                    _id = _metaData.MetaDataId;
                }
                return _id;
            }
        }
        /// <summary>
        /// Gets the value of the current metadatum
        /// </summary>
        public string Value
        {
            get
            {
                if (_value == null)
                {
                    _value = _metaData.Value;
                }
                return _value;
            }
        }
        /// <summary>
        /// Gets the name of the metadata element.
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    _name = _metaData.TranslatedName;
                }
                return _name;
            }
        }
        /// <summary>
        /// Gets the description of the metadata element.
        /// </summary>
        public string Description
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

        public bool IsMandatory
        {
            get
            {
                // Mandatory if required either on the element itself or at album level.
                return _metaData.MustBeEntered || _metaData.AlbumMustBeEntered;
            }
        }
        /// <summary>
        /// Wraps an existing MetaData. Null throws NullReferenceException.
        /// </summary>
        internal IVMetaData(MetaData metaData)
        {
            if (metaData == null)
            {
                throw new NullReferenceException("Parameter metaData can not be null");
            }

            _metaData = metaData;
        }

        public IVMetaData(int id, string value)
        {
            // Looks up the definition by id and sets the value on its Clone, not on the instance
            // the lookup returned. An unknown id throws ArgumentException.
            MetaData metaData = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(id);
            if (metaData == null)
            {
                throw new ArgumentException("MetaData was not found", "id");
            }

            _metaData = metaData.Clone();
            _metaData.Value = value;
        }
    }
}
