using System;
using System.Collections;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	/// <summary>
	/// A collection holding IVCategory objects.
	/// </summary>
	public class IVCategoryCollection : System.Collections.CollectionBase, ICategoryList
	{

		/// <summary>
		/// Public constructor - creates an empty collection
		/// </summary>
		public IVCategoryCollection()
		{
		}

		/// <summary>
		/// Internal constructor to initialize from a CategoryList
		/// </summary>
		internal IVCategoryCollection(CategoryList categories)
		{
			// Keeps the source order; each Category is wrapped in a new IVCategory.
			foreach (Category category in categories)
            {
				Add(new IVCategory(category));
			}
		}

		#region ICategoryList Members

		Category ICategoryList.this[int i]
		{
			// Exposes the wrapped Category, not the IVCategory, to ICategoryList callers.
			get { return ((IVCategory)List[i])._category; }
		}

		#endregion

        /// <summary>
        /// Indexer, positional
        /// </summary>
        public IVCategory this[int i]
        {
            get
            {
                return List[i] as IVCategory;
            }

            set
            {
                List[i] = value;
            }
        }

        /// <summary>
        /// Indexer, category name
        /// </summary>
        public IVCategory this[string name]
        {
            get
            {
                // Matches case-insensitively using current-culture ToLower. The first match wins,
                // and null comes back when none matches. A null name throws once the list is
                // non-empty.
                for (int j = 0; j < List.Count; j++)
                {
                    if (((IVCategory)List[j]).Name.ToLower().Equals(name.ToLower()))
                    {
                        return ((IVCategory)List[j]);
                    }
                }

                return null;
            }

            set
            {
                // Replaces the first matching entry at its current position. An unknown name
                // throws ApplicationException instead of adding a new entry.
                for (int j = 0; j < List.Count; j++)
                {
                    if (((IVCategory)List[j]).Name.ToLower().Equals(name.ToLower()))
                    {
                        List[j] = value;
                        return;
                    }
                }

                throw new System.ApplicationException(name + " is not a valid category");
            }
        }

        /// <summary>
        /// Adds a category to the collection.
        /// </summary>
        public int Add(IVCategory category)
        {
            return List.Add(category);
        }

        /// <summary>
        /// Removes a category to the collection.
        /// </summary>
        public void Remove(IVCategory category)
        {
            // Throws ArgumentException when the category is not in the collection.
            this.List.Remove(category);
        }

        /// <summary>
        /// Gets the index of a category.
        /// </summary>
        public int GetIndex(IVCategory category)
        {
            // First match by == wins; returns -1 when absent.
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == category)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Inserts a category to the collection.
        /// </summary>
        public void Insert(int index, IVCategory category)
        {
            this.List.Insert(index, category);
        }

        protected override void OnInsert(int index, object value)
        {
            if (!(value is IVCategory))
            {
                throw new ArgumentException("value must be of type IVCategory.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            // Use this to take further actions if needed when removing a category
            // Caution: not used when calling several object methods like Clear()

            if (!(value is IVCategory))
            {
                throw new ArgumentException("value must be of type IVCategory.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is IVCategory))
                throw new ArgumentException("newValue must be of type IVCategory.", "newValue");
        }

        protected override void OnValidate(object value)
        {
            // Called before each insert, set and remove made through List. Null also fails the
            // check, so null entries are never stored this way.
            if (!(value is IVCategory))
                throw new ArgumentException("value must be of type IVCategory.");
        }
    }

}
