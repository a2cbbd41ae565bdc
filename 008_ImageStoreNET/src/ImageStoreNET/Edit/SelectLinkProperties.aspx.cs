using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using Se.AlteTec;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// class SelectLinkProperties is the code behind page used when inserting image links on pages when using EPiServer.
	/// </summary>
	public class SelectLinkProperties : EditBaseForm
	{

		/// <summary>
		/// int.MinValue marks each value as not read yet. Each one is read from the request or the
		/// settings on first access and then cached for the page instance.
		/// </summary>
		private int _selectedConversionFormatID = int.MinValue;
		private int _selectedImageWidth = int.MinValue;
		private int _selectedImageHeight = int.MinValue;
		private int _maxImageWidth = int.MinValue;
		private int _maxImageHeight = int.MinValue;
		private bool _showIconChecked = false;


		#region Protected properties

		/// <summary>
		/// Field holding the label for inserting images
		/// </summary>
		protected System.Web.UI.WebControls.Label plhImages;

		/// <summary>
		/// Field holding the place holder for the images and the link properties
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder plhImageProperties;

		private int[] _dataObjectIds = null;

		/// <summary>
		/// Gets the image ids.
		/// </summary>
		/// <value>The image ids.</value>
		protected int[] DataObjectIds
		{
			get
			{
				// Takes every occurrence of the image id key in the query string, so two
				// occurrences with values 3 and 9 give {3, 9}. Order and duplicates are kept.
				// Without the parameter the result is an empty array, never null.
				if (this._dataObjectIds == null)
				{
					//read image ids from query string.
					string[] arrImageId = Request.QueryString.GetValues(EditBaseForm.PARAMETER_IMAGEID);
					if (arrImageId != null)
					{
						this._dataObjectIds = new int[arrImageId.Length];
						for (int i = 0; i < arrImageId.Length; i++)
							this._dataObjectIds[i] = StringUtil.ToInt32(arrImageId[i]);
					}
					else
						this._dataObjectIds = new int[0];
				}

				return this._dataObjectIds;
			}
		}

		private DataObjectList _images = null;

		/// <summary>
		/// Gets the images.
		/// </summary>
		/// <value>The images.</value>
		protected DataObjectList Images
		{
			get
			{
				if (this._images == null)
				{
					this._images = new DataObjectList();

					// Ids the factory cannot resolve, or resolves to null, are skipped without
					// error, so Images can be shorter than DataObjectIds.
					foreach (int dataObjectId in this.DataObjectIds)
					{
						DataObject dataObject;

						if (DataFactory.Instance.GetDataObject(dataObjectId, out dataObject) && dataObject != null)
							this._images.Add(dataObject);
					}
				}

				return this._images;
			}
		}

		private ConversionFormatList _conversionFormats = null;

		/// <summary>
		/// Gets a list of all mutual conversion formats for the selected images
		/// </summary>
		/// <value>The mutual conversion formats</value>
		public ConversionFormatList ConversionFormats
		{
			get
			{
				if (this._conversionFormats == null)
				{
					// Computed once from Images, so it covers only the ids that resolved. It holds
					// the formats shared by all of those images.
					this._conversionFormats = DataFactory.Instance.GetMutualConversionFormats(this.Images);
				}

				// Runs on every access, but the Contains check keeps Original from being appended
				// more than once. Original is added only while global original-format download is
				// enabled.
				if (DataFactory.Instance.EnableGlobalOriginalFormatDownload && !this._conversionFormats.Contains(ConversionFormat.Original))
					this._conversionFormats.Add(ConversionFormat.Original);

				return this._conversionFormats;
			}
		}

		/// <summary>
		/// Gets the selected conversion format ID
		/// </summary>
		/// <value>The selected conversion format ID</value>
		protected int SelectedConversionFormatID
		{
			get
			{
				if (this._selectedConversionFormatID == int.MinValue)
					this._selectedConversionFormatID = StringUtil.ToInt(Request[EditBaseForm.PARAMETER_THUMBNAILED_TARGETFORMAT], -1);

				return this._selectedConversionFormatID;
			}
		}

		/// <summary>
		/// Gets the selected image width
		/// </summary>
		/// <value>The selected image width</value>
		protected int SelectedImageWidth
		{
			get
			{
				if (this._selectedImageWidth == int.MinValue)
					this._selectedImageWidth = StringUtil.ToInt(Request[EditBaseForm.PARAMETER_THUMBNAILED_TARGETWIDTH], 0);

				return this._selectedImageWidth;
			}
		}

		/// <summary>
		/// Gets the selected image height
		/// </summary>
		/// <value>The selected image height</value>
		protected int SelectedImageHeight
		{
			get
			{
				if (this._selectedImageHeight == int.MinValue)
					this._selectedImageHeight = StringUtil.ToInt(Request[EditBaseForm.PARAMETER_THUMBNAILED_TARGETHEIGHT], 0);

				return this._selectedImageHeight;
			}
		}

		private string _selectedLinkTarget = null;

		/// <summary>
		/// Gets the selected link target
		/// </summary>
		/// <value>The selected link target</value>
		protected string SelectedLinkTarget
		{
			get
			{
				if (this._selectedLinkTarget == null)
				{
					this._selectedLinkTarget = Request[EditBaseForm.PARAMETER_THUMBNAILED_TARGETLINKTARGET];
					// A missing parameter is normalised to an empty string, so callers never get
					// null and the request is read only once.
					if (this._selectedLinkTarget == null)
						this._selectedLinkTarget = "";
				}

				return this._selectedLinkTarget;
			}
		}

		private bool _showIcon = false;

		/// <summary>
		/// Gets true if icon for download file should be displayed, false otherwise
		/// </summary>
		/// <value>true/false</value>
		public bool ShowIcon
		{
			get
			{
				if (!this._showIconChecked)
				{
					this._showIconChecked = true;
					// Only the exact lowercase string "true" turns the icon on. "True" or "1"
					// leave it off.
					this._showIcon = Request[EditBaseForm.PARAMETER_LINKS_SHOWLINKICON] != null && Request[EditBaseForm.PARAMETER_LINKS_SHOWLINKICON].Equals("true");
				}

				return this._showIcon;
			}
		}

		/// <summary>
		/// Gets the MaxImageWidth
		/// </summary>
		/// <value>The MaxImageWidth</value>
		protected int MaxImageWidth
		{
			get
			{
				if (this._maxImageWidth == int.MinValue)
					this._maxImageWidth = DataFactory.Instance.MaxImageWidth;

				return this._maxImageWidth;
			}
		}

		/// <summary>
		/// Gets the MaxImageHeight
		/// </summary>
		/// <value>The MaxImageHeight</value>
		protected int MaxImageHeight
		{
			get
			{
				if (this._maxImageHeight == int.MinValue)
					this._maxImageHeight = DataFactory.Instance.MaxImageHeight;

				return this._maxImageHeight;
			}
		}

		private string _conversionFormatURLString = null;

		/// <summary>
		/// Gets the ConversionFormatURLString
		/// </summary>
		/// <value>The ConversionFormatURLString</value>
		public string ConversionFormatURLString
		{
			get
			{
				if (this._conversionFormatURLString == null)
					this._conversionFormatURLString = "conversionFormat";

				return this._conversionFormatURLString;
			}
		}

		private string _preURL = null;

		/// <summary>
		/// Gets the pre URL
		/// </summary>
		/// <value>The pre URL</value>
		public string PreURL
		{
			get
			{
				if (this._preURL == null)
					this._preURL = LegacyUrlBuilder.PreUrl;

				return this._preURL;
			}
		}

		private string _postURL = null;

		/// <summary>
		/// Gets the post URL
		/// </summary>
		/// <value>The post URL</value>
		public string PostURL
		{
			get
			{
				if (this._postURL == null)
					this._postURL = LegacyUrlBuilder.PostUrl;

				return this._postURL;
			}
		}

		private string _uRLParameterWidth = null;

		/// <summary>
		/// Gets the width URL parameter
		/// </summary>
		/// <value>The width URL parameter</value>
		public string URLParameterWidth
		{
			get
			{
				if (this._uRLParameterWidth == null)
					this._uRLParameterWidth = "width";

				return this._uRLParameterWidth;
			}
		}

		private string _uRLParameterHeight = null;

		/// <summary>
		/// Gets the height URL parameter
		/// </summary>
		/// <value>The height URL parameter</value>
		public string URLParameterHeight
		{
			get
			{
				if (this._uRLParameterHeight == null)
					this._uRLParameterHeight = "height";

				return this._uRLParameterHeight;
			}
		}

		private string _uRLParameterDownload = null;

		/// <summary>
		/// Gets the download URL parameter
		/// </summary>
		/// <value>The download URL parameter</value>
		public string URLParameterDownload
		{
			get
			{
				if (this._uRLParameterDownload == null)
					this._uRLParameterDownload = "download";

				return this._uRLParameterDownload;
			}
		}

		private string _uRLParameterWebsafe = null;

		/// <summary>
		/// Gets the websafe URL parameter
		/// </summary>
		/// <value>The websafe URL parameter</value>
		public string URLParameterWebsafe
		{
			get
			{
				if (this._uRLParameterWebsafe == null)
					this._uRLParameterWebsafe = "webSafe";

				return this._uRLParameterWebsafe;
			}
		}

		private string _uRLParameterScope = null;

		/// <summary>
		/// Gets the scope URL parameter
		/// </summary>
		/// <value>The scope URL parameter</value>
		public string URLParameterScope
		{
			get
			{
				if (this._uRLParameterScope == null)
					this._uRLParameterScope = "scope";

				return this._uRLParameterScope;
			}
		}

		private string _title = null;

		/// <summary>
		/// Gets the Title
		/// </summary>
		/// <value>The Title</value>
		protected string Title
		{
			get
			{
				if (this._title == null)
					this._title = EPiTranslate("Title", "Insert &quot;thumbnailed images&quot;");

				return this._title;
			}
		}

		private string _selectConversionFormat = null;

		/// <summary>
		/// Gets the SelectConversionFormat
		/// </summary>
		/// <value>The SelectConversionFormat</value>
		protected string SelectConversionFormat
		{
			get
			{
				if (this._selectConversionFormat == null)
					this._selectConversionFormat = EPiTranslate("SelectConversionFormat", "Select conversion format");

				return this._selectConversionFormat;
			}
		}

		private string _selectConversionFormatForSelectedImages = null;

		/// <summary>
		/// Gets the SelectConversionFormatForSelectedImages
		/// </summary>
		/// <value>The SelectConversionFormatForSelectedImages</value>
		protected string SelectConversionFormatForSelectedImages
		{
			get
			{
				if (this._selectConversionFormatForSelectedImages == null)
					this._selectConversionFormatForSelectedImages = EPiTranslate("SelectConversionFormatForSelectedImages", "Conversion format for selected images");

				return this._selectConversionFormatForSelectedImages;
			}
		}

		private string _or = null;

		/// <summary>
		/// Gets the Or
		/// </summary>
		/// <value>The Or</value>
		protected string Or
		{
			get
			{
				if (this._or == null)
					this._or = EPiTranslate("Or", "or");

				return this._or;
			}
		}

		private string _width = null;

		/// <summary>
		/// Gets the Width
		/// </summary>
		/// <value>The Width</value>
		protected string Width
		{
			get
			{
				if (this._width == null)
					this._width = EPiTranslate("Width", "width");

				return this._width;
			}
		}

		private string _and = null;

		/// <summary>
		/// Gets the And
		/// </summary>
		/// <value>The And</value>
		protected string And
		{
			get
			{
				if (this._and == null)
					this._and = EPiTranslate("And", "and");

				return this._and;
			}
		}

		private string _height = null;

		/// <summary>
		/// Gets the Height
		/// </summary>
		/// <value>The Height</value>
		protected string Height
		{
			get
			{
				if (this._height == null)
					this._height = EPiTranslate("Height", "height");

				return this._height;
			}
		}

		private string _max = null;

		/// <summary>
		/// Gets the Max
		/// </summary>
		/// <value>The Max</value>
		protected string Max
		{
			get
			{
				if (this._max == null)
					this._max = EPiTranslate("Max", "Max");

				return this._max;
			}
		}

		private string _openLinksIn = null;

		/// <summary>
		/// Gets the OpenLinksIn
		/// </summary>
		/// <value>The OpenLinksIn</value>
		protected string OpenLinksIn
		{
			get
			{
				if (this._openLinksIn == null)
					this._openLinksIn = EPiTranslate("OpenLinksIn", "Open links in");

				return this._openLinksIn;
			}
		}

		private string _targetOptionSameWindow = null;

		/// <summary>
		/// Gets the TargetOptionSameWindow
		/// </summary>
		/// <value>The TargetOptionSameWindow</value>
		protected string TargetOptionSameWindow
		{
			get
			{
				if (this._targetOptionSameWindow == null)
					this._targetOptionSameWindow = EPiTranslate("TargetOptionSameWindow", "Same window");

				return this._targetOptionSameWindow;
			}
		}

		private string _targetOptionNewWindow = null;

		/// <summary>
		/// Gets the TargetOptionNewWindow
		/// </summary>
		/// <value>The TargetOptionNewWindow</value>
		protected string TargetOptionNewWindow
		{
			get
			{
				if (this._targetOptionNewWindow == null)
					this._targetOptionNewWindow = EPiTranslate("TargetOptionNewWindow", "New window");

				return this._targetOptionNewWindow;
			}
		}

		private string _targetOptionEntireWindow = null;

		/// <summary>
		/// Gets the TargetOptionEntireWindow
		/// </summary>
		/// <value>The TargetOptionEntireWindow</value>
		protected string TargetOptionEntireWindow
		{
			get
			{
				if (this._targetOptionEntireWindow == null)
					this._targetOptionEntireWindow = EPiTranslate("TargetOptionEntireWindow", "Entire window");

				return this._targetOptionEntireWindow;
			}
		}

		private string _targetOptionDownload = null;

		/// <summary>
		/// Gets the TargetOptionDownload
		/// </summary>
		/// <value>The TargetOptionDownload</value>
		protected string TargetOptionDownload
		{
			get
			{
				if (this._targetOptionDownload == null)
					this._targetOptionDownload = EPiTranslate("TargetOptionDownload", "Download image");

				return this._targetOptionDownload;
			}
		}

		private string _addIconBeforeLink = null;

		/// <summary>
		/// Gets the AddIconBeforeLink
		/// </summary>
		/// <value>The AddIconBeforeLink</value>
		protected string AddIconBeforeLink
		{
			get
			{
				if (this._addIconBeforeLink == null)
					this._addIconBeforeLink = EPiTranslate("AddIconBeforeLink", "Add icon before link");

				return this._addIconBeforeLink;
			}
		}

		private string _classForLinks = null;

		/// <summary>
		/// Gets the ClassForLinks
		/// </summary>
		/// <value>The ClassForLinks</value>
		protected string ClassForLinks
		{
			get
			{
				if (this._classForLinks == null)
					this._classForLinks = EPiTranslate("ClassForLinks", "Apply CSS-class to links");

				return this._classForLinks;
			}
		}

		private string _addLinksToPage = null;

		/// <summary>
		/// Gets the AddLinksToPage
		/// </summary>
		/// <value>The AddLinksToPage</value>
		protected string AddLinksToPage
		{
			get
			{
				if (this._addLinksToPage == null)
					this._addLinksToPage = EPiTranslate("AddLinksToPage", "Add links to page");

				return this._addLinksToPage;
			}
		}

		private string _buttonAddLinks = null;

		/// <summary>
		/// Gets the ButtonAddLinks
		/// </summary>
		/// <value>The ButtonAddLinks</value>
		protected string ButtonAddLinks
		{
			get
			{
				if (this._buttonAddLinks == null)
					this._buttonAddLinks = EPiTranslate("ButtonAddLinks", "Add links");

				return this._buttonAddLinks;
			}
		}

		private string _selectedFiles = null;

		/// <summary>
		/// Gets the SelectedFiles
		/// </summary>
		/// <value>The SelectedFiles</value>
		protected string SelectedFiles
		{
			get
			{
				if (this._selectedFiles == null)
					this._selectedFiles = EPiTranslate("SelectedFiles", "Selected files");

				return this._selectedFiles;
			}
		}

		private string _errorMessageSystemRestrictsImagesToMaxWidthHeight = null;

		/// <summary>
		/// Gets the ErrorMessageSystemRestrictsImagesToMaxWidthHeight
		/// </summary>
		/// <value>The ErrorMessageSystemRestrictsImagesToMaxWidthHeight</value>
		protected string ErrorMessageSystemRestrictsImagesToMaxWidthHeight
		{
			get
			{
				if (this._errorMessageSystemRestrictsImagesToMaxWidthHeight == null)
				{
					this._errorMessageSystemRestrictsImagesToMaxWidthHeight = EPiTranslate("ErrorMessageSystemRestrictsImagesToMaxWidthHeight", "The system settings restrict images to $MAXIMAGEWIDTH$ x $MAXIMAGEHEIGHT$ pixels");
					// Both markers are filled with the configured limits. With limits of 800 and
					// 600 the fallback text reads "restrict images to 800 x 600 pixels". A
					// translation must keep both markers for the numbers to appear.
					this._errorMessageSystemRestrictsImagesToMaxWidthHeight = this._errorMessageSystemRestrictsImagesToMaxWidthHeight.Replace("$MAXIMAGEWIDTH$", this.MaxImageWidth.ToString()).Replace("$MAXIMAGEHEIGHT$", this.MaxImageHeight.ToString());
				}

				return this._errorMessageSystemRestrictsImagesToMaxWidthHeight;
			}
		}

		private string _errorMessageConversionFormatAndWidhtHeightSelectedForImages = null;

		/// <summary>
		/// Gets the ErrorMessageConversionFormatAndWidhtHeightSelectedForImages
		/// </summary>
		/// <value>The ErrorMessageConversionFormatAndWidhtHeightSelectedForImages</value>
		protected string ErrorMessageConversionFormatAndWidhtHeightSelectedForImages
		{
			get
			{
				if (this._errorMessageConversionFormatAndWidhtHeightSelectedForImages == null)
					this._errorMessageConversionFormatAndWidhtHeightSelectedForImages = EPiTranslate("ErrorMessageConversionFormatAndWidhtHeightSelectedForImages", "You can not select both a conversion format and with/height for the thumbnails.");

				return this._errorMessageConversionFormatAndWidhtHeightSelectedForImages;
			}
		}

		private string _errorMessageNoConversionFormatOrWidthHeightSelectedForImages = null;

		/// <summary>
		/// Gets the ErrorMessageNoConversionFormatOrWidthHeightSelectedForImages
		/// </summary>
		/// <value>The ErrorMessageNoConversionFormatOrWidthHeightSelectedForImages</value>
		protected string ErrorMessageNoConversionFormatOrWidthHeightSelectedForImages
		{
			get
			{
				if (this._errorMessageNoConversionFormatOrWidthHeightSelectedForImages == null)
					this._errorMessageNoConversionFormatOrWidthHeightSelectedForImages = EPiTranslate("ErrorMessageNoConversionFormatOrWidthHeightSelectedForImages", "Select a conversion format or with/height for the images.");

				return this._errorMessageNoConversionFormatOrWidthHeightSelectedForImages;
			}
		}

		private string _errorMessageWidthHeightForImagesMustBeIntegerValues = null;

		/// <summary>
		/// Gets the ErrorMessageWidthHeightForImagesMustBeIntegerValues
		/// </summary>
		/// <value>The ErrorMessageWidthHeightForImagesMustBeIntegerValues</value>
		protected string ErrorMessageWidthHeightForImagesMustBeIntegerValues
		{
			get
			{
				if (this._errorMessageWidthHeightForImagesMustBeIntegerValues == null)
					this._errorMessageWidthHeightForImagesMustBeIntegerValues = EPiTranslate("ErrorMessageWidthHeightForImagesMustBeIntegerValues", "Width/height for the images must be entered as integer values.");

				return this._errorMessageWidthHeightForImagesMustBeIntegerValues;
			}
		}
		#endregion Protected properties

		/// <summary>
		/// On page init.
		/// </summary>
		/// <param name="e">Event args</param>
		override protected void OnInit(EventArgs e)
		{
			// The Load handler is attached before base.OnInit runs, so Page_Load runs in this
			// page's Load phase.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Initializes component.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Translates the specified string.
		/// </summary>
		/// <param name="that">The string to translate</param>
		/// <param name="fallback">The fallback</param>
		/// <returns>The translated string</returns>
		private string EPiTranslate(string that, string fallback)
		{
			// Every label key is looked up under /ImageStoreEPi/Application/SelectLinkProperties/,
			// and the fallback text is returned when no translation exists. The properties above
			// cache the result for the page instance.
			return EPiServer.Global.EPLang.TranslateFallback(string.Concat("/ImageStoreEPi/Application/SelectLinkProperties/", that), fallback);
		}

		/// <summary>
		/// On page load.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void Page_Load(object sender, EventArgs e)
		{
			bool hasImage = false;

			// One builder is reused for every file and only Id changes per iteration, so every
			// thumbnail uses the web-safe format and the small thumbnail scope.
			UrlBuilder urlBuilder = UrlBuilder.Create();
			urlBuilder.ConversionFormatType = Classes.Data.ConversionFormatTypes.WebSafe;
			urlBuilder.AddImageScope(ImageStoreNET.Classes.Handlers.ImageScopes.SmallThumbnail);
			
			// Cleared first so the label holds only the thumbnails built in this request.
			plhImages.Text = "";
			
			foreach (DataObject image in this.Images)
			{
				urlBuilder.Id = image.Id;
				// Each thumbnail is an img tag with the file tooltip as alt text, plus the
				// attributes from ShowImagesControl.GetControlAttributes with false as the second
				// argument.
				string img = string.Concat("<img src=\"", urlBuilder.ToString(), "\" alt=\"", ImageStoreNET.Controls.ShowImagesControl.GetFileToolTip(image), "\" ", ImageStoreNET.Controls.ShowImagesControl.GetControlAttributes(image, false), " border=\"0\"> ");
				plhImages.Text += img;
				
				if (image.IsImage)
					hasImage = true;
			}

			// The link property panel is shown only if at least one selected file is an image.
			// Non-image files still get thumbnails, and with no files the panel stays hidden.
			plhImageProperties.Visible = hasImage;
		}
	}

}
