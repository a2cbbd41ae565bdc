/*
 * A naming-container control that only carries the IVCategory given at construction and returns it
 * through CurrentCategory; child controls get their IDs scoped by it.
 */
using System.Web.UI;

using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
	public class IVCategoryTemplateContainer : Control, INamingContainer
	{
		#region Member Variables

		IVCategory _category;

		#endregion

		#region Constructors

		public IVCategoryTemplateContainer( IVCategory category )
		{
			_category = category;
		}

		#endregion

		#region Properties

		public IVCategory CurrentCategory { get { return _category; } }

		#endregion
	}
}
