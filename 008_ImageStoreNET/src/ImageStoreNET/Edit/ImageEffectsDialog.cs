namespace ImageStoreNET.Edit
{
	using System;

	/// <summary>
	/// Summary description for Effects.
	/// </summary>
	public class ImageEffectsDialog : ImageStoreNET.Edit.EditBaseForm
	{
		/// <summary>
		/// Empty handler wired to Load; this page adds no load-time work.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Called after InitializeComponent, so Page_Load is attached before the page raises
			// Load.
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
		
	}
}
