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
    /// Errorpage form.
    /// </summary>
    public class error : System.Web.UI.Page
    {
 
        /// <summary>
        /// The page shows only its markup, and loading does nothing.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
        }	

        #region OnInit
        /// <summary>
        /// Initializes control and component details.
        /// </summary>
        /// <param name="e"></param>
        override protected void OnInit(EventArgs e)
        {
            // The Load handler is attached before base.OnInit runs, so it is in place before Load
            // fires.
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
    }
}
