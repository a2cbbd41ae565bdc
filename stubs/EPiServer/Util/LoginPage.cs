// Stand-in for EPiServer CMS 4.6/5 (not the real product): the host's sign-in page, util/login.aspx (web.config's
// forms loginUrl). ASP.NET's Login control asks for the user name and password, checks them with the site's
// membership provider, gives the forms cookie and sends the user back to ReturnUrl.
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace EPiServer.Util
{
	public class LoginPage : Page
	{
		protected override void OnInit(EventArgs e)
		{
			HtmlForm form = new HtmlForm();
			Login login = new Login();
			login.ID = "Login";
			form.Controls.Add(login);
			Controls.Add(form);
			base.OnInit(e);
		}
	}
}
