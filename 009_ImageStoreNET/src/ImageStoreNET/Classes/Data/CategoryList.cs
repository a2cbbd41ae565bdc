/*
 * Keeps a typed list of categories that can be built from, and written back to, a comma-separated
 * string of ids. Each id is resolved through DataFactory.Instance.Categories. Lookups by id search
 * in a circle that starts where the last match was found, using state kept in the list, so
 * repeated lookups near the same position stay short. The two comparers order categories by
 * translated name or by plain name. Categories whose compared name is null go first, ordered by
 * id.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// A typed list of categories.
	/// </summary>
	
	public class CategoryList : CollectionBase
	{
		/// <summary>
		/// Index of the last successful GetIndexById match, and the start of the next search.
		/// </summary>
		private int oldSearchStart = 0;
		public Category this[int i]
		{
			get
			{
				return (Category) List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		public CategoryList()
		{
		}
		public CategoryList(Category category)
		{
			Add(category);
		}

		public CategoryList(string csvCategoryId)
		{
			if (csvCategoryId != null)
			{
				// Empty entries are dropped, so "3,,5," gives two ids. A non-numeric entry makes
				// int.Parse throw a FormatException.
				string[] Ids = csvCategoryId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string s in Ids)
				{
					int id = int.Parse(s);
					// An unknown id returns null, and OnValidate then rejects that null with an
					// ArgumentException.
					Category c = DataFactory.Instance.Categories.GetCategoryById(id);
					Add(c);
				}
			}
		}

		public int Add(Category category)
		{
			return List.Add(category);
		}

		public void Remove(Category category)
		{
			List.Remove(category);
		}

		public int GetIndex(Category category)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] == category)
				{
					return i;
				}
			}
			return -1;
		}

		public void Insert(int index, Category category)
		{
			List.Insert(index, category);
		}

		public int GetIndexById(int id)
		{
			if (Count > 0)
			{
				// Removals can leave the saved start past the end, so it is reset to 0.
				if (oldSearchStart > Count - 1)
				{
					oldSearchStart = 0;
				}
				int i = oldSearchStart;
				// With Count 4 and a start of 2, a match at index 1 is found after checking 2, 3,
				// 0, 1, and 1 is saved. With no match, all four are checked and the start is left
				// unchanged.
				do
				{
					if (this[i].Id == id)
					{
						oldSearchStart = i;
						return i;
					}
					++i;
					if (i >= Count)
					{
						i = 0;
					}
				} while (i != oldSearchStart);
			}
			return -1;
		}

		public Category GetCategoryById(int id)
		{
			int index = GetIndexById(id);
			if (index >= 0 && index < Count)
			{
				return this[index];
			}
			else
			{
				return null;
			}
		}
		public void SortByTranslatedName()
		{
			CategoryTranslatedNameComparer comparer = new CategoryTranslatedNameComparer();
			// Sorting InnerList directly does not call the CollectionBase set hooks.
			InnerList.Sort(comparer);
		}

		public void SortByName()
		{
			CategoryNameComparer comparer = new CategoryNameComparer();
			InnerList.Sort(comparer);
		}

		public string ToCSVString()
		{
			string csv = "";
			foreach (Category c in this)
			{
				if (csv.Length > 0)
				{
					csv += ",";
				}
				// Ids 3 and 7 give "3,7", and an empty list gives "". The string constructor reads
				// this format back.
				csv += c.Id;
			}
			return csv;
		}

		// Type-specific enhancements

		protected override void OnInsert(int index, object value)
		{
			if (! (value is Category))
			{
				throw new ArgumentException("value must be of type Category.", "value");
			}
		}
		protected override void OnRemove(int index, object value)
		{
			if (! (value is Category))
			{
				throw new ArgumentException("value must be of type Category.", "value");
			}
		}
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (! (newValue is Category))
			{
				throw new ArgumentException("newValue must be of type Category.", "newValue");
			}
		}
		protected override void OnValidate(object value)
		{
			if (! (value is Category))
			{
				throw new ArgumentException("value must be of type Category.");
			}
		}
	}

	public class CategoryTranslatedNameComparer : IComparer
	{
		public CategoryTranslatedNameComparer()
		{
		}

		public int Compare(object a, object b)
		{
			if (a is Category && b is Category)
			{
				return Compare((Category) a, (Category) b);
			}
			// Used only when one of the two objects is not a Category. A null argument makes
			// ToString throw.
			return a.ToString().CompareTo(b.ToString());
		}
		public int Compare(Category a, Category b)
		{
			// TranslatedName falls back to Name, so it is null only when there is neither a
			// translation nor a name.
			if (a.TranslatedName != null && b.TranslatedName != null)
			{
				return a.TranslatedName.CompareTo(b.TranslatedName);
			}
			else if (a.TranslatedName == null && b.TranslatedName == null)
			{
				return a.Id.CompareTo(b.Id);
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
	public class CategoryNameComparer : IComparer
	{
		public CategoryNameComparer()
		{
		}

		public int Compare(object a, object b)
		{
			if (a is Category && b is Category)
			{
				return Compare((Category) a, (Category) b);
			}
			return a.ToString().CompareTo(b.ToString());
		}
		public int Compare(Category a, Category b)
		{
			// Nulls go first: a null name against "A" gives -1, and two null names fall back to
			// comparing ids.
			if (a.Name != null && b.Name != null)
			{
				return a.Name.CompareTo(b.Name);
			}
			else if (a.Name == null && b.Name == null)
			{
				return a.Id.CompareTo(b.Id);
			}
			else if (a.Name == null)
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
