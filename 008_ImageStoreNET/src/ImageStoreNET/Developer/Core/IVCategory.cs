/*
 * Wraps a Category, reading its TranslatedName and Id on first access and caching them. The
 * internal constructor takes the Category and rejects null, while the public one looks it up by id
 * in DataFactory's categories and throws ArgumentException when none is found.
 */
using System;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
    public class IVCategory
    {
        /// <summary>
        /// Internal so IVCategoryCollection can hand the wrapped Category out through
        /// ICategoryList.
        /// </summary>
        internal Category _category;
        string _name = null;
        int _id = 0;

        public string Name
        {
            get
            {
                if (_name == null) _name = _category.TranslatedName;
                return _name;
            }
        }
        public int Id
        {
            get
            {
                if (_id == 0) _id = _category.Id;
                return _id;
            }
        }

        internal IVCategory(Category category)
        {
            if (category == null) throw new NullReferenceException("Parameter category can not be null");

            _category = category;
        }

        public IVCategory(int id)
        {
            Category c = DataFactory.Instance.Categories.GetCategoryById(id);

            if(c == null)
            {
                throw new ArgumentException("Category was not found", "id");
            }
            _category = c;
        }
    }
}
