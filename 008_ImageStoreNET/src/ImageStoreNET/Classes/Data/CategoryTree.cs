/*
 * Keeps an ordered, typed list of Category objects on top of CollectionBase. The list can be
 * filled from a comma-separated id string, searched by id, written back to CSV or a display
 * string, and sorted by name or translated name. The sorting uses the two comparer classes in this
 * file. Every lookup by id goes through GetIndexById, which keeps the position of its last hit in
 * _oldSearchStart and starts the next search there. The On* overrides reject any value that is not
 * a Category.
 */
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	#region CategoryList

	public class CategoryList : CollectionBase, ICategoryList
	{
		/// <summary>
		/// Reads and writes go through List, so the setter runs OnSet and OnValidate and rejects a
		/// value that is not a Category.
		/// </summary>
		public Category this[int i]
		{
			get { return List[i] as Category; }
			set { List[i] = value; }
		}

		Category ICategoryList.this[int i]
		{
			get { return List[i] as Category; }
		}

		public CategoryList()
		{
		}

		public CategoryList(Category category)
		{
			Add(category);
		}

		/// <summary>
		/// A null string gives an empty list, and empty entries are skipped, so "3,,5" yields two
		/// lookups. A non-numeric entry makes int.Parse throw.
		/// </summary>
		public CategoryList(string csvCategoryId)
		{
			if(csvCategoryId != null)
			{
				string[] categoryIds = csvCategoryId.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

				foreach (string id in categoryIds)
				{
					int ID = int.Parse(id);
					Category c = DataFactory.Instance.Categories.GetCategoryById(ID);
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

		public void Remove(int categoryID)
		{
			// Removes only the one entry that GetIndexById finds, so a duplicate id stays in the
			// list.
			int index = GetIndexById(categoryID);
			if (index > -1)
			{
				List.RemoveAt(index);
			}
		}

		/// <summary>
		/// Scans from index 0 and returns the first position whose item == category, or -1 if none
		/// matches.
		/// </summary>
		public int GetIndex(Category category)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] == category)
					return i;
			}

			return -1;
		}

		public void Insert(int index, Category category)
		{
			List.Insert(index, category);
		}

		/// <summary>
		/// Holds the index of the last id match and is shared by every id lookup. Inserts and
		/// removals do not reset it, which is why GetIndexById clamps it first.
		/// </summary>
		private int _oldSearchStart;

		public int GetIndexById(int id)
		{
			if (0 < Count)
			{
				// After removals the remembered start can lie past the end, so the search restarts
				// at 0.
				if (_oldSearchStart > (Count - 1))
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
					// Wraps around so every index is checked once. With Count 5 and a start of 3,
					// the order is 3, 4, 0, 1, 2.
					if (i >= Count) i = 0;
				} while (i != _oldSearchStart);
			}
			return -1;
		}

		public Category GetCategoryById(int id)
		{
			int index = GetIndexById(id);

			if ((index >= 0) && (index < Count))
			{
				return this[index];
			}

			return null;
		}

		/// <summary>
		/// Sorting InnerList directly bypasses the On* validation hooks, which is harmless here
		/// because only Category items get in.
		/// </summary>
		public void SortByTranslatedName()
		{
			CategoryTranslatedNameComparer comparer = new CategoryTranslatedNameComparer();
			InnerList.Sort(comparer);
		}

		public void SortByName()
		{
			CategoryNameComparer comparer = new CategoryNameComparer();
			InnerList.Sort(comparer);
		}

		/// <summary>
		/// Writes ids in list order with no trailing comma, so ids 4 and 9 give "4,9" and an empty
		/// list gives "". The CSV constructor reads this format back.
		/// </summary>
		public string ToCSVString()
		{
			string csvString = "";

			foreach (Category category in this)
			{
				if (csvString.Length > 0)
				{
					csvString += ",";
				}

				csvString += category.Id;
			}

			return csvString;
		}

		public string ToString(string separator)
		{
			string result = "";
			for (int n = 0; n<Count; n++)
			{
				result += this[n].TranslatedName;
				if ( n+1 < Count)
					result+= separator;
			}
			return result;
		}

		/// <summary>
		/// Matches by Id, not by reference. A null category throws when Id is read.
		/// </summary>
		public bool Contains(Category category)
		{
			return Contains(category.Id);
		}

		public bool Contains(int categoryID)
		{
			return (-1 < GetIndexById(categoryID));
		}

		#region Event handlers

		protected override void OnInsert(int index, object value)
		{
			if (!(value is Category))
				throw new System.ArgumentException("value must be of type Category.",
					"value");
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is Category))
				throw new System.ArgumentException("value must be of type Category.",
					"value");
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is Category))
				throw new System.ArgumentException("newValue must be of type Category.",
					"newValue");
		}

		protected override void OnValidate(object value)
		{
			if (!(value is Category))
				throw new System.ArgumentException("value must be of type Category.");
		}

		#endregion
	}

	#endregion

	#region Comparer classes

	public class CategoryTranslatedNameComparer : IComparer
	{
		/// <summary>
		/// Two Category values use the typed overload; any other pair falls back to comparing their
		/// ToString() results.
		/// </summary>
		public int Compare(object a, object b)
		{
			if ((a is Category) && (b is Category))
			{
				return Compare((Category) a, (Category) b);
			}
			return a.ToString().CompareTo(b.ToString());
		}

		/// <summary>
		/// When both names are set they are compared as strings, and when both are null the Ids
		/// decide. Otherwise the null side sorts first, so (null, "A") gives -1.
		/// </summary>
		public int Compare(Category a, Category b)
		{
			if (a.TranslatedName != null && b.TranslatedName != null)
			{
				return a.TranslatedName.CompareTo(b.TranslatedName);
			}
			if (a.TranslatedName == null && b.TranslatedName == null)
			{
				return a.Id.CompareTo(b.Id);
			}

			if (a.TranslatedName == null) return -1;
			return 1;
		}
	}

	public class CategoryNameComparer : IComparer
	{
		public int Compare(object a, object b)
		{
			if ((a is Category) && (b is Category))
			{
				return Compare((Category) a, (Category) b);
			}
			return a.ToString().CompareTo(b.ToString());
		}

		/// <summary>
		/// Uses the same rules as the translated-name comparer but on Name: null names sort first,
		/// and the Id decides when both are null.
		/// </summary>
		public int Compare(Category a, Category b)
		{
			if (a.Name != null && b.Name != null)
			{
				return a.Name.CompareTo(b.Name);
			}
			if (a.Name == null && b.Name == null)
			{
				return a.Id.CompareTo(b.Id);
			}

			if (a.Name == null) return -1;
			return 1;
		}
	}

	#endregion
}
