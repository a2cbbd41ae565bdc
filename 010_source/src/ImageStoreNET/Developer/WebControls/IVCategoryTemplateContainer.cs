using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.WebControls
{
	/// <summary>
	/// Class used as a Container for rendering of a template of type IVCategory
	/// </summary>
	public class IVCategoryTemplateContainer : Control, INamingContainer
	{
		/// <summary>
		/// Set only by the constructor and never changed, so every binding inside one template
		/// instance sees the same category.
		/// </summary>
		private ImageStoreNET.Developer.Core.IVCategory _category;

		/// <summary>
		/// The IVCategory which is to be rendered
		/// </summary>
		public ImageStoreNET.Developer.Core.IVCategory CurrentCategory
		{
			get
			{
				return _category;
			}
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="category">The IVCategory which is to be rendered</param>
		public IVCategoryTemplateContainer(ImageStoreNET.Developer.Core.IVCategory category)
		{
			// There is no null check, so a null category is stored and returned as is.
			_category = category;
		}
	}
}
