/*
 * Base class for user controls that read their editor settings from the current request and
 * delegate URL and cookie work to the hosting page. Settings such as the mode flags, crop ratio,
 * UI culture and root directory are looked up lazily on first access and cached in fields for the
 * life of the control instance. The mode value is parsed once, and each Disable property tests one
 * flag of that cached value. URL and cookie helpers forward to the page cast to BaseForm, so any
 * derived control must be placed on a BaseForm page.
 */
using System;

namespace ImageStoreNET.Controls
{
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using ImageStoreNET.Classes.Data;
    using ImageStoreNET.CMS.Data;
    using Se.AlteTec;

    public abstract class BaseControl : UserControl
    {
        #region Members

        /// <summary>
        /// Nullable so that "not read yet" can be told apart from a parsed mode of 0.
        /// </summary>
        private ApplicationModes2? _applicationMode2;

        #endregion

        /// <summary>
        /// A direct cast, so an InvalidCastException is thrown when the hosting page does not
        /// derive from BaseForm; the URL and cookie helpers below all depend on it.
        /// </summary>
        public BaseForm BaseForm
        {
            get
            {
                return (BaseForm)this.Page;
            }
        }
        protected User CurrentUser
        {
            // Not cached; each access asks the security service again.
            get { return DataFactory.Instance.ISecurity.CurrentUser(); }
        }

        public ApplicationModes2 ApplicationMode2
        {
            get
            {
                // Parsed only on the first access; later calls return the cached value. The
                // Request indexer searches the query string, form, cookies and server variables.
                if (!_applicationMode2.HasValue)
                {
                    _applicationMode2 = (ApplicationModes2)Se.AlteTec.StringUtil.ToInt(this.Request["ApplicationMode2"], 0);
                }
                return _applicationMode2.Value;
            }
        }

        private string _cropRatio;
        public string CropRatio
        {
            get
            {
                // Only a non-empty value is cached, so a missing request value is looked up again
                // on every access.
                if (string.IsNullOrEmpty(_cropRatio))
                {
                    _cropRatio = Request["IVEditorCropRatio"];
                }
                return _cropRatio;
            }
        }

        public bool DisableConversionFormats
        {
            // True only when every bit of the flag is also set in the mode; for example, a mode of
            // 0 makes this and every other Disable check false.
            get { return (this.ApplicationMode2 & ApplicationModes2.DisableConversionFormats) == ApplicationModes2.DisableConversionFormats; }
        }

        public bool DisableInsert
        {
            get { return (this.ApplicationMode2 & ApplicationModes2.DisableInsert) == ApplicationModes2.DisableInsert; }
        }

        public bool DisableEdit
        {
            get { return (this.ApplicationMode2 & ApplicationModes2.DisableEditor) == ApplicationModes2.DisableEditor; }
        }

        public bool IsInsertImageSizeCheckDisabled
        {
            get { return (this.ApplicationMode2 & ApplicationModes2.DisableInsertImageSizeCheck) == ApplicationModes2.DisableInsertImageSizeCheck; }
        }

        #region Private members

        private string _currentUICultureName;
        public string CurrentUICultureName
        {
            get
            {
                // As with CropRatio, an empty result is not cached and the lookup repeats on the
                // next access.
                if (string.IsNullOrEmpty(_currentUICultureName))
                {
                    _currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
                }
                return _currentUICultureName;
            }
        }

        #endregion

        public bool DisableNonImages
        {
            get
            {
                return (this.ApplicationMode2 & ApplicationModes2.DisableNonImages) == ApplicationModes2.DisableNonImages;
            }
        }

        private string _ePiServerRoot = null;
        public string EPiServerRoot
        {
            get
            {
                // Tests for null rather than empty, so an empty root directory is cached after the
                // first read.
                if (_ePiServerRoot == null)
                    _ePiServerRoot = DataFactory.Instance.EPsRootDir;
                return _ePiServerRoot;
            }
        }

        public string AppendNeccessaryParametersToUrl(string url)
        {
            // Delegates to the page, so the hosting form decides which parameters are appended.
            return this.BaseForm.AppendNeccessaryParametersToUrl(url);
        }

        public void AppendNeccessaryParametersToUrl(UriUtil url)
        {
            // This overload returns nothing because it updates the given UriUtil through the page.
            this.BaseForm.AppendNeccessaryParametersToUrl(url);
        }

        #region Cookies

        protected internal string GetCookieValue(string key)
        {
            // Cookie reads and writes both go through the page so they share its handling.
            return this.BaseForm.GetCookieValue(key);
        }

        /// <summary>
        /// Updates a cookie value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="persist"></param>
        protected internal void SetCookieValue(string key, string value, bool persist)
        {
            this.BaseForm.SetCookieValue(key, value, persist);
        }

        #endregion

        #region Page event handling

        private void Page_Load(object sender, EventArgs e)
        {

        }

        #endregion

        #region Web Form Designer generated code

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so that the Load handler is attached
            // before the Load event can fire.
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }

        #endregion
    }
}
