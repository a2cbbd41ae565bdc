/*
 * Holds DataObject items in a typed collection built on CollectionBase. Its helpers query the
 * items: they check for images, collect distinct albums and categories, look items up by id,
 * filter by category and copy slices. It also sorts the items in place. Sorting hands one of the
 * three IComparer classes declared below to InnerList.Sort, and each of those classes takes a
 * reverse flag and negates its results when it is set. The CollectionBase hooks reject any value
 * that is not a DataObject. GetIndexById keeps the index of its last hit in a field and starts the
 * next search from there.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using ImageVault;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Summary description for DataObjectList.
    /// </summary>
    public class DataObjectList : System.Collections.CollectionBase
    {
        /// <summary>
        /// Index of the last item GetIndexById matched. The next search starts here and wraps
        /// around, so repeated lookups of the same or nearby ids finish after few steps. Only
        /// GetIndexById reads or writes it, and it goes back to 0 once the list has shrunk below
        /// it.
        /// </summary>
        private int _oldSearchStart;

        /// <summary>
        /// The setter goes through CollectionBase.List, so OnValidate and OnSet run and reject any
        /// value that is not a DataObject.
        /// </summary>
        public DataObject this[int i]
        {
            get { return (DataObject)List[i]; }
            set { List[i] = value; }
        }

        /// <summary>
        /// True when at least one item has IsImage set; an empty list gives false without running
        /// the query.
        /// </summary>
        public bool AnyIsImage
        {
            get
            {
                if (this.Count > 0)
                {
                    return (from DataObject o in this
                            where o.IsImage
                            select o).Any();
                }

                return false;
            }
        }

        /// <summary>
        /// Counts the items with IsImage and compares that with Count, so one non-image item makes
        /// it false. Example: 3 items with 2 images gives 2 != 3, so false. An empty list gives
        /// false, not true.
        /// </summary>
        public bool AllAreImages
        {
            get
            {
                if (Count > 0)
                {
                    return (from DataObject o in this
                            where o.IsImage
                            select o).Count() == Count;
                }

                return false;
            }
        }

        /// <summary>
        /// Builds a new AlbumList in item order and skips any AlbumId that albumList.Contains
        /// already reports. Items with AlbumId above 0 add their Album. AlbumId -1 adds a new Album
        /// with id -1, named by the translated upload album label. Any other id, such as 0, adds
        /// nothing.
        /// </summary>
        public AlbumList Albums
        {
            get
            {
                AlbumList albumList = new AlbumList();
                for (int i = 0; i < Count; i++)
                {
                    DataObject dataObject = this[i];
                    if (!albumList.Contains(dataObject.AlbumId, false))
                    {
                        if (dataObject.AlbumId > 0)
                        {
                            albumList.Add(dataObject.Album);
                        }
                        else if (dataObject.AlbumId == -1)
                        {
                            albumList.Add(new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum"), dataObject.AlbumId));
                        }
                    }
                }
                return albumList;
            }
        }

        /// <summary>
        /// Returns the index the item was stored at; the add passes through OnValidate and OnInsert
        /// first.
        /// </summary>
        public int Add(DataObject dataObject)
        {
            return List.Add(dataObject);
        }

        /// <summary>
        /// Appends the items of another list in their order; a null list is ignored and an empty
        /// one adds nothing.
        /// </summary>
        public void AddRange(DataObjectList dataObjects)
        {
            if (dataObjects != null)
            {
                for (int i = 0; i < dataObjects.Count; i++)
                {
                    Add(dataObjects[i]);
                }
            }
        }

        public void Remove(DataObject dataObject)
        {
            List.Remove(dataObject);
        }

        /// <summary>
        /// Linear scan comparing with ==; returns the first matching index, or -1 when nothing
        /// matches or the list is empty.
        /// </summary>
        public int GetIndex(DataObject dataObject)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == dataObject)
                {
                    return i;
                }
            }

            return -1;
        }

        public void Insert(int index, DataObject dataObject)
        {
            List.Insert(index, dataObject);
        }

        /// <summary>
        /// Circular search for the first item with the given Id, starting at _oldSearchStart and
        /// stopping when it gets back there. Example: Count 5, last hit at 3, wanted item at 1;
        /// indexes 3, 4, 0 and 1 are checked, and 1 becomes the new start. Returns -1 on an empty
        /// list or when no item has the id, and then leaves _oldSearchStart as it was.
        /// </summary>
        public int GetIndexById(int id)
        {
            if (Count > 0)
            {
                // The list may have shrunk since the last hit; without this reset, this[i] would
                // be read past the end.
                if (_oldSearchStart > Count - 1)
                {
                    _oldSearchStart = 0;
                }

                int i = _oldSearchStart;
                do
                {
                    if (this[i].Id == id)
                    {
                        _oldSearchStart = i;
                        return i;
                    }
                    i++;
                    // Wraps from the last index back to 0, so items before the start point are
                    // checked too.
                    if (i >= Count)
                    {
                        i = 0;
                    }
                } while (i != _oldSearchStart);
            }
            return -1;
        }

        /// <summary>
        /// Returns the item with the given Id, or null when GetIndexById gives -1.
        /// </summary>
        public DataObject GetDataObjectById(int id)
        {
            int i = GetIndexById(id);

            if (i >= 0 && i < Count)
            {
                return this[i];
            }

            return null;
        }

        /// <summary>
        /// Ascending order; the overload below takes the reverse flag.
        /// </summary>
        public void SortByTranslatedAlbumName()
        {
            SortByTranslatedAlbumName(false);
        }

        public void SortByTranslatedAlbumName(bool reverse)
        {
            var sorter = new DataObjectTranslatedAlbumNameComparer(reverse);
            // InnerList is the ArrayList under CollectionBase, so this reorders the items in place
            // without calling OnSet. ArrayList.Sort is not stable, so items that compare equal may
            // change their relative order.
            InnerList.Sort(sorter);
        }

        /// <summary>
        /// Ascending by Width, because the comparer's reverse flag defaults to false.
        /// </summary>
        public void SortByWidth()
        {
            var sorter = new DataObjectDimensionComparer(DataObjectDimensionComparer.CompareFieldFlags.Width);
            InnerList.Sort(sorter);
        }

        public void SortByWidth(bool reverse)
        {
            var sorter = new DataObjectDimensionComparer(DataObjectDimensionComparer.CompareFieldFlags.Width, reverse);
            InnerList.Sort(sorter);
        }

        public void SortByHeight()
        {
            var sorter = new DataObjectDimensionComparer(DataObjectDimensionComparer.CompareFieldFlags.Height);
            InnerList.Sort(sorter);
        }

        public void SortByHeight(bool reverse)
        {
            var sorter = new DataObjectDimensionComparer(DataObjectDimensionComparer.CompareFieldFlags.Height, reverse);
            InnerList.Sort(sorter);
        }

        /// <summary>
        /// Image items compare by Format, and any pair that is not two images compares by
        /// OriginalFileExtension; see DataObjectDataComparer.
        /// </summary>
        public void SortByFormat()
        {
            var sorter = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.Format);
            InnerList.Sort(sorter);
        }

        public void SortByFormat(bool reverse)
        {
            var sorter = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.Format, reverse);
            InnerList.Sort(sorter);
        }

        /// <summary>
        /// Title order here means ordering by MetaDataDefaultValue.
        /// </summary>
        public void SortByTitle()
        {
            var sorter = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.Title);
            InnerList.Sort(sorter);
        }

        public void SortByTitle(bool reverse)
        {
            var sorter = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.Title, reverse);
            InnerList.Sort(sorter);
        }

        /// <summary>
        /// Ascending by DateAdded.
        /// </summary>
        public void SortByDateAdded()
        {
            SortByDateAdded(false);
        }

        public void SortByDateAdded(bool reverse)
        {
            var sorter = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.DateAdded, reverse);
            InnerList.Sort(sorter);
        }

        public void SortByUsername()
        {
            SortByUsername(false);
        }

        public void SortByUsername(bool reverse)
        {
            var sorter = new DataObjectDataComparer(DataObjectDataComparer.CompareFieldFlags.Username, reverse);
            InnerList.Sort(sorter);
        }

        /// <summary>
        /// Flips the current order in place; it does not sort.
        /// </summary>
        public void Reverse()
        {
            InnerList.Reverse();
        }

        /// <summary>
        /// Collects each category once, keyed by Category.Id in a Hashtable, so the first instance
        /// seen for an id is the one kept. The result is sorted by translated name and copied to an
        /// array. An empty list, or items without categories, gives an empty array.
        /// </summary>
        public Category[] GetDistinctCategories()
        {
            CategoryList categoryList = new CategoryList();
            Hashtable categoryHash = new Hashtable();

            foreach (DataObject dataObject in this)
            {
                CategoryList categories = dataObject.Categories;
                foreach (Category category in categories)
                {
                    if (!categoryHash.Contains(category.Id))
                    {
                        categoryHash.Add(category.Id, true);
                        categoryList.Add(category);
                    }
                }
            }

            categoryList.SortByTranslatedName();

            Category[] categories2 = new Category[categoryList.Count];
            for (int i = 0; i < categoryList.Count; i++)
            {
                categories2[i] = categoryList[i];
            }

            return categories2;
        }

        /// <summary>
        /// Returns a new list, in the current order, of the items whose
        /// Categories.Contains(categoryID) is true. Null items and items with null Categories are
        /// skipped.
        /// </summary>
        public DataObjectList GetByCategoryID(int categoryID)
        {
            DataObjectList list = new DataObjectList();

            foreach (DataObject dataObject in this)
            {
                if (dataObject != null && dataObject.Categories != null && dataObject.Categories.Contains(categoryID))
                {
                    list.Add(dataObject);
                }
            }

            return list;
        }

        /// <summary>
        /// Copies from startIndex to the end, since Count is never fewer than the items left.
        /// </summary>
        public DataObjectList SubList(int startIndex)
        {
            return SubList(startIndex, Count);
        }

        /// <summary>
        /// Returns a new list of at most count items, starting at startIndex; a startIndex at or
        /// past Count gives an empty list. Example: Count 10 and SubList(8, 5) copies items 8 and
        /// 9, then stops at the end of the list.
        /// </summary>
        public DataObjectList SubList(int startIndex, int count)
        {
            DataObjectList newList = new DataObjectList();
            if (startIndex < Count)
            {
                int newCount = 0;
                for (int i = startIndex; i < Count; i++)
                {
                    newList.Add(this[i]);
                    newCount++;
                    // newCount is already 1 at the first comparison, so a count of 0 or less never
                    // matches and every item up to the end is copied.
                    if (newCount == count)
                    {
                        break;
                    }
                }
            }
            return newList;
        }

        /// <summary>
        /// CollectionBase calls this before inserting, and throwing here stops the insert, so only
        /// DataObject values get into the list; null is refused too.
        /// </summary>
        protected override void OnInsert(int index, Object value)
        {
            if (!(value is DataObject))
            {
                throw new ArgumentException("value must be of type DataObject.", "value");
            }
        }
		
        /// <summary>
        /// Same type check, run before an item is removed.
        /// </summary>
        protected override void OnRemove(int index, Object value)
        {
            if (!(value is DataObject))
            {
                throw new ArgumentException("value must be of type DataObject.", "value");
            }
        }

        /// <summary>
        /// Runs before an item is replaced through the indexer; only the new value is checked.
        /// </summary>
        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!(newValue is DataObject))
            {
                throw new ArgumentException("newValue must be of type DataObject.", "newValue");
            }
        }

        /// <summary>
        /// CollectionBase calls OnValidate before inserts, removals and sets, so this check runs
        /// ahead of the specific hooks above.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (!(value is DataObject))
            {
                throw new ArgumentException("value must be of type DataObject.");
            }
        }
    }

    /// <summary>
    /// Orders DataObjects by TranslatedAlbumName, then by title or file name within one album.
    /// Items without a translated album name sort first, ordered by AlbumId and then Id.
    /// </summary>
    public class DataObjectTranslatedAlbumNameComparer : IComparer
    {
        /// <summary>
        /// When true, every result is negated, which turns ascending order into descending.
        /// </summary>
        private readonly bool _reverseOrder;

        public DataObjectTranslatedAlbumNameComparer()
            : this(false)
        {
        }

        public DataObjectTranslatedAlbumNameComparer(bool reverseOrder)
        {
            _reverseOrder = reverseOrder;
        }

        #region IComparer Members

        /// <summary>
        /// IComparer.Compare()
        /// </summary>
        public Int32 Compare(Object a, Object b)
        {
            // Only a pair of DataObjects reaches the typed comparison; any other pair compares by
            // its ToString text, also negated by the flag.
            if (a is DataObject && b is DataObject)
            {
                return Compare((DataObject)a, (DataObject)b) * (_reverseOrder ? -1 : 1);
            }
            else
            {
                return (a.ToString().CompareTo(b.ToString()) * (_reverseOrder ? -1 : 1));
            }
        }

        #endregion

        /// <summary>
        /// Example: A and B in album "Cars", titled "Red" and "Blue", puts B before A. If either
        /// title is null, OriginalFilename is tried. If that is also null on either side, the pair
        /// counts as equal.
        /// </summary>
        private static int Compare(DataObject a, DataObject b)
        {
            if (a.TranslatedAlbumName != null && b.TranslatedAlbumName != null)
            {
                int retVal = a.TranslatedAlbumName.CompareTo(b.TranslatedAlbumName);

                if (retVal == 0)
                {
                    if (a.MetaDataDefaultValue != null && b.MetaDataDefaultValue != null)
                    {
                        retVal = a.MetaDataDefaultValue.CompareTo(b.MetaDataDefaultValue);
                    }
                    else if (a.OriginalFilename != null && b.OriginalFilename != null)
                    {
                        retVal = a.OriginalFilename.CompareTo(b.OriginalFilename);
                    }
                }
                return retVal;
            }
            else if (a.TranslatedAlbumName == null && b.TranslatedAlbumName == null)
            {
                // Sort Archive root items
                int retVal = a.AlbumId.CompareTo(b.AlbumId);
                // Items with the same AlbumId fall back to Id, so their order is fixed.
                if (retVal == 0)
                {
                    retVal = a.Id.CompareTo(b.Id);
                }
                return retVal;
            }
            else if (a.TranslatedAlbumName == null)
            {
                // Only a lacks a translated album name, so it sorts before b.
                return -1;
            }

            // b must be null then
            return 1;
        }
    }

    /// <summary>
    /// Orders DataObjects by the Width or Height chosen at construction, optionally reversed.
    /// </summary>
    public class DataObjectDimensionComparer : IComparer
    {
        public enum CompareFieldFlags : int
        {
            Width = 1,
            Height = 2
        }

        /// <summary>
        /// The dimension to compare; a value other than Width or Height makes every pair equal.
        /// </summary>
        private readonly CompareFieldFlags _compare;

        public DataObjectDimensionComparer(CompareFieldFlags compare)
            : this(compare, false)
        {
        }

        public DataObjectDimensionComparer(CompareFieldFlags compare, bool reverseOrder)
        {
            _compare = compare;
            _reverseOrder = reverseOrder;
        }

        #region IComparer Members

        /// <summary>
        /// IComparer.Compare()
        /// </summary>
        public Int32 Compare(Object a, Object b)
        {
            // The is test fails on null, so only two non-null DataObjects reach the dimension
            // comparison. Other non-null pairs compare by ToString, and a pair containing null
            // counts as equal.
            if (a is DataObject && b is DataObject)
            {
                return Compare((DataObject)a, (DataObject)b) * (_reverseOrder ? -1 : 1);
            }
            
            if (a != null && b != null)
            {
                return (a.ToString().CompareTo(b.ToString()) * (_reverseOrder ? -1 : 1));
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// Set only in the constructor; Compare(Object, Object) uses it to negate results.
        /// </summary>
        private readonly Boolean _reverseOrder;

        /// <summary>
        /// Example: comparing by Height, 300 against 200 gives a positive result, so the 200 item
        /// sorts first in ascending order. The null branches would put a null item first, but the
        /// public Compare only calls this with two DataObjects.
        /// </summary>
        private int Compare(DataObject a, DataObject b)
        {
            if (a != null && b != null)
            {
                if (_compare == CompareFieldFlags.Height)
                {
                    return a.Height.CompareTo(b.Height);
                }

                if (_compare == CompareFieldFlags.Width)
                {
                    return a.Width.CompareTo(b.Width);
                }
            }
            else if (a == null)
            {
                return -1;
            }
            else
            {
                // b must be null
                return 1;
            }

            return 0;
        }
    }

    /// <summary>
    /// Orders DataObjects by one field chosen at construction: format, original file name, title,
    /// date added or user name.
    /// </summary>
    public class DataObjectDataComparer : IComparer
    {
        /// <summary>
        /// Public and settable, so a caller can change the direction of an existing comparer
        /// between sorts.
        /// </summary>
        public bool Reverse { get; set; }

        /// <summary>
        /// DataObjectList has no SortBy method for Name, so that field is used only by building
        /// this comparer directly.
        /// </summary>
        public enum CompareFieldFlags : int
        {
            Format = 1,
            Name = 2,
            Title = 3,
            DateAdded = 4,
            Username = 5
        }

        private readonly CompareFieldFlags _compare;

        public DataObjectDataComparer(CompareFieldFlags compare)
            : this(compare, false)
        {
        }

        public DataObjectDataComparer(CompareFieldFlags compare, bool reverse)
        {
            _compare = compare;
            Reverse = reverse;
        }

        #region IComparer Members

        /// <summary>
        /// IComparer.Compare()
        /// </summary>
        public Int32 Compare(Object a, Object b)
        {
            // A pair containing null compares as equal in either direction; non-DataObject pairs
            // compare by their ToString text.
            if (a != null && b != null)
            {
                if (a is DataObject && b is DataObject)
                {
                    return Compare((DataObject)a, (DataObject)b) * (Reverse ? -1 : 1);
                }

                return (a.ToString().CompareTo(b.ToString()) * (Reverse ? -1 : 1));
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// For every text field, a null on either side makes the pair equal, so after an unstable
        /// sort those items can end up anywhere among their neighbours.
        /// </summary>
        private int Compare(DataObject a, DataObject b)
        {
            if (a != null && b != null)
            {
                // Two images compare by Format. If at least one of the pair is not an image, both
                // are compared by OriginalFileExtension. Example: an image and a non-image are
                // ordered by their extensions, even though one of them has a Format.
                if (_compare == CompareFieldFlags.Format)
                {
                    if (a.IsImage && b.IsImage)
                    {
                        if (a.Format != null && b.Format != null)
                        {
                            return a.Format.CompareTo(b.Format);
                        }
                        return 0;
                    }

                    if (a.OriginalFileExtension != null && b.OriginalFileExtension != null)
                    {
                        return a.OriginalFileExtension.CompareTo(b.OriginalFileExtension);
                    }

                    return 0;
                }

                if (_compare == CompareFieldFlags.Name)
                {
                    if (a.OriginalFilename != null && b.OriginalFilename != null)
                    {
                        return a.OriginalFilename.CompareTo(b.OriginalFilename);
                    }

                    return 0;
                }

                if (_compare == CompareFieldFlags.Title)
                {
                    if (a.MetaDataDefaultValue != null && b.MetaDataDefaultValue != null)
                    {
                        return a.MetaDataDefaultValue.CompareTo(b.MetaDataDefaultValue);
                    }

                    return 0;
                }
                
                // DateAdded is compared with its own CompareTo, with no null check here.
                if (_compare == CompareFieldFlags.DateAdded)
                {
                    return a.DateAdded.CompareTo(b.DateAdded);
                }

                if (_compare == CompareFieldFlags.Username)
                {

                    if (a.UserName != null && b.UserName != null)
                    {
                        return a.UserName.CompareTo(b.UserName);
                    }

                    return 0;
                }

            }
            else if (a == null)
            {
                return -1;
            }
            else
            {
                // b must be null
                return 1;
            }

            // Reached only when _compare holds a value that none of the branches above handles.
            return 0;
        }
    }
    
}
