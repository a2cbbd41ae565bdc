/*
 * Builds the image-store editor's toolbar as server controls, inside a panel that is emptied and
 * refilled on every page load. Page_Load adds an optional heading row with the selected album's
 * name, then a row filled by AddToolbarButtons. Which buttons appear depends on the
 * ApplicationMode flags, the album resolved from the request, a shopping right and a data-factory
 * setting. Each button is made by GenerateButton and starts hidden, except the back and help
 * buttons. Its HTML attributes (selection limits, album rights, mode values, pages to hide on) are
 * left for client-side script to act on. Request values such as the mode, command and album id are
 * read lazily and cached in fields for the rest of the request.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Se.AlteTec;
using Se.AlteTec.Web.UI;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Edit {
	/// <summary>
	/// Toolbar page. Most lazy properties use a sentinel (null, -1 or int.MinValue) to mean "not
	/// read yet", so every cache lives only for one request.
	/// </summary>
	public class EditMainToolbar : EditBaseForm {
		#region Fields

		/// <summary>
		/// Container for the whole toolbar; Page_Load clears it before adding the heading and
		/// button tables.
		/// </summary>
		protected System.Web.UI.WebControls.Panel pnlTools;
		/// <summary>
		/// Set on first read of SelectedAlbum; stays null when no album is found, which makes that
		/// property repeat the lookup on the next read.
		/// </summary>
		private Album _selectedAlbum;
		private string _parameterConversionFormatID;
		private string _parameterTempImage;
		private string _parameterAlbumID;
		private string _parameterApplicationMode;
		private string _questionNoConversionFormatSelectedForImagesButDocumentsSelected;
		private string _helpUrl;
		private string _mode;
		private string _command;
		private bool _isUploadAlbum;
		private string _parameterReloadMenuAlbum;
		/// <summary>
		/// -1 means "not loaded". MaxImageWidth and MaxImageHeight replace it with the factory
		/// value on first read.
		/// </summary>
		private int _maxImageWidth = -1;
		private int _maxImageHeight = -1;
		/// <summary>
		/// int.MinValue marks "not resolved yet". It is also the fallback passed to
		/// StringUtil.ToInt32 for the album id.
		/// </summary>
		private int _albumID = int.MinValue;
		/// <summary>
		/// A bool has no spare sentinel value, so this separate flag records whether _isUploadAlbum
		/// has been computed.
		/// </summary>
		private bool _isUploadAlbumChecked = false;
		private string _pasteButtonID = null;
		/// <summary>
		/// Read by PasteButtonID; nothing in this class assigns it, so that property returns null
		/// while it stays null.
		/// </summary>
		private ToolbarButton pasteButton = null;

		#endregion

		#region Properties

		/// <summary>
		/// Resolves AlbumID to an album once per request. Ids of zero or below go to
		/// GetSpecialAlbum, which returns a built-in album object. Positive ids are looked up
		/// through the root album's index. For example, mode=upload gives AlbumID -1 and the
		/// "Uploaded files" album.
		/// </summary>
		protected Album SelectedAlbum {
			get {
				if (_selectedAlbum == null) {
					if (this.AlbumID <= 0) {
						_selectedAlbum = GetSpecialAlbum(this.AlbumID);
					} else {
						_selectedAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(this.AlbumID);
					}
				}
				return _selectedAlbum;
			}
		}

		protected string QueryString {
			get {
				// The full raw query string of the current request, as one encoded string.
				return base.Request.QueryString.ToString();
			}
		}

		protected int Test {
			get {
				// Fixed value; it matches the mode value written on the SaveChanges button.
				return 2048;
			}
		}

		protected string ParameterImageID {
			get { return PARAMETER_IMAGEID; }
		}

		protected string ParameterConversionFormatID {
			get {
				// Copies the inherited constant on first read; later reads return the cached
				// string.
				if (_parameterConversionFormatID == null) {
					_parameterConversionFormatID = PARAMETER_CONVERSIONFORMATID;
				}
				return _parameterConversionFormatID;
			}
		}

		protected string ParameterTempImage {
			get {
				if (_parameterTempImage == null) {
					_parameterTempImage = PARAMETER_TEMPIMAGE;
				}
				return _parameterTempImage;
			}
		}

		protected string ParameterAlbumID {
			get {
				if (_parameterAlbumID == null) {
					_parameterAlbumID = PARAMETER_ALBUMID;
				}
				return _parameterAlbumID;
			}
		}

		
		protected string ParameterApplicationMode {
			get {
				if (_parameterApplicationMode == null) {
					_parameterApplicationMode = PARAMETER_APPLICATIONMODE;
				}
				return _parameterApplicationMode;
			}
		}

		/// <summary>
		/// Translated on every read, unlike the cached question text further down.
		/// </summary>
		protected string ObjectNotEditableMessage {
			get {
				return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ObjectIsNotEditable");
			}
		}

		protected string ObjectNotConvertableMessage {
			get {
				return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ObjectNotConvertableMessage");
			}
		}

		protected string ObjectCanNotBeAddedToPageMessage {
			get {
				return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ObjectCanNotBeAddedToPageMessage");
			}
		}

		protected string NoActiveOrderPleaseCreateOneMessage {
			get {
				return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/NoActiveOrderPleaseCreateOneMessage");
			}
		}

		protected int MaxImageWidth {
			get {
				// A factory value below zero would not be cached, so it would be read again on
				// each access.
				if (this._maxImageWidth < 0) {
					this._maxImageWidth = DataFactory.Instance.MaxImageWidth;
				}
				return this._maxImageWidth;
			}
		}

		protected int MaxImageHeight {
			get {
				if (this._maxImageHeight < 0) {
					this._maxImageHeight = DataFactory.Instance.MaxImageHeight;
				}
				return this._maxImageHeight;
			}
		}

		/// <summary>
		/// Translated once per request and kept in the backing field.
		/// </summary>
		protected string QuestionNoConversionFormatSelectedForImagesButDocumentsSelected {
			get {
				if (this._questionNoConversionFormatSelectedForImagesButDocumentsSelected == null) {
					this._questionNoConversionFormatSelectedForImagesButDocumentsSelected = TranslateClass.Translate("/ImageStoreEPi/Application/ShowImage/QuestionNoConversionFormatSelectedForImagesButDocumentsSelected");
				}
				return this._questionNoConversionFormatSelectedForImagesButDocumentsSelected;
			}
		}

		protected string HelpUrl {
			get {
				if (this._helpUrl == null) {
					// The file name is appended directly to HelpBaseUrl, with no separator added.
					this._helpUrl = HelpBaseUrl + "GeneralHelp.html";
				}
				return this._helpUrl;
			}
		}
		private string Mode {
			get {
				if (_mode == null) {
					// The HttpRequest indexer searches the query string, form, cookies and server
					// variables, so the mode can come from any of them. A missing value becomes an
					// empty string, so callers can call string methods on it without a null check.
					_mode = (string) Request[EditMainToolbar.PARAMETER_MODE];
					if (_mode == null) {
						_mode = "";
					}
				}
				return _mode;
			}
		}
		private string Command {
			get {
				if (_command == null) {
					_command = (string) Request[EditMainToolbar.PARAMETER_COMMAND];
					if (_command == null) {
						_command = "";
					}
					else {
						// Lower-cased here, so AlbumID can compare it against "uploadalbum"
						// directly.
						_command = _command.ToLower();
					}
				}
				return _command;
			}
		}

		/// <summary>
		/// Derives the album id from the request. Mode "upload" or command "uploadalbum" forces -1,
		/// and mode "shopping" forces -3; otherwise the album-id parameter is parsed. Because
		/// int.MinValue is also the "unread" marker, a request whose id stays int.MinValue re-runs
		/// this logic on every read.
		/// </summary>
		protected int AlbumID {
			get {
				if (_albumID == int.MinValue) {
					// Upload is the main point of upload. In ImageStore version up to 2.0.0 PARAMETER_MODE=upload was sent.
					// When command=UploadAlbum is sent Upload buttons must also be visible.
					if (this.Mode.ToLower().Equals("upload") || this.Command.Equals("uploadalbum")) {
						_albumID = -1;
					} else if (this.Mode.ToLower().Equals("shopping")) {
						_albumID = -3;
					} else {
						_albumID = StringUtil.ToInt32(Request[PARAMETER_ALBUMID], int.MinValue);
					}
				}
				return _albumID;
			}
		}
		private bool IsUploadAlbum {
			get {
				if (!this._isUploadAlbumChecked) {
					// True only when AlbumID resolved to -1, the same id GetSpecialAlbum maps to
					// the upload album.
					this._isUploadAlbum = (this.AlbumID == -1);
					this._isUploadAlbumChecked = true;
				}
				return _isUploadAlbum;
			}
		}

		protected bool AllowOverrideMaxImageSize {
			get {
				return DataFactory.Instance.AllowOverrideMaxImageSize;
			}
		}

		protected string ConfirmDeleteSelectedFilesQuestion {
			get {
				return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ConfirmDeleteSelectedFilesQuestion");
			}
		}

		protected string ParameterReloadMenuAlbum {
			get {
				if (this._parameterReloadMenuAlbum == null) {
					this._parameterReloadMenuAlbum = PARAMETER_RELOADMENUALBUM;
				}
				return this._parameterReloadMenuAlbum;
			}
		}

		protected int DownloadScope {
			get {
				return 512;
			}
		}

		protected string PasteButtonID {
			get {
				// Caches the button's ClientID once the button exists; before that it returns null
				// and leaves the cache empty.
				if (this._pasteButtonID == null && this.pasteButton != null) {
					this._pasteButtonID = this.pasteButton.ClientID;
				}
				return this._pasteButtonID;
			}
		}

		#endregion

		#region Web Form Designer generated code

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Init"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnInit(EventArgs e) {
			// Subscribes Page_Load before the base Init runs, so the handler is in place before
			// the Load event is raised.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, EventArgs e) {
			// Clearing first keeps the toolbar from being added twice if the panel already holds
			// controls.
			pnlTools.Controls.Clear();
			HtmlTable table = new HtmlTable();
			table.Width="100%";
			table.Border=0;
			table.CellSpacing=0;
			table.CellPadding=0;

			HtmlTableRow row;
			HtmlTableCell cell;

			// Add album name heading
			if ((ApplicationMode & ApplicationModes.Add) == 0 || SelectedAlbum != null) {
				// The heading appears only for a resolved album whose Id is not int.MinValue. In
				// Add mode with no album, the outer test already skips it.
				if (SelectedAlbum != null && SelectedAlbum.Id != int.MinValue) {
					row = new HtmlTableRow();
						cell = new HtmlTableCell();
						cell.Attributes.Add("class", "IV-ToolbarAlbumHeading");
						cell.Attributes.Add("id", "AlbumNameCell");
						// The album name is HTML-encoded before it goes into InnerHtml, so markup
						// characters in the name show as text.
						cell.InnerHtml = base.Server.HtmlEncode(this.SelectedAlbum.TranslatedName);
						row.Cells.Add(cell);
					table.Rows.Add(row);
				}
			}

			row = new HtmlTableRow();
				cell = new HtmlTableCell();
				// All buttons sit in a nested table inside this single cell, built by
				// AddToolbarButtons.
				AddToolbarButtons(cell);
				row.Cells.Add(cell);
			table.Rows.Add(row);

			pnlTools.Controls.Add(table);
		}

		/// <summary>
		/// Adds one row of button cells to a new table and places it in target. Cells are appended
		/// in a fixed order, and that order is the order shown. The insert group picks one of three
		/// variants, and several buttons are added only when their ApplicationMode flag, album or
		/// factory test passes.
		/// </summary>
		private void AddToolbarButtons(HtmlTableCell target) {
			HtmlTable table=new HtmlTable();
			table.Border=0;
			table.CellSpacing=2;
			table.CellPadding=0;

			HtmlTableRow row=new HtmlTableRow();
				HtmlTableCell cell=new HtmlTableCell();
					ToolbarButton btn=GenerateButton("thumbnails", "gif", 0, "ViewThumbnails");
					// The three view buttons pass indexes 0, 1 and 2 to toggleViewMode; the index
					// is the only difference in their click handlers.
					btn.ClientOnClick = "toggleViewMode(" + 0 + ")";
					btn.Attributes.Add("ViewModeButton", "true");
					btn.Attributes.Add("ShowInEditor", "false");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell = new HtmlTableCell();
					btn = GenerateButton("detailedThumbnails", "gif", 0, "ViewDetailedThumbnails");
					btn.ClientOnClick = "toggleViewMode(" + 1 + ")";
					btn.Attributes.Add("ViewModeButton", "true");
					btn.Attributes.Add("ShowInEditor", "false");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell = new HtmlTableCell();
					btn = GenerateButton("thumbnailList", "gif", 0, "ViewDetails");
					btn.ClientOnClick = "toggleViewMode(" + 2 + ")";
					btn.Attributes.Add("ViewModeButton", "true");
					btn.Attributes.Add("ShowInEditor", "false");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell = new HtmlTableCell();
					// Empty spacer cell with a left border that separates the view buttons from
					// the rest.
					cell.InnerHtml = "&nbsp;&nbsp;";
					cell.Style.Add("border-left", "solid gray 1px");
					cell.Attributes.Add("ViewModeExtras", "true");
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					// Requires exactly one selection (min 1, max 1), and starts disabled until the
					// client enables it.
					btn=GenerateButton("editImage", "gif", 1, 1, "EditImage");
					btn.ClientOnClick="editImage()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 2);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "editImage");
					btn.Attributes.Add("RequireImage", "true");
					btn.Attributes.Add("HideForPage", "advsearchform.aspx");
					btn.Disabled = true;
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					// The four-argument overload sets both limits to 1 here.
					btn=GenerateButton("viewImage", "gif", 1, "ViewImage");
					btn.ClientOnClick="viewImage()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 8);
					btn.Attributes.Add("AlbumRights", "" + 17);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "viewImage");
					btn.Attributes.Add("RequireImage", "false");
					btn.Attributes.Add("HideForPage", "showimage2.aspx,advsearchform.aspx");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				// Cleared only in the DefaultImageList branch. Its value then decides whether the
				// anchor button is added.
				bool createImagesGroup = true;
				// First branch: the InsertImagesOnly flag is fully set, so the button calls
				// insertImages with no submenu of formats.
				if ((ApplicationMode & ApplicationModes.InsertImagesOnly) == ApplicationModes.InsertImagesOnly) {
					cell=new HtmlTableCell();
					row.Cells.Add(cell);
					btn = GenerateButton("addImage", "gif", 1, 0, "AddImage");  // minimumrequired, maximumrequired
					cell.Controls.Add(btn);
					btn.ClientOnClick = "insertImages()";
					btn.Attributes.Add("ShowInEditor", "true");
					btn.Attributes.Add(PARAMETER_APPLICATIONMODE, "" + 5);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "insertImages");
					btn.Attributes.Add("HideForPage", "advsearchform.aspx");
					btn.Attributes.Add("RequireImage", "true");

					
				} else if (this.ApplicationMode != ApplicationModes.DefaultImageList) {
					cell=new HtmlTableCell();
					row.Cells.Add(cell);
					btn=GenerateButton("addImage", "gif", 1, 0, "ImageOnlyInsert");
					cell.Controls.Add(btn);
					btn.ClientOnClick="insertImagesOnly()";
					btn.Attributes.Add("ShowInEditor", "true");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 5);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextSubMenuGetFunction", "getMutualWebsafeConversionFormats");
					btn.Attributes.Add("ContextSubMenuSpecialItems", "insertImagesOnlySpecialFunctions");
					btn.Attributes.Add("ContextMenuCallFunction", "insertImagesOnly");
					btn.Attributes.Add("HideForPage", "selectthumbnaildimagesoptions.aspx,advsearchform.aspx");
					btn.Attributes.Add("HideSubContextMenuInEditor", "true");
					btn.Attributes.Add("RequireImage", "true");
				} else {
					createImagesGroup = false;
					cell=new HtmlTableCell();
					row.Cells.Add(cell);
					btn=GenerateButton("addImage", "gif", 1, 0, "AddImage");
					cell.Controls.Add(btn);
					btn.ClientOnClick="insertAnyFilesToProperty()";
					btn.Attributes.Add("ShowInEditor", "true");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 5);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "insertAnyFilesToProperty");
					btn.Attributes.Add("HideForPage", "advsearchform.aspx");
					btn.Attributes.Add("RequireImage", "false");
				}

				// An extra insert button for non-image files, added only when the AddNoneImages
				// flag is set and the mode is not DefaultImageList. It is hidden in the editor and
				// requires a file rather than an image.
				if ((ApplicationMode & ApplicationModes.AddNoneImages) == ApplicationModes.AddNoneImages && this.ApplicationMode != ApplicationModes.DefaultImageList) {
					cell=new HtmlTableCell();
					row.Cells.Add(cell);
					btn=GenerateButton("addImage", "gif", 1, 1, "AddImage");
					cell.Controls.Add(btn);
					btn.ClientOnClick="insertAnyFilesToProperty()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 5);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "insertAnyFilesToProperty");
					btn.Attributes.Add("HideForPage", "advsearchform.aspx");
					btn.Attributes.Add("RequireFile", "true");
				}
				// Needs both the image group and a clear NoLinks flag. The row.Cells.Add below is
				// inside this block, so no empty cell is left when the test fails.
				if (createImagesGroup && (ApplicationMode & ApplicationModes.NoLinks) != ApplicationModes.NoLinks) {
					cell=new HtmlTableCell();
					btn=GenerateButton("addAnchor", "gif", 1, 0, "AddAnchor");
					btn.ClientOnClick="insertAnchor()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "insertAnchor");
					btn.Attributes.Add("RequireImage", "false");
					btn.Attributes.Add("HideForPage", "selectlinkproperties.aspx,advsearchform.aspx");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				}
				cell = new HtmlTableCell();
					// Allows between 1 and 1 selections, with a submenu of conversion formats
					// shared by the selection.
					btn=GenerateButton("download", "gif", 1, 1, "DownloadImage");
					btn.ClientOnClick="downloadImage()";
					btn.Attributes.Add("ShowInEditor", "true");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 16);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextSubMenuGetFunction", "getMutualConversionFormats");
					btn.Attributes.Add("ContextMenuCallFunction", "downloadImage");
					btn.Attributes.Add("RequireImage", "false");
					btn.Attributes.Add("HideForPage", "advsearchform.aspx");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				// Add-to-order appears only outside the upload album, when the inherited
				// IsShoppingAlbumRight holds, and when the Add flag is clear.
				if (!IsUploadAlbum && IsShoppingAlbumRight && (ApplicationMode & ApplicationModes.Add) == 0) {
					cell = new HtmlTableCell();
						btn=GenerateButton("addToOrder", "gif", 1, 0, "AddToOrder");
						btn.ClientOnClick="addToOrder()";
						btn.Attributes.Add("ShowInEditor", "true");
						btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1114);
						btn.Attributes.Add("AlbumRights", "" + 1);
						btn.Attributes.Add("ShowInContextMenu", "true");
						btn.Attributes.Add("ContextMenuCallFunction", "addToOrder");
						btn.Attributes.Add("ContextSubMenuGetFunction", "getMutualConversionFormats");
						btn.Attributes.Add("RequireImage", "false");
						btn.Attributes.Add("HideForPage", "advsearchform.aspx");
						cell.Controls.Add(btn);
					row.Cells.Add(cell);
				}

				cell=new HtmlTableCell();
					// Numeric attributes are written by concatenating an int with an empty string,
					// so the client receives them as attribute text.
					btn=GenerateButton("deleteImage", "gif", 1, 0, "DeleteImage");
					btn.ClientOnClick = "deleteImages()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1153);
					btn.Attributes.Add("AlbumRights", "" + 8);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "deleteImages");
					btn.Attributes.Add("RequireImage", "false");
					btn.Attributes.Add("HideForPage", "advsearchform.aspx");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					// Has no context-menu attributes, so it is reached only from the toolbar
					// itself.
					btn=GenerateButton("saveProperties", "gif", 1, 0, "SaveChanges");
					btn.ClientOnClick="save()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 2048);
					btn.Attributes.Add("AlbumRights", "" + 4);
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					btn=GenerateButton("editProperties", "gif", 1, 0, "EditProperties");
					btn.ClientOnClick="editImageProperties()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
					btn.Attributes.Add("AlbumRights", "" + 4);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "editImageProperties");
					btn.Attributes.Add("RequireImage", "false");
					btn.Attributes.Add("HideForPage", "editimage.aspx,advsearchform.aspx");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					// The order buttons carry OrderButton, an OrderMode of 1 or 2 and a
					// comma-separated ValidForStatus list, which the client script compares
					// against the current order.
					btn=GenerateButton("download", "gif", 1, 1, "OrderItemDownload");
					btn.ClientOnClick="orderDownload()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "orderDownload");
					btn.Attributes.Add("OrderButton", "true");
					btn.Attributes.Add("OrderMode", "1");
					btn.Attributes.Add("ValidForStatus", "1");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					btn=GenerateButton("removeFromOrder", "gif", 1, 0, "OrderItemDelete");
					btn.ClientOnClick="orderRemove()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "orderRemove");
					btn.Attributes.Add("OrderButton", "true");
					btn.Attributes.Add("OrderMode", "1");
					btn.Attributes.Add("ValidForStatus", "1");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					btn=GenerateButton("download", "gif", 1, 1, "OrderDownload");
					btn.ClientOnClick="orderDownload()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "orderDownload");
					btn.Attributes.Add("OrderButton", "true");
					btn.Attributes.Add("OrderMode", "2");
					btn.Attributes.Add("ValidForStatus", "4");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					// Shares orderRemove with the item-delete button; the two differ in OrderMode,
					// ValidForStatus and the DisableForActiveOrder flag.
					btn=GenerateButton("deleteOrder", "gif", 1, 0, "OrderDelete");
					btn.ClientOnClick="orderRemove()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "orderRemove");
					btn.Attributes.Add("OrderButton", "true");
					btn.Attributes.Add("OrderMode", "2");
					btn.Attributes.Add("ValidForStatus", "1,4");
					btn.Attributes.Add("DisableForActiveOrder", "true");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					btn=GenerateButton("editOrder", "gif", 1, 1, "OrderResume");
					btn.ClientOnClick="orderResume()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "orderResume");
					btn.Attributes.Add("OrderButton", "true");
					btn.Attributes.Add("OrderMode", "2");
					btn.Attributes.Add("ValidForStatus", "1");
					btn.Attributes.Add("DisableForActiveOrder", "true");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					btn=GenerateButton("viewOrder", "gif", 1, 1, "OrderView");
					btn.ClientOnClick="orderView()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
					btn.Attributes.Add("AlbumRights", "" + 1);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "orderView");
					btn.Attributes.Add("OrderButton", "true");
					btn.Attributes.Add("OrderMode", "2");
					btn.Attributes.Add("ValidForStatus", "1,2,3,4");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);

				// Added only when the data factory enables changing an original file.
				if (DataFactory.Instance.EnableOriginalChange) {
					cell=new HtmlTableCell();
						btn=GenerateButton("replaceOriginal", "gif", 1, 1, "ChangeOriginal");
						btn.ClientOnClick="changeOriginal()";
						btn.Attributes.Add("ShowInEditor", "false");
						btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
						btn.Attributes.Add("AlbumRights", "" + 4);
						btn.Attributes.Add("ShowInContextMenu", "true");
						btn.Attributes.Add("ContextMenuCallFunction", "changeOriginal");
						btn.Attributes.Add("HideForPage", "advsearchform.aspx");
						cell.Controls.Add(btn);
					row.Cells.Add(cell);
				}

				cell=new HtmlTableCell();
					// Hidden on the usage page itself and on the advanced search form; HideForPage
					// takes a comma-separated list of page names.
					btn=GenerateButton("imageUse", "gif", 1, 1, "ShowUsage");
					btn.ClientOnClick="showFileUsage()";
					btn.Attributes.Add("ShowInEditor", "false");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 1050);
					btn.Attributes.Add("AlbumRights", "" + 5);
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "showFileUsage");
					btn.Attributes.Add("HideForPage", "showusage.aspx,advsearchform.aspx");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				// BACK button cell.
				if ((ApplicationMode & ApplicationModes.Add) == 0) {
					cell=new HtmlTableCell();
						btn=GenerateButton("back", "gif", 0, "Back");
						btn.ClientOnClick="history.go(-1)";
						btn.Attributes.Add("ShowInEditor", "true");
						btn.Attributes.Add("IsGlobalButton", "true");
						btn.Attributes.Add("ShowInContextMenu", "true");
						btn.Attributes.Add("ContextMenuCallFunction", "history.back");
						// Removing the display style GenerateButton set makes these global buttons
						// visible from the start.
						btn.Style.Remove("display");
						cell.Controls.Add(btn);
					row.Cells.Add(cell);
				} else {
					cell=new HtmlTableCell();
						btn=GenerateButton("back", "gif", 0, "Back");
						btn.Enabled=false;
						btn.ClientOnClick="parent.historyBack()";
						btn.Attributes.Add("ShowInEditor", "true");
						btn.Attributes.Add("IsGlobalButton", "true");
						btn.Attributes.Add("ShowInContextMenu", "true");
						btn.Attributes.Add("ContextMenuCallFunction", "parent.historyBack");
						btn.Attributes.Add("ButtonName", "ClientBasedHistoryButton");
						btn.Style.Remove("display");
						cell.Controls.Add(btn);
					row.Cells.Add(cell);
				}
				cell=new HtmlTableCell();
					btn=GenerateButton("help", "gif", 0, "ShowHelp");  // titlePath=ShowHelp
					btn.ClientOnClick="showHelpDocument()";
					btn.Attributes.Add("ShowInEditor", "true");
					btn.Attributes.Add("IsGlobalButton", "true");
					btn.Attributes.Add("ShowInContextMenu", "true");
					btn.Attributes.Add("ContextMenuCallFunction", "showHelpDocument");
					btn.Style.Remove("display");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);
				cell = new HtmlTableCell();
					cell.InnerHtml = "&nbsp;&nbsp;";
				row.Cells.Add(cell);
				cell=new HtmlTableCell();
					// Allows zero selections at both limits, so it does not depend on what is
					// selected.
					btn=GenerateButton("clearImage", "gif", 0, 0, "ClearImage");
					btn.ClientOnClick="clearImage()";
					btn.Attributes.Add("ShowInEditor", "true");
					btn.Attributes.Add(EditMainToolbar.PARAMETER_APPLICATIONMODE, "" + 5);
					btn.Attributes.Add("HideForPage", "advsearchform.aspx");
					cell.Controls.Add(btn);
				row.Cells.Add(cell);

				// makes it possible to use javascript to programatically push buttons in order to test javascript code
				if (base.Server.MachineName != null) {
					if (base.Server.MachineName.ToLower().Equals("devhost-a") || base.Server.MachineName.ToLower().Equals("devhost-b"))	{
						cell = new HtmlTableCell();
						HtmlInputButton btnTest = new HtmlInputButton("button");
						btnTest.Value = "Test";
						btnTest.Attributes.Add("onclick", "test()");
						cell.Controls.Add(btnTest);
						row.Cells.Add(cell);
						cell = new HtmlTableCell();
						btnTest = new HtmlInputButton("button");
						btnTest.Value = "Test2";
						btnTest.Attributes.Add("onclick", "test2()");
						cell.Controls.Add(btnTest);
						row.Cells.Add(cell);
					}
				}
			table.Rows.Add(row);
			target.Controls.Add(table);
		}

		/// <summary>
		/// Shorthand for buttons whose minimum and maximum selection counts are equal.
		/// </summary>
		private ToolbarButton GenerateButton(string image, string fileExt, int minimumRequiredSelections, string titlePath) {
			return GenerateButton(image, fileExt, minimumRequiredSelections, minimumRequiredSelections, titlePath);
		}

		/// <summary>
		/// Builds a hidden 23 by 23 image button, with its selection limits written as attributes
		/// and a tooltip translated from the title path. A bare name gets the toolbar folder prefix
		/// plus "_D" and "_MO" variants. For example, ("back", "gif") yields
		/// ../Images/EditToolbar/back.gif, back_D.gif and back_MO.gif. A value containing "/" is
		/// used unchanged for all three states.
		/// </summary>
		private ToolbarButton GenerateButton(string image, string fileExt, int minimumRequiredSelections, int maximumRequiredSelections, string titlePath) {
			ToolbarButton _tmpToolbarButton= new ToolbarButton(ToolbarButtonTypes.ImageButton);
			// Check if the controls uses full client absolute path of relative image path. Eg. /ImageStore/theme/images.jpg has length 21 and
			// ../Images/EditToolbar/tbthumbnails.gif has length 35.
			if (image.IndexOf("/") == -1) {
				// Get all image files from Application's EditToolbar path
				image = "../Images/EditToolbar/" + image;

				_tmpToolbarButton.Image = image + "." + fileExt;
				_tmpToolbarButton.DisabledImage = image + "_D." + fileExt;
				_tmpToolbarButton.MouseOverImage = image + "_MO." + fileExt;
			} else {
				_tmpToolbarButton.Image = image;
				_tmpToolbarButton.DisabledImage = image;
				_tmpToolbarButton.MouseOverImage = image;
			}

			_tmpToolbarButton.Toggleable = false;
			_tmpToolbarButton.Width = 23;
			_tmpToolbarButton.Height = 23;
			_tmpToolbarButton.Attributes.Add("minimumRequiredSelections", "" + minimumRequiredSelections);
			_tmpToolbarButton.Attributes.Add("maximumRequiredSelections", "" + maximumRequiredSelections);
			_tmpToolbarButton.Attributes.Add("title", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/" + titlePath));
			// Starts hidden; callers remove this style for buttons that must show at once.
			_tmpToolbarButton.Style.Add("display", "none");
			return _tmpToolbarButton;
		}

		/// <summary>
		/// Maps ids -1 to -4 to built-in albums with translated names, each with a default text if
		/// the translation is missing. Any other id of zero or below becomes "Unknown album", and
		/// positive ids are looked up in the root album's index. SelectedAlbum relies on this for
		/// non-positive ids, and being static it needs no page instance.
		/// </summary>
		public static Album GetSpecialAlbum(int albumId) {
			Album result = null;
			if (albumId <= 0) {
				switch (albumId) {
					case -1:
						result = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum", "Uploaded files"), albumId);
						break;
					case -2:
						result = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum", "Archived files"), albumId);
						break;
					case -3:
						result = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum", "Orders"), albumId);
						break;
					case -4:
						result = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/PersonalAlbum", "My files"), albumId);
						break;
					default:
						result = new Album("Unknown album", albumId);
						break;
				}
			} else {
				// May return whatever the indexed lookup returns for an id it does not know,
				// including null.
				result = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
			}
			return result;
		}
		#endregion
	}
}
