/*
 * Shows one image either as a read-only detail view or inside the image editor control, and
 * decides which on the first, non-postback load only. ImageId is read from the request or, failing
 * that, from view state, and the Image property loads the data object for it and keeps it in
 * _image for the rest of the request. Page_Load hides both panels and then reveals pnlEditImage
 * (via ShowEditorControl) or pnlViewImage (via ShowImage). ShowImage builds an HTML table section
 * by section and hands several cells to the Generate* helpers, which all read the same cached
 * Image.
 */
using System;

namespace ImageStoreNET.Edit
{
	using System.ComponentModel;
	using System.Web;
	using System.Web.Hosting;
	using System.Web.SessionState;
	using System.Security.Principal;
	using ImageStoreNET.Controls;
	using ImageStoreNET.Classes;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes.Util;
	using ImageStoreNET.Classes.Web.UI;
	using System.Collections;
	using Se.AlteTec;
    
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Summary description for ShowImage.
	/// </summary>
	public class ShowImage2 : ImageStoreNET.Edit.EditBaseForm
	{
		/// <summary>
		/// Cache for CompleteQueryString; null means it has not been built yet in this request.
		/// </summary>
		private string _completeQueryString;
		private string _helpUrl;
		/// <summary>
		/// Holds a meaningful value only after _showEditorChecked is set, so the editor decision is
		/// computed once per request.
		/// </summary>
		private bool _showEditor;
		private bool _showEditorChecked = false;
		/// <summary>
		/// Filled by the Image getter; while it stays null and ImageId is non-zero, every read of
		/// Image repeats the lookup.
		/// </summary>
		private DataObject _image = null;
		protected ImageStoreNET.Controls.EditImageControl EditImageControl1;
		protected System.Web.UI.WebControls.Panel pnlViewImage;
		protected System.Web.UI.WebControls.Panel pnlEditImage;

		#region Local properties
		/// <summary>
		/// Any request value takes precedence over view state, even one that converts to 0. View
		/// state is used only when it holds a positive value. Any exception, such as a view state
		/// entry that is not a boxed int, ends in 0.
		/// </summary>
		private int ImageId
		{
			get
			{				
				try
				{
					if ( Request[PARAMETER_IMAGEID] != null )
					{
						return StringUtil.ToInt32( Request[PARAMETER_IMAGEID], 0 );
					}
					if ( ViewState[PARAMETER_IMAGEID] != null && (int)ViewState[PARAMETER_IMAGEID] > 0 )
					{
						return (int)ViewState[PARAMETER_IMAGEID];
					}
				}
				catch(Exception)
				{
				}
				return 0;
			}
			set
			{
				// Storing the id in view state lets a later postback that lacks the request
				// parameter still resolve the image.
				ViewState[PARAMETER_IMAGEID] = value;
			}
		}

		public string DeleteImageConfirmMessage
		{
			get 
			{
				// Unlike the other Translate calls on this page, no fallback text is passed here.
				return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/DeleteQuestion");
			}
		}

		private DataObject Image
		{
			get
			{								
				// The object comes back through the out parameter straight into the cache field.
				if ( _image == null && ImageId != 0 )
				{
					DataFactory.Instance.GetDataObject(ImageId, out _image);
				}
				return _image;
			}
		}

		protected string CompleteQueryString
		{
			get
			{
				// Builds one "key = value<br>" line per query string key, e.g. ?a=1&b=2 gives "a =
				// 1<br>b = 2<br>".
				if ( _completeQueryString == null ) 
				{
					_completeQueryString = "";
					string[] list = Request.QueryString.AllKeys;
					for (int i = 0; i < list.Length; i++) 
					{
						_completeQueryString += list[i] + " = " + Request.QueryString[list[i]] + "<br>";
					}
				}
				return _completeQueryString;
			}
		}
		
		protected string HelpUrl
		{
			get
			{				
				if ( _helpUrl == null )
				{
					_helpUrl = HelpBaseUrl + "FunctionHelp/";
					// Only the EditImage bit of ApplicationMode selects the edit help page; unlike
					// ShowEditor, the editImage request parameter has no effect here.
					if ( (ApplicationMode & ApplicationModes.EditImage) > 0 )
					{
						_helpUrl += "EditImage.htm";
					}
					else
					{
						_helpUrl += "ViewImage.htm";
					}
				}
				return _helpUrl;
			}
		}

