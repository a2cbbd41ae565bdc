/*
 * Non-generic IList wrapper around a List<ImageMaskSettings>, usable where an untyped list is
 * expected while holding only mask settings. Each member forwards to the inner list. Members
 * taking object cast to ImageMaskSettings first, so a value of another type throws
 * InvalidCastException. Add relies on the inner list's IList.Add, which throws ArgumentException
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Classes.Data
{
	public class ImageMaskSettingsList : IList
	{
		private List<ImageMaskSettings> _items;

		public ImageMaskSettingsList()
		{
			_items = new List<ImageMaskSettings>();
		}

		#region IList Members

		public int Add(object value)
		{
			return ((IList)_items).Add(value);
		}

		public void Clear()
		{
			_items.Clear();
		}

		public bool Contains(object value)
		{
			return _items.Contains((ImageMaskSettings) value);
		}

		public int IndexOf(object value)
		{
			return _items.IndexOf((ImageMaskSettings) value);
		}

		public void Insert(int index, object value)
		{
			_items.Insert(index, (ImageMaskSettings) value);
		}

		public bool IsFixedSize
		{
			get { return ((IList)_items).IsFixedSize; }
		}

		public bool IsReadOnly
		{
			get { return ((IList)_items).IsReadOnly; }
		}

		public void Remove(object value)
		{
			_items.Remove((ImageMaskSettings) value);
		}

		public void RemoveAt(int index)
		{
			_items.RemoveAt(index);
		}

		/// <summary>
		/// The indexer is reachable only through an IList reference, and reads return the stored
		/// settings as object.
		/// </summary>
		object IList.this[int index]
		{
			get
			{
				return _items[index];
			}
			set
			{
				_items[index] = (ImageMaskSettings) value;
			}
		}

		#endregion

		#region ICollection Members

		public void CopyTo(Array array, int index)
		{
			((ICollection) _items).CopyTo(array, index);
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool IsSynchronized
		{
			get { return ((ICollection) _items).IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return ((ICollection) _items).SyncRoot; }
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns the inner list's enumerator, so changing the list during a foreach throws
		/// InvalidOperationException.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion
	}
}
