namespace ImageStoreNET.Edit
{
	using System;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI.WebControls;
	using ImageStoreNET.Controls;
	using ImageStoreNET.Classes;
	using ImageStoreNET.Classes.Util;
	using ImageStoreNET.Classes.Web.UI;
	using ImageStoreNET.Classes.Data;


	/// <summary>
	/// Summary description for Top.
	/// </summary>
	public class Top : ImageStoreNET.Edit.EditBaseForm
	{

		protected ImageStoreNET.Classes.Web.UI.Translate Translate1;

		/// <summary>
		/// Starts with the edit heading key; application mode overwrites it below, so the later
		/// assignment wins.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			Translate1.Text = "/ImageStoreEPi/EditImageStore/Heading";
			if ( IsApplicationInApplicationMode )
			{
				Translate1.Text = "/ImageStoreEPi/Application/Heading";
			} 			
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

    }
}
