using System;
using ImageStoreNET.Classes.Data;
using Se.AlteTec;

namespace ImageStoreNET.Util_
{
	/// <summary>
	/// Link editor page. Its properties are read by the markup to build chooser URLs.
	/// </summary>
	public class LinkEditor : System.Web.UI.Page
	{
		public string QueryString
		{
			// Forwards the whole incoming query string unchanged. With no query string the result
			// is just "?".
			get { return "?" + Request.QueryString.ToString(); }
		}

		public bool EnableEPiImageSelector => DataFactory.Instance.EnableEPiImageSelector;

        /// <summary>
        /// The mode and return-value enums are sent as integers, while the image scope is appended
        /// as its enum name.
        /// </summary>
        public string ImageVaultQueryString => "?ApplicationMode=" + (int)ApplicationModes.GeneralImageChooser + "&ReturnValues=" + (int)ReturnValues.Url + "&ReturnValuesEpiStyle=1&imageScope=" + Classes.Handlers.ImageScopes.FreeTextRestricted;

        private string _blankHtml;

		public string BlankHtml
		{
			get
			{
				if(_blankHtml == null)
				{
					// The path is built once per page instance and then reused.
					_blankHtml = DataFactory.Instance.IConfig.BaseDirectory() + "ImageStoreNET/Edit/blank.htm";
				}
				return _blankHtml;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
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
	}
}
