/*
 * Handles the form-based file upload. On postback the file posted as "theUploadFile" is saved to
 * the location that DataFactory.GetUploadFile returns, and the code then takes one of two paths.
 * In image browser mode, when saving to the store was not requested, the main frame is sent to an
 * image-editing view of the temporary file. Otherwise FinalizeUpload stores the file, its new ID
 * goes into ImageID, and pnlLoadUploadAlbum is shown. The remaining properties supply rights
 * checks, parameter names and translated labels; HasUploadRights caches its rights lookup for the
 * rest of the request.
 */
namespace ImageStoreNET.Edit
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using EPiServer.Security;
	using Se.AlteTec;	
	using ImageStoreNET.Classes;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes.Util;
	using System.IO;
	
	/// <summary>
	///		Summary description for FileUpload.
	/// </summary>
	public class FileUpload : EditBaseForm
	{
		protected System.Web.UI.WebControls.Panel pnlLoadUploadAlbum;
		/// <summary>
		/// A separate flag is needed because the cached bool cannot show that the lookup has not
		/// run yet.
		/// </summary>
		private bool _hasUploadRightsChecked = false;
		private int _imageID;
		private bool _hasUploadRights;
		private string _parameterImageID;
		private string _uploadTranslated;
		private string _parameterImageScope;

		#region Members

		protected int ImageID
		{
			get
			{
				return this._imageID;
			}
			set
			{
				this._imageID = value;
			}
		}

		public bool IsUploadAlbumRight
		{
			get
			{
				try
				{
					// The right counts as granted only for a positive Value. Any exception from
					// the lookup is swallowed and treated as no right.
					return (DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, CurrentUser).Value > 0);
				}
				catch{}
				return false;
			}
		}

		protected bool HasUploadRights
		{
			get
			{
				if(!_hasUploadRightsChecked)
				{
					_hasUploadRights = IsUploadAlbumRight;
					_hasUploadRightsChecked = true;
				}
				return _hasUploadRights;
			}
		}

		protected bool CanChooseNotToSaveUpload
		{
			get
			{
				// ApplicationMode is tested as a bit flag. Any mode with the ImageBrowser bit set
				// qualifies, together with upload rights.
				if (HasUploadRights && (ApplicationMode & ApplicationModes.ImageBrowser) > 0)
                    return true;

                return false;
			}
		}

		protected bool SaveToImageVault
		{
			get
			{
                // Only the presence of the SaveToImageVault form field is checked, not its value.
                // A browser does not post an unchecked checkbox at all, so leaving the box
                // unchecked gives false. Without upload rights the result is false whatever was
                // posted.
                return (HasUploadRights && (Request["SaveToImageVault"] != null));
			}
		}

		protected string ParameterImageID
		{
			get
			{
				if(_parameterImageID == null)
				{
					_parameterImageID = PARAMETER_IMAGEID;
				}
				return _parameterImageID;
			}
		}

		protected string UploadTranslated
		{
			get
			{
				if(_uploadTranslated == null)
                    _uploadTranslated = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/FileUplod/UploadButton");

				return _uploadTranslated;
			}
		}

		protected string SaveToImageVaultTranslated
		{
			get
			{
				return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/FileUplod/SaveToImageVaultCheckbox");
			}
		}

		protected string ParameterImageScope
		{
			get
			{
				if (_parameterImageScope == null)
				{
					_parameterImageScope = "imageScope";
				}
				return _parameterImageScope;
			}
		}

		protected int ImageScopeValue
		{
			get
			{
				return (int)ImageScope;
			}
		}

		#endregion

		#region Code

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The panel starts hidden on every request. It becomes visible only after
			// FinalizeUpload succeeds further down.
			pnlLoadUploadAlbum.Visible = false;
			if (IsPostBack)
			{
				try
				{
					HttpPostedFile myFile = Request.Files["theUploadFile"];
					// FileInfo.Name keeps only the last segment of the client-supplied name. For
					// example, C:\pics\a.jpg becomes a.jpg, and that short name is what
					// FinalizeUpload receives as the original name.
					FileInfo postedFile = new FileInfo(myFile.FileName);
					string origialFileName = postedFile.Name;
					FileInfo targetFile = DataFactory.Instance.GetUploadFile(CurrentUser, null, myFile.FileName);
					myFile.SaveAs(targetFile.FullName);

					// In this branch the saved file is never finalized. It is addressed through a
					// UrlBuilder with the Temporary storage type, and imageId=0 goes in the URL.
					if ((ApplicationMode & ApplicationModes.ImageBrowser) > 0 && !SaveToImageVault)
					{
						UrlBuilder builder = UrlBuilder.Create();
						builder.StorageType = ImageStorageTypes.Temporary;
						builder.Filename = targetFile.Name;
						string url = "EditMainFrameset.aspx?showPage=ShowImage2.aspx&applicationMode=" + (int)ApplicationMode;
						if (Request["ReturnValuesEpiStyle"] != null)
							url += "&ReturnValuesEpiStyle=" + HttpUtility.UrlEncode(Request["ReturnValuesEpiStyle"]);	

						url += "&imageScope=" + (int)ImageScope + "&imageId=0&ImageFilePath=" + builder.ToString() + "&callingFrom=ivButton&editimage=true";
						// The script sets the location of the IS_Main frame two parent levels up.
						// This only works while this page is loaded inside that frameset.
						string script = "<script language=\"JavaScript\">parent.parent.frames[\"IS_Main\"].document.location = \"" + url + "\";</script>";
						this.Controls.Add(new LiteralControl(script));
					}
					else
					{
						//save new upload-image
						ImageID = DataFactory.Instance.FinalizeUpload(targetFile, CurrentUser.Name, origialFileName);
						pnlLoadUploadAlbum.Visible = true;
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}		
		}
	}
}
