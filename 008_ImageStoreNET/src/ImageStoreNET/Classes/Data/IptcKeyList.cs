/*
 * A list that accepts only IptcKey items, with lookups by ID and by name. The typed members pass
 * through to the CollectionBase inner list, whose OnValidate, OnInsert, OnRemove and OnSet
 * overrides throw ArgumentException for any other type, null included. GetById and GetByName scan
 * the stored items in order and return the first match or null.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for IptcKeyList.
	/// </summary>
	public class IptcKeyList : CollectionBase
	{
        public IptcKey this[int i]
        {
            get => (IptcKey) List[i];

            set => List[i] = value;
        }

        public int Add(IptcKey iptcKey)
		{
			return List.Add(iptcKey);
		}

        public void Remove(IptcKey iptcKey)
		{
			List.Remove(iptcKey);
		}

        /// <summary>
        /// Returns the index of the first item that is == to the argument, or -1 when nothing
        /// matches.
        /// </summary>
        public int GetIndex(IptcKey iptcKey)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] == iptcKey)
				{
					return i;
				}
			}
			return -1;
		}

        public void Insert(int index, IptcKey iptcKey)
		{
			List.Insert(index, iptcKey);
		}

        /// <summary>
        /// Linear scan by ID that returns the earliest matching key. It returns null when no key
        /// has that ID or when the list is empty.
        /// </summary>
        public IptcKey GetById(int id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID == id)
                {
                    return this[i];
                }
            }

            return null;
        }

        /// <summary>
        /// string.Equals(string) is an ordinal, case-sensitive comparison, so a name that differs
        /// only in case returns null.
        /// </summary>
        public IptcKey GetByName(string name)
        {
            foreach (IptcKey iptcKey in this)
            {
                if (iptcKey.Name.Equals(name))
                {
                    return iptcKey;
                }
            }

            return null;
        }

        #region Overrides
        protected override void OnInsert(int index, Object value)
        {
            if (!(value is IptcKey))
            {
                throw new ArgumentException("value must be of type IptcKey.", "value");
            }
        }

        protected override void OnRemove(int index, Object value)
        {
            if (!(value is IptcKey))
            {
                throw new ArgumentException("value must be of type IptcKey.", "value");
            }
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!(newValue is IptcKey))
            {
                throw new ArgumentException("newValue must be of type IptcKey.", "newValue");
            }
        }

        protected override void OnValidate(Object value)
        {
            if (!(value is IptcKey))
            {
                throw new ArgumentException("value must be of type IptcKey.");
            }
        }
        #endregion
    }
}
