/*
 * Code-behind for an image conversion dialog. It exposes the requested target format and the list
 * of image formats the data layer supports, and provides a translation helper scoped to the
 * convert dialog's text keys. Page_Load does nothing, so all work happens when these members are
 * read.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Se.AlteTec;
using ImageStoreNET.Edit;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Web.UI;

namespace ImageStoreNET.Controls
{
	public class ConvertImageDialog : EditBaseForm
	{
        protected string ToFormat
        {
            get
            {
                // Read through the HttpRequest indexer, so the value may come from the query
                // string, the form or cookies. It is null when the parameter is absent.
                return Request[ "format" ];
            }
        }

        private Se.AlteTec.StringList _supportedFormats = null;

        protected Se.AlteTec.StringList SupportedFormats
        {
            get
            {
                // Fetched from DataFactory once per page instance and then reused.
                if ( _supportedFormats == null )
                {
                    _supportedFormats = ImageStoreNET.Classes.Data.DataFactory.Instance.GetSupportedImageFormats();
                }

                return _supportedFormats;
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

        /// <summary>
        /// Falls back to defaultValue when no translation exists for the key.
        /// </summary>
        protected string EPiTranslate( string that, string defaultValue )
        {
            return EPiServer.Global.EPLang.TranslateFallback( 
                "/ImageStoreEPi/Application/ImageEditorConvertDialog/" + that, defaultValue );
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
        }
	}
}
