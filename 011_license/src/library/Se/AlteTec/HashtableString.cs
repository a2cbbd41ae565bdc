using System;
using System.Collections;
using System.Text;

namespace Se.AlteTec
{
	/// <summary>
	/// A hashtable of string keys and string values that can be parsed from and written to a
	/// string such as "a=1,b=2".
	/// </summary>
	public class HashtableString : Hashtable
	{
		public HashtableString()
		{}

		/// <summary>
		/// Gets or sets the value of a key, null if the key is not there.
		/// </summary>
		public string this[string key]
		{
			get { return (string)base[key]; }
			set { base[key] = value; }
		}

		/// <summary>
		/// Gets the value of a key, or defaultValue if the key is not there.
		/// </summary>
		public string this[string key, string defaultValue]
		{
			get
			{
				string value = this[key];
				return value == null ? defaultValue : value;
			}
		}

		public void Add(string key, string value)
		{
			base.Add(key, value);
		}

		public void Remove(string key)
		{
			base.Remove(key);
		}

		public static HashtableString Parse(string text, string keyValueSeparator, string pairSeparator)
		{
			return Parse(text, keyValueSeparator, pairSeparator, null);
		}

		/// <summary>
		/// Parses pairs such as "key=value,key2=value2"; keys and values are decoded with decoder if one is given.
		/// </summary>
		public static HashtableString Parse(string text, string keyValueSeparator, string pairSeparator, CoderDelegate decoder)
		{
			HashtableString table = new HashtableString();
			if (text == null || text.Length == 0)
				return table;
			foreach (string pair in text.Split(new string[] { pairSeparator }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index = pair.IndexOf(keyValueSeparator);
				string key = index < 0 ? pair : pair.Substring(0, index);
				string value = index < 0 ? "" : pair.Substring(index + keyValueSeparator.Length);
				if (decoder != null)
				{
					key = decoder(key);
					value = decoder(value);
				}
				table[key] = value;
			}
			return table;
		}

		/// <summary>
		/// Writes the pairs as "key=value,key2=value2"; keys and values are encoded with encoder if one is given.
		/// </summary>
		public string ToString(string keyValueSeparator, string pairSeparator, CoderDelegate encoder)
		{
			StringBuilder sb = new StringBuilder();
			foreach (DictionaryEntry entry in this)
			{
				string key = entry.Key.ToString();
				string value = entry.Value == null ? "" : entry.Value.ToString();
				if (encoder != null)
				{
					key = encoder(key);
					value = encoder(value);
				}
				if (sb.Length > 0)
					sb.Append(pairSeparator);
				sb.Append(key).Append(keyValueSeparator).Append(value);
			}
			return sb.ToString();
		}

		public string ToString(string keyValueSeparator, string pairSeparator)
		{
			return ToString(keyValueSeparator, pairSeparator, null);
		}
	}
}
