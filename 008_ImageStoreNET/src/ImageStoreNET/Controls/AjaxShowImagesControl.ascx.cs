/*
 * Code-behind for an image list control. Its list style and page size are read lazily from request
 * cookies whose names start with Identifier, and fall back to defaults when there is no context or
 * cookie. Labels and error messages are translated on first read, then cached for the life of the
 * instance. On load, a visible control asks a compatible master page to include the Ajax image
 * service and to run this control's client-side list initializer.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Se.AlteTec;
using ImageStoreNET.MasterPages;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Controls
{
    /// <summary>
    /// A control that shows a list of images in one of several possible modes (depending on list style).
    /// </summary>
    public class AjaxShowImagesControl : BaseControl
    {
        private bool _showListStyleTabs = true;
        private bool _showToolBar = true;

        private bool _isPreSelectTarget = false;
        /// <summary>
        /// Cookie name prefix. Because ListStyle and HitsPerPage cache their first read, this must
        /// be set before either is read.
        /// </summary>
        private string _identifier = "ImageList";
        public bool ShowListStyleTabs
        {
            get { return this._showListStyleTabs; }
            set { this._showListStyleTabs = value; }
        }
        public bool ShowToolBar
        {
            get { return this._showToolBar; }
            set { this._showToolBar = value; }
        }
        public bool IsPreSelectTarget { get { return _isPreSelectTarget; } set { _isPreSelectTarget = value; } }
        /// <summary>
        /// By setting this value one control can get cookies from another
        /// </summary>
        public string Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                _identifier = value;
            }
        }
        private ViewModes? _listStyle;
        /// <summary>
        /// The view mode that the image list uses
        /// </summary>
        public ViewModes ListStyle
        {
            get
            {
                // Resolved once per instance; there is no setter, so later cookie changes within
                // the same request are not seen.
                if (_listStyle == null)
                {
                    if (HttpContext.Current != null)
                    {
                        // With the default identifier the cookie is named "ImageListListStyle".
                        HttpCookie listStyle = HttpContext.Current.Request.Cookies[this.Identifier + "ListStyle"];
                        if (listStyle != null)
                        {
                            _listStyle = (ViewModes)StringUtil.ToInt(listStyle.Value);
                        }
                    }
                    // A missing cookie, no HTTP context, or a stored Invalid value all fall back
                    // to Thumbnails.
                    if (_listStyle == null || _listStyle == ViewModes.Invalid)
                    {
                        _listStyle = ViewModes.Thumbnails;
                    }
                }
                return (ViewModes)_listStyle;
            }
        }
        private int? _hitsPerPage = null;
        /// <summary>
        /// The number of images per page in modes that use paging
        /// </summary>
        public int HitsPerPage
        {
            get
            {
                if (_hitsPerPage == null)
                {
                    if (HttpContext.Current != null)
                    {
                        // With the default identifier the cookie is named "ImageListHitsPerPage".
                        HttpCookie hitsPerPage = HttpContext.Current.Request.Cookies[this.Identifier + "HitsPerPage"];
                        if (hitsPerPage != null)
                        {
                            _hitsPerPage = StringUtil.ToInt(hitsPerPage.Value);
                        }
                    }
                    // The first configured page-size option is used only when the cookie yielded
                    // no value.
                    if (_hitsPerPage == null)
                    {
                        _hitsPerPage = ConstantStore.PageListStepOptions[0];
                    }
                }
                return (int)_hitsPerPage;
            }
        }
        private bool _makeImagesDraggable = true;
        /// <summary>
        /// Whether or not the images should be draggable
        /// </summary>
        public bool MakeImagesDraggable
        {
            get
            {
                // The global setting overrides the property: while drag and drop is disabled, the
                // stored value is kept but ignored.
                if (DataFactory.Instance.DisableDragAndDrop)
                {
                    return false;
                }
                return _makeImagesDraggable;
            }
            set { _makeImagesDraggable = value; }
        }
        private int _preSelectedAlbumID = 0;
        public int PreSelectedAlbumID
        {
            get { return _preSelectedAlbumID; }
            set
            {
                _preSelectedAlbumID = value;
            }
        }
        /// <summary>
        /// Used to store the question in the events delete function (use when a user press the delete button with no image selected)
        /// </summary>
        protected static string ConfirmDeleteSelectedFilesQuestion { get { return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ConfirmDeleteSelectedFilesQuestion"); } }
        private bool _setListHeightOnLoad = true;
        /// <summary>
        /// Sets the height of the list somewhat sloppy, can cause the page to scroll a little after pageload if set to true
        /// </summary>
        public bool SetListHeightOnLoad
        {
            get { return _setListHeightOnLoad; }
            set { _setListHeightOnLoad = value; }
        }

        private int _cssStyleHeight = 0;
        /// <summary>
        /// a trick to be able to set the minimum height of the list
        /// </summary>
        public int CssStyleHeight
        {
            get { return _cssStyleHeight; }
            set { _cssStyleHeight = value; }
        }

        private string _titleColumnName = null;
        protected string TitleColumnName
        {
            get
            {
                if (_titleColumnName == null)
                {
                    // Uses the translated name of the first metadata entry marked DefaultShow. If
                    // none is marked, it uses the translated filename label, or "Name" as the
                    // fallback.
                    MetaDataList metaDataList = DataFactory.Instance.MetaData;
                    for (int i = 0; i < metaDataList.Count; i++)
                    {
                        if (metaDataList[i].DefaultShow)
                        {
                            _titleColumnName = metaDataList[i].TranslatedName;
                            break;
                        }
                    }
                    if (_titleColumnName == null)
                    {
                        _titleColumnName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/TitleColumnFilename", "Name");
                    }
                }
                return _titleColumnName;
            }
        }
        private string _errorMessageSystemRestrictsImagesToMaxWidthHeight = null;
        protected string ErrorMessageSystemRestrictsImagesToMaxWidthHeight
        {
            get
            {
                if (_errorMessageSystemRestrictsImagesToMaxWidthHeight == null)
                {
                    // The placeholders are filled with the configured maximum image size, so
                    // limits of 800 and 600 yield "... restrict images to 800 x 600 pixels". The
                    // result is cached, so later changes to those limits do not reach this
                    // instance.
                    _errorMessageSystemRestrictsImagesToMaxWidthHeight = LinkPropertiesTranslate("ErrorMessageSystemRestrictsImagesToMaxWidthHeight", "The system settings restrict images to $MAXIMAGEWIDTH$ x $MAXIMAGEHEIGHT$ pixels");
                    _errorMessageSystemRestrictsImagesToMaxWidthHeight = _errorMessageSystemRestrictsImagesToMaxWidthHeight.Replace("$MAXIMAGEWIDTH$", DataFactory.Instance.MaxImageWidth.ToString()).Replace("$MAXIMAGEHEIGHT$", DataFactory.Instance.MaxImageHeight.ToString());
                }
                return _errorMessageSystemRestrictsImagesToMaxWidthHeight;
            }
        }
        private string _errorMessageConversionFormatAndWidhtHeightSelectedForImages = null;
        protected string ErrorMessageConversionFormatAndWidhtHeightSelectedForImages
        {
            get
            {
                if (_errorMessageConversionFormatAndWidhtHeightSelectedForImages == null)
                {
                    _errorMessageConversionFormatAndWidhtHeightSelectedForImages = LinkPropertiesTranslate("ErrorMessageConversionFormatAndWidhtHeightSelectedForImages", "You can not select both a conversion format and with/height for the thumbnails.");
                }
                return _errorMessageConversionFormatAndWidhtHeightSelectedForImages;
            }
        }
        private string _errorMessageNoConversionFormatOrWidthHeightSelectedForImages = null;
        protected string ErrorMessageNoConversionFormatOrWidthHeightSelectedForImages
        {
            get
            {
                if (_errorMessageNoConversionFormatOrWidthHeightSelectedForImages == null)
                {
                    _errorMessageNoConversionFormatOrWidthHeightSelectedForImages = LinkPropertiesTranslate("ErrorMessageNoConversionFormatOrWidthHeightSelectedForImages", "Select a conversion format or with/height for the images.");
                }
                return _errorMessageNoConversionFormatOrWidthHeightSelectedForImages;
            }
        }
        private string _errorMessageWidthHeightForImagesMustBeIntegerValues = null;
        protected string ErrorMessageWidthHeightForImagesMustBeIntegerValues
        {
            get
            {
                if (_errorMessageWidthHeightForImagesMustBeIntegerValues == null)
                {
                    _errorMessageWidthHeightForImagesMustBeIntegerValues = LinkPropertiesTranslate("ErrorMessageWidthHeightForImagesMustBeIntegerValues", "Width/height for the images must be entered as integer values.");
                }
                return _errorMessageWidthHeightForImagesMustBeIntegerValues;
            }
        }

        protected string EPiTranslate(string that)
        {
            return TranslateClass.Translate(that);
        }
        private string LinkPropertiesTranslate(string that, string fallback)
        {
            // Keys are looked up under the SelectLinkProperties section, and the English fallback
            // is used when no translation is found.
            return TranslateClass.Translate("/ImageStoreEPi/Application/SelectLinkProperties/" + that, fallback);
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            FileListSortTypes fileListSortTypes;
            foreach (FileListSortTypes type in Enum.GetValues(typeof(FileListSortTypes)))
            {
                fileListSortTypes = type;
            }

            // Nothing is registered when the control is hidden or the master page does not
            // implement IVMasterBase.
            if (Visible)
            {
                IVMasterBase ivMaster = Page.Master as IVMasterBase;
                if (ivMaster != null)
                {
                    ivMaster.AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/AjaxImageService.asmx");
                    // The client call is prefixed with ClientID, so it names a function specific
                    // to this control instance.
                    ivMaster.OnLoadClientScriptCalls.Add(this.ClientID + "InitializeImageList();");
                }
            }
        }
    }
}
