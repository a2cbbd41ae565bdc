/*
 * Drives the page that inserts links to several selected images. It reads image ids from repeated
 * query-string values, loads the objects that exist, and offers the conversion formats they share.
 * The Original format is added when the settings allow it. Page_Load registers client scripts with
 * the edit master and fills plhImages with one small web-safe preview per image. Choices made on
 * the page arrive as request values, which the SelectedTarget properties read lazily. The static
 * URL helpers turn an object plus chosen sizes or a format into image URLs. Labels and error texts
 * are translated once per page instance under one key prefix, each with an English fallback.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using ImageStoreNET.Edit;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Controls;
using Se.AlteTec;
using Se.AlteTec.Web;
using ImageStoreNET.WS.Ajax;
using ImageStoreNET.MasterPages;
using System.Linq;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Summary description for AddLinks.
	/// </summary>
	public class AddLinks : EditBaseForm
	{	
		protected PlaceHolder plhImages;

		/// <summary>
		/// InitializeComponent must run before base.OnInit, so that Page_Load is attached to the
		/// Load event.
		/// </summary>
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
			this.Load += new System.EventHandler(Page_Load);
		}
		
		
		#region Fields
		

		/// <summary>
		/// Int32.MinValue means "not read yet" for these lazily filled integers. A real value equal
		/// to Int32.MinValue would simply be read again on each access.
		/// </summary>
		private int _selectedTargetFormatID = Int32.MinValue;
		private int _selectedTargetWidth = Int32.MinValue;
		private int _selectedTargetHeight = Int32.MinValue;

		/// <summary>
		/// These stay null until their properties first build them. After that, the same instances
		/// are reused for the rest of the page's life.
		/// </summary>
		private int[] _dataObjectIds = null;
		private DataObjectList _images = null;
		private ConversionFormatList _conversionFormats = null;

		private int _maxImageWidth = Int32.MinValue;
		private int _maxImageHeight = Int32.MinValue;

		private string _conversionFormatURLString = null;
		private string _uRLParameterWidth = null;
		private string _uRLParameterHeight = null;
		private string _uRLParameterDownload = null;
		private string _uRLParameterWebsafe = null;
		private string _selectedLinkTarget = null;

		private string _title = null;
		private string _thumbnailFormat = null;
		private string _selectConversionFormat = null;
		private string _or = null;
		private string _width = null;
		private string _and = null;
		private string _height = null;
		private string _max = null;
		private string _targetFormat = null;
		private string _openTargetsIn = null;
		private string _targetOptionSameWindow = null;
		private string _targetOptionNewWindow = null;
		private string _targetOptionEntireWindow = null;
		private string _targetOptionDownload = null;
		private string _addImagesToPage = null;
		private string _buttonAddImages = null;
		private string _buttonCancel = null;
		private string _selectedImages = null;
		private string _errorMessageConversionFormatAndWidhtHeightSelectedForThumbnails = null;
		private string _errorMessageNoConversionFormatOrWidthHeightSelectedForThumbnails = null;
		private string _errorMessageWidthHeightForThumbnailsMustBeIntegerValues = null;
		private string _errorMessageSystemRestrictsImagesToMaxWidthHeight = null;
		private string _errorMessageConversionFormatAndWidhtHeightSelectedForTargets = null;
		private string _errorMessageNoConversionFormatOrWidthHeightSelectedForTargets = null;
		private string _errorMessageWidthHeightForTargetsMustBeIntegerValues = null;
		private string _apperance = null;
		private string _addIconBeforeLink = null;
		private string _classForLinks = null;

		#endregion
		
		#region Properties
		protected int[] DataObjectIds
		{
			get
			{
				if(_dataObjectIds == null)
				{
					// GetValues returns every value of a repeated parameter. Two PARAMETER_IMAGEID
					// values 3 and 7 give {3, 7}. When the parameter is absent, the result is an
					// empty array rather than null.
					string[] imageIds = Request.QueryString.GetValues(PARAMETER_IMAGEID);
					if( imageIds != null)
					{
						_dataObjectIds = new int[imageIds.Length];
						for(int i=0; i<imageIds.Length; i++)			
						{
							_dataObjectIds[i] = StringUtil.ToInt32(imageIds[i]);
						}
					}
					else
					{
						_dataObjectIds = new int[0];
					}
				}
				return _dataObjectIds;
			}
		}
		protected DataObjectList Images
		{
			get
			{
				if(_images == null)
				{
					_images = new DataObjectList();
					// Ids whose lookup fails or returns null are skipped. Images can therefore be
					// shorter than DataObjectIds, while keeping the order of the ids that were
					// found.
					foreach(int id in DataObjectIds)
					{
						DataObject dObj;
						if(DataFactory.Instance.GetDataObject(id, out dObj))
						{
							if(dObj != null)
							{
								_images.Add(dObj);
							}
						}
					}
				}
				return _images;
			}
		}
		public ConversionFormatList ConversionFormats
		{
			get
			{
				if(_conversionFormats == null)
				{
					// All returns true on an empty list, so with no images found the list holds
					// only Original. When every object is a non-image file, only Original is
					// offered.
					bool onlyNonImageObjects = Images.Cast<DataObject>().All(dataObject => !dataObject.IsImage);
					if (onlyNonImageObjects)
					{
						_conversionFormats = new ConversionFormatList();
						_conversionFormats.Add(ConversionFormat.Original);
						// This writes the selected target format directly. Any later read of
						// SelectedTargetFormatID returns Original's id instead of the request
						// value, even if it was read earlier.
						this._selectedTargetFormatID = _conversionFormats[0].ConversionFormatId;
					}
					else
					{
						_conversionFormats = DataFactory.Instance.GetMutualConversionFormats( Images );
					}
					// Original is added only when it is missing and either global original
					// downloads are enabled or per-album originals are enabled. In the per-album
					// case, every selected image's album must have the original format. A single
					// album without it keeps Original out.
					if(!_conversionFormats.Contains(ConversionFormat.Original))
					{
						if(DataFactory.Instance.EnableGlobalOriginalFormatDownload)
						{
							_conversionFormats.Add(ConversionFormat.Original);
						}
						else if(DataFactory.Instance.EnableOriginalFormatPerAlbum)
						{
							bool useOriginalFormat = true;
							foreach(DataObject dObj in Images)
							{
								if(!DataFactory.Instance.AlbumHasOriginalFormat(dObj.AlbumId))
								{
									useOriginalFormat = false;
									break;
								}
							}
							if( useOriginalFormat)
							{
								_conversionFormats.Add(ConversionFormat.Original);
							}
						}
					}
				}
				return _conversionFormats;
			}
		}
		public string ConversionFormatURLString
		{
			get
			{
				// These parameter-name properties always return fixed literals. The null check
				// only delays the assignment until the first read.
				if(_conversionFormatURLString == null)
				{
					_conversionFormatURLString = "conversionFormat";
				}
				return _conversionFormatURLString;
			}
		}
		public string URLParameterWidth
		{
			get
			{
				if(_uRLParameterWidth == null)
				{
					_uRLParameterWidth	= "width";
				}
				return _uRLParameterWidth;
			}
		}
		public string URLParameterHeight
		{
			get
			{
				if(_uRLParameterHeight == null)
				{
					_uRLParameterHeight = "height";
				}
				return _uRLParameterHeight;
			}
		}
		public string URLParameterDownload
		{
			get
			{
				if(_uRLParameterDownload == null)
				{
					_uRLParameterDownload = "download";
				}
				return _uRLParameterDownload;
			}
		}
		public string URLParameterWebsafe
		{
			get
			{
				if(_uRLParameterWebsafe == null)
				{
					_uRLParameterWebsafe = "webSafe";
				}
				return _uRLParameterWebsafe;
				}
			}
		public int SelectedTargetFormatID
		{
			get
			{
				if(_selectedTargetFormatID == Int32.MinValue)
				{
					// If the request lacks a target format, the fallback passed to ToInt is -1.
					// Width and height below pass no explicit fallback.
					_selectedTargetFormatID = StringUtil.ToInt(Request[PARAMETER_THUMBNAILED_TARGETFORMAT], -1);
				}
				return _selectedTargetFormatID;
			}
			}
		public int SelectedTargetWidth
		{
			get
			{
				if(_selectedTargetWidth == Int32.MinValue)
				{
					_selectedTargetWidth = StringUtil.ToInt(Request[PARAMETER_THUMBNAILED_TARGETWIDTH]);
				}
				return _selectedTargetWidth;
				}
			}
		public int SelectedTargetHeight
		{
			get
			{
				if(_selectedTargetHeight == Int32.MinValue)
				{
					_selectedTargetHeight = StringUtil.ToInt(Request[PARAMETER_THUMBNAILED_TARGETHEIGHT]);
				}
				return _selectedTargetHeight;
				}
			}
		public string SelectedLinkTarget
		{
			get
			{
				if(_selectedLinkTarget == null)
				{
					_selectedLinkTarget = Request[PARAMETER_THUMBNAILED_TARGETLINKTARGET];
				}
				// A missing link target becomes an empty string, so callers never get null.
				if(_selectedLinkTarget == null)
				{
					_selectedLinkTarget = "";
				}
				return _selectedLinkTarget;
				}
			}
		protected int MaxImageWidth
		{
			get
			{
				if(_maxImageWidth == Int32.MinValue)
				{
					// The size limits come from DataFactory on first read. They are also
					// substituted into the maximum-size error text.
					_maxImageWidth = DataFactory.Instance.MaxImageWidth;
				}
				return _maxImageWidth;
			}
		}
		protected int MaxImageHeight
		{
			get
			{
				if(_maxImageHeight == Int32.MinValue)
				{
					_maxImageHeight = DataFactory.Instance.MaxImageHeight;
				}
				return _maxImageHeight;
				}
			}
		protected string Title
		{
			get
			{
				if(_title == null)
				{
					// Each label and error text from here on follows the same pattern. On first
					// read it is translated under the SelectLinkProperties prefix through
					// EPiTranslate, with the English text as fallback, and then cached.
					_title = EPiTranslate("Title", "Insert &quot;thumbnailed images&quot;");
				}
				return _title;
				}
			}
		protected string ThumbnailFormat
		{
			get
			{
				if(_thumbnailFormat == null)
				{
					_thumbnailFormat = EPiTranslate(PARAMETER_THUMBNAILED_THUMBNAILFORMAT, "Thumbnail format");
				}
				return _thumbnailFormat;
				}
			}
		protected string SelectConversionFormat
		{
			get
			{
				if(_selectConversionFormat == null)
				{
					_selectConversionFormat = EPiTranslate("SelectConversionFormat", "Select conversion format");
				}
				return _selectConversionFormat;
				}
			}
		protected string Or
		{
			get
			{
				if(_or == null)
				{
					_or = EPiTranslate("Or", "or");
				}
				return _or;
				}
			}
		protected string Width
		{
			get
			{
				if(_width == null)
				{
					_width = EPiTranslate("Width", "width");
				}
				return _width;
				}
			}
		protected string And
		{
			get
			{
				if(_and == null)
				{
					_and = EPiTranslate("And", "and");
				}
				return _and;
				}
			}
		protected string Height
		{
			get
			{
				if(_height == null)
				{
					_height = EPiTranslate("Height", "height");
				}
				return _height;
				}
			}
		protected string Max
		{
			get
			{
				if(_max == null)
				{
					_max = EPiTranslate("Max", "Max");
				}
				return _max;
				}
			}
		protected string TargetFormat
		{
			get
			{
				if(_targetFormat == null)
				{
					_targetFormat = EPiTranslate(PARAMETER_THUMBNAILED_TARGETFORMAT, "Target format");
				}
				return _targetFormat;
				}
			}
		protected string OpenTargetsIn
		{
			get
			{
				if(_openTargetsIn == null)
				{
					_openTargetsIn = EPiTranslate("OpenTargetsIn", "Open targets in");
				}
				return _openTargetsIn;
				}
			}
		protected string TargetOptionSameWindow
		{
			get
			{
				if(_targetOptionSameWindow == null)
				{
					_targetOptionSameWindow = EPiTranslate("TargetOptionSameWindow", "Same window");
				}
				return _targetOptionSameWindow;
				}
			}
		protected string TargetOptionNewWindow
		{
			get
			{
				if(_targetOptionNewWindow == null)
				{
					_targetOptionNewWindow = EPiTranslate("TargetOptionNewWindow", "New window");
				}
				return _targetOptionNewWindow;
				}
			}
		protected string TargetOptionEntireWindow
		{
			get
			{
				if(_targetOptionEntireWindow == null)
				{
					_targetOptionEntireWindow = EPiTranslate("TargetOptionEntireWindow", "Entire window");
				}
				return _targetOptionEntireWindow;
				}
			}
		protected string TargetOptionDownload
		{
			get
			{
				if(_targetOptionDownload == null)
				{
					_targetOptionDownload = EPiTranslate("TargetOptionDownload", "Download image");
				}
				return _targetOptionDownload;
				}
			}
		protected string AddImagesToPage
		{
			get
			{
				if(_addImagesToPage == null)
				{
					_addImagesToPage = EPiTranslate("AddImagesToPage", "Add images to page");
				}
				return _addImagesToPage;
				}
			}
		protected string ButtonAddImages
		{
			get
			{
				if(_buttonAddImages == null)
				{
					_buttonAddImages = EPiTranslate("ButtonAddImages", "Add images");
				}
				return _buttonAddImages;
				}
			}
		protected string ButtonCancel
		{
			get
			{
				if(_buttonCancel == null)
				{
					_buttonCancel = EPiTranslate("ButtonCancelWizard", "Cancel");
				}
				return _buttonCancel;
				}
			}
		protected string SelectedImages
		{
			get
			{
				if(_selectedImages == null)
				{
					_selectedImages = EPiTranslate("SelectedImages", "Selected images");
				}
				return _selectedImages;
				}
			}
		protected string ErrorMessageConversionFormatAndWidhtHeightSelectedForThumbnails
		{
			get
			{
				if(_errorMessageConversionFormatAndWidhtHeightSelectedForThumbnails == null)
				{
					_errorMessageConversionFormatAndWidhtHeightSelectedForThumbnails = EPiTranslate("ErrorMessageConversionFormatAndWidhtHeightSelectedForThumbnails", "You can not select both a conversion format and with/height for the thumbnails.");
				}
				return _errorMessageConversionFormatAndWidhtHeightSelectedForThumbnails;
				}
			}
		protected string ErrorMessageNoConversionFormatOrWidthHeightSelectedForThumbnails
		{
			get
			{
				if(_errorMessageNoConversionFormatOrWidthHeightSelectedForThumbnails == null)
				{
					_errorMessageNoConversionFormatOrWidthHeightSelectedForThumbnails = EPiTranslate("ErrorMessageNoConversionFormatOrWidthHeightSelectedForThumbnails", "Select a conversion format or with/height for the thumbnails.");
				}
				return _errorMessageNoConversionFormatOrWidthHeightSelectedForThumbnails;
				}
			}
		protected string ErrorMessageWidthHeightForThumbnailsMustBeIntegerValues
		{
			get
			{
				if(_errorMessageWidthHeightForThumbnailsMustBeIntegerValues == null)
				{
					_errorMessageWidthHeightForThumbnailsMustBeIntegerValues = EPiTranslate("ErrorMessageWidthHeightForThumbnailsMustBeIntegerValues", "Width/height for the thumbnails must be entered as integer values.");
				}
				return _errorMessageWidthHeightForThumbnailsMustBeIntegerValues;
				}
			}
		protected string ErrorMessageSystemRestrictsImagesToMaxWidthHeight
		{
			get
			{
				if(_errorMessageSystemRestrictsImagesToMaxWidthHeight == null)
				{
					// The placeholders are replaced after translation. With limits 800 and 600,
					// the text ends "restrict images to 800 x 600 pixels". A translated text that
					// omits a placeholder is left unchanged.
					_errorMessageSystemRestrictsImagesToMaxWidthHeight = EPiTranslate("ErrorMessageSystemRestrictsImagesToMaxWidthHeight", "The system settings restrict images to $MAXIMAGEWIDTH$ x $MAXIMAGEHEIGHT$ pixels");
					_errorMessageSystemRestrictsImagesToMaxWidthHeight = _errorMessageSystemRestrictsImagesToMaxWidthHeight.Replace("$MAXIMAGEWIDTH$", MaxImageWidth.ToString()).Replace("$MAXIMAGEHEIGHT$", MaxImageHeight.ToString());
				}
				return _errorMessageSystemRestrictsImagesToMaxWidthHeight;
				}
			}
		protected string ErrorMessageConversionFormatAndWidhtHeightSelectedForTargets
		{
			get
			{
				if(_errorMessageConversionFormatAndWidhtHeightSelectedForTargets == null)
				{
					_errorMessageConversionFormatAndWidhtHeightSelectedForTargets = EPiTranslate("ErrorMessageConversionFormatAndWidhtHeightSelectedForTargets", "You can not select both a conversion format and with/height for the targets.");
				}
				return _errorMessageConversionFormatAndWidhtHeightSelectedForTargets;
				}
			}
		protected string ErrorMessageNoConversionFormatOrWidthHeightSelectedForTargets
		{
			get
			{
				if(_errorMessageNoConversionFormatOrWidthHeightSelectedForTargets == null)
				{
					_errorMessageNoConversionFormatOrWidthHeightSelectedForTargets = EPiTranslate("ErrorMessageNoConversionFormatOrWidthHeightSelectedForTargets", "Select a conversion format or with/height for the targets.");
				}
				return _errorMessageNoConversionFormatOrWidthHeightSelectedForTargets;

				}
			}
		protected string ErrorMessageWidthHeightForTargetsMustBeIntegerValues
		{
			get
			{
				if(_errorMessageWidthHeightForTargetsMustBeIntegerValues == null)
				{
					_errorMessageWidthHeightForTargetsMustBeIntegerValues = EPiTranslate("ErrorMessageWidthHeightForTargetsMustBeIntegerValues", "Width/height for the targets must be entered as integer values.");
				}
				return _errorMessageWidthHeightForTargetsMustBeIntegerValues;
				}
			}
		protected string Apperance
		{
			get
			{
				if(_apperance == null)
				{
					_apperance = EPiTranslate("Apperance", "Apperance");
				}
				return _apperance;
		}
		}
		protected string AddIconBeforeLink
		{
			get
			{
				if(_addIconBeforeLink == null)
				{
					_addIconBeforeLink = EPiTranslate("AddIconBeforeLink", "Add icon before link");
				}
				return _addIconBeforeLink;
			}
		}
		protected string ClassForLinks
		{
			get
			{
				if(_classForLinks == null)
				{
					_classForLinks = EPiTranslate("ClassForLinks", "Apply CSS-class to links");
				}
				return _classForLinks;
			}
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// Builds the full key by prefixing the short name, e.g. "Or" becomes
		/// "/ImageStoreEPi/Application/SelectLinkProperties/Or". The fallback is returned when the
		/// current language has no entry.
		/// </summary>
		private string EPiTranslate(string that, string fallback)
		{
			return TranslateClass.Translate("/ImageStoreEPi/Application/SelectLinkProperties/" + that, fallback);
		}

        /// <summary>
        /// The three URL helpers parse the width, height and format id strings the same way and set
        /// the object id. They differ only in the final setting: a download flag here, the web-safe
        /// format type next, and the link-icon image scope last.
        /// </summary>
        protected static string GetDownloadUrl(DataObject dObj, string width, string height, string conversionFormatId)
        {
            UrlBuilder url = UrlBuilder.Create();
            url.Width = StringUtil.ToInt32(width);
            url.Height = StringUtil.ToInt32(height);
            url.ConversionFormatId = StringUtil.ToInt32(conversionFormatId);
            url.Id = dObj.Id;
            url.Download = true;
            return url.ToString();
        }

        protected static string GetWebSafeUrl(DataObject dObj, string width, string height, string conversionFormatId)
        {
            UrlBuilder url = UrlBuilder.Create();
            url.Width = StringUtil.ToInt32(width);
            url.Height = StringUtil.ToInt32(height);
            url.ConversionFormatId = StringUtil.ToInt32(conversionFormatId);
            url.Id = dObj.Id;
            url.ConversionFormatType = ConversionFormatTypes.WebSafe;
            return url.ToString();
        }

        protected static string GetLinkIconUrl(DataObject dObj, string width, string height, string conversionFormatId)
        {
            UrlBuilder url = UrlBuilder.Create();
            url.Width = StringUtil.ToInt32(width);
            url.Height = StringUtil.ToInt32(height);
            url.ConversionFormatId = StringUtil.ToInt32(conversionFormatId);
            url.Id = dObj.Id;
            url.AddImageScope(ImageScopes.LinkIconImage);
            return url.ToString();
        }

        private void Page_Load(object sender, EventArgs e)
		{
            IVEditMaster masterPage = Page.Master as IVEditMaster;
            if (masterPage != null)
            {
                masterPage.OnLoadClientScriptCalls.Add("loadCss();");
                masterPage.AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/AjaxLinkService.asmx");
            }

            // Legacy URLs request the small-thumbnail scope. Otherwise a fixed 75 by 50 size is
            // requested. Both forms ask for web-safe output.
            UrlBuilder url = UrlBuilder.Create();
            if (DataFactory.Instance.UseLegacyUrls)
            {
                url.AddImageScope(ImageStoreNET.Classes.Handlers.ImageScopes.SmallThumbnail);
            }
            else
            {
                url.Height = 50;
                url.Width = 75;
            }
			url.ConversionFormatType = ConversionFormatTypes.WebSafe;
			// The placeholder is cleared first, so a reload never duplicates previews.
			plhImages.Controls.Clear();
			foreach(DataObject dObj in Images)
			{
				// One UrlBuilder is reused and only its Id changes. String.Format turns it into
				// text at once, so each preview keeps its own image's URL.
				url.Id = dObj.Id;
				// The file tooltip is placed in the alt attribute exactly as GetFileToolTip
				// returns it.
				plhImages.Controls.Add( new LiteralControl(String.Format("<div class=\"thumb\"><img src=\"{0}\" alt=\"{1}\"></div>", url, ShowImagesControl.GetFileToolTip(dObj))));
			}
		}
		#endregion
	}
}
