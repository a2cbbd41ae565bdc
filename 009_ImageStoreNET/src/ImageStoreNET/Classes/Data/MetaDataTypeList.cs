/*
 * A collection of MetaDataType that accepts only exact MetaDataType instances. It is the list that
 * MetaData constructors search to resolve a type id, where a null result makes them throw.
 */
using System;
using System.Collections;


namespace ImageStoreNET.Classes.Data
{
	public class MetaDataTypeList : CollectionBase
	{
        #region Properties
        
        /// <summary>
        /// The setter goes through List, so OnValidate and OnSet check the new item.
        /// </summary>
        public MetaDataType this[int i]
        {
            get { return (MetaDataType)this.List[i]; }
            set { this.List[i] = value; }
        }

        #endregion Properties

        #region Constructors

        public MetaDataTypeList()
        {
        }

        #endregion Constructors

        #region Methods

        public int Add(MetaDataType metaDataType)
        {
            return this.List.Add(metaDataType);
        }

        /// <summary>
        /// Linear scan returning the first type with this id, or null. MetaData turns a null result
        /// into an ArgumentException.
        /// </summary>
        public MetaDataType GetMetaDataTypeByMetaDataTypeId(int metaDataTypeId)
        {
            for (int i = 0; i < this.Count; i++)
        	{
                if (this[i].MetaDataTypeId == metaDataTypeId)
                {
                    return this[i];
                }
        	}

            return null;
        }

        #endregion Methods

        #region Collection overrides

        /// <summary>
        /// Compares against MetaDataType.Type exactly, so subclasses are rejected.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            // Check type here
            if (value.GetType() != MetaDataType.Type)
            {
                throw new System.ArgumentException("value must be of type MetaDataType.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            // Check type here
            if (value.GetType() != MetaDataType.Type)
            {
                throw new System.ArgumentException("value must be of type MetaDataType.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            // Check type here
            if (newValue.GetType() != MetaDataType.Type)
            {
                throw new System.ArgumentException("newValue must be of type MetaDataType.", "newValue");
            }
        }

        /// <summary>
        /// Runs before each of the other hooks for inserts, sets and removals.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (value.GetType() != MetaDataType.Type)
            {
                throw new System.ArgumentException("value must be of type MetaDataType.");
            }
        }
        
        #endregion Collection overrides	
	}
}
