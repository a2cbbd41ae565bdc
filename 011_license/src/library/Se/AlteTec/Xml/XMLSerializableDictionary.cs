using System;
using System.Collections;

namespace Se.AlteTec.Xml
{
	/// <summary>
	/// An ordered string dictionary that XmlSerializer writes as a list of XMLSerializableDictionaryItem.
	/// </summary>
	public class XMLSerializableDictionary : CollectionBase
	{
		public XMLSerializableDictionaryItem this[int index]
		{
			get { return (XMLSerializableDictionaryItem)List[index]; }
		}

		/// <summary>
		/// Gets the value of a key (null if it is not there), or sets it, adding the key if needed.
		/// </summary>
		public string this[string key]
		{
			get
			{
				XMLSerializableDictionaryItem item = Find(key);
				return item == null ? null : item.Value;
			}
			set
			{
				XMLSerializableDictionaryItem item = Find(key);
				if (item == null)
					Add(key, value);
				else
					item.Value = value;
			}
		}

		public int Add(XMLSerializableDictionaryItem item)
		{
			return List.Add(item);
		}

		public int Add(string key, string value)
		{
			return Add(new XMLSerializableDictionaryItem(key, value));
		}

		XMLSerializableDictionaryItem Find(string key)
		{
			foreach (XMLSerializableDictionaryItem item in List)
			{
				if (item.Key == key)
					return item;
			}
			return null;
		}
	}
}
