/*
 * Strongly typed list of IVFileData built on CollectionBase. Add, Insert, Remove and the indexer
 * go through List, so OnValidate rejects anything that is not an IVFileData, null included.
 * AddRange, RemoveRange and Sort work on InnerList and bypass those hooks.
 */
using System;

using System.Collections;

using ImageStoreNET.Developer.Core;
using ImageStoreNET.Classes;

namespace ImageStoreNET.Developer.Core
{
	/// <summary>
	/// IVFileDataCollection
	/// </summary>
	public class IVFileDataCollection : CollectionBase
	{
		public IVFileData this[int i]
		{
			get { return (IVFileData)List[i];}
			set { List[i] = value; }
		}
		public IVFileDataCollection()
		{
		}
		/// <summary>
		/// Wraps each DataObject of the data-layer list in a new IVFileData and keeps the list
		/// order.
		/// </summary>
		internal IVFileDataCollection(Classes.Data.DataObjectList dataObjectList)
		{
			foreach (Classes.Data.DataObject _do in dataObjectList)
			{
				Add(new IVFileData(_do));
			}
		}

		public int Add(IVFileData iVFileData)
		{
			return List.Add(iVFileData);
		}
		public void AddRange(IVFileDataCollection files)
		{
			InnerList.AddRange(files);
		}

		public void Remove(IVFileData fileData)
		{
			List.Remove(fileData);
		}

		public void RemoveRange(int index, int count)
		{
			InnerList.RemoveRange(index,count);
		}

		public int GetIndex(IVFileData iVFileData)
		{
			// Linear scan comparing with ==. It returns the first matching index, or -1 when the
			// item is absent.
			for (int i = 0; i < Count; i++)
			{
                if (this[i] == iVFileData)
                    return i;
			}
			return -1;
		}

		public void Insert(int index, IVFileData iVFileData)
		{
			List.Insert(index, iVFileData);
		}

		public void Sort(System.Collections.IComparer comparer)
		{
			// Sorts in place. With a null comparer, ArrayList.Sort falls back to each element's
			// IComparable.
			InnerList.Sort(comparer);
		}

		protected override void OnInsert(int index, object value)
		{
				if (!(value is IVFileData))
					throw new ArgumentException("value must be of type IVFileData.", "value");
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is IVFileData))
				throw new ArgumentException("value must be of type IVFileData.", "value");
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is IVFileData))
				throw new ArgumentException("newValue must be of type IVFileData.", "newValue");
		}


		protected override void OnValidate(object value)
		{
			if (!(value is IVFileData))
				throw new ArgumentException("value must be of type IVFileData.");
		}
	}
}
