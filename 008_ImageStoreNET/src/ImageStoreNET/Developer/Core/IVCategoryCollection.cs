/*
 * Holds IVCategory wrappers in a CollectionBase and also serves as an ICategoryList. The explicit
 * ICategoryList indexer returns the wrapped Category, while the public indexer returns the
 * IVCategory itself. The internal constructor wraps each Category of a CategoryList in list order,
 * and the overridden hooks reject any value that is not an IVCategory.
 */
using System;
using System.Collections.Generic;
using ImageStoreNET.Classes.Data;
using System.Collections;

namespace ImageStoreNET.Developer.Core
{
    public class IVCategoryCollection : System.Collections.CollectionBase, ICategoryList
    {
        Category ICategoryList.this[int i]
        {
            get
            {
                // The cast cannot fail on a stored item because the hooks admit only IVCategory
                // objects; an index out of range throws from the inner list.
                return ((IVCategory)this.List[i])._category;
            }
        }

        public IVCategory this[int i]
        {
            get
            {
                return base.List[i] as IVCategory;
            }
            set
            {
                base.List[i] = value;
            }
        }

        public IVCategoryCollection() { }
        internal IVCategoryCollection(CategoryList categories)
        {
            foreach (Category c in categories)
            {
                this.Add(new IVCategory(c));
            }
        }

        public int Add(IVCategory category)
        {
            return base.List.Add(category);
        }

        public void Remove(IVCategory category)
        {
            base.List.Remove(category);
        }

        /// <summary>
        /// Reference comparison: returns the first index holding this instance, or -1.
        /// </summary>
        public int GetIndex(IVCategory category)
        {
            for (int i = 0; i < Count; i++)
                if (this[i] == category)
                    return i;
            return -1;
        }

        public void Insert(int index, IVCategory category)
        {
            List.Insert(index, category);
        }

        /// <summary>
        /// CollectionBase calls these before changing the list, so a rejected value, null included,
        /// leaves it unchanged.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (!(value is IVCategory))
                throw new ArgumentException("value must be of type IVCategory.", "value");
        }
        protected override void OnRemove(int index, object value)
        {
            if (!(value is IVCategory))
                throw new ArgumentException("value must be of type IVCategory.", "value");
        }
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is IVCategory))
                throw new ArgumentException("newValue must be of type IVCategory.", "newValue");
        }
        protected override void OnValidate(object value)
        {
            if (!(value is IVCategory))
                throw new ArgumentException("value must be of type IVCategory.");
        }
    }
}
