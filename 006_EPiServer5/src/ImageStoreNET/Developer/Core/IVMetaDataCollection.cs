using System;
using System.Collections;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	/// <summary>
	/// Class that represents the file metadatas. 
    /// This class is a collection of the <see cref="ImageStoreNET.Developer.Core.IVMetaData">IVMetaData</see>-class.
	/// </summary>
	public class IVMetaDataCollection : CollectionBase, IMetaDataList
	{
		/// <summary>
		/// Indexer to get to a value in the metadata collection.
		/// </summary>
		public IVMetaData this[Int32 i]
		{
			get { return (IVMetaData)List[i];}
			set { List[i] = value; }
		}

        /// <summary>
        /// The explicit IMetaDataList indexer returns the wrapped MetaData. The cast holds because
        /// OnValidate admits only IVMetaData values.
        /// </summary>
        MetaData IMetaDataList.this[Int32 i] {
            get { return ((IVMetaData)List[i])._metaData; }
        }
		
        /// <summary>
        /// Indexer to get to a metadata by its original name.
        /// </summary>
		public IVMetaData this[String name]
		{
			get 
			{		
				foreach (IVMetaData metadataTmp in List)
				{
					// Only OriginalName is compared, ignoring case; unlike the category
					// collection, the translated Name is not tried. The first match wins, and a
					// null name throws.
					if (metadataTmp.OriginalName.ToLower().Equals(name.ToLower())) 
					{
						return metadataTmp;
					}
				}
				return null;
				
			}
			set 
			{	
				for (int i=0;i<List.Count; i++)
				{
					if (((IVMetaData)List[i]).OriginalName.ToLower().Equals(name.ToLower())) 
					{
						List[i] = value;
						return;
					}
				}
				// The setter only replaces an existing entry with that name; an unknown name
				// throws instead of adding one.
				throw new ApplicationException(name + " is not a valid metadata name");
				
			}
		}

        public IVMetaDataCollection() {
        }

		/// <summary>
		/// A null entry in the source list makes the IVMetaData constructor throw, so construction
		/// stops partway.
		/// </summary>
		internal IVMetaDataCollection(MetaDataList metaDataList)
		{
			foreach (MetaData metaData in metaDataList)
			{
				this.Add(new IVMetaData(metaData));
			}
		}
		
		/// <summary>
		/// Add meatadata
		/// </summary>
		/// <param name="metaData">
		/// A IVMetaData object with metadata to associate with file.
		/// </param>
		/// <seealso cref="ImageStoreNET.Developer.Core.IVMetaData" />.
		public Int32 Add(IVMetaData metaData)
		{
			return List.Add(metaData);
		}

		/// <summary>
		/// Remove metadata
		/// </summary>
		/// <param name="iVMetaData">
		/// A IVMetaData object with metadata to associate with file.
		/// </param>
		/// <seealso cref="ImageStoreNET.Developer.Core.IVMetaData" />.
		public void Remove(IVMetaData iVMetaData) 
		{
			List.Remove(iVMetaData);
		}

		/// <summary>
		/// Gets index of metadata
		/// </summary>
		/// <param name="iVMetaData">
		/// A IVMetaData object with metadata to search an index for.
		/// </param>
		/// <returns>
		/// -1 if not found.
		/// </returns>
		/// <seealso cref="ImageStoreNET.Developer.Core.IVMetaData" />.
		public Int32 GetIndex(IVMetaData iVMetaData) 
		{
			for (int i = 0; i < this.Count; i++) 
			{
				if (this[i]==iVMetaData) 
				{
					return i;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Get metadata by id. 
		/// </summary>
        /// <param name="ivMetadataID">
		/// An integer id of the metadata.
        /// </param>
		/// <returns>
		/// IVMetaData, if the metadata id found. Null if not found.
		/// </returns>
		/// <seealso cref="ImageStoreNET.Developer.Core.IVMetaData" />.	
		public IVMetaData GetByID(Int32 ivMetadataID) {
			for (int i = 0; i < this.Count; i++) 
			{
				// Id loads lazily on each entry as the scan reaches it. The first entry with a
				// matching id wins, and null is returned when there is none.
				if (this[i].Id==ivMetadataID) 
				{
					return this[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Inserts metadata at an index.
		/// </summary>
		/// <param name="index">
		/// Index of IVMetaData in collection.
		/// </param>
		/// <param name="iVMetaData">
		/// A IVMetaData object to insert.
		/// </param>
		/// <seealso cref="ImageStoreNET.Developer.Core.IVMetaData" />.
		public void Insert(Int32 index, IVMetaData iVMetaData) 
		{
			List.Insert(index, iVMetaData);
		}
		
		protected override void OnInsert(Int32 index, Object value)
		{
			if (!(value is IVMetaData))
			{
				throw new System.ArgumentException("value must be of type IVMetaData.", "value");
			}
		}

		protected override void OnRemove(Int32 index, Object value)
		{
			if (!(value is IVMetaData))
			{
				throw new System.ArgumentException("value must be of type IVMetaData.", "value");
			}
		}

		protected override void OnSet(Int32 index, Object oldValue, Object newValue)
		{
			if (!(newValue is IVMetaData))
			{
				throw new System.ArgumentException("newValue must be of type IVMetaData.", "newValue");
			}
		}

		/// <summary>
		/// CollectionBase calls OnValidate before every add, insert, set and remove, so a null or
		/// foreign value is rejected before the other hooks run.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if (!(value is IVMetaData))
			{
				throw new System.ArgumentException("value must be of type IVMetaData.");
			}
		}
		
	}	
}
