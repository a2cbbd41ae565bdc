/*
 * Shows a not-authorized message chosen by an error-message id read from the request.
 */
using System;
using Se.AlteTec;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET
{
    /// <summary>
    /// Not authorized page form.
    /// </summary>
    public class NotAuthorized : BaseForm
    {
        protected Classes.Web.UI.Translate Translate2;

        /// <summary>
        /// -1 means the id has not been read yet; ErrorMessageId fills it once.
        /// </summary>
        private int _errorMessageId = -1;

        public int ErrorMessageId
        {
            get
            {
                if( _errorMessageId == -1 )
                {
                    // A missing or non-numeric value becomes 0.
                    _errorMessageId = StringUtil.ToInt32( Request[PARAMETER_ERRORMESSAGEID], 0 );
                }
                return _errorMessageId;
            }
        }

        #region OnInit
        /// <summary>
        /// Initializes control and component details.
        /// </summary>
        /// <param name="e"></param>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initializes control and component details.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Sets a translation key whose predicate selects the ErrorMessage entry with the
            // matching attribute; id 3 gives .../ErrorMessage[@errorMessageId='3'].
            Translate2.Text = "/ImageStoreEPi/NotAuthorized/ErrorMessage[@errorMessageId='" + ErrorMessageId + "']";
        }

    }
}
