/*
 * A user control code-behind for the primary navigation that exposes a static Translate helper, so
 * its markup can look up translated texts by key.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;

using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

using ImageStoreNET.MasterPages;

namespace ImageStoreNET.Controls
{
	public class PrimaryNav : BaseControl
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Passes the key straight to TranslateClass.Translate and returns whatever text it gives
		/// back.
		/// </summary>
		protected static string Translate(string input)
		{
			return TranslateClass.Translate(input);
		}
	}
}
