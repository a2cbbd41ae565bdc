using System;
using System.Collections;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	/// <summary>
	/// A collection holding IVMetaData objects.
	/// </summary>
	public class IVMetaDataCollection : System.Collections.CollectionBase, IMetaDataList
	{

		/// <summary>
		/// Public constructor - creates an empty collection
		/// </summary>
		public IVMetaDataCollection()
		{
		}

		/// <summary>
		/// Internal constructor to initialize from a MetaDataList
		/// </summary>
		internal IVMetaDataCollection(MetaDataList metaDataList)
		{
			// Keeps the source order; each MetaData is wrapped in a new IVMetaData.
			foreach (MetaData metaData in metaDataList)
            {
				Add(new IVMetaData(metaData));
			}
		}

		#region IMetaDataList Members

		MetaData IMetaDataList.this[int i]
		{
			// Exposes the wrapped MetaData, not the IVMetaData, to IMetaDataList callers.
			get { return ((IVMetaData)List[i])._metaData; }
		}

		#endregion

        /// <summary>
        /// Indexer, positional
        /// </summary>
        public IVMetaData this[int i]
        {
            get 
            { 
                // Uses a direct cast, so an element of another type throws InvalidCastException
                // instead of reading as null.
                return (IVMetaData)List[i]; 
            }
            set 
            { 
                List[i] = value; 
            }
        }

        /// <summary>
        /// Indexer, metadata name
        /// </summary>
        public IVMetaData this[string name]
        {
            get
            {
                // Matches on OriginalName, ignoring case via current-culture ToLower. The first
                // match wins, and null comes back when none matches. A null name throws once the
                // list is non-empty.
                foreach (IVMetaData metaData in List)
                {
                    if (metaData.OriginalName.ToLower().Equals(name.ToLower()))
                    {
                        return metaData;
                    }
                }

                return null;
            }

            set
            {
				for (int i = 0; i < List.Count; i++)
                {
					// Replaces the first entry whose OriginalName matches, keeping its position.
					// An unknown name throws ApplicationException instead of adding a new entry.
					if (((IVMetaData)List[i]).OriginalName.ToLower().Equals(name.ToLower()))
                    {
						List[i] = value;
                        return;
                    }
                }

                throw new System.ApplicationException(name + " is not a valid metadata name");
            }
        }

        /// <summary>
        /// Adds a metadata to the collection.
        /// </summary>
        public int Add(IVMetaData metaData)
        {
            return List.Add(metaData);
        }

        /// <summary>
        /// Removes a metadata to the collection.
        /// </summary>
        public void Remove(IVMetaData iVMetaData)
        {
            // Throws ArgumentException when the item is not in the collection.
            this.List.Remove(iVMetaData);
        }

        /// <summary>
        /// Gets the index of a metadata.
        /// </summary>
        public int GetIndex(IVMetaData iVMetaData)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == iVMetaData)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets a metadata by its ID.
        /// </summary>
        public IVMetaData GetByID(int ivMetadataID)
        {
            // Linear scan by Id; with duplicate Ids the first one wins, and null comes back when
            // none matches.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Id == ivMetadataID)
                {
                    return this[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Inserts a metadata to the collection.
        /// </summary>
        public void Insert(int index, IVMetaData iVMetaData)
        {
            this.List.Insert(index, iVMetaData);
        }

        protected override void OnInsert(int index, object value)
        {
            if (!(value is IVMetaData))
            {
                throw new ArgumentException("value must be of type IVMetaData.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            // Use this to take further actions if needed when removing a metadata
            // Caution: not used when calling several object methods like Clear()

            if (!(value is IVMetaData))
            {
                throw new ArgumentException("value must be of type IVMetaData.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is IVMetaData))
                throw new ArgumentException("newValue must be of type IVMetaData.", "newValue");
        }

        protected override void OnValidate(object value)
        {
            // Called before each insert, set and remove made through List. Null also fails the
            // check, so null entries are never stored this way.
            if (!(value is IVMetaData))
                throw new ArgumentException("value must be of type IVMetaData.");
        }
    }

}
