using System;
namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// This class represents an image category. Each registred image can be connected to a 
	/// category. The main reason for this is to simplify for the customers end-users to
	/// search efficiently for images.
	/// </summary>
	public class Category
	{
		// Below are private data fields
		private string _name = null;

		private int _id = 0;

		private int _nrOfImages = 0;
		private string _translatedName = null;

		/// <summary>
		/// Returns the type of this class.
		/// </summary>
		public static Type Type
		{
			get
			{
				return typeof(Category);
			}
		}
		/// <summary>
		/// The name of the category.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		/// <summary>
		/// The id with which the category is identified in the database.
		/// </summary>
		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		/// <summary>
		/// The number of images in the category.
		/// </summary>
		public int NrOfImages
		{
			get
			{
				return _nrOfImages;
			}
			set
			{
				_nrOfImages = value;
			}
		}
		/// <summary>
		/// The translated name of the category
		/// </summary>
		public string TranslatedName
		{
			get
			{
				// The translation is looked up by Id on first read and then cached, so changing Id
				// afterwards does not refresh it.
				if (_translatedName == null)
				{
					_translatedName = TranslateClass.GetTranslatedCategoryName(Id);
				}
				// When no translation exists the field stays null, so each later read repeats the
				// lookup and falls back to Name.
				if (_translatedName == null)
				{
					return Name;
				}
				return _translatedName;
			}
		}

		/// <summary>
		/// Constructor of this class.
		/// </summary>
		public Category()
		{
		}
		public Category(string name, int id)
		{
			_name = name;
			_id = id;
		}
    }
}
