/*
 * Edit page that shows the big thumbnail of the file named by the image id request parameter, its
 * change history when it has any, and a translated warning text. Properties read the id, load the
 * data object, size the dialog and translate the button text on first use, then cache the result.
 * Page_Load is hooked up during OnInit and uses them to fill the three labels. When no file is
 * found, every label stays empty.
 */
using System;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using Se.AlteTec;
using ImageStoreNET.Classes.Web.UI;
using ImageStoreNET.Classes.Handlers;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ImageStoreNET.Controls;

namespace ImageStoreNET.Edit
{
	public class ChangeDataObjectOriginal : EditBaseForm
	{
		protected System.Web.UI.WebControls.Label lblCurrentObject;
		protected System.Web.UI.WebControls.Label lblHistory;
		protected System.Web.UI.WebControls.Label lblWarningText;

		/// <summary>
		/// Negative values mark the cached fields as not yet computed.
		/// </summary>
		private int _imageID = -1;
		private DataObject _image;
		private int _dialogWidth = -1;
		private int _dialogHeight = -1;
		private string _buttonChangeOriginalText;

		#region Public and private properties

		#region ImageID

		protected int ImageID
		{
			get
			{
				// A missing or unparseable parameter gives 0, which is cached, so the request is
				// read only once.
				if(_imageID < 0)
					_imageID = Se.AlteTec.StringUtil.ToInt32(this.Request[PARAMETER_IMAGEID], 0);
				return _imageID;
			}
		}
	

		#endregion ImageID

		#region Image

		private DataObject Image
		{
			get
			{
				// A lookup runs only for ids above 0; if it yields null, every later read tries
				// again.
				if(_image == null && ImageID > 0)
				{
					DataFactory.Instance.GetDataObject(ImageID, out _image);
				}
				return _image;
			}
		}

		#endregion

		#region DialogWidth
		
		protected int DialogWidth
		{
			get
			{
				if(_dialogWidth < 0)
				{
					// Leaves room for two big thumbnails side by side plus 60 pixels; a thumbnail
					// width of 200 gives 460.
					_dialogWidth = DataFactory.Instance.BigThumbnailWidth * 2 + 60;
				}
				return _dialogWidth;
			}
		}

		#endregion DialogWidth
	
		#region DialogHeight

		protected int DialogHeight
		{
			get
			{
				if(_dialogHeight < 0)
				{
					// A thumbnail height of 150 gives 400.
					_dialogHeight = DataFactory.Instance.BigThumbnailHeight + 250;
				}
				return _dialogHeight;
			}
		}
	
		#endregion DialogHeight

		#region ButtonChangeOriginalText
		
		protected string ButtonChangeOriginalText
		{
			get
			{
				if(_buttonChangeOriginalText == null)
					_buttonChangeOriginalText = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ChangeOriginal");
				return _buttonChangeOriginalText;
			}
		}

		#endregion

		#endregion Public and private properties

		#region Event Handlers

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

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Image != null)
			{
				// Create a table with a cell to hold the current image
				HtmlTable table = new HtmlTable();
				HtmlTableRow row = new HtmlTableRow();
				HtmlTableCell cell = new HtmlTableCell(); 
				row.Cells.Add(cell);
				table.Rows.Add(row); 

				// The tick count makes each page load request a new URL, so a replaced original is
				// not shown from the browser cache.
				cell.InnerHtml = "<img src=\"" + UrlFactory.GetBigThumbnailUrl(Image) + "?timeStamp=" + DateTime.Now.Ticks + "\" " + ShowImagesControl.GetControlAttributes(Image, false) + " title=\"" + ShowImagesControl.GetFileToolTip(Image) + "\">";
				lblCurrentObject.Visible = true;
				lblCurrentObject.Controls.Add(table);

				if(Image.History.Count > 0)
				{
					DataObjectHistoryListControl historyControl = new DataObjectHistoryListControl(Image, true);
					lblHistory.Controls.Add(historyControl);
				}
				lblWarningText.Controls.Add(new System.Web.UI.LiteralControl(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/WarningText")));
			}
		}
		
		#endregion Page_Load

		#endregion Event Handlers

	}
}
