using System;
using System.Collections;

namespace Se.AlteTec
{
	/// <summary>
	/// A list of ints.
	/// </summary>
	public class IntList : CollectionBase
	{
		public IntList()
		{}

		/// <summary>
		/// A copy of count items of list, from index start.
		/// </summary>
		public IntList(IntList list, int start, int count)
		{
			for (int i = start; i < start + count; i++)
				List.Add(list[i]);
		}

		public int this[int index]
		{
			get { return (int)List[index]; }
			set { List[index] = value; }
		}

		public int Add(int value)
		{
			return List.Add(value);
		}

		public bool Contains(int value)
		{
			return List.Contains(value);
		}
	}
}
