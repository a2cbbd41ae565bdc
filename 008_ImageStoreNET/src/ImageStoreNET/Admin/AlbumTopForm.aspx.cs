namespace ImageStoreNET.Admin
{
	using System;

	using ImageStoreNET.Classes;
	
	public class AlbumTopForm : AdminBaseForm
	{
		protected ImageStoreNET.Classes.Web.UI.Translate Translate1;

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The Page_Load handler is attached before base.OnInit runs, so it is registered
			// before Load fires.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only these two modes set the heading; any other AlbumAdminMode leaves
			// Translate1.Text unchanged.
			switch(AlbumAdminMode)
			{
				case AlbumAdminModes.Albums:
					Translate1.Text = "/ImageStoreEPi/AlbumsAdmin/Heading";
					break;
				case AlbumAdminModes.RightsAndSettings:
					Translate1.Text = "/ImageStoreEPi/SecurityAdmin/Heading";
					break;
			}
		}
	}
}
