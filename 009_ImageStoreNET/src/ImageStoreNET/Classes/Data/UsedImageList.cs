/*
 * Keeps a list of UsedImage entries on top of CollectionBase. The validation hooks reject any item
 * that is not a UsedImage, so the casts in the typed indexer and lookups cannot fail on a wrong
 * type. Lookups scan the list in order and return the first match. GetDistinctPages builds a new
 * list that holds one entry per page and work page pair.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
    public class UsedImageList : CollectionBase 
    {
        private int oldSearchStart = 0;
        /// <summary>
        /// Casts the stored object back to UsedImage; the hooks below ensure only UsedImage items
        /// can be stored.
        /// </summary>
        public UsedImage this[int i] 
        {
            get 
            {
                return(UsedImage) List[i];
            }
            set 
            {
                List[i] = value;
            }
        }

        public UsedImageList()
        {
        }

        public int Add(UsedImage usedImage) 
        {
            return List.Add(usedImage);
        }

        public void Remove(UsedImage usedImage) 
        {
            List.Remove(usedImage);
        }

        /// <summary>
        /// Compares references, so a different UsedImage with the same field values is not found
        /// and gives -1.
        /// </summary>
        public int GetIndex(UsedImage usedImage) 
        {
            for ( int i=0; i<this.Count; i++ ) 
            {
                if ( (UsedImage) this[i] == usedImage ) 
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

        public bool ContainsPage( int pageId, int workPageId )
        {
            return this.GetIndexByPage(pageId, workPageId) >=0;
        }

        /// <summary>
        /// Returns the first entry whose PageId and WorkPageId both match, or -1 if there is none.
        /// </summary>
        public int GetIndexByPage( int pageId, int workPageId )
        {
            for ( int i=0; i<this.Count; i++ ) 
            {
                UsedImage image = (UsedImage)this[i];
                if ( image.PageId == pageId && image.WorkPageId == workPageId ) return i;
            }
            return -1;
        }

        /// <summary>
        /// Requires UsedImageId, PageDefinitionId, PageId, WorkPageId and Url to be equal.
        /// OriginalId is checked only when url is null or empty. For example, with url "a.jpg" an
        /// entry with any OriginalId matches. With a null url, the entry must have a null Url and
        /// the same OriginalId. Returns null if no entry matches.
        /// </summary>
        public UsedImage GetMatchingImage( int usedImageId, int pageId, int workPageId, int pageDefinitionId, int originalId, string url )
        {

            for ( int i=0; i<this.Count; i++ ) 
            {
                if ( this[i].UsedImageId == usedImageId && this[i].PageDefinitionId == pageDefinitionId && this[i].PageId == pageId && this[i].WorkPageId == workPageId && this[i].Url == url && (!string.IsNullOrEmpty(url) || this[i].OriginalId == originalId) ) return this[i];
            }
            return null;
        }

        /// <summary>
        /// Keeps the first entry seen for each page and work page pair. Later entries for that pair
        /// are skipped, even if their URL or definition id differs. The new list holds the same
        /// UsedImage objects, not copies.
        /// </summary>
        public UsedImageList GetDistinctPages()
        {
            UsedImageList retval = new UsedImageList();
			foreach(UsedImage image in this ) 
            {
                if ( !retval.ContainsPage(image.PageId, image.WorkPageId)) retval.Add(image);
            }
            return retval;
        }

        /// <summary>
        /// CollectionBase calls these hooks before it changes the list, so throwing here leaves the
        /// list unchanged.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if ( !(value is UsedImage) ) 
            {
                throw new ArgumentException("value must be of type UsedImage.", "value");
            }    
        }

        protected override void OnRemove(int index, object value) 
        {
            if ( !(value is UsedImage) ) 
            {
                throw new ArgumentException("value must be of type UsedImage.", "value");
            }
            if ( index <= oldSearchStart ) oldSearchStart--;
        }

        protected override void OnSet(int index, object oldValue, object newValue) 
        {
            if ( !(newValue is UsedImage) ) 
            {
                throw new ArgumentException("newValue must be of type UsedImage.", "newValue");
            }   
        }

        protected override void OnValidate(object value) 
        {
            if ( !(value is UsedImage) ) 
            {
                throw new ArgumentException("value must be of type UsedImage.");
            }
        }
    }
}
