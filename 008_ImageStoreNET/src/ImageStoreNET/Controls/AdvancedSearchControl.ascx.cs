using System;

namespace ImageStoreNET.Controls
{
	/// <summary>
	/// Summary description for AdvancedSearch.
	/// </summary>
    public class AdvancedSearchControl : BaseControl
	{  

		/// <summary>
		/// Empty handler: loading this control runs none of its own code.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
		}
	}
}
