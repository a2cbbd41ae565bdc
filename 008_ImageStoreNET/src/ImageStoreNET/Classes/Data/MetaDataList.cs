/*
 * Typed MetaData collection built on CollectionBase. It offers lookups by id, type, IPTC key and
 * case-insensitive name, sorting, and construction from a comma-separated id string resolved
 * through DataFactory. Contains and RemoveByMetaDataId match items by MetaDataId, while
 * Remove(MetaData) goes through List.Remove. The hook overrides require each stored object's
 * runtime type to equal MetaData.Type. Two IComparer classes order items by translated name or by
 * plain name, put unnamed items first, and order two unnamed items by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ImageStoreNET.Classes.Data
{
    public class MetaDataList : CollectionBase, IMetaDataList
    {
        public MetaData this[int i]
        {
            get { return ((MetaData)List[i]); }
            set { List[i] = value; }
        }

        MetaData IMetaDataList.this[int i]
        {
            // The interface indexer uses as, so an entry that is not MetaData yields null instead
            // of an invalid cast exception.
            get { return List[i] as MetaData; }
        }

        public MetaData this[string name]
        {
            get
            {
                foreach (MetaData metaData in base.List)
                {
                    // Both sides are lowered, so the name "Title" finds an item named "TITLE"; the
                    // first match wins.
                    if (metaData.Name.ToLower().Equals(name.ToLower()))
                    {
                        return metaData;
                    }
                }
                return null;
            }
            set
            {
                for (int i = 0; i < base.List.Count; i++)
                {
                    if (((MetaData)base.List[i]).Name.ToLower().Equals(name.ToLower()))
                    {
                        base.List[i] = value;
                        return;
                    }
                }

                // The setter only replaces an existing entry and never appends one, so an unknown
                // name throws.
                throw new ApplicationException(name + " is not a valid metadata name");
            }
        }

        public MetaDataList Clone
        {
            get
            {
                // The new list holds the same MetaData objects, so a change to an item shows in
                // both lists; only membership is independent.
                MetaDataList list = new MetaDataList();
                foreach (MetaData md in this)
                {
                    list.Add(md);
                }
                return list;
            }
        }

        public MetaDataList() { }
        public MetaDataList(string csvMetaDataId)
        {
            if (!string.IsNullOrEmpty(csvMetaDataId))
            {
                string[] stringMdArray = csvMetaDataId.Split(',');
                foreach (string stringMd in stringMdArray)
                {
                    var metaDataId = Se.AlteTec.StringUtil.ToInt32(stringMd);
                    var type = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metaDataId);
                    // Ids whose lookup returns null are skipped, and an id already added is not
                    // added again, so "4,7,4" yields at most two items.
                    if (type != null && GetMetaDataByMetaDataId(metaDataId) == null)
                    {
                        Add(type);
                    }
                }
            }
        }

        public int Add(MetaData metaData)
        {
            return List.Add(metaData);
        }

        /// <summary>
        /// Returns the index each item received, in order; unlike the string constructor, it also
        /// adds duplicates.
        /// </summary>
        public int[] AddRange(MetaDataList list)
        {
            List<int> addedIndexes = new List<int>();
            foreach (MetaData metaData in list)
            {
                addedIndexes.Add(List.Add(metaData));
            }
            return addedIndexes.ToArray();
        }

        public MetaData GetMetaDataByMetaDataId(int metaDataId)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].MetaDataId == metaDataId)
                {
                    return this[i];
                }
            }
            return null;
        }

        public MetaData GetMetaDataByMetaDataType(MetaDataTypes type)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].MetaDataType.MetaDataTypeEnum == type)
                {
                    return this[i];
                }
            }
            return null;
        }

        public MetaDataList GetMetaDataByIptcKeyId(int iptcKeyId)
        {
            var returnList = new MetaDataList();
            foreach (MetaData metaData in this)
            {
                if (metaData.IptcKeyID == iptcKeyId)
                {
                    returnList.Add(metaData);
                }
            }
            return returnList;
        }

        public void Remove(MetaData metaData)
        {
            List.Remove(metaData);
        }

        public void RemoveByMetaDataId(int metaDataId)
        {
            // Walks backwards so that RemoveAt does not shift items still to be checked; every
            // item with the id is removed.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].MetaDataId == metaDataId)
                {
                    RemoveAt(i);
                }
            }
        }

        public void SortByTranslatedName()
        {
            MetaDataTranslatedNameComparer comparer = new MetaDataTranslatedNameComparer();
            // Sorting InnerList directly reorders the existing items without calling the OnSet
            // hooks.
            base.InnerList.Sort(comparer);
        }

        public void SortByName()
        {
            MetaDataNameComparer comparer = new MetaDataNameComparer();
            base.InnerList.Sort(comparer);
        }



        public bool Contains(MetaData metaData)
        {
            // Matches by MetaDataId, not by reference; a null argument returns false rather than
            // throwing.
            return metaData != null && Contains(metaData.MetaDataId);
        }

        public bool Contains(int metadataID)
        {
            return GetMetaDataByMetaDataId(metadataID) != null;
        }

        protected override void OnInsert(int index, object value)
        {
            // Unlike the is tests in IptcValueList, this requires the runtime type to equal
            // MetaData.Type exactly, so derived types are not allowed.
            if (value.GetType() != MetaData.Type)
            {
                throw new ArgumentException("value must be of type MetaData.",
                                            "value");
            }
        }
        protected override void OnRemove(int index, object value)
        {
            if (value.GetType() != MetaData.Type)
            {
                throw new ArgumentException("value must be of type MetaData.",
                                            "value");
            }
        }
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (newValue.GetType() != MetaData.Type)
            {
                throw new ArgumentException("newValue must be of type MetaData.", "newValue");
            }
        }
        protected override void OnValidate(object value)
        {
            // CollectionBase runs OnValidate before insert, remove and set, so every path through
            // List passes this check.
            if (value.GetType() != MetaData.Type)
            {
                throw new ArgumentException("value must be of type MetaData.");
            }
        }
    }

    /// <summary>
    /// Orders MetaData by TranslatedName for SortByTranslatedName.
    /// </summary>
    public class MetaDataTranslatedNameComparer : IComparer
    {
        public int Compare(object a, object b)
        {
            if (a is MetaData && b is MetaData)
            {
                return Compare((MetaData)a, (MetaData)b);
            }
            // Falls back to comparing ToString text when either argument is not MetaData.
            return a.ToString().CompareTo(b.ToString());
        }

        public int Compare(MetaData a, MetaData b)
        {
            // When both are named, the translated names are compared as strings. When both are
            // null, they are ordered by MetaDataId, so ids 3 and 9 give -1. When only one is null,
            // the unnamed item sorts first.
            if ((a.TranslatedName != null) && (b.TranslatedName != null))
            {
                return a.TranslatedName.CompareTo(b.TranslatedName);
            }
            else if ((a.TranslatedName == null) && (b.TranslatedName == null))
            {
                return a.MetaDataId.CompareTo(b.MetaDataId);
            }
            else if (a.TranslatedName == null)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

    }

    /// <summary>
    /// Applies the same ordering rules as MetaDataTranslatedNameComparer to Name, for SortByName.
    /// </summary>
    public class MetaDataNameComparer : IComparer
    {
        public int Compare(object a, object b)
        {
            if (a is MetaData && b is MetaData)
            {
                return Compare((MetaData)a, (MetaData)b);
            }
            return a.ToString().CompareTo(b.ToString());
        }

        public int Compare(MetaData a, MetaData b)
        {

            if ((a.Name != null) && (b.Name != null))
            {
                return a.Name.CompareTo(b.Name);
            }
            else if ((a.Name == null) && (b.Name == null))
            {
                return a.MetaDataId.CompareTo(b.MetaDataId);
            }
            else if (a.Name == null)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

    }
}
