namespace ImageStoreNET.Admin
{
	using System;
	using System.Web.UI.WebControls;

	public class Default : AdminBaseForm
	{
		public string AdminMainSource
		{
			get 
			{ 
				return GetAdminFrameModeSouce(AlbumAdminMode);				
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Albums and RightsAndSettings open in the frameset with the mode in the query string. The
		/// other listed modes map to a page named after the member, e.g. MetaData gives
		/// "MetaData.aspx", so renaming a member breaks its link.
		/// </summary>
		public static string GetAdminFrameModeSouce(AlbumAdminModes mode)
		{
			switch(mode)
			{
				case AlbumAdminModes.Albums:
					return "AlbumFrameset.aspx?AlbumAdminMode=" + AlbumAdminModes.Albums.ToString();

				case AlbumAdminModes.Categories:
					return mode.ToString() + ".aspx";								

				case AlbumAdminModes.ConversionFormatForm:
					return mode.ToString() + ".aspx"; 

				case AlbumAdminModes.DataBaseUpdater: 
					return mode.ToString() + ".aspx"; 

				case AlbumAdminModes.RightsAndSettings:
					return "AlbumFrameset.aspx?AlbumAdminMode=" + AlbumAdminModes.RightsAndSettings.ToString();

				case AlbumAdminModes.MetaData: 
					return mode.ToString() + ".aspx";

				// Any unlisted mode gets an empty page.
				default:
					return "../Edit/blank.htm";
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
