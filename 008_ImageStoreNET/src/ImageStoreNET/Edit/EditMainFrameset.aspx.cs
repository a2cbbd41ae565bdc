/*
 * Works out what an image store edit frameset shows: the URL its main frame loads, the
 * application-mode flags sent to that page, the album being browsed, the current user's rights on
 * it, toolbar sizing, translated toolbar labels and the conversion formats offered. Most
 * properties read request parameters on first access and cache the result in a backing field for
 * the rest of the request. MainFrameContent joins QueryStringNoAppMode and
 * ApplyableApplicationMode, so the forwarded URL keeps every query parameter except
 * ApplicationMode, which is replaced by the recomputed flags. Page_Load does no work; values are
 * computed only when read.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using EPiServer.DataAbstraction;
using EPiServer.Core;

using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Edit
{
	public class EditMainFrameset : EditBaseForm
	{
		private string _command;
		private string _mode;
		private string _mainFrameContent;
		private string _queryStringNoAppMode;
		private int _applyableApplicationMode;
		private string _parameterImageID;
		private string _parameterImageIDLowerCase;
		private int _imageID;

		private string Command
		{
			get
			{
				if(_command == null)
				{
					// The value is lowercased so the "uploadalbum" test in
					// ApplyableApplicationMode ignores case; a missing parameter becomes "" so the
					// field is non-null and the request is read only once.
					_command = Request[PARAMETER_COMMAND];
					if(_command != null)
						_command = _command.ToLower();
					else
						_command = "";
				}
				return _command;
			}
		}

		private string Mode
		{
			get
			{
				if(_mode == null)
				{
					// Lowercased and defaulted to "" like Command; AlbumRights compares it with
					// "upload".
					_mode = Request[PARAMETER_MODE];
					if(_mode != null)
						_mode = _mode.ToLower();
					else
						_mode = "";
				}
				return _mode;
			}
		}

		/// <summary>
		/// int.MinValue marks "not yet read", because -10, the default for a missing album id, is
		/// itself a real result.
		/// </summary>
		private int _currentAlbumID = int.MinValue;
		private int _albumRights = 0;

		protected string MainFrameContent
		{
			get
			{
				if(_mainFrameContent == null)
				{
					// The order of checks picks the page: an image id with the ShowImageForOrder
					// flag wins, then a local showPage, then Search.aspx only when both search
					// parameters are present, else ShowImages.aspx. Because QueryStringNoAppMode
					// ends with "&", appending ApplicationMode gives, for example,
					// "ShowImages.aspx?albumid=5&ApplicationMode=4".
					if((ApplicationMode & ApplicationModes.ShowImageForOrder) > 0 && Request[PARAMETER_IMAGEID] != null)
						_mainFrameContent = "ShowImage2.aspx?" + QueryStringNoAppMode + "ApplicationMode=" + ApplyableApplicationMode;
					else if(IsLocalPage(Request["showPage"]))
						_mainFrameContent = Request["showPage"] + "?" + QueryStringNoAppMode + "ApplicationMode=" + ApplyableApplicationMode;
					else if(Request[PARAMETER_SEARCHSTRING] != null && Request[PARAMETER_ADVANCEDSEARCH] != null)
						_mainFrameContent = "Search.aspx?" + QueryStringNoAppMode + "ApplicationMode=" + ApplyableApplicationMode;
					else
						_mainFrameContent = "ShowImages.aspx?" + QueryStringNoAppMode + "ApplicationMode=" + ApplyableApplicationMode;
				}
				return _mainFrameContent;
			}
		}

		private static bool IsLocalPage(string page)
		{
			if(page == null || page.Length == 0)
				return false;
			if(page.StartsWith("//") || page.IndexOf('\\') >= 0)
				return false;
			return Uri.IsWellFormedUriString(page, UriKind.Relative);
		}

		private string QueryStringNoAppMode
		{
			get
			{
				if(_queryStringNoAppMode == null)
				{
					_queryStringNoAppMode = "";
					string[] keys = Request.QueryString.AllKeys;
					foreach(string key in keys)
					{
						// Keys that are null or equal "applicationmode" in any case are skipped;
						// each value of a repeated key is written separately, URL-encoded and
						// followed by "&". For example, a=1&a=2&ApplicationMode=4 gives
						// "a=1&a=2&", and an empty query gives "".
						if(key != null && !key.ToLower().Equals("applicationmode"))
						{
							string[] vals = Request.QueryString.GetValues(key);
							foreach(string val in vals)
								_queryStringNoAppMode += Server.UrlEncode(key) + "=" + Server.UrlEncode(val) + "&";
						}
					}
				}
				return _queryStringNoAppMode;
			}
		}

		private int ApplyableApplicationMode
		{
			get
			{
				// 0 also means "not computed", so a result of 0 is worked out again on the next
				// read.
				if(_applyableApplicationMode == 0)
				{
					if(Command.Equals("uploadalbum"))
					{
						// For uploadalbum the Upload and UploadAlbum flags are always set, and a
						// positive ApplicationMode from the query string is ORed on top of them.
						_applyableApplicationMode = (int)(ApplicationModes.Upload | ApplicationModes.UploadAlbum);
						int passedFlags = Se.AlteTec.StringUtil.ToInt32(Request.QueryString[PARAMETER_APPLICATIONMODE], 0);
						if(passedFlags > 0)
							_applyableApplicationMode |= passedFlags;
					}
					else
						_applyableApplicationMode = Se.AlteTec.StringUtil.ToInt32(Request.QueryString[PARAMETER_APPLICATIONMODE], 0);

					// While an order is active and this page's own mode lacks Add,
					// ImagesFromOrders is added to the flags sent to the frame.
					if(ActiveOrderId > 0 && (ApplicationMode & ApplicationModes.Add) == 0 && (_applyableApplicationMode & (int)ApplicationModes.ImagesFromOrders) == 0)
						_applyableApplicationMode |= (int)ApplicationModes.ImagesFromOrders;
				}
				return _applyableApplicationMode;
			}
		}

		protected int CurrentApplicationMode
		{
			get
			{
				return (int)ApplicationMode;
			}
		}

		/// <summary>
		/// The currently browsed albumID.
		/// </summary>
		protected int CurrentAlbumID
		{
			get
			{
				if(_currentAlbumID == int.MinValue)
				{
					// Defaults to -10 when no album id is passed.
					_currentAlbumID = Se.AlteTec.StringUtil.ToInt32(Request["albumid"], -10);
				}
				return _currentAlbumID;
			}
		}

		/// <summary>
		/// Current users rights to the browsed album.
		/// </summary>
		protected int AlbumRights
		{
			get
			{
				// As 0 doubles as "not computed", a user with no rights is looked up again on each
				// read; without a CurrentUser the result stays 0.
				if(_albumRights == 0 && CurrentUser != null)
				{
					int currentAlbumID = this.CurrentAlbumID;

					// Upload mode ignores the album: either the global upload-album admin right or
					// the upload-album right gives 30, otherwise 0. Other modes use the user's
					// direct rights on CurrentAlbumID, which is -10 when no albumid was passed.
					if(Mode.Equals("upload"))
					{
						_albumRights = 0;
						if(DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumAdmin, CurrentUser).Value > 0 ||
							DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, CurrentUser).Value > 0)
							_albumRights = 30;
					}
					else
						_albumRights = DataFactory.Instance.GetDirectUserRights(currentAlbumID, CurrentUser);
				}
				return _albumRights;
			}
		}

		protected int ToolBarHeight
		{
			get
			{
				// The toolbar is 30 high when an image file path is passed and 50 otherwise.
				if(Request["imagefilepath"] != null)
					return 30;
				else
					return 50;
			}
		}

		protected string ParameterImageID
		{
			get
			{
				if(_parameterImageID == null)
					_parameterImageID = PARAMETER_IMAGEID;
				return _parameterImageID;
			}
		}

		protected string ParameterImageIDLowerCase
		{
			get
			{
				if(_parameterImageIDLowerCase == null)
					_parameterImageIDLowerCase = ParameterImageID.ToLower();
				return _parameterImageIDLowerCase;
			}
		}

		protected int ImageID
		{
			get
			{
				// Cached only once positive, so a missing or zero id is parsed again on each read.
				if(_imageID <= 0 && Request["ImageFilePath"] != null)
				{
					string val = Request["ImageFilePath"];
					if(val != null)
					{
						// ImageFilePath is split into key/value pairs using "_" and "/" as
						// separators, each part URL-decoded; the "id" entry becomes the image id,
						// falling back to 0.
						Se.AlteTec.HashtableString ht = Se.AlteTec.HashtableString.Parse(val, "_", "/", new Se.AlteTec.CoderDelegate(Server.UrlDecode));
						string idKey = ht["id"];
						if(idKey != null)
							_imageID = Se.AlteTec.StringUtil.ToInt32(idKey, 0);
					}
				}
				return _imageID;
			}
		}

		protected string DisableContextMenuTranslation
		{
			get{return Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/DisableContextMenu"));}
		}

		protected string InsertThumbnailedImagesTranslation
		{
			get{return Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/InsertThumbnailedImages"));}
		}

		protected string SelectAllTranslation
		{
			get{return Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/SelectAll"));}
		}

		private ReturnValues _returnValues = ReturnValues.None;
		/// <summary>
		/// Gets return values to use (defaults to Url).
		/// </summary>
		public ReturnValues ReturnValues
		{
			get
			{
				if(_returnValues == ReturnValues.None)
				{
					// A missing or unparseable ReturnValues gives None, which is then turned into
					// Url; since Url is not None, parsing happens only once.
					_returnValues = ConstantStore.ParseReturnValues(Request["ReturnValues"]);
					if(_returnValues == ReturnValues.None)
						_returnValues = ReturnValues.Url;
				}
				return _returnValues;
			}
		}

		private bool _isReturnValueEPiStyle = false;
		private bool _isReturnValueEPiStyleChecked = false;
		/// <summary>
		/// Gets a value indicating if the ReturnValues should be EPi compatible (default false).
		/// </summary>
		public bool IsReturnValueEPiStyle
		{
			get
			{
				// A separate checked flag is needed because false is both the field's default and
				// a valid result.
				if(!_isReturnValueEPiStyleChecked)
				{
					_isReturnValueEPiStyleChecked = true;
					_isReturnValueEPiStyle = Request["ReturnValuesEpiStyle"] == "1";
				}
				return _isReturnValueEPiStyle;
			}
		}

		private Album _currentAlbum;
		protected ImageStoreNET.Classes.Data.Album CurrentAlbum
		{
			get
			{
				// Stays null when the album parameter is absent and is looked up again on each
				// read while null; the id falls back to 0 before the root album's index lookup.
				if(_currentAlbum == null && Request[PARAMETER_ALBUMID] != null)
				{
					int albumID = Se.AlteTec.StringUtil.ToInt32(Request[PARAMETER_ALBUMID], 0);
					_currentAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumID);
				}
				return _currentAlbum;
			}
		}

		private ConversionFormatList _conversionFormats;
		protected ConversionFormatList ConversionFormats
		{
			get
			{
				// When global original download is enabled, Original is placed first; the Contains
				// check stops repeated reads from inserting it again.
				if(_conversionFormats == null && this.CurrentAlbum != null)
					_conversionFormats = this.CurrentAlbum.ConversionFormats;

				if(_conversionFormats == null)
					_conversionFormats = new ConversionFormatList();

				if(DataFactory.Instance.EnableGlobalOriginalFormatDownload && !_conversionFormats.Contains(ConversionFormat.Original))
					_conversionFormats.InsertFirst(ConversionFormat.Original);

				return _conversionFormats;
			}
		}

		private ConversionFormatList _webSafeConversions;
		protected ConversionFormatList WebSafeConversions
		{
			get
			{
				if(_webSafeConversions == null)
					_webSafeConversions = this.ConversionFormats.WebSafeFormats;
				if(_webSafeConversions == null)
					_webSafeConversions = new ConversionFormatList();

				// The Original rule is applied to the web-safe list separately from
				// ConversionFormats.
				if(DataFactory.Instance.EnableGlobalOriginalFormatDownload && !_webSafeConversions.Contains(ConversionFormat.Original))
					_webSafeConversions.InsertFirst(ConversionFormat.Original);

				return _webSafeConversions;
			}
		}

		string _contextMenuImageFolder;
		protected string ContextMenuImageFolder
		{
			get
			{
				if(_contextMenuImageFolder == null)
					_contextMenuImageFolder = ImageVaultVirtualPath + "Images/ContextMenu/";
				return _contextMenuImageFolder;
			}
		}
		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The Load handler is attached during init, before the Load event is raised.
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
		/// Nothing runs here; all page values come from the lazily computed properties.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{

		}
	}
}
