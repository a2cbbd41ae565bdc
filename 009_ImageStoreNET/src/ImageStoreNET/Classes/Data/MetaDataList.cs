/*
 * A collection of MetaData that accepts only exact MetaData instances, enforced by the
 * CollectionBase hooks. It can be filled from a comma-separated id string resolved through
 * DataFactory. Lookups scan linearly and return the first match, or collect all matches into a new
 * list. Removal by id drops every match. Sorting reorders the inner list by name or by translated
 * name using the two comparers defined below.
 */
using System;
using System.Collections;

using Se.AlteTec;


namespace ImageStoreNET.Classes.Data
{
    public class MetaDataList : CollectionBase
    {
        #region Properties

        public MetaData this[int i]
        {
            get { return (MetaData)this.List[i]; }
            set { this.List[i] = value; }
        }
        
        #endregion Properties

        #region Constructors

        public MetaDataList()
        {
        }

        /// <summary>
        /// Example: "3,7,3" looks up 3 and 7 in DataFactory and skips the second 3, keeping csv
        /// order. Ids that DataFactory does not find are skipped. A null or empty string gives an
        /// empty list.
        /// </summary>
        public MetaDataList(string csvMetaDataId)
        {
            if (csvMetaDataId != null && csvMetaDataId.Length > 0)
            {
                string[] stMetaDataIds = csvMetaDataId.Split(',');
                foreach (string metaDataId in stMetaDataIds)
                {
                    int id = StringUtil.ToInt32(metaDataId);
                    MetaData md = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(id);

                    // This GetMetaDataByMetaDataId searches the list being built, not DataFactory,
                    // so it is what removes repeats.
                    if (md != null && GetMetaDataByMetaDataId(id) == null) // just in case of duplicate id's in csv string
                    {
                        Add(md);
                    }
                }
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Goes through List so that OnValidate and OnInsert run before the item is stored.
        /// </summary>
        public int Add(MetaData metaData)
        {
            return this.List.Add(metaData);
        }

        /// <summary>
        /// Returns the first match for the supplied id.
        /// </summary>
        /// <param name="metaDataId"></param>
        /// <returns></returns>
        public MetaData GetMetaDataByMetaDataId(int metaDataId)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].MetaDataId == metaDataId)
                {
                    return this[i];
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns the first match for the supplied MetaDataType.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public MetaData GetMetaDataByMetaDataType(MetaDataTypes type)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // MetaDataTypeEnum is the type id cast to MetaDataTypes; every item scanned before
                // a match must have a non-null MetaDataType.
                if (this[i].MetaDataType.MetaDataTypeEnum == type)
                {
                    return this[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a list of metadata with specified iptc key.
        /// </summary>
        /// <param name="iptcKeyId"></param>
        /// <returns></returns>
        public MetaDataList GetMetaDataByIptcKeyId(int iptcKeyId)
        {
            // The new list shares the same MetaData instances. It is empty when no item has this
            // key id.
            MetaDataList mdl = new MetaDataList();

            foreach (MetaData md in this)
            {
                if (md.IptcKeyID == iptcKeyId)
                {
                    mdl.Add(md);
                }
            }
            
            return mdl;
        }

        public void Remove(MetaData metaData)
        {
            this.List.Remove(metaData);
        }

        public void RemoveByMetaDataId(int metaDataId)
        {
            // Walks backwards so that RemoveAt does not shift an unvisited element into the
            // current index; every item with the id is removed.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].MetaDataId == metaDataId)
                {
                    this.RemoveAt(i);
                }
            }
        }

        public void SortByTranslatedName()
        {
            MetaDataTranslatedNameComparer c = new MetaDataTranslatedNameComparer();
            // Sorts InnerList directly, so no OnSet hooks run while items are moved.
            this.InnerList.Sort(c);
        }

        public void SortByName()
        {
            MetaDataNameComparer c = new MetaDataNameComparer();
            this.InnerList.Sort(c);
        }

        #endregion Methods

        #region Collection overrides

        protected override void OnInsert(int index, object value)
        {
            if (value.GetType() != MetaData.Type)
            {
                throw new System.ArgumentException("value must be of type MetaData.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            if (value.GetType() != MetaData.Type)
            {
                throw new System.ArgumentException("value must be of type MetaData.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (newValue.GetType() != MetaData.Type)
            {
                throw new System.ArgumentException("newValue must be of type MetaData.", "newValue");
            }
        }

        /// <summary>
        /// CollectionBase calls OnValidate before OnInsert, OnSet and OnRemove, so each operation
        /// checks the type twice.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (value.GetType() != MetaData.Type)
            {
                throw new System.ArgumentException("value must be of type MetaData.");
            }
        }
        
        #endregion Collection overrides
    }

    /// <summary>
    /// Sorts MetaData by TranslatedName with string.CompareTo. Items whose name is null come first,
    /// and two nameless items are ordered by MetaDataId. Anything that is not MetaData is compared
    /// by its ToString text.
    /// </summary>
    public class MetaDataTranslatedNameComparer : IComparer
    {
        #region Constructors

        public MetaDataTranslatedNameComparer()
        {
        }

        #endregion Constructors

        #region Methods
        
        // Interface methods
        public int Compare(object a, object b)
        {
            if (a is MetaData && b is MetaData)
                return Compare((MetaData)a, (MetaData)b);
            else
                return ((string)a.ToString()).CompareTo(b.ToString());
        }

        // Special overload
        public int Compare(MetaData a, MetaData b)
        {
            // TranslatedName falls back to Name, so it is null only when both the translation and
            // Name are null. Example: ids 5 and 2 with no names compare as 5 against 2, putting id
            // 2 first.
            if (a.TranslatedName != null && b.TranslatedName != null)
                return a.TranslatedName.CompareTo(b.TranslatedName);
            else if (a.TranslatedName == null && b.TranslatedName == null)
                return a.MetaDataId.CompareTo(b.MetaDataId);
            else if (a.TranslatedName == null)
                return -1;
            else
                return 1;
        }

        #endregion Methods
    }

    /// <summary>
    /// Same ordering as the translated-name comparer, but it uses the raw Name and does no
    /// translation lookup.
    /// </summary>
    public class MetaDataNameComparer : IComparer
    {
        #region Constructors

        public MetaDataNameComparer()
        {
        }

        #endregion Constructors

        #region Methods
        
        // Interface methods
        public int Compare(object a, object b)
        {
            if (a is MetaData && b is MetaData)
                return Compare((MetaData)a, (MetaData)b);
            else
                return ((string)a.ToString()).CompareTo(b.ToString());
        }

        // Special overload
        public int Compare(MetaData a, MetaData b)
        {
            if (a.Name != null && b.Name != null)
                return a.Name.CompareTo(b.Name);
            else if (a.Name == null && b.Name == null)
                return a.MetaDataId.CompareTo(b.MetaDataId);
            else if (a.Name == null)
                return -1;
            else
                return 1;
        }

        #endregion Methods
    }
}
