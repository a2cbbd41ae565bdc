/*
 * Supplies the text and numbers for a dialog shown when an image is larger than the configured
 * maximum dimensions. The image's width and height come from the request, while the limits and the
 * override setting come from DataFactory. ImageToLargeMessage combines all of these into one
 * translated message by replacing placeholders. Most values are loaded on first access and kept in
 * a field for the rest of the request. Texts are looked up through EPiTranslate under a shared
 * ImageEditor key prefix, and Page_Load is attached to the Load event in OnInit but does no work.
 */
using System;

using Se.AlteTec;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.MasterPages;

namespace ImageStoreNET.Edit
{
    public class DialogEditImageControlImageDimensionsToBig : EditBaseForm
    {
        #region Fields (22) 

        private bool _allowOverrideMaxSize;
        private bool _allowOverrideMaxSizeChecked;
        private int _currentWidth = -1;
        private int _currentHeight = -1;
        private int _maxWidth = -1;
        private int _maxHeight = -1;
        private string _addWithCurrentSize;
        private string _resizeThenAdd;
        private string _cancel;
        private bool _multipleImages;
        private bool _multipleImagesChecked;
        private string _imageToLargeMessage;
        private string _warningImageSrc;
        private string _imageMapsRemovalWarning;

        #endregion Fields 

        #region Properties (23) 

        /// <summary>
        /// Decides whether ImageToLargeMessage uses the "override allowed" or the "not allowed"
        /// message text.
        /// </summary>
        protected bool AllowOverrideMaxSize
        {
            get
            {
                if (!_allowOverrideMaxSizeChecked)
                {
                    _allowOverrideMaxSize = DataFactory.Instance.AllowOverrideMaxImageSize;
                }
                return _allowOverrideMaxSize;
            }
        }
        /// <summary>
        /// A negative field means the width has not been read yet. The raw "width" request value is
        /// parsed with -1 passed as the second argument. Any negative result leaves the field
        /// looking unread, so the request is parsed again on the next access.
        /// </summary>
        protected int CurrentWidth
        {
            get
            {
                if (_currentWidth < 0)
                {
                    _currentWidth = Se.AlteTec.StringUtil.ToInt32(Request["width"], -1);
                }
                return _currentWidth;
            }
        }
        /// <summary>
        /// Same scheme as CurrentWidth, reading the "height" request value instead.
        /// </summary>
        protected int CurrentHeight
        {
            get
            {
                if (_currentHeight < 0)
                {
                    _currentHeight = Se.AlteTec.StringUtil.ToInt32(Request["height"], -1);
                }
                return _currentHeight;
            }
        }

