/*
 * Typed wrapper over CollectionBase for IptcValue items. The indexer, Add, Remove and Insert cast
 * through the untyped inner List. The hook overrides reject any object that is not an IptcValue,
 * including null, with an ArgumentException. Both lookups scan the list in order and return the
 * first hit.
 */
using System;

namespace ImageStoreNET.Classes.Data
{
    public class IptcValueList : System.Collections.CollectionBase
    {
        public IptcValue this[int i]
        {
            get { return ((IptcValue)List[i]); }
            set { List[i] = value; }
        }
        public int Add(IptcValue iptcValue)
        {
            return (List.Add(iptcValue));
        }
        public void Remove(IptcValue iptcValue)
        {
            List.Remove(iptcValue);
        }

        /// <summary>
        /// Compares with ==, so a match follows IptcValue's equality operator; returns -1 when
        /// nothing matches.
        /// </summary>
        public int GetIndex(IptcValue iptcValue)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == iptcValue)
                {
                    return i;
                }
            }
            return -1;
        }
        public void Insert(int index, IptcValue iptcValue)
        {
            List.Insert(index, iptcValue);
        }

        /// <summary>
        /// Returns the first item whose KeyID equals id, or null, so later items with the same key
        /// are never reached.
        /// </summary>
        public IptcValue GetByKeyId(int id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].KeyID == id)
                {
                    return this[i];
                }
            }
            return null;
        }

        protected override void OnInsert(int index, object value)
        {
            if (!(value is IptcValue))
            {
                throw new ArgumentException("value must be of type IptcValue.", "value");
            }
        }
        protected override void OnRemove(int index, object value)
        {
            if (!(value is IptcValue))
            {
                throw new ArgumentException("value must be of type IptcValue.", "value");
            }
        }
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is IptcValue))
            {
                throw new ArgumentException("newValue must be of type IptcValue.", "newValue");
            }
        }
        /// <summary>
        /// CollectionBase calls OnValidate before inserting, removing or setting through List, so
        /// this check covers each of those paths.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (!(value is IptcValue))
            {
                throw new ArgumentException("value must be of type IptcValue.");
            }
        }
    }
}