		private bool ShowEditor
		{
			get
			{
				if ( !_showEditorChecked )
				{
					_showEditorChecked = true;
					// The application mode flag wins. Otherwise the editImage parameter is
					// compared after lowercasing, so "True" and "TRUE" both enable the editor, and
					// any other value or no value disables it.
					if ( (ApplicationMode & ApplicationModes.EditImage) > 0 )
					{
						_showEditor = true;
					}
					else if ( Request["editImage"] != null && Request["editImage"].ToLower().Equals("true")  )
					{
						_showEditor = true;
					}
					else
					{
						_showEditor = false;
					}
				}
				return _showEditor;
			}
		}
		#endregion

		#region PageEvents
		private void Page_Load(object sender, System.EventArgs e)
		{			
			// Force creation of all controls on page
			EnsureChildControls();
			// On postback nothing here runs. The panels keep the visibility restored from view
			// state, and the table that ShowImage adds at runtime is not rebuilt.
			if ( !IsPostBack )
			{
				// Both panels start hidden, so a request with neither a resolvable image nor
				// ImageFilePath renders neither panel.
				pnlEditImage.Visible = false;
				pnlViewImage.Visible = false;
				//Here is how the current application knows what to show.
				//1 view an image
				if ( Image != null )
				{
					//1.1, Show editor on this page!
					if ( ShowEditor )
					{
						pnlEditImage.Visible = true;
						ShowEditorControl();
					}
					//1.2, show a static image
					else
					{
						pnlViewImage.Visible = true;
						ShowImage();
					}
				}
				//2 New image
				else if ( Request["ImageFilePath"] != null )
				{
					// New-image case: Image is null, so ShowEditorControl skips its editability
					// check and passes on whatever ImageId resolved to.
					pnlEditImage.Visible = true;
					ShowEditorControl();
				}
			}
		}

		/// <summary>
		/// Requires Image to be non-null, which Page_Load guarantees. The panel is cleared first so
		/// that repeated calls do not stack tables. The heading, image, information and format rows
		/// are always added; the categories, IPTC and history pairs are added only when they have
		/// content.
		/// </summary>
		private void ShowImage()
		{
			pnlViewImage.Controls.Clear();
			//Main table
			System.Web.UI.HtmlControls.HtmlTable table = new System.Web.UI.HtmlControls.HtmlTable();
			pnlViewImage.Controls.Add( table );
			table.Border = 0;
			table.Width = "100%";
			table.Attributes.Add("class", COMMAND_EDIT);
			//First row
			System.Web.UI.HtmlControls.HtmlTableRow tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			System.Web.UI.HtmlControls.HtmlTableCell tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			tableCell.Attributes.Add("class", "IV-SectionHeading");
			tableCell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/Heading", "Image");
			tableRow.Cells.Add( tableCell );
			table.Rows.Add( tableRow );
			//Second row
			tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();

			int rights;
			// Images in the upload album, or with album id 0, take their rights from the global
			// upload-album right: the fixed value 31 when that right is positive, otherwise 0.
			// Images in any other album use the user's rights on their own album.
			if ( Image.AlbumId == (int) ConstantStore.SpecialAlbums.UploadAlbum ||
				Image.AlbumId == 0 )
			{
				if ( DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, CurrentUser).Value > 0 )
				{
					rights = 31;
				}
				else
				{
					rights = 0; 
				}
			}
			else
			{
				rights = DataFactory.Instance.GetAlbumRightsForUser( CurrentUser, Image.AlbumId );
			}
			// The resolved rights are written as a custom AlbumRights attribute on the img tag,
			// next to the attributes supplied by ShowImagesControl.
			string text = "<img src=\""+ UrlFactory.GetBigThumbnailUrl( Image.Id ) + "\""
				+ ShowImagesControl.GetControlAttributes( Image, false ) + " AlbumRights=\"" + rights + "\" " +
				"border=0 title=\"" + ShowImagesControl.GetFileToolTip( Image )+ "\">";
			LiteralControl imageControl = new LiteralControl(text);
			tableCell.Controls.Add( imageControl );
			tableRow.Cells.Add( tableCell );
			table.Rows.Add( tableRow );
			//Third row
			tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			tableCell.Attributes.Add("class", "IV-SectionHeading");
			tableCell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageDetailHeading", "Image Information");
			tableRow.Cells.Add( tableCell );
			table.Rows.Add( tableRow );
			//fourth row
			tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			GeneratImageInformation(tableCell);
			tableRow.Cells.Add( tableCell );
			table.Rows.Add( tableRow );
			//fifth row
			tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			tableCell.Attributes.Add("class", "IV-SectionHeading");
			tableCell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageFormatHeading", "Image Format");
			tableRow.Cells.Add( tableCell );
			table.Rows.Add( tableRow );
			//sixth row
			tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			GenerateFormatInfo(tableCell);
			tableRow.Cells.Add( tableCell );
			table.Rows.Add( tableRow );
			//seventh row - add categories
			if ( Image.Categories.Count > 0 )
			{
				tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				tableCell.Attributes.Add("class", "IV-SectionHeading");
				tableCell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageCategories", "Image Categories");
				tableRow.Cells.Add( tableCell );
				table.Rows.Add( tableRow );
				//eigth row - add category content
				tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				GenerateCategoryInformation(tableCell);
				tableRow.Cells.Add( tableCell );
				table.Rows.Add( tableRow );
			}
			//ninth row- add iptc data
			if ( Image.IptcData.Count > 0 )
			{
				tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				tableCell.Attributes.Add("class", "IV-SectionHeading");
				tableCell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageIptcData", "IPTC Data");
				tableRow.Cells.Add( tableCell );
				table.Rows.Add( tableRow );
				//tenth row - add iptc content
				tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				GenerateIptcDataInformation(tableCell);
				tableRow.Cells.Add( tableCell );
				table.Rows.Add( tableRow );
			}
			// The history section needs both the EnableOriginalChange setting and at least one
			// history entry.
			if ( DataFactory.Instance.EnableOriginalChange && 
				( Image.History.Count > 0 ) ) 
			{
				tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				tableCell.Attributes.Add("class", "IV-SectionHeading");
				tableCell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/DataObjectHistory", "History");
				tableRow.Cells.Add( tableCell );
				table.Rows.Add( tableRow );
				//add history content
				tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				DataObjectHistoryListControl history = new DataObjectHistoryListControl(Image, false);
				tableCell.Controls.Add( history );
				tableRow.Cells.Add( tableCell );
				table.Rows.Add( tableRow );
			}
		}

