/*
 * Typed list of file data entries built on CollectionBase, filled from a data object list with one
 * entry per object. Add, Remove, Insert and the indexer go through List and the type-checking
 * hooks. AddRange, RemoveRange and Sort work on InnerList and so skip those hooks.
 */
using System;
using System.Collections;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	public class IVFileDataCollection : CollectionBase
	{
		public IVFileData this[int i]
		{
			get { return (IVFileData) this.List[i]; }
			set { this.List[i] = value; }
		}

		public IVFileDataCollection()
		{
		}

		internal IVFileDataCollection( DataObjectList dataObjectList )
		{
			foreach(DataObject obj in dataObjectList)
			{
				this.Add(new IVFileData(obj));
			}
		}

		public int Add(IVFileData iVFileData)
		{
			return this.List.Add(iVFileData);
		}

		public void AddRange(IVFileDataCollection files)
		{
			// Working on InnerList bypasses OnValidate and OnInsert, so the added entries get no
			// type check; ArrayList throws on a null argument.
			InnerList.AddRange(files);
		}

		public void Remove(IVFileData fileData)
		{
			this.List.Remove(fileData);
		}

        public void RemoveRange(int index, int count)
		{
			InnerList.RemoveRange(index, count);
		}

		/// <summary>
		/// Matches by reference and returns the first index found, or -1.
		/// </summary>
		public int GetIndex(IVFileData iVFileData)
		{
			for(int i = 0; i < this.Count; i++)
			{
				if(this[i] == iVFileData) 
				{
					return i;
				}
			}

			return -1;
		}

		public void Insert(int index, IVFileData iVFileData)
		{
			this.List.Insert(index, iVFileData);
		}

        /// <summary>
        /// Sorts in place; with a null comparer, ArrayList.Sort falls back to each element's
        /// IComparable.
        /// </summary>
        public void Sort( IComparer comparer )
		{
			this.InnerList.Sort( comparer );
		}

		protected override void OnInsert(int index, object value)
		{
			if (!(value is IVFileData))
			{
				throw new ArgumentException("value must be of type IVFileData.", "value");
			}
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is IVFileData))
			{
				throw new ArgumentException("value must be of type IVFileData.", "value");
			}
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is IVFileData))
			{
				throw new ArgumentException("newValue must be of type IVFileData.", "newValue");
			}
		}

		protected override void OnValidate(object value)
		{
			if (!(value is IVFileData))
			{
				throw new ArgumentException("value must be of type IVFileData.");
			}
		}
	}
}
