using System;
using System.Collections;
using System.Text;

namespace Se.AlteTec
{
	/// <summary>
	/// A list of strings.
	/// </summary>
	public class StringList : CollectionBase
	{
		public StringList()
		{}

		public string this[int index]
		{
			get { return (string)List[index]; }
			set { List[index] = value; }
		}

		public int Add(string value)
		{
			return List.Add(value);
		}

		public void AddRange(StringList list)
		{
			foreach (string value in list)
				List.Add(value);
		}

		/// <summary>
		/// The index of value (compared without regard to case), or -1.
		/// </summary>
		public int GetIndex(string value)
		{
			for (int i = 0; i < List.Count; i++)
			{
				if (string.Compare((string)List[i], value, true) == 0)
					return i;
			}
			return -1;
		}

		public bool Contains(string value)
		{
			return GetIndex(value) > -1;
		}

		/// <summary>
		/// The strings joined with separator.
		/// </summary>
		public string ToString(string separator)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < List.Count; i++)
			{
				if (i > 0)
					sb.Append(separator);
				sb.Append((string)List[i]);
			}
			return sb.ToString();
		}
	}
}
