/*
 * Holds IVAlbumData objects in a CollectionBase list that rejects other types on insert, remove
 * and set. The internal constructor wraps each Album of an AlbumList at indent 0. AddRange,
 * RemoveRange and Sort work on InnerList, so they skip the OnInsert, OnRemove and OnValidate
 * checks.
 */
using System;
using System.Collections;

using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
    public class IVAlbumDataCollection : System.Collections.CollectionBase
    {
        public IVAlbumData this[int i]
        {
            // Returns null through "as" if the slot holds something other than IVAlbumData.
            get { return List[i] as IVAlbumData; }
            set { List[i] = value; }
        }

        /// <summary>
        /// Creates an instance of an IVAlbumDataCollection
        /// </summary>
        public IVAlbumDataCollection() { }

        internal IVAlbumDataCollection(AlbumList albums)
        {
            foreach (Album album in albums)
            {
                Add(new IVAlbumData(album));
            }

        }
        public int Add(IVAlbumData albumData)
        {
            return List.Add(albumData);
        }

        public void AddRange(IVAlbumDataCollection albums)
        {
            // Copies the items of another IVAlbumDataCollection directly into InnerList, without
            // the type checks that Add runs.
            InnerList.AddRange(albums);
        }
        public void Remove(IVAlbumData albumData)
        {
            List.Remove(albumData);
        }

        public void RemoveRange(int index, int count) {
            InnerList.RemoveRange(index, count);
        }

        /// <summary>
        /// Compares by reference, so an equal but separate IVAlbumData instance gives -1.
        /// </summary>
        public int GetIndex(IVAlbumData albumData)
        {
            for (int i = 0; i < Count; i++)
                if (this[i] == albumData)
                    return i;
            return -1;
        }

        public void Insert(int index, IVAlbumData albumData)
        {
            List.Insert(index, albumData);
        }

        protected override void OnInsert(int index, Object value)
        {
            if (! (value is IVAlbumData))
                throw new ArgumentException("value must be of type IVAlbumData.", "value");
        }

        protected override void OnRemove(int index, Object value)
        {
            if (!(value is IVAlbumData))
                throw new ArgumentException("value must be of type IVAlbumData.", "value");
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is IVAlbumData))
                throw new ArgumentException("newValue must be of type IVAlbumData.", "newValue");
        }

        protected override void OnValidate(Object value)
        {
            if (!(value is IVAlbumData))
                throw new ArgumentException("value must be of type IVAlbumData.");
        }

        /// <summary>
        /// Sorts the list in place with the given comparer.
        /// </summary>
        public void Sort(System.Collections.IComparer comparer) {
            InnerList.Sort(comparer);
        }
    }
}
