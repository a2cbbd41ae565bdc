using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Frame set page for an image given by the PARAMETER_ID request value.
	/// </summary>
	public class OriginalFrameSet : ImageStoreNET.Edit.EditBaseForm
	{
		public string ImageID
		{ 
			get { return Request[PARAMETER_ID];}
		}

		public int OriginalApplicationMode
		{
			// Fixed value, the same on every request.
			get {	return 1795;}
		}


	#region Web control definitions

		/// <summary>
		/// Session.Add overwrites any previous HTTP_REFERER entry, so only the latest visit is
		/// kept.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Register referer page, we use this when we decide which page to display when user clicks on the "Back" button
			Session.Add("HTTP_REFERER" , Request.RawUrl);

		}

	
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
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
	#endregion

	}
}
