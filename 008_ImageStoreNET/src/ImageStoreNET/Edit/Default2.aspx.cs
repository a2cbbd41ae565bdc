/*
 * Stores the page-folder, page and parent ids from the request in session state, where other pages
 * can read them.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;

namespace ImageStoreNET.Edit
{
	public class Default2 : EditBaseForm
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			Session["pageFolderId"] = Request["pageFolderId"];
			Session["pageId"] = Request["pageId"];
			Session["parentId"] = Request["parentId"];
		}
	}
}
