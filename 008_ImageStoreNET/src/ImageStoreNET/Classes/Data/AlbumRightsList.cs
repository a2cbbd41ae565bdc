/*
 * Typed list of AlbumRights built on CollectionBase, with a helper that combines every entry's
 * Rights flags into one integer. The overrides reject any value that is not an AlbumRights, so the
 * inner untyped list holds only that type.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
    public class AlbumRightsList : CollectionBase
    {
        #region indexers
        public AlbumRights this[int i]
        {
            get { return (AlbumRights)List[i]; }
            set { List[i] = value; }
        }
        #endregion

        #region properties
        public RightsList AvailableRights { get; set; }
        #endregion

        #region functions
        public int Add(AlbumRights albumRights)
        {
            return List.Add(albumRights);
        }

        public void Remove(AlbumRights albumRights)
        {
            List.Remove(albumRights);
        }

        /// <summary>
        /// Linear scan using ==. Returns the first matching position, or -1 when the entry is
        /// absent or the list is empty.
        /// </summary>
        public int GetIndex(AlbumRights albumRights)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == albumRights)
                {
                    return i;
                }
            }

            return -1;
        }

        public void Insert(int index, AlbumRights albumRights)
        {
            List.Insert(index, albumRights);
        }

        /// <summary>
        /// Bitwise OR of every entry's Rights. Entries with 1 and 4 give 5, duplicate flags add
        /// nothing, and an empty list gives 0.
        /// </summary>
        public int ToInt()
        {
            int i = 0;
            foreach (AlbumRights rig in this) {
                i = i | rig.Rights;
            }
            return i;
        }
        #endregion

        #region collection overrides
        protected override void OnInsert(int index, Object value)
        {
            if (!(value is AlbumRights)) throw new ArgumentException("value must be of type AlbumRights.", "value");
        }
        protected override void OnRemove(int index, Object value)
        {
            if (!(value is AlbumRights)) throw new ArgumentException("value must be of type AlbumRights.", "value");
        }
        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!(newValue is AlbumRights)) throw new ArgumentException("newValue must be of type AlbumRights.", "newValue");
        }
        /// <summary>
        /// Null also fails the is test, so adding or setting null throws ArgumentException here.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (!(value is AlbumRights)) throw new ArgumentException("value must be of type AlbumRights.");
        }
        #endregion
    }
}
