using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Typed wrapper over CollectionBase; the On* hooks reject anything that is not an IptcValue,
	/// null included.
	/// </summary>
	public class IptcValueList : CollectionBase
	{
		public IptcValue this[int i]
		{
			// The argument passed into the indexer
			// is used to identify the particular list
			// element being managed.
			get 
			{
				return ((IptcValue)List[i]); 
			}
			set 
			{
				List[i] = value; 
			}
		}

		public IptcValueList()
		{
		}

		public int Add(IptcValue iptcValue)
		{
			return List.Add(iptcValue);
		}

		public void Remove(IptcValue iptcValue)
		{
			List.Remove(iptcValue);
		}

		/// <summary>
		/// Compares references, so an equal but separate instance is not found.
		/// </summary>
		public int GetIndex(IptcValue iptcValue)
		{
			for(int i=0; i<Count; i++)
			{
				if(this[i] == iptcValue)
				{
					return i;
				}
			}

			return -1;
		}

		public void Insert(int index, IptcValue iptcValue)
		{
			List.Insert(index, iptcValue);
		}

		/// <summary>
		/// Retreives a IptcValue object based upon the provided key id.
		/// </summary>
		/// <param name="id">The id of the key that the value should match.</param>
		/// <returns>The IptcValue that was found, or <code>null</code> if no value was found for the specified key.</returns>
		public IptcValue GetByKeyId(int id)
		{
			// When several values share a key ID, only the first in list order is returned.
			for(int i=0; i < Count; i++)
			{
				if(this[i].KeyID == id)
				{
					return this[i];
				}
			}

			return null;
		}

		// Implementation of the CollectionBase abstract class OnInsert method.
		// The OnInsert method executes before a new item is added to the collection.
		protected override void OnInsert(int index, object value)
		{
			if(!(value is IptcValue))
			{
				throw new ArgumentException("value must be of type IptcValue.", "value");
			}
		}

		// Implementation of the CollectionBase abstract class OnRemove method.
		// The OnRemove method executes before an item is removed from the collection. 
		protected override void OnRemove(int index, object value)
		{
			if(!(value is IptcValue))
			{
				throw new ArgumentException("value must be of type IptcValue.", "value");
			}
		}

		// Implementation of the CollectionBase abstract class OnSet method.
		// The OnSet method executes before an existing item is changed.
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if(!(newValue is IptcValue))
			{
				throw new ArgumentException("newValue must be of type IptcValue.", "newValue");
			}
		}

		// Executes when a caller interacts with the list.
		protected override void OnValidate(object value)
		{
			if(!(value is IptcValue))
			{
				throw new ArgumentException("value must be of type IptcValue.");
			}
		}
	}
}
