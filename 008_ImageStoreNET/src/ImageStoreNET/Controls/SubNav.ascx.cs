/*
 * Code-behind for a user control with an empty Page_Load.
 */
using System;

namespace ImageStoreNET.Controls
{
	public class SubNav : BaseControl
	{
		protected void Page_Load(object sender, EventArgs e)
		{

		}
	}
}
