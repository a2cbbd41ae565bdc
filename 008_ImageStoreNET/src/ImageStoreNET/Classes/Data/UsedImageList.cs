/*
 * A typed list of UsedImage records built on CollectionBase, whose override hooks throw an
 * ArgumentException for any item that is not a UsedImage, so the casts in the indexer and loops
 * hold. Every lookup scans from index 0 and stops at the first match, returning -1 or null when
 * nothing matches. GetDistinctPages uses the two-argument ContainsPage on the list it is building
 * to drop repeated pages.
 */
using System;
using System.Collections.Generic;

namespace ImageStoreNET.Classes.Data
{
    public class UsedImageList : System.Collections.CollectionBase
    {
        public UsedImage this[int i]
        {
            get { return ((UsedImage)List[i]); }
            set { List[i] = value; }
        }
        /// <summary>
        /// Returns the index at which the item was placed, which is the previous Count.
        /// </summary>
        public int Add(UsedImage usedImage)
        {

            return (List.Add(usedImage));

        }
        /// <summary>
        /// Each item goes through List.Add, so the same type checks apply as for a single Add.
        /// </summary>
        public void AddRange(UsedImageList usedImageList)
        {
            foreach (UsedImage usedImage in usedImageList)
            {
                List.Add(usedImage);
            }
        }
        public void Remove(UsedImage usedImage)
        {
            List.Remove(usedImage);
        }
        public int GetIndex(UsedImage usedImage)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == usedImage)
                {
                    return i;
                }
            }
            return -1;
        }
        public void Insert(int index, UsedImage usedImage)
        {
            List.Insert(index, usedImage);
        }

        /// <summary>
        /// Matches on page identity alone, so records with any site prefix count.
        /// </summary>
        public bool ContainsPage(string pageIdentity)
        {
            return GetIndexByPage(pageIdentity) >= 0;
        }
        public bool ContainsPage(string pageIdentity, string sitePrefix)
        {
            return GetIndexByPage(pageIdentity, sitePrefix) >= 0;
        }

        public int GetIndexByPage(string pageIdentity)
        {
            for (int i = 0; i < Count; i++)
            {
                UsedImage usedImage = this[i];
                if (usedImage.PageIdentity == pageIdentity)
                {
                    return i;
                }
            }
            return -1;
        }

        public int GetIndexByPage(string pageIdentity, string sitePrefix)
        {
            for (int i = 0; i < Count; i++)
            {
                UsedImage usedImage = this[i];
                if (usedImage.PageIdentity == pageIdentity && usedImage.SitePrefix == sitePrefix)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// All of usedImageId, pageIdentity and url must be equal. originalId is compared only when
        /// url is null or empty, so with url "" a record with a different OriginalId is skipped,
        /// but with a non-empty url OriginalId is ignored.
        /// </summary>
        public UsedImage GetMatchingImage(int usedImageId, string pageIdentity, int originalId, string url)
        {
            for (int i = 0; i < Count; i++)
            {
                if ((this[i].UsedImageId == usedImageId) && (this[i].PageIdentity == pageIdentity) && (this[i].Url == url) && (!string.IsNullOrEmpty(url) || this[i].OriginalId == originalId))
                {
                    return this[i];
                }
            }
            return null;
        }

        public UsedImageList GetDistinctPages()
        {
            // A new list is returned and this one is left unchanged.
            UsedImageList imageList = new UsedImageList();
            foreach (UsedImage image in this)
            {
                // The first record for each page identity and site prefix pair is kept in its
                // original order, so pages (A,x), (A,y), (A,x) give (A,x), (A,y).
                if (!imageList.ContainsPage(image.PageIdentity, image.SitePrefix))
                {
                    imageList.Add(image);
                }
            }
            return imageList;
        }

        private int _oldSearchStart;

        /// <summary>
        /// Throwing here stops the insert before the item is stored.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (!(value is UsedImage))
            {
                throw new ArgumentException("value must be of type UsedImage.", "value");
            }
        }
        protected override void OnRemove(int index, object value)
        {
            // We only handle objects of type UsedImage in this collection.
            if (!(value is UsedImage))
            {
                throw new ArgumentException("value must be of type UsedImage.",
                                            "value");
            }
            if (index <= _oldSearchStart)
                _oldSearchStart--;
        }
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            // We only handle objects of type UsedImage in this collection.
            if (!(newValue is UsedImage))
            {
                throw new ArgumentException("newValue must be of type UsedImage.", "newValue");
            }
        }
        /// <summary>
        /// Runs before insert, remove and set, so items of the wrong type are rejected before the
        /// list changes.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (!(value is UsedImage))
            {
                throw new ArgumentException("value must be of type UsedImage.");
            }
        }
    }
}
