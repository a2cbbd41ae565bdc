using System.Collections.Generic;

namespace ImageVaultOfficeData
{
	/// <summary>
	/// A dictionary that returns the default value for a missing key and lets Add replace an existing entry.
	/// </summary>
	public class DictionaryWrapper<TKey, TValue>
	{
		/// <summary>
		/// Missing keys are never stored; the getter reads through TryGetValue and nothing adds
		/// entries on a miss.
		/// </summary>
		private Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

		public TValue this[TKey key]
		{
			get
			{
				TValue value;
				if (_items.TryGetValue(key, out value))
				{
					return value;
				}
				// A missing key gives default(TValue) instead of throwing, so null for reference
				// types and 0 for numbers.
				return default(TValue);
			}
			set
			{
				_items[key] = value;
			}
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool ContainsKey(TKey key)
		{
			return _items.ContainsKey(key);
		}

		/// <summary>
		/// Overwrites an existing key instead of throwing, same as the indexer setter.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			_items[key] = value;
		}

		public bool Remove(TKey key)
		{
			return _items.Remove(key);
		}

		public void Clear()
		{
			_items.Clear();
		}
	}
}
