/*
 * A thread-synchronized collection of ConversionFormat entries, with three lazily built filtered
 * views of its contents: web-safe, user and system formats. Each view is a new
 * ConversionFormatList holding the matching entries in list order. Mutations that go through List
 * clear all three views through the OnInsert, OnRemove and OnSet hooks, so the next read rebuilds
 * them. RemoveById and SortByTranslatedName work on InnerList, which skips those hooks, so
 * RemoveById updates any built views itself and sorting leaves the views in their old order. A
 * companion comparer orders formats by translated name.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Hosting;
using System.Runtime.CompilerServices;
using System.Linq;

namespace ImageStoreNET.Classes.Data
{
    /// <summary> 
    /// Collection of ConversionFormats with a few commonly used 
    /// properties. 
    /// </summary> 
    public class ConversionFormatList : CollectionBase, ICloneable
    {

        /// <summary>
        /// One lock per cached view, so building one view does not wait on another view's
        /// double-checked lock.
        /// </summary>
        readonly object _webSafeFormatsLock = new object();
        readonly object _userFormatsLock = new object();
        readonly object _systemFormatsLock = new object();

        #region class instance properties
        /// <summary>
        /// Null means the view is not built yet; the base-class hooks reset these to null after
        /// each change made through List.
        /// </summary>
        private ConversionFormatList _webSafeFormats;
        private ConversionFormatList _userFormats;
        private ConversionFormatList _systemFormats;

        /// <summary> 
        /// Indexer property to get ConversionFormat at position i in the 
        /// collection. 
        /// </summary> 
        public ConversionFormat this[int i]
        {
            get { return (ConversionFormat)this.List[i]; }
            set { this.List[i] = value; }
        }

        /// <summary> 
        /// ConversionFormatList containing formats considered web safe (original/jpeg/png/websafe)
        /// </summary> 
        public ConversionFormatList WebSafeFormats
        {
            get
            {
                // Double-checked locking: the outer test avoids the lock once the view exists, and
                // the inner test stops a second thread from rebuilding a view another thread has
                // just built.
                if (_webSafeFormats == null)
                {
                    lock (_webSafeFormatsLock)
                    {
                        if (_webSafeFormats == null)
                        {
                            _webSafeFormats = 
                                GetConversionFormats(cf => cf.ConversionFormatType == ConversionFormatTypes.Original ||
                                                            cf.ConversionFormatType == ConversionFormatTypes.Jpeg || 
                                                            cf.ConversionFormatType == ConversionFormatTypes.Png || 
                                                            cf.ConversionFormatType == ConversionFormatTypes.WebSafe);
                        }
                    }
                }
                return _webSafeFormats;
            }
        }

        /// <summary> 
        /// ConversionFormatList containing all formats except system formats.
        /// </summary> 
        public ConversionFormatList UserFormats
        {
            get
            {
                if (_userFormats == null)
                {
                    lock (_userFormatsLock)
                    {
                        if (_userFormats == null)
                        {
                            // Complement of SystemFormats: each entry lands in exactly one of the
                            // two views.
                            _userFormats = GetConversionFormats(cf => !cf.SystemFormat);
                        }
                    }
                }
                return _userFormats;
            }
        }

        /// <summary> 
        /// ConversionFormatList containing only system formats.
        /// </summary> 
        public ConversionFormatList SystemFormats
        {
            get
            {
                if (_systemFormats == null)
                {
                    lock (_systemFormatsLock)
                    {
                        if (_systemFormats == null)
                        {
                            _systemFormats = GetConversionFormats(cf => cf.SystemFormat);
                        }
                    }
                }
                return _systemFormats;
            }
        }
        #endregion

        #region class instance methods

        /// <summary> 
        /// Add a ConversionFormat 
        /// </summary> 
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int Add(ConversionFormat conversionFormat)
        {
            return List.Add(conversionFormat);
        }

        /// <summary> 
        /// Inserts a ConversionFormat first
        /// </summary> 
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void InsertFirst(ConversionFormat conversionFormat)
        {
            List.Insert(0, conversionFormat);
        }

        /// <summary> 
        /// Remove a ConversionFormat based on Id. This should be used instead of List.Remove since this
        /// operation takes in less consideration the value-types of the ConversionFormat contained in ConversionFormatList.
        /// </summary> 
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveById(int id)
        {
            // Only the first entry with a matching id is removed. InnerList.Remove does not raise
            // OnRemove, so the cached views survive and are pruned one by one below.
            foreach (ConversionFormat conversionFormat in this)
            {
                if (conversionFormat.ConversionFormatId == id)
                {
                    this.InnerList.Remove(conversionFormat);
                    break;
                }
            }
            // Each cached view is a separate list, so the id has to be removed from it explicitly.
            if (_userFormats != null)
            {
                _userFormats.RemoveById(id);
            }
            if (_webSafeFormats != null)
            {
                _webSafeFormats.RemoveById(id);
            }
            if (_systemFormats != null)
            {
                _systemFormats.RemoveById(id);
            }
        }

        /// <summary> 
        /// Update a ConversionFormat.
        /// </summary> 
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Update(ConversionFormat conversionFormat){
            // If an entry equal by == is found before any id match, nothing changes. Otherwise the
            // first entry with the same id is removed without hooks and the argument is appended,
            // so the updated format moves to the end. Add goes through List, which clears the
            // cached views.
            foreach (ConversionFormat userUpdatedConversionFormat in this)
            {
                if (userUpdatedConversionFormat == conversionFormat)
                {
                    return;
                }
                if (userUpdatedConversionFormat.ConversionFormatId == conversionFormat.ConversionFormatId)
                {
                    this.InnerList.Remove(userUpdatedConversionFormat);
                    break;
                }
            }
            Add(conversionFormat);
        }

        /// <summary>
        /// Called from the view getters while they hold their own lock object; this method also
        /// locks the instance because it is Synchronized.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private ConversionFormatList GetConversionFormats(Func<ConversionFormat, bool> condition)
        {
            ConversionFormatList cfl = new ConversionFormatList();
            foreach (ConversionFormat conversionFormat in this.Cast<ConversionFormat>().Where(condition))
            {
                cfl.Add(conversionFormat);
            }
            return cfl;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public ConversionFormat GetConversionFormatByConversionFormatId(int conversionFormatId)
        {
            // Linear scan by id that returns the first match.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ConversionFormatId == conversionFormatId)
                {
                    return this[i];
                }
            }
            // A missing id of int.MaxValue is not treated as absent. An Original-type entry with
            // that id is appended and returned, so every later lookup finds that same entry and no
            // duplicate is added. Any other missing id returns null.
            if (conversionFormatId == int.MaxValue)
            {
                Add(new ConversionFormat(int.MaxValue, "", ConversionFormatTypes.Original, 0, 0, 0, false, false, false));
                return this[Count - 1];
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public object Clone()
        {
            // Each entry is cloned through its own Clone. The new list starts with no cached
            // views.
            ConversionFormatList clone = new ConversionFormatList();
            foreach (ConversionFormat format in this)
            {
                var formatClone = format.Clone();
                clone.Add(formatClone);
            }

            return clone;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal ConversionFormat GetMatchingConversionFormat(ConversionFormat matchFormat)
        {
            // Returns the first non-null entry whose format data equals matchFormat, or null when
            // none does.
            ConversionFormat matchConversionFormat = this.Cast<ConversionFormat>().FirstOrDefault(format => format != null && format.EqualsFormatData(matchFormat, false));
            return matchConversionFormat;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Contains(ConversionFormat conversionFormat)
        {
            // Membership is decided by id, not by reference. On a non-empty list a null argument
            // throws NullReferenceException inside the lambda.
            return this.Cast<ConversionFormat>().Any(f => f.ConversionFormatId == conversionFormat.ConversionFormatId);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SortByTranslatedName()
        {
            ConversionFormatTranslatedNameComparer cftnc = new ConversionFormatTranslatedNameComparer();
            // Sorting InnerList raises no hooks, so cached views keep their previous order until a
            // later change clears them.
            this.InnerList.Sort(cftnc);
        }

        #endregion
        #region events from base class
        protected override void OnInsert(int index, Object value)
        {
            // The exact-type check rejects subclasses of ConversionFormat, and a null value throws
            // NullReferenceException from GetType.
            if (value.GetType() != typeof(ConversionFormat))
            {
                throw new ArgumentException("value must be of type ConversionFormat.", "value");
            }

            // Any insert invalidates all three views, because the new entry may belong to any of
            // them.
            this._userFormats = null;
            this._systemFormats = null;
            this._webSafeFormats = null;

        }
        protected override void OnRemove(int index, Object value)
        {
            if (value.GetType() != typeof(ConversionFormat))
            {
                throw new ArgumentException("value must be of type ConversionFormat.", "value");
            }

            this._userFormats = null;
            this._systemFormats = null;
            this._webSafeFormats = null;
        }
        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (newValue.GetType() != typeof(ConversionFormat))
            {
                throw new ArgumentException("newValue must be of type ConversionFormat.", "newValue");
            }

            this._userFormats = null;
            this._systemFormats = null;
            this._webSafeFormats = null;
        }
        protected override void OnValidate(Object value)
        {
            if (value.GetType() != typeof(ConversionFormat))
            {
                throw new ArgumentException("value must be of type ConversionFormat.");
            }
        }
        #endregion

    }

    /// <summary>
    /// Orders formats by TranslatedName, using ConversionFormatId as the tie-break order when
    /// neither has a name.
    /// </summary>
    public class ConversionFormatTranslatedNameComparer : IComparer
    {
        public int Compare(object a, object b)
        {
            if (a is ConversionFormat && b is ConversionFormat)
            {
                return Compare((ConversionFormat)a, (ConversionFormat)b);
            }
            // Objects that are not both ConversionFormat fall back to comparing their ToString
            // text.
            return a.ToString().CompareTo(b.ToString());
        }

        /// <summary>
        /// Both names present: culture-aware string comparison. Both null: ordered by id. One null:
        /// the unnamed entry sorts first, so Compare(a, b) with a.TranslatedName null and b's set
        /// returns -1.
        /// </summary>
        public int Compare(ConversionFormat a, ConversionFormat b)
        {
            if (a.TranslatedName != null && b.TranslatedName != null)
            {
                return a.TranslatedName.CompareTo(b.TranslatedName);
            }
            else if (a.TranslatedName == null && b.TranslatedName == null)
            {
                return a.ConversionFormatId.CompareTo(b.ConversionFormatId);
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
}
