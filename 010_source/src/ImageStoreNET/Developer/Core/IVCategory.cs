/*
 * Wraps a category record and exposes its translated name and id, each copied from the record on
 * first read and kept. A category is built from a record in hand, or looked up by id, which fails
 * with ArgumentException when nothing is found.
 */
using System.Data.SqlClient;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Developer.Core
{
    public class IVCategory
	{
		internal Category _category;

		private string _name;
		public string Name
		{
			get 
			{
				if(_name == null) 
				{
					_name = _category.TranslatedName;
				}

				return _name;
			}
		}

		private int _id;
		public int Id
		{
			get 
			{
				// Zero marks the id as not yet read, so a category whose id really is 0 goes back
				// to the record on every call.
				if(_id == 0) 
				{
					_id = _category.Id;
				}

				return _id;
			}
		}

		internal IVCategory(Category category)
		{
			if(category == null)
				throw new System.NullReferenceException("Parameter category can not be null");

			_category = category;
		}

		public IVCategory(int id)
		{
			Category fromDataBase = DataFactory.Instance.Categories.GetCategoryById(id);
			if(fromDataBase == null) 
			{
				throw new System.ArgumentException("Category was not found", "id");
			}

			_category = fromDataBase;
		}
	}
}
