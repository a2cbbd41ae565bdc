using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Se.AlteTec;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Edit
{
    public partial class EditBaseForm : BaseForm
    {
        #region Constants
        /// <summary>
        /// HTTP parameter containing the defaults shopping cart base-path.
        /// </summary>
        public const string PARAMETER_ORDERBASEPATH = "orderBasePath";
        /// HTTP parameter containing the id of the current order.
        public const string PARAMETER_ORDERID = "orderId";
        /// HTTP parameter containing the row id of the current order.
        public const string PARAMETER_ORDER_ROWID = "orderRowId";
        /// HTTP parameter containing the order row to remove.
        public const string PARAMETER_REMOVE_ORDERROW = "removeOrderRow";
        /// HTTP parameter containing the zipFile parameter.
        public const string PARAMETER_ZIPFILE = "zipFile";
        /// HTTP parameter containing the name of the image.
        public const string PARAMETER_IMAGENAME = "imageName";
        /// HTTP parameter containing the value to reload the menu frame. Pass the album-id.
        public const string PARAMETER_RELOADMENUALBUM = "reloadMenuAlbum";
        /// Session key of the album last shown in the image list.
        public const string SESSION_SELECTEDALBUMID = "IVSelectedAlbumId";
        /// Session key of the category last shown in the image list.
        public const string SESSION_SELECTEDCATEGORYID = "IVSelectedCategoryId";
        /// Session key of the user whose uploaded files were last shown.
        public const string SESSION_SELECTEDUPLOADUSERID = "IVSelectedUploadUserID";
        #endregion
        #region Properties
        /// <summary>
        /// HTTP parameter containing the value to reload the menu frame. Pass the album-id.
        /// </summary>
        public int ReloadMenuAlbum
        {
            get
            {
                if (_reloadMenuAlbum == int.MinValue)
                {
                    _reloadMenuAlbum = StringUtil.ToInt(Request[PARAMETER_RELOADMENUALBUM], 0);
                }
                return _reloadMenuAlbum;
            }
        }

        /// <summary>
        /// The album last shown in the image list (kept in the session, 0 when none).
        /// </summary>
        public int SelectedAlbumId
        {
            get { return GetSessionInt(SESSION_SELECTEDALBUMID); }
            set { Session[SESSION_SELECTEDALBUMID] = value; }
        }

        /// <summary>
        /// The category last shown in the image list (kept in the session, 0 when none).
        /// </summary>
        public int SelectedCategoryId
        {
            get { return GetSessionInt(SESSION_SELECTEDCATEGORYID); }
            set { Session[SESSION_SELECTEDCATEGORYID] = value; }
        }

        /// <summary>
        /// The user whose uploaded files were last shown in the upload album (kept in the session, 0 when all).
        /// </summary>
        public int SelectedUploadUserID
        {
            get { return GetSessionInt(SESSION_SELECTEDUPLOADUSERID); }
            set { Session[SESSION_SELECTEDUPLOADUSERID] = value; }
        }

        /// <summary>
        /// Id of the personal album.
        /// </summary>
        public int PersonalAlbumID
        {
            get { return -4;}
        }

		/// <summary>
		/// Verify if the user are allowed to insert a new image into a album.
		/// Checks ApplicationModes2.DisableInsert.
		/// </summary>
		public bool DisableInsert
		{
			get
			{
				return (ApplicationMode2 & ApplicationModes2.DisableInsert ) == ApplicationModes2.DisableInsert;
			}
		}

		/// <summary>
		/// Returns true if conversion formats are disabled.
		/// Checks ApplicationModes2.DisableConversionFormats.
		/// </summary>
		public bool DisableConversionFormats
		{
			get
			{
                return (ApplicationMode2 & ApplicationModes2.DisableConversionFormats ) == ApplicationModes2.DisableConversionFormats;
			}
		}

		/// <summary>
		/// Returns true if the DisableInsertImageSizeCheck mode is set.
		/// </summary>
		public bool IsInsertImageSizeCheckDisabled
		{
			get
			{
				return (ApplicationMode2 & ApplicationModes2.DisableInsertImageSizeCheck) == ApplicationModes2.DisableInsertImageSizeCheck;
			}
		}

        public string IS_MainSource
        {
            get
            {
                AppendNeccessaryParametersToUrl("asdf");
                string result = Request["IS_MainSource"];
                if (result == null )
                {
                    if ((ApplicationMode & ApplicationModes.Add) > 0 || (ApplicationMode & ApplicationModes.Select) > 0)
                    {
                        if (Request[BaseForm.PARAMETER_IMAGEID] != null)
                        {
							result = DataFactory.Instance.EPsRootDir + "ImageStoreNet/Edit/EditMainFrameset.aspx";
                        }
                    }
					if( result == null ){
                        string helpBaseUrl = TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath");
                        if ((ApplicationMode & ApplicationModes.Add) > 0)
                        {
                            result = helpBaseUrl + "IVCustomPageEdit.html";
                        }
                        else
                        {
                            result = helpBaseUrl + "IVCustomPageAdmin.html";
                        }
                    }
                }

                return result;
            }
        }
        #endregion
        #region Members
        private int _reloadMenuAlbum = int.MinValue;
        #endregion
        #region Methods
        private int GetSessionInt(string key)
        {
            object value = Session[key];
            return value is int ? (int)value : 0;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!CurrentUserIsEditor)
            {
                string noAccessMessage = TranslateClass.Translate("/ImageStoreEPi/Application/NoAccess");
                Log.Error(noAccessMessage + " Current user is not a member of the ImageVault editor group." + GetCurrentUserDetails());
                Response.Clear();
                Response.Write(String.Format(@"<html>
 <head>
  <script language=""JavaScript"">
   alert(""{0}"");
   window.close();
  </script>
 </head>
</html>", noAccessMessage));
                Response.End();
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// Build a string with information about the user (to be used in log messages) 
        /// </summary>
        private string GetCurrentUserDetails()
        {
            System.Security.Principal.IIdentity identity = this.Page.User.Identity;

            StringBuilder result = new StringBuilder();
            result.AppendLine("User: ");
            if (identity != null)
    	    {
                result.AppendLine("Identity: ");
                result.AppendLine("AuthenticationType: " + identity.AuthenticationType);
                result.AppendLine("IsAuthenticated: " + identity.IsAuthenticated);
                result.AppendLine("Name: " + identity.Name);
            }
            else
            {
                	result.AppendLine("identity is null");
            }
            
            return result.ToString();
        }


        public ImageStoreNET.Classes.Data.DataObjectFormatInformation GetImageFormat(String pFilename, bool pTemp)
        {
            if (!DataFactory.WebServiceIsOnDedicatedServer)
            {
                return ImageStoreNET.Classes.Data.DataFactory.Instance.ImageServiceGetImageInformation(pFilename, pTemp ? ImageStoreNET.Classes.Data.ImageStorageTypes.Temporary : ImageStoreNET.Classes.Data.ImageStorageTypes.Original, this.CurrentUser);
            }
            return this.ImageService.GetImageInformation(pFilename, pTemp, this.Session.SessionID);
            
        }

        #endregion
    }
}
