using System;

namespace ImageStoreNET.Controls
{
	public class ImageMapProperties1 : System.Web.UI.Page
	{
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The Load handler is attached during Init, so it is in place before Load is raised.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Does nothing yet; the page uses only the base Page behaviour.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
		}
	}
}