        /// <summary>
        /// Loaded from DataFactory while the field is negative. ImageToLargeMessage treats a value
        /// of zero or below as no limit.
        /// </summary>
        protected int MaxWidth
        {
            get
            {
                if (_maxWidth < 0)
                {
                    _maxWidth = DataFactory.Instance.MaxImageWidth;
                }
                return _maxWidth;
            }
        }
        /// <summary>
        /// Same scheme as MaxWidth, for the configured height limit.
        /// </summary>
        protected int MaxHeight
        {
            get
            {
                if (_maxHeight < 0)
                {
                    _maxHeight = DataFactory.Instance.MaxImageHeight;
                }
                return _maxHeight;
            }
        }
        protected string AddWithCurrentSize
        {
            get
            {
                if (_addWithCurrentSize == null)
                {
                    _addWithCurrentSize = EPiTranslate("ButtonAddWithCurrentSize");
                }
                return _addWithCurrentSize;
            }
        }
        protected string ResizeThenAdd
        {
            get
            {
                if (_resizeThenAdd == null)
                {
                    _resizeThenAdd = EPiTranslate("ButtonResizeToAllowedSizeAndAdd");
                }
                return _resizeThenAdd;
            }
        }
        protected string Cancel
        {
            get
            {
                if (_cancel == null)
                {
                    _cancel = EPiTranslate("ButtonCancel");
                }
                return _cancel;
            }
        }
        /// <summary>
        /// A separate flag records that the request was read, so a false result is remembered too.
        /// The value is lowercased before comparing, so "True" or "TRUE" count as true, while a
        /// missing parameter gives false.
        /// </summary>
        protected bool MultipleImages
        {
            get
            {
                if (!_multipleImagesChecked)
                {
                    _multipleImages = Request["multiple"] != null && Request["multiple"].ToLower().Equals("true");
                    _multipleImagesChecked = true;
                }
                return _multipleImages;
            }
        }
        /// <summary>
        /// Picks one of four translation keys based on MultipleImages and AllowOverrideMaxSize,
        /// then fills in the placeholders. For example, a 3000 x 2000 image with MaxWidth 1024 and
        /// MaxHeight 0 gets "3000", "2000", "1024" and the UnlimitedDimensionValue text for the
        /// height limit. The finished text is kept in the field, so it is built only once per
        /// request.
        /// </summary>
        protected string ImageToLargeMessage
        {
            get
            {
                if (_imageToLargeMessage == null)
                {
                    if (!MultipleImages)
                    {
                        _imageToLargeMessage = AllowOverrideMaxSize ? EPiTranslate("MessageImageToLarge") : EPiTranslate("MessageImageToLargeNotAllowed");
                    }
                    else
                    {
                        _imageToLargeMessage = AllowOverrideMaxSize ? EPiTranslate("MessageMultipleImageToLarge") : EPiTranslate("MessageMultipleImageToLargeNotAllowed");
                    }

                    _imageToLargeMessage = _imageToLargeMessage.Replace("$ImageWidth$", CurrentWidth.ToString());
                    _imageToLargeMessage = _imageToLargeMessage.Replace("$ImageHeight$", CurrentHeight.ToString());
                    // A limit of zero or below means the width is unrestricted, so the translated
                    // "unlimited" text replaces the number.
                    if (MaxWidth > 0)
                    {
                        _imageToLargeMessage = _imageToLargeMessage.Replace("$MaxImageWidth$", MaxWidth.ToString());
                    }
                    else
                    {
                        _imageToLargeMessage = _imageToLargeMessage.Replace("$MaxImageWidth$", EPiTranslate("UnlimitedDimensionValue"));
                    }

                    if (MaxHeight > 0)
                    {
                        _imageToLargeMessage = _imageToLargeMessage.Replace("$MaxImageHeight$", MaxHeight.ToString());
                    }
                    else
                    {
                        _imageToLargeMessage = _imageToLargeMessage.Replace("$MaxImageHeight$", EPiTranslate("UnlimitedDimensionValue"));
                    }
                    // The pattern is a backslash followed by n as two characters, not a newline
                    // character. Each such pair in the translated text becomes an HTML line break.
                    _imageToLargeMessage = _imageToLargeMessage.Replace("\\n", "<br>");
                }
                return _imageToLargeMessage;
            }
        }
        protected string WarningImageSrc
        {
            get
            {
                if (_warningImageSrc == null)
                {
                    _warningImageSrc = ImageVaultVirtualPath + "Images/dialogExclamation.gif";
                }
                return _warningImageSrc;
            }
        }
        /// <summary>
        /// This value is not cached. Unlike MultipleImages, the comparison is case-sensitive, so
        /// only the exact lowercase "true" counts.
        /// </summary>
        protected bool HaveImageMaps
        {
            get
            {
                return Request["haveImageMaps"] != null && Request["haveImageMaps"].Equals("true");
            }
        }
        protected string ImageMapsRemovalWarning
        {
            get
            {
                if (_imageMapsRemovalWarning == null)
                {
                    _imageMapsRemovalWarning = EPiTranslate("MessageImageMapsWillBeRemovedIfResizing");
                }
                return _imageMapsRemovalWarning;
            }
        }
        #endregion Properties 

        #region Event Handling (7) 

        /// <summary>
        /// Attaches Page_Load to the Load event before the base initialisation runs. This is the
        /// only place this class connects Page_Load.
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
        /// Prefixes the key with the image editor's translation path, so "ButtonCancel" is looked
        /// up as /ImageStoreEPi/Application/ImageEditor/ButtonCancel.
        /// </summary>
        protected string EPiTranslate(string text)
        {
            return TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/" + text);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
        }
        #endregion Event Handlers 

    }
}
