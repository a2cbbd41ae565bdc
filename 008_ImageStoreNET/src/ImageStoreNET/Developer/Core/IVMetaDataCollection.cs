/*
 * Holds IVMetaData items in a CollectionBase list and also serves them as an IMetaDataList, so
 * callers can read the wrapped MetaData objects directly. The internal constructor wraps each
 * MetaData of a MetaDataList. The On* overrides reject anything that is not an IVMetaData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
    public class IVMetaDataCollection : CollectionBase, IMetaDataList
    {
        public new IVMetaData this[int i]
        {
            get { return (IVMetaData)List[i]; }
            set { List[i] = value; }
        }

        /// <summary>
        /// Scans in list order and returns the first item whose Id matches, or null if none does.
        /// </summary>
        public IVMetaData GetByID(int ivMetadataID)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Id == ivMetadataID)
                    return this[i];

            }
            return null;
        }

        #region IMetaDataList Members

        /// <summary>
        /// Explicit interface indexer that returns the MetaData inside each IVMetaData, not a copy
        /// made here, so changes through it reach the wrapped object.
        /// </summary>
        MetaData IMetaDataList.this[int i]
        {
            get { return ((IVMetaData)List[i])._metaData; }
        }

        #endregion

        public IVMetaDataCollection()
            : base()
        { }

        internal IVMetaDataCollection(MetaDataList metaDataList)
        {
            foreach (MetaData metaData in metaDataList)
            {
                // The IVMetaData constructor throws if the list holds a null entry.
                this.Add(new IVMetaData(metaData));
            }
        }

        public int Add(IVMetaData metaData)
        {
            return List.Add(metaData);
        }

        public void Remove(IVMetaData iVMetaData)
        {
            List.Remove(iVMetaData);
        }

        public int GetIndex(IVMetaData iVMetaData)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Compares by reference, so an equal but separate IVMetaData gives -1.
                if (this[i] == iVMetaData) return i;
            }
            return -1;
        }

        public void Insert(int index, IVMetaData iVMetaData)
        {
            List.Insert(index, iVMetaData);
        }

        /// <summary>
        /// CollectionBase also calls OnValidate before insert, remove and set, so these checks
        /// repeat the type rule at each step.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (!(value is IVMetaData))
                throw new ArgumentException("value must be of type IVMetaData.", "value");

        }
        protected override void OnRemove(int index, object value)
        {
            if (!(value is IVMetaData))
                throw new ArgumentException("value must be of type IVMetaData.", "value");
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is IVMetaData))
                throw new ArgumentException("newValue must be of type IVMetaData.", "newValue");
        }

        protected override void OnValidate(Object value)
        {
            if (!(value is IVMetaData))
                throw new ArgumentException("value must be of type IVMetaData.");
        }
    }
}
