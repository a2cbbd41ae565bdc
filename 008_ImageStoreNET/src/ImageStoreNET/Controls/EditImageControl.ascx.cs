/*
 * Abstract base for the image editor control. It gathers everything the editor needs from the
 * request and the data layer: the image id parsed from the ImageFilePath parameter, a temporary
 * copy of that image, album name, alt text, tooltip text, size limits and URLs. Most values are
 * cached in private fields, so each DataFactory lookup runs at most once per control instance
 * while it succeeds. Several members cast Page to JScriptPage or EditBaseForm, so the control must
 * be placed on such a page or those reads throw InvalidCastException.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Web.UI;
using ImageStoreNET.Edit;

namespace ImageStoreNET.Controls
{
	public abstract class EditImageControl : BaseControl
	{
        public string ImagePath
        {
            get
            {
                return ( ( Se.AlteTec.Web.UI.JScriptPage ) Page ).GetImageSource( typeof ( ImageStoreNET.Controls.EditImageControl ), "" );
            }
        }

        public string ParameterImageID
        {
            get
            {
                return "imageId";
            }
        }

        private int _imageID = 0;

        /// <summary>
        /// Unless set earlier to a positive value, the id is parsed from the raw ImageFilePath
        /// parameter as the text between the first "_/" and the next "_E/". For example,
        /// ".../_/123_E/a.jpg" gives 123. Reading ImageFilePath in the condition also triggers the
        /// temp copy. When parsing fails the value stays 0, and it is tried again on the next read.
        /// </summary>
        public int ImageID
        {
            get
            {
                if ( _imageID <= 0 && 
                    ImageFilePath != null )
                {
                    string cutStrStart = "_/";
                    string cutStrEnd = "_E/";

                    string tmp = Request[ "ImageFilePath" ];
                    if ( tmp != null && tmp.IndexOf( cutStrStart ) >= 0 )
                    {
                        tmp = tmp.Substring( tmp.IndexOf( cutStrStart ) + cutStrStart.Length );
                        if ( tmp.IndexOf( cutStrEnd ) >= 0 )
                        {
                            tmp = tmp.Substring( 0, tmp.IndexOf( cutStrEnd ) );

                            _imageID = StringUtil.ToInt32( tmp, 0 );
                        }
                    }
                }

                return _imageID;
            }
            set
            {
                _imageID = value;
            }
        }
        private string _albumName = null;

        /// <summary>
        /// The album name comes from the image's DataObject. It becomes "" when there is no image
        /// or no data object, so the lookup is not repeated.
        /// </summary>
        protected string AlbumName
        {
            get
            {
                if ( _albumName == null )
                {
                    if ( ImageID > 0 )
                    {
                        DataObject dataObject;
                        DataFactory.Instance.GetDataObject( ImageID, out dataObject );

                        if ( dataObject != null )
                        {
                            _albumName = dataObject.TranslatedAlbumName;
                        }
                    }
                    if ( _albumName == null )
                    {
                        _albumName = "";
                    }
                }
                return _albumName;
            }
        }

        private string _imageFilePath = null;
 
        /// <summary>
        /// Copies the image named by the request to a temp location for the current user. It stays
        /// null, and is retried on the next read, while the parameter is missing.
        /// </summary>
        public string ImageFilePath
        {
            get
            {
                if ( _imageFilePath == null && Request[ "ImageFilePath" ] != null )
                {
                    _imageFilePath = ImageHandler.CopyUrlToTemp( Request[ "ImageFilePath" ], BaseForm.CurrentUser );
                }                    

                return _imageFilePath;
            }
        }

        private string _originalPath = null;
        /// <summary>
        /// Guarantees a trailing slash; for example, "/ImageDB" becomes "/ImageDB/".
        /// </summary>
        public string OriginalPath
        {
            get
            {
                if ( _originalPath == null )
                {
                    _originalPath = DataFactory.Instance.ImageStoreImageDBVirtual;
                    if ( !_originalPath.EndsWith( "/" ) )
                    {
                        _originalPath = _originalPath + "/";
                    }
                }

                return _originalPath;
            }
        }

        private	string _serviceBaseURL = null;

		protected string ServiceBaseURL
		{
			get
			{
				if ( _serviceBaseURL == null )
				{
					// A slash is appended without checking, so a configured URL that already ends
					// in "/" gets a double slash.
					_serviceBaseURL = DataFactory.Instance.WebServiceURL + "/";
				}

				return _serviceBaseURL;
			}
		}

        /// <summary>
        /// -1 marks "not loaded yet". A configured value of 0 or more is cached on first read.
        /// </summary>
        private int _maxImageWidth = -1;
        public int MaxImageWidth
        {
            get
            {
                if ( _maxImageWidth < 0 )
                {
                    _maxImageWidth = DataFactory.Instance.MaxImageWidth;
                }
                return _maxImageWidth;
            }
        }

        private int _maxImageHeight = -1;
        public int MaxImageHeight
        {
            get
            {
                if ( _maxImageHeight < 0 )
                {
                    _maxImageHeight = DataFactory.Instance.MaxImageHeight;
                }
                return _maxImageHeight;
            }
        }

        string _userName = null;
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        private string _warningMessageImageToLarge = null;

        /// <summary>
        /// Fills the size placeholders and turns the literal two-character sequence backslash-n
        /// into &lt;br&gt;. For example, "Max $MaxImageWidth$px" with a width of 800 becomes "Max
        /// 800px".
        /// </summary>
        protected string WarningMessageImageToLarge
        {
            get
            {
                if ( _warningMessageImageToLarge == null )
                {
                    _warningMessageImageToLarge = EPiTranslate( "WarningMessageImageToLarge" );

                    _warningMessageImageToLarge = _warningMessageImageToLarge.Replace( 
                        "$MaxImageWidth$", "" + MaxImageWidth );

                    _warningMessageImageToLarge = _warningMessageImageToLarge.Replace( 
                        "$MaxImageHeight$", "" + MaxImageHeight );

                    _warningMessageImageToLarge = _warningMessageImageToLarge.Replace( 
                        "\\n", "<br>" );
                }

                return _warningMessageImageToLarge;
            }
        }

        private string _altText = null;
        /// <summary>
        /// A non-empty altText request parameter takes priority over the stored alt text. Line
        /// breaks are then flattened to spaces, with "\r\n" replaced first so it becomes one space
        /// rather than two. A null result is not cached and is recomputed on the next read.
        /// </summary>
        protected string AltText
        {
            get
            {
                if ( _altText == null )
                {
                    if ( Request[ "altText" ] != null && Request[ "altText" ].Length > 0 )
                    {
                        _altText = Request[ "altText" ];
                    }
                    else if ( ImageID > 0 )
                    {
                        DataObject dataObject;
                        DataFactory.Instance.GetDataObject( ImageID, out dataObject );
                        if ( dataObject != null )
                        {
                            _altText = dataObject.AltText;
                        }
                    }

                    if ( _altText != null )
                    {
                        _altText = _altText.Replace( "\r\n", " " ).Replace( "\r", " " ).Replace( "\n", " " );
                    }
                }

                return _altText;
            }
        }

        public bool AddMode
        {
            get
            {
                // True when the AddMode bit is set in the host form's ApplicationMode.
                return ( ( ( EditBaseForm ) Page ).ApplicationMode & ApplicationModes.AddMode ) > 0;
            }
        }

        public bool ShowImageMaps
        {
            get
            {
                // Image maps are shown unless the NoneImageMapMode bit is set.
                return ( ( ( EditBaseForm ) Page ).ApplicationMode & ApplicationModes.NoneImageMapMode ) == 0;
            }
        }

        private string _blankHtml = null;

        public string BlankHtml
        {
            get
            {
                if ( _blankHtml == null )
                {
                    _blankHtml = EPiServer.Global.EPConfig.RootDir + 
                        "ImageStoreNET/Edit/blank.htm";
                }

                return _blankHtml;
            }
        }

        #region Parametrar till EPi:s bilder
        private string _ePiRoot = null;

        protected string EPiRoot
        {
            get
            {
                if ( _ePiRoot == null )
                {
                    _ePiRoot = EPiServer.Global.EPConfig.RootDir;
                }
                return _ePiRoot;
            }
        }
        #endregion

        private string _originalInformation = null;

        /// <summary>
        /// Tooltip text for the stored image. Real newlines are turned into the two characters
        /// backslash and n. It stays null when ImageID is 0 or no data object is found.
        /// </summary>
        protected string OriginalInformation
        {
            get
            {
                if ( _originalInformation == null && ImageID > 0 )
                {
                    DataObject dataObject;
                    DataFactory.Instance.GetDataObject( ImageID, out dataObject );
                    if ( dataObject != null )
                    {
                        _originalInformation = ShowImagesControl.GetFileToolTip( dataObject );
                        if ( _originalInformation != null )
                        {
                            _originalInformation = _originalInformation.Replace( "\n", "\\n" );
                        }
                    }
                }

                return _originalInformation;
            }
        }

        #region Web Form Designer generated code
		/// <summary>
		/// Wires Page_Load before base.OnInit runs.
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Translates a key under the ImageEditor section, with no fallback text.
		/// </summary>
		protected string EPiTranslate( string text )
		{
			return EPiServer.Global.EPLang.Translate( "/ImageStoreEPi/Application/ImageEditor/" + text );
		}
	}
}