		/// <summary>
		/// Generates a table with the Iptc-data.
		/// </summary>
		private void GenerateIptcDataInformation(Control target)
		{
			// Produces one two-column row per IPTC entry, with the key in bold.
			System.Web.UI.HtmlControls.HtmlTable table = new System.Web.UI.HtmlControls.HtmlTable();
			IptcValueList data = Image.IptcData;
			for(int i=0; i<data.Count; i++)
			{
				System.Web.UI.HtmlControls.HtmlTableRow tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
				System.Web.UI.HtmlControls.HtmlTableCell tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				tableCell.VAlign = "top";
				tableCell.InnerHtml = "<b>" + Server.HtmlEncode(data[i].KeyName) + "</b>";
				tableRow.Cells.Add( tableCell );
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				// Line breaks are replaced only after encoding, so the inserted <br> tags survive.
				// "\r\n" is replaced first so that a Windows break becomes a single <br>; for
				// example "a\r\nb" becomes "a<br>b" rather than "a<br><br>b".
				tableCell.InnerHtml = Server.HtmlEncode(data[i].Value).Replace("\r\n","<br>").Replace("\n","<br>").Replace("\r", "<br>");
				tableRow.Cells.Add( tableCell );
				table.Rows.Add( tableRow );
			}
			target.Controls.Add( table );
		}

		/// <summary>
		/// Generates a string with the category content for the image
		/// </summary>
		private void GenerateCategoryInformation(Control target)
		{
			// A non-breaking space keeps the cell from collapsing when there are no categories;
			// ShowImage itself only calls this method when the count is positive.
			if ( Image.Categories.Count == 0 )
			{
				target.Controls.Add( new LiteralControl("&nbsp;") );
				return;
			}
			string s = "";
			foreach(Category c in Image.Categories)
			{
				// Each translated name is followed by a break, e.g. Nature and City give
				// "Nature<br>City<br>".
				s += c.TranslatedName + "<br>";
			}
			target.Controls.Add( new LiteralControl(s) );
		}

