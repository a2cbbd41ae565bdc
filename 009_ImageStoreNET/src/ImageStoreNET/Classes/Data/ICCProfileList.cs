/*
 * Keeps a typed, ordered list of ICCProfile objects on top of CollectionBase, with indexing, add,
 * remove, insert and a lookup by position. The overridden hooks run on every change and throw
 * ArgumentException for any value that is not an ICCProfile, so the casts in the indexer cannot
 * fail on stored items.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	public class ICCProfileList : CollectionBase
	{
		public ICCProfile this[int i]
		{
			get { return (ICCProfile) List[i]; }
			set { List[i] = value; }
		}

		public ICCProfileList()
		{
		}

		public int Add(ICCProfile iCCProfile)
		{
			return List.Add(iCCProfile);
		}

		public void Remove(ICCProfile iCCProfile)
		{
			List.Remove(iCCProfile);
		}

		/// <summary>
		/// Uses == against each entry and returns the first match, or -1 when the profile is
		/// absent.
		/// </summary>
		public int GetIndex(ICCProfile iCCProfile)
		{
			for(int i=0;i<Count;i++)
				if(this[i] == iCCProfile)
					return i;

			return -1;
		}

		public void Insert(int index, ICCProfile iCCProfile)
		{
			List.Insert(index, iCCProfile);
		}

		protected override void OnInsert(int index, Object value)
		{
			if(!(value is ICCProfile))
				throw new ArgumentException("value must be of type ICCProfile.", "value");
		}

		protected override void OnRemove(int index, Object value)
		{
			if(!(value is ICCProfile))
				throw new ArgumentException("value must be of type ICCProfile.", "value");
		}

		protected override void OnSet(int index, Object oldValue, Object newValue)
		{
			if(!(newValue is ICCProfile))
				throw new ArgumentException("newValue must be of type ICCProfile.", "newValue");
		}

		/// <summary>
		/// Also runs for a null value, which the type check rejects as well.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if(!(value is ICCProfile))
				throw new ArgumentException("value must be of type ICCProfile.");
		}
	}
}
