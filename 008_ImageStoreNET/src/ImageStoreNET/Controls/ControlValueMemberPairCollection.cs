/*
 * Keeps an ordered list of ControlValueMemberPair objects on top of CollectionBase. The indexer,
 * Add, Remove and Insert all work through the inner List, and the overridden hooks throw
 * ArgumentException for any value that is not a ControlValueMemberPair, null included.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Controls
{
	public class ControlValueMemberPairList : System.Collections.CollectionBase
	{
		public ControlValueMemberPair this[int i]
		{
			get
			{
				return (ControlValueMemberPair)List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		public ControlValueMemberPairList() {}

		public int Add(ControlValueMemberPair controlValueMemberPair)
		{
			return List.Add(controlValueMemberPair);
		}

		public void Remove(ControlValueMemberPair controlValueMemberPair)
		{
			List.Remove(controlValueMemberPair);
		}

		/// <summary>
		/// Compares by reference, so it returns the first slot holding this very instance, or -1
		/// when none does, even if a pair with the same control and member is stored.
		/// </summary>
		public int GetIndex(ControlValueMemberPair controlValueMemberPair)
		{
			for(int i=0; i < Count; i++)
				if(this[i] == controlValueMemberPair)
					return i;
			return -1;
		}

		public void Insert(int index, ControlValueMemberPair controlValueMemberPair)
		{
			List.Insert(index, controlValueMemberPair);
		}

		/// <summary>
		/// CollectionBase calls OnValidate and these hooks before it changes the inner list, so a
		/// throw here leaves the collection as it was.
		/// </summary>
		protected override void OnInsert(int index, object value)
		{
			if (!(value is ControlValueMemberPair))
				throw new ArgumentException("value must be of type ControlValueMemberPair.", "value");
		}
		protected override void OnRemove(int index, object value)
		{
			if (!(value is ControlValueMemberPair))
				throw new ArgumentException("value must be of type ControlValueMemberPair.", "value");
		}
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is ControlValueMemberPair))
				throw new ArgumentException("newValue must be of type ControlValueMemberPair.", "newValue");
		}
		protected override void OnValidate(object value)
		{
			if (!(value is ControlValueMemberPair))
				throw new ArgumentException("value must be of type ControlValueMemberPair.");
		} 

	}
}