		/// <summary>
		/// Generates a table with the Image information.
		/// </summary>
		private void GeneratImageInformation(Control target)
		{
			// First create a table...
			System.Web.UI.HtmlControls.HtmlTable table = new System.Web.UI.HtmlControls.HtmlTable();
			System.Web.UI.HtmlControls.HtmlTableRow tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			System.Web.UI.HtmlControls.HtmlTableCell tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			
			MetaDataList metaData = Image.AlbumMetaData;
			if ( metaData != null )
			{
				foreach(MetaData m in metaData)
				{
					// Only entries with a non-empty value get a row; the name goes in bold and the
					// value is HTML-encoded.
					if ( m.Value != null && m.Value.Length > 0 )
					{
						tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
						tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
						tableCell.InnerHtml = "<b>" + m.TranslatedName + "</b>";
						tableRow.Cells.Add( tableCell );
						tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
						tableCell.InnerHtml = Server.HtmlEncode(m.Value);
						tableRow.Cells.Add( tableCell );
						table.Rows.Add( tableRow );
					}
				}
			}
			// Empty row.
			tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			tableCell.ColSpan= 2;
			tableCell.InnerHtml = "&nbsp;";
			tableRow.Cells.Add( tableCell );
			table.Rows.Add( tableRow );

			// Album
			tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
			tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			tableCell.InnerHtml = "<b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbum",
				"Album") + "</b>";
			tableRow.Cells.Add( tableCell );
			tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			tableCell.InnerHtml = Image.TranslatedAlbumName;
			tableRow.Cells.Add( tableCell );
			table.Rows.Add( tableRow );
			target.Controls.Add( table );			
		}
		
		/// <summary>
		/// Generates a table with the format information
		/// </summary>
		private void GenerateFormatInfo(Control target)
		{
			// Hashtable enumeration order is not defined, so the order of the format rows is not
			// fixed.
			Hashtable values = Image.FormatInfo.AsHash;
			System.Web.UI.HtmlControls.HtmlTable table = new System.Web.UI.HtmlControls.HtmlTable();
			System.Web.UI.HtmlControls.HtmlTableRow tableRow;
			System.Web.UI.HtmlControls.HtmlTableCell tableCell;
			foreach(String key in values.Keys)
			{
				tableRow = new System.Web.UI.HtmlControls.HtmlTableRow();
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				tableCell.InnerHtml = "<b>" + Server.HtmlEncode(InitCap(key)) + "</b>";
				tableRow.Cells.Add( tableCell );
				tableCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				// InnerText encodes the value. The as cast yields null for any value that is not a
				// string.
				tableCell.InnerText = values[key] as string;
				tableRow.Cells.Add( tableCell );
				table.Rows.Add( tableRow );
			}
			target.Controls.Add( table );
		}

		/// <summary>
		/// Converts a string from HUGE CARS to Huge Cars.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private string InitCap(string str)
		{
			if ( str == null )
			{
				return null;
			}
			string convertedString = "";
			string[] words = str.Split(' ');
			for (int i=0; i<words.Length; i++)
			{
				words[i] = words[i].ToLower().Trim();
				if ( words[i].Length > 0 )
				{
					convertedString += ("" + words[i][0]).ToUpper() + words[i].Substring(1) + " ";
				}
			}
			return convertedString;
		}


		
		/// <summary>
		/// Initializes and shows the image editor control.
		/// </summary>
		private void ShowEditorControl()
		{
			// An existing image that is not editable gets the editor's whole parent container
			// cleared and replaced by a translated message, so the editor control is removed from
			// the page.
			if ( Image != null && !Image.IsEditable )
			{
				Control c = EditImageControl1.Parent;
				c.Controls.Clear();
				Label rightsErrorLabel = new Label();
				rightsErrorLabel.CssClass = "EP-SystemMessage";
				rightsErrorLabel.Text = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/EditImage/ObjectIsNotEditable" );
				c.Controls.Add( rightsErrorLabel );
				return;
			}
			EditImageControl1.Visible = true;
			// The editor is configured only on the first load, with the resolved id and the
			// current user's name.
			EditImageControl1.ImageID = ImageId;
			EditImageControl1.UserName = CurrentUser.Name;
		}
		#endregion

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
		/// Runs on every request, postbacks included, so the script include is registered whichever
		/// panel is visible.
		/// </summary>
		protected override void OnPreRender ( EventArgs e )
		{
			// Register java script
			RegisterClientScriptIncludeBlock( typeof( Se.AlteTec.Web.JScript.Functions ) );
			base.OnPreRender( e );
		}

    }
}
