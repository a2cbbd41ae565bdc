/*
 * Keeps an ordered list of DataObjectHistory entries on top of CollectionBase, with typed
 * indexing, add, remove and insert. Every write path goes through the overridden hooks, which
 * throw ArgumentException for any value that is not a DataObjectHistory. There are lookups by
 * position in the list and by history id.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	public class DataObjectHistoryList : CollectionBase
	{
		public DataObjectHistory this[int i]
		{
			get { return (DataObjectHistory) List[i]; }
			set { List[i] = value; }
		}

		public DataObjectHistoryList()
		{
		}

		public int Add(DataObjectHistory dataObjectHistory)
		{
			return List.Add(dataObjectHistory);
		}

		public void Remove(DataObjectHistory dataObjectHistory)
		{
			List.Remove(dataObjectHistory);
		}

		/// <summary>
		/// Compares entries with == and returns the first matching position, or -1 when the entry
		/// is absent.
		/// </summary>
		public int GetIndex(DataObjectHistory dataObjectHistory)
		{
			for(int i=0;i<Count;i++)
				if(this[i] == dataObjectHistory)
					return i;

			return -1;
		}

		public void Insert(int index, DataObjectHistory dataObjectHistory)
		{
			List.Insert(index, dataObjectHistory);
		}

		/// <summary>
		/// Linear scan that returns the first entry with the given history id, or null when none
		/// matches.
		/// </summary>
		public DataObjectHistory GetByHistoryId(int id)
		{
			for(int i=0;i<Count;i++)
				if(this[i].HistoryID == id)
					return this[i];

			return null;
		}

		protected override void OnInsert(int index, Object value)
		{
			if(!(value is DataObjectHistory))
				throw new ArgumentException("value must be of type DataObjectHistory.", "value");
		}

		protected override void OnRemove(int index, Object value)
		{
			if(!(value is DataObjectHistory))
				throw new ArgumentException("value must be of type DataObjectHistory.", "value");
		}

		protected override void OnSet(int index, Object oldValue, Object newValue)
		{
			if(!(newValue is DataObjectHistory))
				throw new ArgumentException("newValue must be of type DataObjectHistory.", "newValue");
		}

		/// <summary>
		/// Runs for adds, inserts, removes and sets alike, so a wrong type or a null is rejected
		/// before the list changes.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if(!(value is DataObjectHistory))
				throw new ArgumentException("value must be of type DataObjectHistory.");
		}
	}
}
