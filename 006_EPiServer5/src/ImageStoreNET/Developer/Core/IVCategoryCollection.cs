using System;
using System.Collections;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	/// <summary>
	/// Class that represents a collection of categories
	/// </summary>
	public class IVCategoryCollection : CollectionBase, ICategoryList
	{
        /// <summary>
        /// The explicit ICategoryList indexer returns the wrapped Category of each entry. The cast
        /// cannot fail because OnValidate admits only IVCategory values.
        /// </summary>
        Category ICategoryList.this[Int32 i] {
            get { return ((IVCategory)List[i])._category; }
        }

		///<summary>
		///An indexer to get hold of the categories.
		///</summary>
		public IVCategory this[Int32 i]
		{
			get { return List[i] as IVCategory; }
			set { List[i] = value; }
		}

		///<summary>
		///An indexer to get to the a category using the categoryname.
		///</summary>
		public IVCategory this[String name]
		{
			get 
			{
				for (int i=0;i<List.Count; i++)
				{
					// A name matches on either OriginalName or Name, ignoring case. The first
					// entry in list order wins, and a null name throws before any comparison.
					if (((IVCategory)List[i]).OriginalName.ToLower().Equals(name.ToLower()) || ((IVCategory)List[i]).Name.ToLower().Equals(name.ToLower()))
					{
						return (IVCategory)List[i];
					}
				}
				return null;	
			}
			set 
			{	
				for (int i=0;i<List.Count; i++)
				{
					if (((IVCategory)List[i]).OriginalName.ToLower().Equals(name.ToLower()) || ((IVCategory)List[i]).Name.ToLower().Equals(name.ToLower()))
					{
						List[i] = value;
						return;
					}
				}
				// Unlike the getter, which returns null, the setter only replaces an existing
				// entry; it never adds one for an unknown name.
				throw new ApplicationException(name + " is not a valid category");
				
			}
		}
		
        public IVCategoryCollection() {
        }

		/// <summary>
		/// Each Category is wrapped in list order, so indexes match the source list.
		/// </summary>
		internal IVCategoryCollection(CategoryList categories)
		{
			foreach (Category category in categories)
			{
				this.Add(new IVCategory(category));
			}
		}
		
		///<summary>
		///Adds a category.
		///</summary>
		public Int32 Add(IVCategory category)
		{
			return List.Add(category);
		}

		///<summary>
		///Removes a category.
		///</summary>
		///<param name="category">
		///An IVCategory object with a category.
		///</param>
		/// <seealso cref="ImageStoreNET.Developer.Core.IVCategory" />.
		public void Remove(IVCategory category) 
		{
			List.Remove(category);
		}

		///<summary>
		///Gets the index pozition of the category.
		///</summary>
		///<param name="category">
		/// An IVCategory object with a category.
		///</param>
		///<returns>
		/// -1 if not found.
		/// </returns>
		/// <seealso cref="ImageStoreNET.Developer.Core.IVCategory" />.
		public Int32 GetIndex(IVCategory category) 
		{
			for (int i = 0; i < this.Count; i++) 
			{
				if (this[i]==category) 
				{
					return i;
				}
			}
			return -1;
		}

		///<summary>
		///Inserts a new category.
		///</summary>
		///<param name="index">
		///Index position to place the category.
		///</param>
		///<param name="category">
		///An IVCategory object with a category.
		///</param>
		/// <seealso cref="ImageStoreNET.Developer.Core.IVCategory" />.
		public void Insert(Int32 index, IVCategory category) 
		{
			List.Insert(index, category);
		}
		
		protected override void OnInsert(Int32 index, Object value)
		{
			if (!(value is IVCategory))
			{
				throw new System.ArgumentException("value must be of type IVCategory.", "value");
			}
		}

		protected override void OnRemove(Int32 index, Object value)
		{
			if (!(value is IVCategory))
			{
				throw new System.ArgumentException("value must be of type IVCategory.", "value");
			}
		}

		protected override void OnSet(Int32 index, Object oldValue, Object newValue)
		{
			if (!(newValue is IVCategory))
			{
				throw new System.ArgumentException("newValue must be of type IVCategory.", "newValue");
			}
		}

		/// <summary>
		/// CollectionBase calls OnValidate before every add, insert, set and remove, so null and
		/// other types are rejected here first; the other hooks repeat the check.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if (!(value is IVCategory))
			{
				throw new System.ArgumentException("value must be of type IVCategory.");
			}
		}
		
	}
}
