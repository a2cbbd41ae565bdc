/*
 * A control deriving from BaseControl whose Page_Load has an empty body.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ImageStoreNET.Controls
{
	/// <summary>
	///		Summary description for ScriptIncludeControl.
	/// </summary>
	public class ScriptIncludeControl : BaseControl
	{
		#region Event handlers

		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
		#endregion
	}
}
