/*
 * A master page for the editing views. It reads request values and service data lazily into
 * per-instance fields. It turns the "imageId" query values into data objects and, when they share
 * one, their common album. Page_Load fills the working messages, links the album tree to the image
 * list on the client, and sets the title. OnPreRender then writes the script service references,
 * the onload calls and the script includes collected in the base class, each without repeats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Controls;
using Se.AlteTec.Web;

namespace ImageStoreNET.MasterPages {
    public class IVEditMaster : IVMasterBase {

        protected Literal litPageTitle;
        protected PlaceHolder plhPageLoadScripts;
        protected ContentPlaceHolder AddScriptsContent;
        protected PlaceHolder plhClientScriptIncludes;
        protected ContentPlaceHolder AjaxScripts;
        protected PlaceHolder plhAjaxScripts;
        protected ContentPlaceHolder FullOuterContent;
        protected ContentPlaceHolder FullContent;
        protected ContentPlaceHolder TabContent;
        protected ContentPlaceHolder SubNavigation;
        protected ContentPlaceHolder temp;
        protected ContentPlaceHolder orderContent;
        protected ContentPlaceHolder SubTabContent;
        protected ContentPlaceHolder TreeContent;
        protected AjaxAlbumTreeControl albumTreeControl;
        protected PlaceHolder plhTreeWorkingMessage;
        protected ContentPlaceHolder FullEditAreaContent;
        protected ContentPlaceHolder MessageContent;
        protected ContentPlaceHolder EditAreaContent;
        protected AjaxShowImagesControl imageListControl;
        protected PlaceHolder plhWorkingMessage;

        public bool UseActiveX
        {
            get
            {
                if (!this._useActiveX.HasValue)
                {
                    // True whenever the query string has a "UseActiveX" key, whatever its value.
                    // The result is computed once and cached in the nullable.
                    this._useActiveX = Request.QueryString["UseActiveX"] != null;
                }
                return this._useActiveX.Value;
            }            
        }

        private Nullable<bool> _useActiveX;

        protected string MessageSoapNotInstalled
        {
            get
            {
                // Cached after the first non-null lookup. A null result is looked up again on each
                // read.
                if (this._messageSoapNotInstalled == null)
                {
                    this._messageSoapNotInstalled = 
                        TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/MessageSoapNotInstalled");
                }
                return this._messageSoapNotInstalled;
            }
        }
        private string _messageSoapNotInstalled;

        protected string ConnectionFailedMessage
        {
            get
            {
                if (this._connectionFailedMessage == null)
                {
                    this._connectionFailedMessage = 
                        TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/WebServiceConnectionFailedMessage");
                }
                return this._connectionFailedMessage;
            }
        }
        private string _connectionFailedMessage;

        protected string ClientDeployURL
        {
            get
            {
                if (this._clientDeployURL == null)
                {
                    // Same lazy caching as the translated messages: a null URL is fetched again on
                    // later reads.
                    this._clientDeployURL = DataFactory.Instance.ClientDeployURL;
                }
                return this._clientDeployURL;
            }
        }
        private string _clientDeployURL;

        protected bool ShowActiveXOption
        {
            get
            {
                if (!this._showActiveXOption.HasValue)
                {
                    // True only when the configuration enables the old upload component and the
                    // user agent contains the "MSIE" token. A missing user agent gives false.
                    this._showActiveXOption = (
                            DataFactory.Instance.UseOldActiveXUploadComponent && Request.UserAgent != null ? 
                            Request.UserAgent.IndexOf("MSIE") > -1 : 
                            false
                    );
                }
                return this._showActiveXOption.Value;
            }
        }
        private bool? _showActiveXOption;

        protected string CurrentVersion {
            get {
                if (this._currentVersion == null) {
                    this._currentVersion = DataFactory.Instance.ImageVaultVersion;
                }
                return this._currentVersion;
            }
        }
        private string _currentVersion;


        protected int[] PreSelectedDataObjectIDs {
            get {
                // Every "imageId" value is trimmed and converted. Only positive ids are kept, in
                // first-seen order and without repeats. For example,
                // imageId=5&imageId=7&imageId=5&imageId=0 gives [5,7].
                if (this._preSelectedDataObjectIDs == null) {
                    List<int> ids = new List<int>();
                    string[] columnValuesForTags = Request.QueryString.GetValues("imageId");
                    if (columnValuesForTags != null && columnValuesForTags.Length > 0) {
                        for (int i = 0; i < columnValuesForTags.Length; i++) {
                            string item = columnValuesForTags[i];
                            if (item != null) {
                                item = item.Trim();
                                if (item.Length > 0) {
                                    int id = Se.AlteTec.StringUtil.ToInt(item);
                                    if (id > 0 && !ids.Contains(id)) {
                                        ids.Add(id);
                                    }
                                }
                            }
                        }
                    }

                    // The result, possibly empty, is cached as an array, so the query string is
                    // parsed only once.
                    this._preSelectedDataObjectIDs = new int[ids.Count];
                    for (int i = 0; i < ids.Count; i++) {
                        this._preSelectedDataObjectIDs[i] = ids[i];
                    }
                }

                return this._preSelectedDataObjectIDs;
            }

        }
        private int[] _preSelectedDataObjectIDs;


        protected string PreSelectedFilePath {
            get {
                if (this._preSelectedFilePath == null) {
                    string[] columnValuesForTags = Request.QueryString.GetValues("ImageFilePath");
                    // A path is taken only when exactly one "ImageFilePath" value exists.
                    // Otherwise the property stays null and is re-read on each access.
                    if (columnValuesForTags != null && columnValuesForTags.Length == 1) {
                        this._preSelectedFilePath = columnValuesForTags[0];
                    }
                }

                return this._preSelectedFilePath;
            }

        }
        private string _preSelectedFilePath;

        protected string AltText
        {
            get
            {
                if (this._altText == null)
                {
                    // Null when the "altText" parameter is absent. In that case the lookup repeats
                    // on each read.
                    this._altText = Request.QueryString["altText"];
                }
                return this._altText;
            }
        }
        private string _altText;

        protected string CropRatio
        {
            get
            {
                if (this._cropRatio == null)
                {
                    // The raw "IVEditorCropRatio" query value, passed on unparsed.
                    this._cropRatio = Request.QueryString["IVEditorCropRatio"];
                }
                return this._cropRatio;
            }
        }
        private string _cropRatio;

        protected bool IsEditorDisabled
        {
            // Bit tests on the request's ApplicationMode2 flags. Each is true when that flag bit
            // is set, whatever the other bits are.
            get { return (ApplicationMode2 & ApplicationModes2.DisableEditor) == ApplicationModes2.DisableEditor; }
        }

        protected bool IsInsertDisabled
        {
            get { return (ApplicationMode2 & ApplicationModes2.DisableInsert) == ApplicationModes2.DisableInsert; }
        }

        public User CurrentUser {
            get {
                // Null in the designer, so design-time rendering never calls the security layer.
                if (this._currentUser == null && !this.DesignMode) {
                    this._currentUser = DataFactory.Instance.ISecurity.CurrentUser();
                }
                return this._currentUser;
            }
        }
        private User _currentUser;

        protected DataObjectList PreSelectedDataObjects {
            get {
                // Each id is resolved first from a cached frame under "ImageVaultFileCacheKey_"
                // plus the id, and otherwise from DataFactory. Ids that resolve to nothing are
                // dropped. The list is always non-null after the first read.
                if (this._preSelectedDataObjects == null) {
                    if (PreSelectedDataObjectIDs.Length > 0) {
                        this._preSelectedDataObjects = new DataObjectList();
                        DataObject dataObject;
                        foreach (int imageId in PreSelectedDataObjectIDs) {
                            // The cache entry under this key must be a CacheFrame or absent,
                            // because the direct cast throws for any other type.
                            ImageHandler.CacheFrame cacheFrame = (ImageHandler.CacheFrame)Context.Cache["ImageVaultFileCacheKey_" + imageId];
                            dataObject = null;
                            if (cacheFrame != null) {
                                dataObject = cacheFrame.GetAnyDataObject();
                            }
                            if (dataObject == null) {
                                DataFactory.Instance.GetDataObject(imageId, out dataObject);
                            }
                            if (dataObject != null) {
                                this._preSelectedDataObjects.Add(dataObject);
                            }
                        }
                    }
                    if (this._preSelectedDataObjects == null) {
                        this._preSelectedDataObjects = new DataObjectList();
                    }
                }
                return this._preSelectedDataObjects;
            }
        }
        private DataObjectList _preSelectedDataObjects;

        internal Album PreSelectedAlbum {
            get {
                // The first object's AlbumId is kept only if every object shares it. For example,
                // albums 4 and 4 give 4, while 4 and 9 give 0 and no album. A positive id is
                // looked up in the album index. -1 yields a new album with a translated upload
                // name and id -1. Any other value leaves the album null, which is then recomputed
                // on each read.
                if (this._preSelectedAlbum == null && PreSelectedDataObjects.Count > 0) {
                    int id = PreSelectedDataObjects[0].AlbumId;
                    for (int i = 1; i < PreSelectedDataObjects.Count; i++) {
                        if (PreSelectedDataObjects[i].AlbumId != id) {
                            id = 0;
                            break;
                        }
                    }
                    if (id != 0) {
                        if (id > 0) {
                            this._preSelectedAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(id);
                        } else if (id == -1) {
                            this._preSelectedAlbum = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum"), -1);
                        }
                    }
                }

                return this._preSelectedAlbum;
            }
            set {
                // A value set here replaces the derived album. PreSelectedAlbumID still returns
                // its cached id if it was already read.
                this._preSelectedAlbum = value;
            }
        }
        private Album _preSelectedAlbum;

        protected int PreSelectedAlbumID {
            get {
                // Falls back to 0 when no album resolves. Either way the id is cached after the
                // first read.
                if (!this._preSelectedAlbumID.HasValue) {
                    if (PreSelectedAlbum != null) {
                        this._preSelectedAlbumID = PreSelectedAlbum.Id;
                    }
                    if (!this._preSelectedAlbumID.HasValue) {
                        this._preSelectedAlbumID = 0;
                    }
                }

                return this._preSelectedAlbumID.Value;
            }
        }
        private Nullable<int> _preSelectedAlbumID;

        protected bool CurrentUserHasUploadRights {
            get {
                // Asks for the effective upload rights on every read. A positive value means true,
                // and any exception, including a null result, is treated as no rights.
                try {
                    if (DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, CurrentUser).Value > 0) {
                        return true;
                    }
                } catch {
                }

                return false;
            }
        }

        protected string ImageListControlId {
            get {
                // Null when the page has no image list control, so client script must handle a
                // missing id.
                if (this.imageListControl != null)
                    return this.imageListControl.ClientID;
                else
                    return null;
            }
        }

        protected void Page_Load(object sender, EventArgs e) {
            // Both placeholders are optional, and each gets the same translated "working" text
            // when present.
            if (this.plhWorkingMessage != null) {
                this.plhWorkingMessage.Controls.Add(new LiteralControl(TranslateClass.Translate("/ImageStoreEPi/Edit/Working")));
            }
            if (this.plhTreeWorkingMessage != null) {
                this.plhTreeWorkingMessage.Controls.Add(new LiteralControl(TranslateClass.Translate("/ImageStoreEPi/Edit/Working")));
            }

            // Evaluating PreSelectedDataObjects here loads the data objects during Page_Load. When
            // any exist, the image list's preselected album id is set to 0.
            if (this.imageListControl != null && this.PreSelectedDataObjects.Count > 0) {
                imageListControl.PreSelectedAlbumID = 0;
            }

            if (albumTreeControl != null && imageListControl != null) {
                // The tree's client select handler becomes the list's ClientID plus "ShowImages".
                // For example, ClientID "ctl00_list" gives "ctl00_listShowImages".
                albumTreeControl.ClientOnAlbumSelect = (imageListControl.ClientID + "ShowImages");
            }

            // The title comes from a BaseForm page's PageName. When that is empty or the page is
            // another type, a fixed title is used instead.
            if (this.Page is BaseForm) {
                BaseForm _page = this.Page as BaseForm;
                if (_page != null) {
                    this.litPageTitle.Text = _page.PageName;
                }
            }
            if (this.litPageTitle.Text == null || this.litPageTitle.Text.Length == 0) {
                this.litPageTitle.Text = "ImageVault";
            }
        }

        protected static string Translate(string input) {
            return TranslateClass.Translate(input);
        }

        protected override void OnPreRender(EventArgs e) {
            base.OnPreRender(e);

            // This service is always added, so the count check below always passes and a
            // ScriptManager is always created.
            AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/ContextMenuService.asmx");

            if (AjaxScriptServices.Count > 0) {
                System.Web.UI.ScriptManager scriptManager = new System.Web.UI.ScriptManager();
                plhAjaxScripts.Controls.Add(scriptManager);

                // The Hashtable keeps each URL to one ServiceReference, in the order the URL first
                // appears.
                Hashtable alreadyIncludedServices = new Hashtable();

                foreach (string url in AjaxScriptServices) {
                    if (!alreadyIncludedServices.Contains(url)) {
                        scriptManager.Services.Add(new ServiceReference(url));
                        alreadyIncludedServices.Add(url, url);
                    }
                }
            }

            // Asks the client to preload the selection whenever ids resolved to data objects or a
            // single file path was given.
            if ((PreSelectedDataObjects.Count > 0) || !string.IsNullOrEmpty(PreSelectedFilePath)) {
                OnLoadClientScriptCalls.Add("preloadSelectedFile();");
            }

            // The base list always starts with the application-mode assignment, so at least that
            // call is written. Repeated calls are written once.
            if (OnLoadClientScriptCalls.Count > 0) {
                Hashtable addedCalls = new Hashtable();
                foreach (string call in OnLoadClientScriptCalls) {
                    if (!addedCalls.Contains(call)) {
                        this.plhPageLoadScripts.Controls.Add(new LiteralControl(call));
                        addedCalls.Add(call, call);
                    }
                }
            }

            if (this.ClientScriptIncludes.Count > 0) {
                Hashtable addedScripts = new Hashtable();
                foreach (string script in this.ClientScriptIncludes) {
                    if (!addedScripts.Contains(script)) {
                        // Each distinct include becomes one script tag, in list order.
                        this.plhClientScriptIncludes.Controls.Add(new LiteralControl("<script type=\"text/javascript\" src=\"" + script + "\"></script>"));
                        addedScripts.Add(script, script);
                    }
                }
            }
        }

    }
}
