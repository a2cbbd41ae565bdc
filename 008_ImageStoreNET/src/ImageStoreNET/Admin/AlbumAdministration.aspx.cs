/*
 * Admin page that connects its album tree to its album admin control. On each load, if both
 * controls exist, the tree's client-side select callback is set to the admin control's ClientID
 * with "AdministerAlbum" appended.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using ImageStoreNET.Classes;
using ImageStoreNET.CMS.Data;
using System.Web.UI.WebControls;

namespace ImageStoreNET.Admin
{
	public class AlbumAdministration : AdminBaseForm
	{
		protected ImageStoreNET.Controls.AjaxAlbumTreeControl albumTreeControl;
		protected ImageStoreNET.Controls.AjaxAlbumAdminControl albumAdminControl;
		protected PlaceHolder plhTreeWorkingMessage;

		protected static string Translate(string input) {
			return TranslateClass.Translate(input);
		}

		protected void Page_Load(object sender, EventArgs e) {
			if (albumTreeControl != null && albumAdminControl != null) {
				albumTreeControl.ClientOnAlbumSelect = albumAdminControl.ClientID + "AdministerAlbum";
			}
		}
	}
}
