/*
 * Code-behind for the master page of the help pages; its load handler is empty, so it adds no
 * behaviour beyond its markup.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ImageStoreNET.MasterPages
{
    public partial class IVHelpMaster : System.Web.UI.MasterPage 
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
