/*
 * Base page for the ImageStoreNet screens: on each load it checks the license and the logged-on
 * user, resolves the request's mode and image selection, and helps build links to other pages.
 * ApplicationMode is read from the request, then from view state, then a default. OnLoad writes it
 * back to view state so postbacks keep it. ActiveOrderId, applied from the query in OnInit,
 * switches the Shopping flag in that mode on or off. Most other properties load lazily from
 * DataFactory or the request and are cached for the page's lifetime.
 * AppendNeccessaryParametersToUrl copies mode, scope, selection and thumbnail parameters from the
 * current request into outgoing links, so frames and menus share one state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Services;
using Se.AlteTec;
using System.Web.Services.Protocols;
using log4net;
using ImageStoreNET.WS.Ajax;
using ImageStoreNET.Classes;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes.ImageVaultNETServices;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.License;

namespace ImageStoreNET
{
	public partial class BaseForm : Se.AlteTec.Web.UI.JScriptPage
	{
        #region Constants
        /// <summary>
        /// Folder of the application under the web application root. The other virtual paths are
        /// built by prefixing it, e.g. SHOPPING_BASEPATH is "ImageStoreNet/Data/Orders/".
        /// </summary>
        public const string BASEPATH = "ImageStoreNet/";
        /// HTML the user is redirected to when not logged in.
        public const string NOT_LOGGED_IN_URL = BASEPATH + "notloggedin.html";
        /// The base directory for shopping carts.
        public const string SHOPPING_BASEPATH = BASEPATH + @"Data/Orders/";
        ///<summary>HTTP parameter containing the mode of the request.</summary>
        public const string PARAMETER_MODE = "mode";
        ///<summary>HTTP parameter containing the id of the activer order/shopping cart.</summary>
        public const string PARAMETER_ACTIVE_ORDER_ID = "activeOrderID";
        ///<summary>HTTP parameter containing the id of the order.</summary>
        public const string PARAMETER_ORDER_ID = "orderID";
        ///<summary>HTTP parameter containing the application mode.</summary>
        public const string PARAMETER_APPLICATIONMODE = "ApplicationMode";
        ///<summary>HTTP parameter containing the crop ratio used by the image editor.</summary>
        public const string PARAMETER_CROPRATIO = "IVEditorCropRatio";
        ///<summary>HTTP parameter containing the webfile path of the current file to work with.</summary>
        public const string PARAMETER_TEMPIMAGE = "tempImage";
        ///<summary>HTTP parameter containing the id of the current image.</summary>
        public const string PARAMETER_IMAGEID = "imageId";
        ///<summary>HTTP parameter containing the id of the conversion format of the current image.</summary>
        public const string PARAMETER_CONVERSIONFORMATID = "conversionFormatId";
        ///<summary>HTTP parameter containing the id of the current album.</summary>
        public const string PARAMETER_ALBUMID = "albumId";
        ///<summary>HTTP parameter containing the id of the current category.</summary>
        public const string PARAMETER_CATEGORYID = "categoryId";
        ///<summary>HTTP parameter reference.</summary>
        public const string PARAMETER_COMMAND = "command";
        ///<summary>HTTP parameter command option (prepare for editing).</summary>
        public const string COMMAND_EDIT = "edit";
        ///<summary>HTTP parameter command option (prepare for editing).</summary>
        public const string COMMAND_NEW = "new";
        ///<summary>HTTP parameter command option delete images).</summary>
        public const string COMMAND_DELETE = "delete";
        ///<summary>HTTP parameter containing the id of the parrent album.</summary>
        public const string PARAMETER_PARENTALBUMID = "parentAlbumId";
        ///<summary>HTTP parameter containing the id of the error message.</summary>
        public const string PARAMETER_ERRORMESSAGEID = "errorMessageId";
        ///<summary>HTTP parameter containing the id of the the object.</summary>
        public const string PARAMETER_ID = "ID";
        ///<summary>HTTP parameter containing the altText of the the object.</summary>
        public const string PARAMETER_ALTTEXT = "altText";
        /// HTTP parameter indicating if the language is selected from the start page.
        public const string PARAMETER_LANG = "IVLang";

        //EPiServer Thumbnailed pametes
        //<summary>HTTP parameter containing format (gif,jpg or png) of the image.</summary>
        public const string PARAMETER_THUMBNAILED_THUMBNAILFORMAT = "ThumbnailFormat";
        ///<summary>HTTP parameter containing width of the image.</summary>
        public const string PARAMETER_THUMBNAILED_THUMBNAILWIDTH = "ThumbnailWidth";
        ///<summary>HTTP parameter containing height of the image.</summary>
        public const string PARAMETER_THUMBNAILED_THUMBNAILHEIGHT = "ThumbnailHeight";
        ///<summary>HTTP parameter containing format (gif,jpg or png) of the image.</summary>
        public const string PARAMETER_THUMBNAILED_TARGETFORMAT = "TargetFormat";
        ///<summary>HTTP parameter containing width of the image.</summary>
        public const string PARAMETER_THUMBNAILED_TARGETWIDTH = "TargetWidth";
        ///<summary>HTTP parameter containing height of the image.</summary>
        public const string PARAMETER_THUMBNAILED_TARGETHEIGHT = "TargetHeight";
        ///<summary>HTTP parameter containing the target/link target of the link-element. Defaults to "_self"</summary>
        public const string PARAMETER_THUMBNAILED_TARGETLINKTARGET = "TargetLinkTarget";
        /// <summary>HTTP parameter containing if the link icon shall be displayed in frontend</summary>
        public const string PARAMETER_LINKS_SHOWLINKICON = "ShowLinkIcon";

		// Advanced Search
		///<summary>HTTP parameter containing the categories search condition (AND|OR).</summary>
		public const string PARAMETER_CATEGORYSEARCHCONDITION = "CategorySearchCondition";
		///<summary>HTTP parameter containing the selected categories.</summary>
		public const string PARAMETER_SELECTEDCATEGORIES = "SelectedCategories";
        ///<summary>HTTP parameter containing the search value prefix (for metadata).</summary>
        public const string PARAMETER_METADATAVALUEKEY = "vMetaData_";
        ///<summary>HTTP parameter containing the search value prefix (for metadata. before).</summary>
        public const string PARAMETER_METADATADATE_MIN_VALUEKEY = "vMetaData_DateBefore_";
        ///<summary>HTTP parameter containing the search value prefix (for metadata. after).</summary>
        public const string PARAMETER_METADATADATE_MAX_VALUEKEY = "vMetaData_DateAfter_";
        ///<summary>HTTP parameter containing the search condition prefix (for metadata).</summary>
        public const string PARAMETER_METADATACONDITIONKEY = "cMetaData_";
        ///<summary>HTTP parameter containing the boolean value of if the advanced search should be used or not.</summary>
        public const string PARAMETER_ADVANCEDSEARCH = "AdvancedSearch";
        ///<summary>HTTP parameter containing the current page number of the search results.</summary>
        public const string PARAMETER_CURRENTPAGE = "CurrentPage";
        ///<summary>HTTP parameter containing the current search string used.</summary>
        public const string PARAMETER_SEARCHSTRING = "SearchString";


        ///<summary>HTTP parameter indicating how many days left before an album should be archived.</summary>
        public const string PARAMETER_NOTIFYDAYSBEFOREARCHIVE = "NotifyDaysBeforeArchive";

        ///<summary>HTTP parameter containing the IPTC key value</summary>
        public const string PARAMETER_IPTCKEYVALUE = "IptcKeyValue";
        ///<summary>HTTP parameter containing the IPTC options</summary>
        public const string PARAMETER_IPTCOPTIONS = "IptcOptions";
        ///<summary>HTTP parameter containing the IPTC match option. All (AND) or Any (OR)</summary>
        public const string PARAMETER_IPTCMATCHOPTION = "IptcMatchOption";

        ///<summary>HTTP parameter containing the user name of the user that the service should act as </summary>
        public const string PARAMETER_ADDEDBY = "addedBy";
        ///<summary>HTTP parameter containing an option. If the search should include subordinates or if it should be a exact match </summary>
        public const string PARAMETER_ADDEDBYOPTION = "addedByOption";

        #endregion

        #region members
        /// <summary>
        /// -1 means the active order has not been loaded yet; ActiveOrderId queries DataFactory
        /// only while the field holds that value.
        /// </summary>
        private int _activeOrderId = -1;

        ///<summary>
        /// The current ImageStoreNET User
        ///</summary>
        CMS.Data.User _currentUser;
        /// <summary>
        /// Looked up once from the security provider and cached for the rest of the request; stays
        /// null in the designer.
        /// </summary>
        public CMS.Data.User CurrentUser
        {
            get
            {
                if (_currentUser == null && !DesignMode)
                {
                    _currentUser = DataFactory.Instance.ISecurity.CurrentUser();
                }
                return _currentUser;
            }
        }

        /// <summary>
        /// Application root plus BASEPATH, e.g. an application path of "/site" gives
        /// "/site/ImageStoreNet/"; empty in the designer.
        /// </summary>
        public string ImageVaultVirtualPath
        {
            get
            {
                if (!DesignMode)
                {
                    return ApplicationBasePath + BASEPATH;
                }
                return "";
            }
        }

        private string _helpBaseUrl;
        /// <summary>
        /// Read from the translation resources with a null default and given a trailing slash so
        /// page names can be appended. If no translation exists it stays null and is looked up
        /// again on each access.
        /// </summary>
        public string HelpBaseUrl
        {
            get
            {
                if (_helpBaseUrl == null)
                {
                    _helpBaseUrl = TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath", (string)null);
                    if (_helpBaseUrl != null && !_helpBaseUrl.EndsWith("/"))
                    {
                        _helpBaseUrl += "/";
                    }
                }
                return _helpBaseUrl;
            }
        }

        /// <summary>
        /// Prefix that TranslateBase and Translate(path) put in front of translation keys, joined
        /// with "/"; null means no prefix.
        /// </summary>
        protected string BaseLanguagePath
        {
            get { return _baseLanguagePath; }
            set { _baseLanguagePath = value; }
        }

        private string _applicationBasePath;
        /// <summary>
        /// Request.ApplicationPath with a trailing slash added, so "/" stays "/" and "/site"
        /// becomes "/site/"; cached after the first access.
        /// </summary>
        public string ApplicationBasePath
        {
            get
            {
                if (_applicationBasePath == null)
                {
                    _applicationBasePath = Request.ApplicationPath;
                    if (_applicationBasePath != null && !_applicationBasePath.EndsWith("/"))
                    {
                        _applicationBasePath += "/";
                    }
                }
                return _applicationBasePath;
            }
        }

        /// <summary>
        /// Virtual folder for order data, e.g. "/ImageStoreNet/Data/Orders/" under a root
        /// application; empty in the designer.
        /// </summary>
        public string ShoppingBasePath
        {
            get
            {
                if (!DesignMode)
                {
                    return ApplicationBasePath + SHOPPING_BASEPATH;
                }
                return "";
            }
        }

        public int ActiveOrderId
        {
            get
            {
                // Design mode gets 0 without touching DataFactory.
                if (DesignMode)
                {
                    return 0;
                }
                else
                {
                    // Loaded once through the out parameter; if the store reports -1, later reads
                    // query again.
                    if (_activeOrderId == -1)
                    {
                        DataFactory.Instance.GetActiveOrderId(CurrentUser, out _activeOrderId);
                    }
                    return _activeOrderId;
                }
            }
            // Persists the order under the current user's name first, then keeps the Shopping flag
            // in ApplicationMode in step. A positive id such as 42 sets the flag; 0 or a negative
            // id clears it. Going through the ApplicationMode setter also writes the mode to view
            // state.
            set
            {
                DataFactory.Instance.SetActiveOrderId(CurrentUser.Name, value);
                _activeOrderId = value;
                if (value > 0)
                {
                    ApplicationMode |= ApplicationModes.Shopping;
                }
                else
                {
                    ApplicationMode &= ~ApplicationModes.Shopping;
                }
            }
        }

        public bool IsShoppingAlbumRight
        {
            get
            {
                try
                {
                    // A positive effective rights value means the user holds the shopping album
                    // right.
                    return (DataFactory.Instance.GetEffectiveRights(RightsType.ShoppingAlbumRight, DataFactory.Instance.ISecurity.CurrentUser()).Value > 0);
                }
                catch (Exception e1)
                { }
                // Any exception from the rights lookup is swallowed and reported as no right.
                return false;
            }
        }

        private ApplicationModes _applicationMode;
        public ApplicationModes ApplicationMode
        {
            get
            {
                if (!DesignMode)
                {
                    // Resolved only while the cached value is None. A request parameter wins;
                    // next, an empty view state gives the default administration mode; otherwise
                    // the view state value is used.
                    if (_applicationMode == ApplicationModes.None)
                    {
                        if (Request[PARAMETER_APPLICATIONMODE] != null)
                        {
                            // The request value must be an integer string, since int.Parse throws
                            // otherwise. Assigning through the setter also stores it in view
                            // state.
                            ApplicationMode = (ApplicationModes)int.Parse(Request[PARAMETER_APPLICATIONMODE]);
                        }
                        else if (ViewState[PARAMETER_APPLICATIONMODE] == null)
                        {
                            ApplicationMode = ApplicationModes.DefaultAdministrationMode;
                        }
                        else
                        {
                            // Assigned to the field directly, because the value already came from
                            // view state.
                            _applicationMode = (ApplicationModes)(int)ViewState[PARAMETER_APPLICATIONMODE];
                        }
                    }
                }
                return _applicationMode;
            }
            set
            {
                // Every assignment is mirrored into view state as an int. That is how the mode
                // survives postbacks that lack the request parameter.
                _applicationMode = value;
                ViewState[PARAMETER_APPLICATIONMODE] = (int)_applicationMode;
            }
        }

        /// <summary>
        /// Nullable so that a parsed value of 0 is cached as well; null means the request has not
        /// been read yet.
        /// </summary>
        ApplicationModes2? _applicationMode2;
        /// <summary>
        /// 16 bit integer flags defining admin restrictions. See ApplicationModes2.
        /// 
        /// Source:
        /// Request["ApplicationMode2"]
        /// </summary>
        public ApplicationModes2 ApplicationMode2
        {
            get
            {
                if (!_applicationMode2.HasValue)
                {
					// Parsed from the ApplicationMode2 request value, with 0 passed as the
					// fallback.
					_applicationMode2 = (ApplicationModes2) StringUtil.ToInt(Request["ApplicationMode2"], 0);
                }
                return _applicationMode2.Value;
            }
        }

        private ImageScopes _imageScope;
        public ImageScopes ImageScope
        {
            get
            {
                // Parsed from the imageScope request value while the cache is None, so a request
                // that parses to None is parsed again on every access.
                if (_imageScope == ImageScopes.None)
                {
                    _imageScope = UrlBuilder.ParseImageScopes(Request["imageScope"]);
                }
                return _imageScope;
            }
        }
        
        public bool IsApplicationInAddMode
        {
            get
            {
                // Each mode check tests a single bit of ApplicationMode, so several can be true at
                // once. A mode carrying both the Add and Shopping bits answers true here and in
                // IsApplicationInShoppingMode.
                return (ApplicationMode & ApplicationModes.Add) > 0;
            }
        }

        public bool IsApplicationInShoppingMode
        {
            get
            {
                return (ApplicationMode & ApplicationModes.Shopping) > 0;
            }
        }

        public bool IsApplicationInEditMode
        {
            get
            {
                return (ApplicationMode & ApplicationModes.Edit) > 0;
            }
        }

        public bool IsApplicationInSelectMode
        {
            get
            {
                return (ApplicationMode & ApplicationModes.Select) > 0;
            }
        }

        public bool IsApplicationInApplicationMode
        {
            get
            {
                return (ApplicationMode & ApplicationModes.ApplicationMode) > 0;
            }
        }

        private AlbumList _selectedFilesAlbums;
        private AlbumList SelectedFilesAlbums
        {
            get
            {
                // Built once from SelectedFiles. It holds the distinct albums in order of first
                // appearance, matched by album id; files without an album are skipped.
                if (_selectedFilesAlbums == null)
                {
                    _selectedFilesAlbums = new AlbumList();
                    if (SelectedFiles.Count > 0)
                    {
                        foreach (DataObject dataObject in SelectedFiles)
                        {
                            if (dataObject.Album != null && !_selectedFilesAlbums.Contains(dataObject.Album.Id, true))
                            {
                                _selectedFilesAlbums.Add(dataObject.Album);
                            }
                        }
                    }
                }
                return _selectedFilesAlbums;
            }
        }

        private DataObjectList _selectedFiles;
        protected virtual DataObjectList SelectedFiles
        {
            get
            {
                // Built once, and only from the imageId values of the query string; form values
                // are not read.
                if (_selectedFiles == null)
                {
                    _selectedFiles = new DataObjectList();
                    List<int> dataObjectIds = new List<int>();
                    string[] selectedFilesString = Request.QueryString.GetValues(PARAMETER_IMAGEID);
                    if (selectedFilesString != null)
                    {
                        int dataObjectId;
                        foreach (string dataObjectIdString in selectedFilesString)
                        {
                            dataObjectId = StringUtil.ToInt(dataObjectIdString);
                            // Only positive ids are kept, e.g. imageId=12&imageId=0&imageId=-4
                            // yields [12].
                            if (dataObjectId > 0)
                            {
                                dataObjectIds.Add(dataObjectId);
                            }
                        }

                        if (dataObjectIds.Count > 0)
                        {
                            // Fetched in one call through AjaxImageService, and only when at least
                            // one id survived.
                            _selectedFiles = AjaxImageService.GetDataObjects(dataObjectIds.ToArray());
                        }
                    }
                    // A null result from the service is replaced by an empty list, so callers can
                    // use Count and the indexer without null checks.
                    if (_selectedFiles == null)
                    {
                        _selectedFiles = new DataObjectList();
                    }
                }
                return _selectedFiles;
            }
        }

        private ImageService _imageService;
        protected ImageService ImageService
        {
            get
            {
                // Created once through DataFactory and null in the designer. OnLoad uses it for
                // temp cleanup when the web service runs on a dedicated server.
                if (_imageService == null && !DesignMode)
                {
                    _imageService = DataFactory.GetImageService();
                }
                return _imageService;
            }
        }

        private bool _currentUserIsAdmin;
        private bool currentUserIsAdminChecked;
        protected bool CurrentUserIsAdmin
        {
            get
            {
                // The separate checked flag lets a false result be cached too, so the role lookup
                // against the admin groups runs at most once per page.
                if (!currentUserIsAdminChecked)
                {
                    currentUserIsAdminChecked = true;
                    _currentUserIsAdmin = DataFactory.Instance.ISecurity.IsCurrentUserInRole(DataFactory.Instance.AdminGroups);
                }
                return _currentUserIsAdmin;
            }
        }

        private bool _currentUserIsEditor;
        private bool currentUserIsEditorChecked;
        protected bool CurrentUserIsEditor
        {
            get
            {
                // Same caching as CurrentUserIsAdmin, checked against the editor groups.
                if (!currentUserIsEditorChecked)
                {
                    currentUserIsEditorChecked = true;
                    _currentUserIsEditor = DataFactory.Instance.ISecurity.IsCurrentUserInRole(DataFactory.Instance.EditorGroups);
                }
                return _currentUserIsEditor;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// protected virtual bool AddShoppingScript
        /// </summary>
        protected virtual bool AddShoppingScript
        {
            // Subclasses override this to return false, which keeps OnLoad from registering the
            // shopping cart script.
            get { return true; }
        }

        private string _helpIcon;
        /// <summary>
        /// Get; Set;
        /// </summary>
        protected internal string HelpIcon
        {
            get
            {
                if (_helpIcon == null)
                {
                    // Built from ImageVaultVirtualPath on first access, e.g.
                    // "/ImageStoreNet/Images/EditToolbar/help.gif" under a root application.
                    _helpIcon = ImageVaultVirtualPath + "Images/EditToolbar/help.gif";
                }
                return _helpIcon;
            }

        }

        protected string CurrentVersion
        {
            get
            {
                if (_currentVersion == null)
                {
                    // Read from DataFactory once and cached in _currentVersion.
                    _currentVersion = DataFactory.Instance.ImageVaultVersion;
                }
                return _currentVersion;
            }
        }

        /// <summary>
        /// Get; Set;
        /// </summary>
        public virtual string PageName
        {
            get
            {
                // The product label followed by the version from CurrentVersion; subclasses may
                // override it.
                return "ImageVault " + CurrentVersion;
            }

        }
        #endregion
		#region Page_Load
        /// <summary>
        /// Session key set after a successful license validation, so the check runs once per
        /// session rather than on every load.
        /// </summary>
        public const string SESSION_VALID_LICENSE = "hasValidLicense";
        string _currentVersion;
        /// <summary>
        /// virtual void OnLoad(EventArgs)
        /// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
            #region Check License
            if (Session[SESSION_VALID_LICENSE] == null) {
                try{
                IVLicenseRuntime.ValidateLicense(null);
                }
                catch(Exception error){
                    // On failure the error message becomes the whole response and Response.End
                    // stops the request, so neither the user check nor base.OnLoad runs.
                    Response.Clear();
                    Response.Write(error.Message);
                    Response.End();
                    return;
                }
                Session[SESSION_VALID_LICENSE] = "true";
            }
            #endregion

			// Authenticated users are logged on again whenever the user stored for this session id
			// is missing or differs from the identity name, e.g. in a new session or after a user
			// switch.
			if( Context.User.Identity.IsAuthenticated ){
                string loggedInUser = DataFactory.Instance.GetLoggedOnUserId(Session.SessionID);
                if (String.IsNullOrEmpty(loggedInUser) || Context.User.Identity.Name != loggedInUser)
                {
                    if (DataFactory.Instance.Logon(CurrentUser, Session.SessionID))
                    {

                        // A successful logon clears temporary files. When the web service runs on
                        // a dedicated server this goes through it by session id; otherwise it goes
                        // through DataFactory by user.
                        if (DataFactory.WebServiceIsOnDedicatedServer)
                        {
                            this.ImageService.CleanUp(this.Session.SessionID);
                        }
                        else
                        {
                            DataFactory.Instance.CleanUpTemp(CurrentUser);
                        }
                    }
                    else
                    {
                        // A failed logon sends the user to the login page with the current URL as
                        // ReturnUrl, and the request ends there.
                        Response.Clear();
                        Response.Redirect(DataFactory.Instance.EPsRootDir + "util/login.aspx?ReturnUrl=" + Request.Url);
                        Response.End();
                    }
                }

                // Resolving the mode and assigning it back writes it to view state, so postbacks
                // without the ApplicationMode parameter keep it.
                ApplicationMode = ApplicationMode;

                if (AddShoppingScript)
                {
                    // The script walks up the parent frames until one defines showShoppingCart or
                    // the top window is reached, then tells that frame whether shopping mode is
                    // on. Any script error is caught inside the script.
                    string script = "<script type=\"text/javascript\" language=\"JavaScript\">";
                    script += @"
try{
	var p = parent;
	while( p ){
		if( p.showShoppingCart ){
			p.showShoppingCart( " + (IsApplicationInShoppingMode ? "true" : "false") + @" );
			break;
		}
		if( p == top ){
			break;
		}
		p = p.parent;
	}
}catch(e){}
</script>";
                    // RegisterClientScriptBlock ignores a second registration with the same type
                    // and key, so the block appears at most once per page.
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ShoppingScript", script);
                }
			}else{
                // Unauthenticated requests go to the login page, with the URL-encoded current URL
                // as ReturnUrl.
                Response.Clear();
                Response.Redirect(DataFactory.Instance.EPsRootDir + "util/login.aspx?ReturnUrl=" + Server.UrlEncode(Request.Url.ToString()));
                Response.End();
           }
			// Reached only when no redirect or license failure has ended the request.
			base.OnLoad (e);
		}
		#endregion
		#region Language Methods
        private string _baseLanguagePath;

        protected string TranslateBase(string path, string defaultValue, string language)
        {
            // Prefixes the key with BaseLanguagePath and "/" when a base path is set; e.g. base
            // "/admin" with path "title" looks up "/admin/title".
            return TranslateClass.Translate((BaseLanguagePath != null ? BaseLanguagePath + "/" : "") + path, defaultValue);
        }

        public virtual string Translate(string path)
        {
            // Looks up the key as given, without a prefix. The default is the prefixed key, so a
            // missing translation displays something like "/admin/title".
            return TranslateClass.Translate(path, (BaseLanguagePath != null ? BaseLanguagePath + "/" : "") + path);
        }
        public virtual string Translate(string path, string defaultValue)
        {
            // Looks up the key without a prefix, using the caller's default.
            return TranslateClass.Translate(path, defaultValue);
        }

        public virtual string Translate(string path, string defaultValue, string language)
        {
            // Routes through TranslateBase, so this overload is the one that applies
            // BaseLanguagePath to the key.
            return TranslateBase(path, defaultValue, language);
        }

		#endregion
        #region On Init
        /// <summary>
        /// protected override void OnInit(EventArgs)
        /// {
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (!DesignMode)
            {
                //activeOrderID
                if (Request[PARAMETER_ACTIVE_ORDER_ID] != null) {
                    try{
                        // The setter persists the order and updates the Shopping flag. A value
                        // that int.Parse rejects is ignored, and the stored order stays.
                        ActiveOrderId = int.Parse(Request[PARAMETER_ACTIVE_ORDER_ID]);
                    }
                    catch {
                        
                    }
                }
            }
            base.OnInit(e);
        }
        #endregion
        #region Request paramites
        /// <summary>
        /// public string AppendNeccessaryParametersToUrl(string url)
        /// </summary>
        public string AppendNeccessaryParametersToUrl(string url)
        {
            Se.AlteTec.UriUtil uriUtil = new Se.AlteTec.UriUtil(url);
            // Applies the shared parameter rules to the target URL before the imageId handling
            // below.
            AppendNeccessaryParametersToUrl(uriUtil);

            if (Request[BaseForm.PARAMETER_IMAGEID] != null)
            {
                if (url.ToLower().IndexOf("editmainframeset.aspx") > -1)
                {
                    // This applies when the target is editmainframeset.aspx and the current page
                    // is default.aspx or editmainframeset.aspx. Every imageId value of the current
                    // query is appended as its own pair, so a multi-image selection reaches the
                    // frameset. The pairs are joined with "&", so the URL from UriUtil is expected
                    // to already carry a query.
                    if (Request.Path.ToLower().IndexOf("default.aspx") > -1 ||
                        Request.Path.ToLower().IndexOf("editmainframeset.aspx") > -1)
                    {
                        string newUrl = uriUtil.ToString();
                        string[] values = Request.QueryString.GetValues(BaseForm.PARAMETER_IMAGEID);
                        foreach (string value in values)
                        {
                            newUrl += "&imageId=" + value;
                        }
                        return newUrl;
                    }
                }
            }

            return uriUtil.ToString();
        }


        public void AppendNeccessaryParametersToUrl(Se.AlteTec.UriUtil uriUtil)
        {
            // reqPath is the target URL's path and path below is the current request's path. Both
            // are lowercased so the page-name checks ignore case.
            string reqPath = uriUtil.VirtualUrl.Path.ToLower();
            string reqQueryString = Request.QueryString.ToString().ToLower();

            // Mode and scope are always copied, so every linked page resolves the same
            // ApplicationMode and ImageScope.
            uriUtil[PARAMETER_APPLICATIONMODE] = ((int)ApplicationMode).ToString();
            uriUtil["imageScope"] = ((int)ImageScope).ToString();
            
            if (Request["ReturnValuesEpiStyle"] != null)
            {
                uriUtil["ReturnValuesEpiStyle"] = Request["ReturnValuesEpiStyle"];
            }

            if (Request["ReturnValues"] != null)
            {
                uriUtil["ReturnValues"] = Request["ReturnValues"];
            }

            string path = Request.Path.ToLower();
            // Links to the top and menu frames skip the navigation parameters below. Only links
            // from default.aspx or editmainframeset.aspx receive them.
            if (reqPath.IndexOf("top.aspx") == -1 && reqPath.IndexOf("menu.aspx") == -1 && reqPath.IndexOf("menu2.aspx") == -1)
            {
                if(path.IndexOf("default.aspx") > -1 || path.IndexOf("editmainframeset.aspx") > -1)
                {
                    // A showpage request carries its image path, alt text and edit flag along.
                    // Otherwise the target still needs an album, so the first selected file's
                    // album is used when no albumId was given.
                    if (Request["showpage"] != null)
                    {
                        uriUtil["showpage"] = Request["showpage"];
                        if (Request["ImageFilePath"] != null)
                        {
                            uriUtil["ImageFilePath"] = Request["ImageFilePath"];
                        }
                        if (Request[PARAMETER_ALTTEXT] != null)
                        {
                            uriUtil[PARAMETER_ALTTEXT] = Request[PARAMETER_ALTTEXT];
                        }
                        if (Request["editImage"] != null)
                        {
                            uriUtil["editImage"] = Request["editImage"];
                        }
                    }
                    else if (Request[PARAMETER_ALBUMID] == null && SelectedFiles.Count > 0)
                    {
                        //the application requires an albumID. Pick the first of the selected images albumID.
                        uriUtil[PARAMETER_ALBUMID] = SelectedFiles[0].AlbumId.ToString();
                    }

                    // Thumbnail and link options travel only on the hop from default.aspx to
                    // editmainframeset.aspx.
                    if(path.IndexOf("default.aspx") > -1 && reqPath.IndexOf("editmainframeset.aspx") > -1)
                    {
                        //Thumbnaid parameters
                        if (Request[PARAMETER_THUMBNAILED_TARGETFORMAT] != null)
                        {
                            uriUtil[PARAMETER_THUMBNAILED_TARGETFORMAT] = Request[PARAMETER_THUMBNAILED_TARGETFORMAT];
                        }
                        if (Request[PARAMETER_THUMBNAILED_TARGETHEIGHT] != null)
                        {
                            uriUtil[PARAMETER_THUMBNAILED_TARGETHEIGHT] = Request[PARAMETER_THUMBNAILED_TARGETHEIGHT];
                        }
                        if (Request[PARAMETER_THUMBNAILED_TARGETWIDTH] != null)
                        {
                            uriUtil[PARAMETER_THUMBNAILED_TARGETWIDTH] = Request[PARAMETER_THUMBNAILED_TARGETWIDTH];
                        }
                        if (Request[PARAMETER_THUMBNAILED_THUMBNAILFORMAT] != null)
                        {
                            uriUtil[PARAMETER_THUMBNAILED_THUMBNAILFORMAT] = Request[PARAMETER_THUMBNAILED_THUMBNAILFORMAT];
                        }
                        if (Request[PARAMETER_THUMBNAILED_THUMBNAILHEIGHT] != null)
                        {
                            uriUtil[PARAMETER_THUMBNAILED_THUMBNAILHEIGHT] = Request[PARAMETER_THUMBNAILED_THUMBNAILHEIGHT];
                        }
                        if (Request[PARAMETER_THUMBNAILED_THUMBNAILWIDTH] != null)
                        {
                            uriUtil[PARAMETER_THUMBNAILED_THUMBNAILWIDTH] = Request[PARAMETER_THUMBNAILED_THUMBNAILWIDTH];
                        }
                        if (Request[PARAMETER_THUMBNAILED_TARGETLINKTARGET] != null)
                        {
                            uriUtil[PARAMETER_THUMBNAILED_TARGETLINKTARGET] = Request[PARAMETER_THUMBNAILED_TARGETLINKTARGET];
                        }
                        if (Request[PARAMETER_LINKS_SHOWLINKICON] != null)
                        {
                            uriUtil[PARAMETER_LINKS_SHOWLINKICON] = Request[PARAMETER_LINKS_SHOWLINKICON];
                        }
                    }

                }
            }

            // This is a substring test on the lowercased query string, so any parameter name
            // containing "imageid" matches. For a menu target whose selection lies in exactly one
            // album, e.g. imageId=5&imageId=9 both in album 3, reloadMenuAlbum=3 is added. A
            // selection spread over several albums adds nothing.
            if (reqQueryString.IndexOf(PARAMETER_IMAGEID.ToLower()) > -1)
            {
                if (reqPath.IndexOf("menu.aspx") > -1 || reqPath.IndexOf("menu2.aspx") > -1)
                {
                    if (SelectedFilesAlbums.Count == 1)
                    {
                        uriUtil["reloadMenuAlbum"] = SelectedFilesAlbums[0].Id.ToString();
                    }
                }
            }
        }
        #endregion

        #region Advanced Search
        /// <summary>
        /// public string GetMetaDataParameterData(ImageStoreNET.Classes.Data.MetaDataList metaData)
        /// </summary>
        public string GetMetaDataParameterData(ImageStoreNET.Classes.Data.MetaDataList metaData)
        {
            // Builds a query fragment with no leading "?" or "&"; a null list gives "". Entries
            // with blank values are skipped. E.g. MetaDataId 7 with value "red car" and condition
            // None gives "vMetaData_7=red+car". A condition other than None also adds
            // "&cMetaData_7=" plus the condition's name.
            string result = "";
            if (metaData != null)
            {
                foreach (ImageStoreNET.Classes.Data.MetaData metaDataInformation in metaData)
                {
                    if (metaDataInformation.Value != null && metaDataInformation.Value.Trim().Length != 0)
                    {
                        if (result.Length > 0)
                        {
                            result += "&";
                        }
                        result += BaseForm.PARAMETER_METADATAVALUEKEY + metaDataInformation.MetaDataId + "=" + Server.UrlEncode(metaDataInformation.Value);
                        if (metaDataInformation.SearchCondition !=
                            SearchConditions.None)
                        {
                            result += "&" + BaseForm.PARAMETER_METADATACONDITIONKEY + metaDataInformation.MetaDataId + "=" + Server.UrlEncode(metaDataInformation.SearchCondition.ToString());
                        }
                    }
                }
            }
            return result;
        }
        #endregion

        #region NotAuthorized
        /// <summary>
        /// protected void RedirectToNotAuthorizedPage(int errorMessageId)
        /// </summary>
        protected void RedirectToNotAuthorizedPage(int errorMessageId)
        {
            // Clears buffered output, then redirects with endResponse true, so nothing after the
            // call runs. E.g. id 3 goes to ".../NotAuthorized.aspx?errorMessageId=3".
            Response.Clear();
            Response.Redirect(ImageVaultVirtualPath + "NotAuthorized.aspx?" + BaseForm.PARAMETER_ERRORMESSAGEID + "=" + errorMessageId, true);
        }
        #endregion

        #region Cookie methods
        /// <summary>
        /// protected static ILog Log = LogManager.GetLogger(typeof(BaseForm));
        /// </summary>
        protected static ILog Log = LogManager.GetLogger(typeof(BaseForm));
        /// <summary>
        /// internal string GetCookieValue(string key) {
        /// </summary>
        internal string GetCookieValue(string key)
        {
            // Returns null when there is no request or no cookie with that key; otherwise returns
            // the raw cookie value.
            string result = null;
            if (Request != null)
            {
                HttpCookie myCookie = Request.Cookies[key];
                if (myCookie != null)
                {
                    result = myCookie.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// internal void SetCookieValue(string key, string value, bool persist) {
        /// </summary>
        internal void SetCookieValue(string key, string value, bool persist) {
            if (Response != null) {
                HttpCookie myCookie = Response.Cookies[key];
                // A null value with no cookie does nothing.
                if( myCookie == null && value == null ){
                    return;
                }
                // A newly added cookie gets no expiry even when persist is true, so it lasts for
                // the browser session.
                if( myCookie == null ){
                    myCookie = new HttpCookie(key, value);
                    Response.Cookies.Add(myCookie);
                }else{
                    if (value == null)
                    {
                        // A null value on an existing cookie sets its expiry to DateTime.MinValue.
                        myCookie.Expires = DateTime.MinValue;
                    }
                    else
                    {
                        myCookie.Value = value;
                        if (persist)
                        {
                            // With persist, an updated cookie expires ten years from now; without
                            // it, the existing expiry is left unchanged.
                            myCookie.Expires = DateTime.Now.AddYears(10);
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// protected internal string GenerateHelpScript(string url) {
        /// </summary>
        protected internal string GenerateHelpScript(string url)
        {
            // Emits only the showHelp2 function.
            return GenerateHelpScript(url, null);
        }

        /// <summary>
        /// protected internal string GenerateHelpScript( string url, string url2 ) {
        /// </summary>
        protected internal string GenerateHelpScript(string url, string url2)
        {
            // Each non-null URL yields one function: url gives showHelp2 and url2 gives
            // showHelpDocument. Both close any open window stored in top.IVHelpWinRef and reopen
            // the same named window, so only one help window shows at a time. URLs are inserted
            // verbatim between single quotes and must not contain one. With both null the result
            // is an empty script element.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<script language=\"JavaScript\">");
            if (url != null)
            {
                sb.Append(@"	function showHelp2(){
		if( top.IVHelpWinRef && ! top.IVHelpWinRef.closed ){
			top.IVHelpWinRef.close();
		}
		top.IVHelpWinRef = window.open( '" + url + @"', 'ImageVaultHelpWindow', 'width=600,height=500,scrollbars=yes,resizable=yes' );
	}
");
            }
            if (url2 != null)
            {
                sb.Append(@"	function showHelpDocument(){
		if( top.IVHelpWinRef && ! top.IVHelpWinRef.closed ){
			top.IVHelpWinRef.close();
		}
		top.IVHelpWinRef = window.open( '" + url2 + @"', 'ImageVaultHelpWindow', 'width=600,height=500,scrollbars=yes,resizable=yes' );
	}
");
            }
            sb.Append("</script>");
            return sb.ToString();
        }

        protected void ReloadPage()
        {
            // Request.FilePath excludes the query string, so the reload drops every request
            // parameter; endResponse true stops the current request.
            Response.Redirect(Request.FilePath, true);
        }


        /// <summary>
        /// protected override void InitializeCulture() {
        /// </summary>
        protected override void InitializeCulture()
        {
            // ASP.NET calls this before the page's Init stage, so the language from the IVLang
            // cookie reaches the configuration before OnInit and OnLoad run.
            if (Request.Cookies[BaseForm.PARAMETER_LANG] != null)
            {
                string selectedLanguage = Request.Cookies[BaseForm.PARAMETER_LANG].Value;
                DataFactory.Instance.IConfig.SetLanuage(selectedLanguage);
            }
        }        
    }
}
