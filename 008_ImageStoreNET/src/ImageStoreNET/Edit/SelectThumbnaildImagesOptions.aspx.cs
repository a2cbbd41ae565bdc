/*
 * Backs a dialog in which the user picks how a set of images is inserted as thumbnails that link
 * to larger target images. Image ids arrive as repeated query-string values and are resolved to
 * DataObjects through DataFactory. Those objects drive both the list of conversion formats offered
 * and the preview that Page_Load renders. The user's chosen formats, sizes and link target are
 * read from the request on first access, with int.MinValue or null marking a value not yet read.
 * The remaining properties supply translated labels and error texts, each with an English
 * fallback, plus the configured maximum image size used in one of those messages.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

using Se.AlteTec;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Controls;
using ImageStoreNET.MasterPages;

using ImageVaultOfficeData;

namespace ImageStoreNET.Edit
{
  public class SelectThumbnaildImagesOptions : EditBaseForm
  {
    #region Fields (29) 

    /// <summary>
    /// Container into which Page_Load adds one thumbnail div per resolved image.
    /// </summary>
    protected PlaceHolder plhImages;
    private int[] _dataObjectIds;
    private DataObjectList _images;
    private ConversionFormatList _conversionFormats;
    private string _conversionFormatURLString;
    private string _uRLParameterWidth;
    private string _uRLParameterHeight;
    private string _uRLParameterDownload;
    private string _uRLParameterWebsafe;
    private string _selectedLinkTarget;
    private string _title;
    private string _thumbnailFormat;
    private string _selectConversionFormat;
    private string _or;
    private string _width;
    private string _and;
    private string _height;
    private string _max;
    private string _targetFormat;
    private string _openTargetsIn;
    private string _targetOptionSameWindow;
    private string _targetOptionNewWindow;
    private string _targetOptionEntireWindow;
    private string _targetOptionDownload;
    private string _addImagesToPage;
    private string _buttonAddImages;
    private string _buttonCancel;
    private string _selectedImages;
    private string _errorMessageConversionFormatAndWidhtHeightSelectedForThumbnails;
    private string _errorMessageNoConversionFormatOrWidthHeightSelectedForThumbnails;
    private string _errorMessageWidthHeightForThumbnailsMustBeIntegerValues;
    private string _errorMessageSystemRestrictsImagesToMaxWidthHeight;
    private string _errorMessageConversionFormatAndWidhtHeightSelectedForTargets;
    private string _errorMessageNoConversionFormatOrWidthHeightSelectedForTargets;
    private string _errorMessageWidthHeightForTargetsMustBeIntegerValues;
    /// <summary>
    /// int.MinValue is the not-yet-read marker for these fields, which leaves -1 free as a possible
    /// result of the format-id readers.
    /// </summary>
    private int _selectedThumbnailFormatID = int.MinValue;
    private int _selectedThumbnailWidth = int.MinValue;
    private int _selectedThumbnailHeight = int.MinValue;
    private int _selectedTargetFormatID = int.MinValue;
    private int _selectedTargetWidth = int.MinValue;
    private int _selectedTargetHeight = int.MinValue;
    private int _maxImageWidth = int.MinValue;
    private int _maxImageHeight = int.MinValue;

    #endregion Fields 

    #region Properties (58) 
    /// <summary>
    /// Collects every value of the image-id parameter, because GetValues returns all values given
    /// for a repeated key. For example, the id parameter given twice as 3 and 7 yields [3, 7]. A
    /// missing parameter gives an empty array, so Images is empty and Page_Load renders nothing.
    /// </summary>
    protected int[] DataObjectIds
    {
      get
      {
        if (_dataObjectIds == null)
        {
          string[] imageIds = Request.QueryString.GetValues(PARAMETER_IMAGEID);
          if (imageIds != null)
          {
            _dataObjectIds = new int[imageIds.Length];
            for (int i = 0; i < imageIds.Length; i++)
            {
              // Each string is converted by StringUtil.ToInt32 without an explicit fallback
              // argument, and the ids keep their request order.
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

    /// <summary>
    /// Resolves each id through DataFactory and keeps only those for which GetDataObject succeeds
    /// with a non-null object. The list can therefore be shorter than DataObjectIds, and ids that
    /// do not resolve are dropped without notice.
    /// </summary>
    protected DataObjectList Images
    {
      get
      {
        if (_images == null)
        {
          _images = new DataObjectList();
          foreach (int imageId in DataObjectIds)
          {
            DataObject dataObject;
            if (DataFactory.Instance.GetDataObject(imageId, out dataObject) && dataObject != null)
            {
              _images.Add(dataObject);
            }
          }
        }
        return _images;
      }
    }

    /// <summary>
    /// The mutual formats for Images are fetched once, but the Original check below runs on every
    /// access. The Contains test keeps Original from being added twice.
    /// </summary>
    public ConversionFormatList ConversionFormats
    {
      get
      {
        if (_conversionFormats == null)
        {
          _conversionFormats = DataFactory.Instance.GetMutualConversionFormats(Images);
        }
        if (!_conversionFormats.Contains(ConversionFormat.Original))
        {
          // The global original-download setting adds Original unconditionally and takes
          // precedence over the per-album setting.
          if (DataFactory.Instance.EnableGlobalOriginalFormatDownload)
          {
            _conversionFormats.Add(ConversionFormat.Original);
          }
          else if (DataFactory.Instance.EnableOriginalFormatPerAlbum)
          {
            // Under the per-album setting, Original is offered only when every image's album has
            // the original format, and the first album without it ends the loop. If Images is
            // empty the loop never runs and addFormat stays true, so Original is added.
            bool addFormat = true;
            foreach (DataObject image in Images)
            {
              if (!DataFactory.Instance.AlbumHasOriginalFormat(image.AlbumId))
              {
                addFormat = false;
                break;
              }
            }
            if (addFormat)
            {
              _conversionFormats.Add(ConversionFormat.Original);
            }
          }
        }
        return _conversionFormats;
      }
    }
    /// <summary>
    /// Each of these URL parameter properties returns a fixed string literal; the null check only
    /// fills the field on first access.
    /// </summary>
    public string ConversionFormatURLString
    {
      get
      {
        if (_conversionFormatURLString == null)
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
        if (_uRLParameterWidth == null)
        {
          _uRLParameterWidth = "width";
        }
        return _uRLParameterWidth;
      }
    }
    public string URLParameterHeight
    {
      get
      {
        if (_uRLParameterHeight == null)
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
        if (_uRLParameterDownload == null)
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
        if (_uRLParameterWebsafe == null)
        {
          _uRLParameterWebsafe = "webSafe";
        }
        return _uRLParameterWebsafe;
      }
    }

    /// <summary>
    /// Reads the chosen thumbnail format id from the request once, with int.MinValue meaning not
    /// yet read. This reader passes -1 as the second argument to ToInt, unlike the width and height
    /// readers below, which use the one-argument form.
    /// </summary>
    public int SelectedThumbnailFormatID
    {
      get
      {
        if (_selectedThumbnailFormatID == Int32.MinValue)
        {
          _selectedThumbnailFormatID = StringUtil.ToInt(Request[PARAMETER_THUMBNAILED_THUMBNAILFORMAT], -1);
        }
        return _selectedThumbnailFormatID;
      }
    }

    /// <summary>
    /// Read once from the request with the one-argument StringUtil.ToInt. The result stays cached
    /// unless it happens to equal int.MinValue.
    /// </summary>
    public int SelectedThumbnailWidth
    {
      get
      {
        if (_selectedThumbnailWidth == Int32.MinValue)
        {
          _selectedThumbnailWidth = StringUtil.ToInt(Request[PARAMETER_THUMBNAILED_THUMBNAILWIDTH]);
        }
        return _selectedThumbnailWidth;
      }
    }

    public int SelectedThumbnailHeight
    {
      get
      {
        if (_selectedThumbnailHeight == Int32.MinValue)
        {
          _selectedThumbnailHeight = StringUtil.ToInt(Request[PARAMETER_THUMBNAILED_THUMBNAILHEIGHT]);
        }
        return _selectedThumbnailHeight;
      }
    }

    /// <summary>
    /// Same scheme as SelectedThumbnailFormatID, for the format of the linked target image.
    /// </summary>
    public int SelectedTargetFormatID
    {
      get
      {
        if (_selectedTargetFormatID == Int32.MinValue)
        {
          _selectedTargetFormatID = StringUtil.ToInt(Request[PARAMETER_THUMBNAILED_TARGETFORMAT], -1);
        }
        return _selectedTargetFormatID;
      }
    }

    /// <summary>
    /// Same scheme as SelectedThumbnailWidth, for the width of the linked target image.
    /// </summary>
    public int SelectedTargetWidth
    {
      get
      {
        if (_selectedTargetWidth == Int32.MinValue)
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
        if (_selectedTargetHeight == Int32.MinValue)
        {
          _selectedTargetHeight = StringUtil.ToInt(Request[PARAMETER_THUMBNAILED_TARGETHEIGHT]);
        }
        return _selectedTargetHeight;
      }
    }

    /// <summary>
    /// A missing parameter becomes an empty string, so callers never receive null. That empty
    /// string is then kept, because the first null test no longer matches on later accesses.
    /// </summary>
    public string SelectedLinkTarget
    {
      get
      {
        if (_selectedLinkTarget == null)
        {
          _selectedLinkTarget = Request[PARAMETER_THUMBNAILED_TARGETLINKTARGET];
        }
        if (_selectedLinkTarget == null)
        {
          _selectedLinkTarget = "";
        }
        return _selectedLinkTarget;
      }
    }
    /// <summary>
    /// Using int.MinValue as the unread marker means any configured value, including zero or a
    /// negative number, is cached after a single DataFactory read.
    /// </summary>
    protected int MaxImageWidth
    {
      get
      {
        if (_maxImageWidth == int.MinValue)
        {
          _maxImageWidth = DataFactory.Instance.MaxImageWidth;
        }
        return _maxImageWidth;
      }
    }
    protected int MaxImageHeight
    {
      get
      {
        if (_maxImageHeight == int.MinValue)
        {
          _maxImageHeight = DataFactory.Instance.MaxImageHeight;
        }
        return _maxImageHeight;
      }
    }

    #region Translations

    /// <summary>
    /// The fallback already contains HTML entities for the quotation marks, so it shows as
    /// quotation marks only when written unencoded into the page.
    /// </summary>
    protected string Title
    {
      get
      {
        if (_title == null)
        {
          _title = EPiTranslate("Title", "Insert &quot;thumbnailed images&quot;");
        }
        return _title;
      }
    }
    protected string ThumbnailFormat
    {
      get
      {
        if (_thumbnailFormat == null)
        {
          // The request parameter constant doubles as the translation key here, so changing it
          // changes both the query name and the translation lookup.
          _thumbnailFormat = EPiTranslate(PARAMETER_THUMBNAILED_THUMBNAILFORMAT, "Thumbnail format");
        }
        return _thumbnailFormat;
      }
    }
    protected string SelectConversionFormat
    {
      get
      {
        if (_selectConversionFormat == null)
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
        if (_or == null)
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
        if (_width == null)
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
        if (_and == null)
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
        if (_height == null)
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
        if (_max == null)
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
        if (_targetFormat == null)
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
        if (_openTargetsIn == null)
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
            if (_targetOptionSameWindow == null)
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
            if (_targetOptionNewWindow == null)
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
            if (_targetOptionEntireWindow == null)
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
            if (_targetOptionDownload == null)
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
        if (_addImagesToPage == null)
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
        if (_buttonAddImages == null)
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
        if (_buttonCancel == null)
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
        if (_selectedImages == null)
        {
          _selectedImages = EPiTranslate("SelectedImages", "Selected images");
        }
        return _selectedImages;
      }
    }
    /// <summary>
    /// The error texts below are translated under this page's path, with the English sentence as
    /// fallback. Each key string must stay exactly as written to match its translation entry.
    /// </summary>
    protected string ErrorMessageConversionFormatAndWidhtHeightSelectedForThumbnails
    {
      get
      {
        if (_errorMessageConversionFormatAndWidhtHeightSelectedForThumbnails == null)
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
        if (_errorMessageNoConversionFormatOrWidthHeightSelectedForThumbnails == null)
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
        if (_errorMessageWidthHeightForThumbnailsMustBeIntegerValues == null)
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
        if (_errorMessageSystemRestrictsImagesToMaxWidthHeight == null)
        {
          // Placeholders are filled with the configured limits. With MaxImageWidth 1024 and
          // MaxImageHeight 768, the fallback reads "The system settings restrict images to 1024 x
          // 768 pixels". The substitution happens once, when the text is first built.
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
        if (_errorMessageConversionFormatAndWidhtHeightSelectedForTargets == null)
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
        if (_errorMessageNoConversionFormatOrWidthHeightSelectedForTargets == null)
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
        if (_errorMessageWidthHeightForTargetsMustBeIntegerValues == null)
        {
          _errorMessageWidthHeightForTargetsMustBeIntegerValues = EPiTranslate("ErrorMessageWidthHeightForTargetsMustBeIntegerValues", "Width/height for the targets must be entered as integer values.");
        }
        return _errorMessageWidthHeightForTargetsMustBeIntegerValues;
      }
    }
    #endregion
    #endregion Properties 
    #region Event Handling (7) 

    /// <summary>
    /// Attaches Page_Load to the Load event before the base initialisation runs. Page_Load does all
    /// of this page's dynamic rendering.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);
    }

    private void InitializeComponent()
    {
      this.Load += new System.EventHandler(this.Page_Load);
    }

    #endregion Event Handling 
    #region Event Handlers (7) 

    /// <summary>
    /// Passes the key, prefixed with this page's translation path, together with the English
    /// fallback to TranslateClass. For example, "Or" is looked up as
    /// /ImageStoreEPi/Application/SelectThumbnaildImagesOptions/Or.
    /// </summary>
    private string EPiTranslate(string that, string fallback)
    {
      return TranslateClass.Translate("/ImageStoreEPi/Application/SelectThumbnaildImagesOptions/" + that, fallback);
    }

    private void Page_Load(object sender, System.EventArgs e)
    {
      // The AJAX link service is registered only when the master page implements IVEditMaster.
      // With any other master, the page still renders but without that service.
      var master = this.Page.Master as MasterPages.IVEditMaster;
      if (master != null)
        master.AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/AjaxLinkService.asmx");

      // One builder is shared by all images, and only its Id changes per image, so the size and
      // format settings made here apply to every thumbnail.
      var builder = UrlBuilder.Create();
      // Legacy URLs express the size through the small-thumbnail scope. Otherwise an explicit size
      // of 75 wide by 50 high is set.
      if (DataFactory.Instance.UseLegacyUrls)
      {
        builder.AddImageScope(ImageScopes.SmallThumbnail);
      }
      else
      {
        builder.Height = 50;
        builder.Width = 75;
      }
      builder.ConversionFormatType = ConversionFormatTypes.WebSafe;

      LiteralControl lc;
      // Each image gets a hidden span carrying its control attributes, added to the page's own
      // Controls, and a visible thumbnail div added to plhImages. Both follow the order of Images.
      foreach (DataObject dataObject in Images)
      {
        lc = new LiteralControl();
        lc.Text = "<span " + ShowImagesControl.GetControlAttributes(dataObject, false) + " style=\"display: none\"></span>";
        // Id must be set before builder.ToString() is called below, otherwise the URL would still
        // carry the previous image's id.
        builder.Id = dataObject.Id;

        Controls.Add(lc);
        plhImages.Controls.Add(new LiteralControl("<div class=\"thumb\"><img src=\"" + builder.ToString() + "\" alt=\"" + ShowImagesControl.GetFileToolTip(dataObject) + "\"></div>"));
      }
    }
    #endregion Event Handlers 
  }
}
