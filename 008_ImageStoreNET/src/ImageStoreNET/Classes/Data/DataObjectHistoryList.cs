using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// CollectionBase holding only DataObjectHistory items. The hooks below reject anything else,
	/// and they reject null as well, because "is" is false for null.
	/// </summary>
	public class DataObjectHistoryList : CollectionBase
	{
		/// <summary>
        /// Gets or sets the DataObjectHistory at the specified index.
        /// </summary>
		public DataObjectHistory this[int i]
		{
			get{ return (DataObjectHistory) List[i];}
			set{ List[i] = value;}
		}

        /// <summary>
        /// Adds the specified dataObjectHistory.
        /// </summary>
        /// <param name="dataObjectHistory">The dataObjectHistory.</param>
		public int Add(DataObjectHistory dataObjectHistory)
		{
			return List.Add(dataObjectHistory);
		}

        /// <summary>
        /// Removes the specified dataObjectHistory.
        /// </summary>
        /// <param name="dataObjectHistory">The dataObjectHistory.</param>
		public void Remove(DataObjectHistory dataObjectHistory)
		{
			List.Remove(dataObjectHistory);
		}

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <param name="dataObjectHistory">The dataObjectHistory.</param>
		public int GetIndex(DataObjectHistory dataObjectHistory)
		{
			for(var i = 0;i < Count; i++)
			{
				// == compares as DataObjectHistory, which is reference equality unless that type
				// overloads the operator.
				if (this[i] == dataObjectHistory)
					return i;
			}
			return -1;
		}

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="dataObjectHistory">The dataObjectHistory.</param>
        public void Insert(int index, DataObjectHistory dataObjectHistory)
		{
			List.Insert(index, dataObjectHistory);
		}

        /// <summary>
        /// Gets the by history id.
        /// </summary>
        /// <param name="id">The id.</param>
        public DataObjectHistory GetByHistoryId(int id)
        {
            for (var i = 0; i < Count; i++)
            {
                // Returns the first entry with a matching HistoryID. Any later duplicates are
                // never returned, and the result is null when nothing matches.
                if (this[i].HistoryID == id)
                    return this[i];
            }
            return null;
        }

        protected override void OnInsert(int index, object value)
		{
			// List.Add and List.Insert run OnValidate before this, so the same type check happens
			// twice.
			if (!(value is DataObjectHistory))
				throw new ArgumentException("value must be of type DataObjectHistory.", "value");
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is DataObjectHistory))
				throw new ArgumentException("value must be of type DataObjectHistory.", "value");
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is DataObjectHistory))
				throw new ArgumentException("newValue must be of type DataObjectHistory.", "newValue");
		}

		protected override void OnValidate(object value)
		{
			if (!(value is DataObjectHistory))
				throw new ArgumentException("value must be of type DataObjectHistory.");
		}
	}
}
