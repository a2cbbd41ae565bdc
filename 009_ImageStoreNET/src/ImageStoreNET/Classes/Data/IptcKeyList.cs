using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	public class IptcKeyList : CollectionBase
	{
		public IptcKey this[int i]
		{
			// The argument passed into the indexer
			// is used to identify the particular list
			// element being managed.
			get 
			{
				return ((IptcKey)List[i]); 
			}
			set 
			{
				List[i] = value; 
			}
		}

		public IptcKeyList()
		{
		}

		public int Add(IptcKey iptcKey)
		{
			return List.Add(iptcKey);
		}

		public void Remove(IptcKey iptcKey)
		{
			List.Remove(iptcKey);
		}

		/// <summary>
		/// Compares references, so an equal but separate instance is not found.
		/// </summary>
		public int GetIndex(IptcKey iptcKey)
		{
			for(int i=0; i<Count; i++)
			{
				if(this[i] == iptcKey)
				{
					return i;
				}
			}

			return -1;
		}

		public void Insert(int index, IptcKey iptcKey)
		{
			List.Insert(index, iptcKey);
		}

		/// <summary>
		/// Returns the first key with the ID, or null.
		/// </summary>
		public IptcKey GetById(int id)
		{
			for(int i=0; i < Count; i++)
			{
				if(this[i].ID == id)
				{
					return this[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Exact, case-sensitive match on Name. The first match wins and null is returned when
		/// nothing matches.
		/// </summary>
		public IptcKey GetByName(string name)
		{
			foreach (IptcKey key in this)
			{
				if (key.Name.Equals(name))
				{
					return key;
				}
			}

			return null;
		}

		// Implementation of the CollectionBase abstract class OnInsert method.
		// The OnInsert method executes before a new item is added to the collection.
		protected override void OnInsert(int index, object value)
		{
			if(!(value is IptcKey))
			{
				throw new ArgumentException("value must be of type IptcKey.", "value");
			}
		}

		// Implementation of the CollectionBase abstract class OnRemove method.
		// The OnRemove method executes before an item is removed from the collection. 
		protected override void OnRemove(int index, object value)
		{
			if(!(value is IptcKey))
			{
				throw new ArgumentException("value must be of type IptcKey.", "value");
			}
		}

		// Implementation of the CollectionBase abstract class OnSet method.
		// The OnSet method executes before an existing item is changed.
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if(!(newValue is IptcKey))
			{
				throw new ArgumentException("newValue must be of type IptcKey.", "newValue");
			}
		}

		// Executes when a caller interacts with the list.
		protected override void OnValidate(object value)
		{
			if(!(value is IptcKey))
			{
				throw new ArgumentException("value must be of type IptcKey.");
			}
		}
	}
}
