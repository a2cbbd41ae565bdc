/*
 * Lists the images of an album or category in ShowImagesControl1, picking a mode from the mode
 * parameter or from special album ids. Page_Load first shows and clears any delete-failure flag
 * left in session. It then handles action=deleteimages, which deletes and redirects, ending the
 * request. Next it may write a script that reloads the menu frame, and when there are query
 * parameters it resolves the mode, builds a normalised URL and loads the images into the control.
 * Finally it stores the raw URL in session under HTTP_REFERER.
 */
using System;

namespace ImageStoreNET.Edit
{
	using System.ComponentModel;
	using System.IO;
	using System.Web;
	using System.Web.Hosting;
	using System.Web.SessionState;
	using ImageStoreNET.Controls;
	using ImageStoreNET.Classes;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes.Util;
	using ImageStoreNET.Classes.Web.UI;
	using Se.AlteTec;

	using System.Web.UI.WebControls;
	/// <summary>
	/// Summary description for ShowImages.
	/// </summary>
	public class ShowImages : ImageStoreNET.Edit.EditBaseForm
	{
		protected System.Web.UI.WebControls.Label ImagesLabel;
		protected System.Web.UI.WebControls.Label lblErrorMessage;
		protected ImageStoreNET.Controls.ShowImagesControl ShowImagesControl1;
		/// <summary>
		/// Session key that carries a delete failure across DeleteImages' redirect, so the next
		/// load can show the error once.
		/// </summary>
		private const string DELETEIMAGESERRORKEY = "DeleteImagesErrorKey";
		/// <summary>
		/// -1 marks "not read yet". After the first read the field holds the converted request
		/// value.
		/// </summary>
		private int _albumId = -1;
		private int _categoryId = -1;
		private ViewModes _viewMode;
		private string _helpUrl;

		#region Properties
		public int AlbumId
		{
			get 
			{ 
				if ( _albumId == -1 )
				{
					_albumId = StringUtil.ToInt32( Request[PARAMETER_ALBUMID], 0 );
				}
				return _albumId; 
			}
		}

		public int CategoryId
		{
			get 
			{ 
				if ( _categoryId == -1 )
				{
					_categoryId  = StringUtil.ToInt32( Request[PARAMETER_CATEGORYID], 0 );
				}
				return _categoryId;
			}
		}

		/// <summary>
		/// A viewmode request parameter is re-read on every access and overrides anything assigned
		/// through the setter. The int is cast straight to ViewModes, so any integer is accepted.
		/// Without the parameter, a field still holding ViewModes.Invalid becomes Thumbnails.
		/// </summary>
		protected ViewModes ViewMode
		{
			get
			{
				if ( Request["viewmode"] != null )
				{
					_viewMode = (ViewModes)StringUtil.ToInt32(Request["viewmode"], 0);
				}
				else if ( _viewMode == ViewModes.Invalid )
				{
					_viewMode = ViewModes.Thumbnails;
				}
				return _viewMode;
			}
			set { _viewMode = value; }
		}

		protected string HelpUrl
		{
			get
			{				
				if ( _helpUrl == null )
				{
					_helpUrl = HelpBaseUrl + "FunctionHelp/ViewImages.htm";
				}
				return _helpUrl;
			}
		}
		#endregion

		#region PageEvents
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The flag is removed after being shown, so the message appears on one load only.
			if ( Session[DELETEIMAGESERRORKEY] != null )
			{
				lblErrorMessage.Visible = true;
				lblErrorMessage.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/DeleteImageError");
				Session.Remove( DELETEIMAGESERRORKEY );
			}
			else
			{
				lblErrorMessage.Visible = false;
			}

			string action = Request["action"];
			if ( action != null )
			{
				action = action.ToLower();
				// The action is lowercased before matching, so DeleteImages and deleteimages both
				// trigger deletion; any other action is ignored.
				switch ( action )
				{
					// No checkin/checkout stuff. Messy but works!
					case "deleteimages":
					{
						DeleteImages();
						break;
					}
					default:
					{						
						break;
					}
				}
			}

			if ( ReloadMenuAlbum != 0 )
			{
				// The script is written straight into the response. It points the IS_Menu frame
				// two parent levels up at menu2.aspx with the album to reload.
				Response.Write( "<Script Language=\"JavaScript\">window.parent.parent.frames[\"IS_Menu\"].document.location = '" 
					+ AppendNeccessaryParametersToUrl("menu2.aspx?reloadMenuAlbum=" + ReloadMenuAlbum) + "';</Script>" );
			}

			// A request with no query string loads no images and leaves the control's settings
			// untouched.
			if ( Request.QueryString.Count > 0 )
			{
				// Find out mode is allowed for this image.
				MenuModeTypes modeType = MenuModeTypes.Normal;
				// An explicit mode parameter wins. Otherwise the upload, archive, shopping-cart
				// and personal special albums map to their modes, and every other album stays
				// Normal.
				if ( Request[ PARAMETER_MODE ] != null )
				{
					modeType = ConstantStore.GetMenuModeType(Request[ PARAMETER_MODE ] );
				}
				else
				{
					switch( AlbumId )
					{
						case (int)ConstantStore.SpecialAlbums.UploadAlbum :
							modeType = MenuModeTypes.Upload;
							break;
						case (int)ConstantStore.SpecialAlbums.ArchiveAlbum :
							modeType = MenuModeTypes.Archive;
							break;
						case (int)ConstantStore.SpecialAlbums.ShoppingCartAlbum :
							modeType = MenuModeTypes.Shopping;
							break;
						case (int)ConstantStore.SpecialAlbums.PersonalAlbum :
							modeType = MenuModeTypes.Personal;
							break;
						default: break;
					}
				}
				// The normalised URL records the resolved album, mode and category and is handed
				// to the control as its QueryString.
				UriUtil corrected = new UriUtil("showimages.aspx");
				corrected[PARAMETER_ALBUMID] = "" + AlbumId;
				corrected[PARAMETER_MODE] = "" + modeType;
				corrected[PARAMETER_CATEGORYID] = "" + CategoryId;

				AppendNeccessaryParametersToUrl( corrected );

				DataObjectList images = null;
				// Shopping mode has no case of its own and is handled by the default branch,
				// exactly like Normal.
				switch( modeType )
				{
					case MenuModeTypes.Upload :
						// SelectedUploadUserID starts as AlbumId. It becomes 0 without the
						// UploadAlbumAdmin right, and otherwise becomes CategoryId when that is
						// positive; for example, an admin with category 5 gets 5.
						SelectedUploadUserID = AlbumId;
						if ( DataFactory.Instance.GetEffectiveRights( RightsType.UploadAlbumAdmin, CurrentUser ).Value == 0 )
						{
							SelectedUploadUserID = 0; // GetImages keeps a user without UploadAlbumAdmin rights to his own uploads
						}
						else if ( CategoryId > 0 )
						{
							SelectedUploadUserID = CategoryId;
						}
						images = DataFactory.Instance.GetImages((int) ConstantStore.SpecialAlbums.UploadAlbum,
							ArchiveSearchOptions.NotArchived, 0, true, false, SelectedUploadUserID, CurrentUser, true);
						ShowImagesControl1.ApplicationMode = ApplicationModes.RemoveImage
							| ApplicationModes.AddToLog | ApplicationModes.ViewUploaded;
						ShowImagesControl1.CategoryId = 0;
						ShowImagesControl1.QueryString = corrected.ToString();
						ShowImagesControl1.GroupBy = GroupByTypes.User;
						ShowImagesControl1.Images = images;
						break;
					case MenuModeTypes.Archive:
						SelectedAlbumId = AlbumId;
						SelectedCategoryId = CategoryId;
						images = DataFactory.Instance.GetImages( AlbumId, ArchiveSearchOptions.Archived, CategoryId,
							true, false, CurrentUser, false);
						ShowImagesControl1.ApplicationMode = ApplicationModes.DefaultArchive;
						ShowImagesControl1.CategoryId = CategoryId;
						ShowImagesControl1.QueryString = corrected.ToString();
						ShowImagesControl1.Images = images;
						break;
					case MenuModeTypes.Personal:
						SelectedAlbumId = AlbumId;
						SelectedCategoryId = CategoryId;
						// Personal mode differs from Archive in searching non-archived images and
						// in the final argument to GetImages.
						images = DataFactory.Instance.GetImages( AlbumId, ArchiveSearchOptions.NotArchived, CategoryId,
							true, false, CurrentUser, true );
						ShowImagesControl1.ApplicationMode = ApplicationModes.DefaultArchive;
						ShowImagesControl1.CategoryId = CategoryId;
						ShowImagesControl1.QueryString = corrected.ToString();
						ShowImagesControl1.Images = images;
						break;
					default:
						// Reconfig the ShowImagesControl.
						SelectedAlbumId = AlbumId;
						SelectedCategoryId = CategoryId;
						images = DataFactory.Instance.GetImages( AlbumId, ArchiveSearchOptions.NotArchived, CategoryId,
							true, false, CurrentUser, false );
						ShowImagesControl1.ApplicationMode = ApplicationMode;
						ShowImagesControl1.CategoryId = CategoryId;
						ShowImagesControl1.QueryString = corrected.ToString();
						ShowImagesControl1.Images = images;
						break;
				}
			}
			// Session.Add overwrites any existing entry with this key, so it always holds the
			// latest URL of this page.
			Session.Add("HTTP_REFERER", Request.RawUrl);
		}
#endregion


		/// <summary>
		/// Delete all images marked in the query string.
		/// </summary>
		private void DeleteImages()
		{
			// Every deleteImage value in the query string is processed. A failure clears result,
			// but the loop goes on with the remaining ids, and listeners are notified only for ids
			// that were deleted.
			string[] arr = Request.QueryString.GetValues( "deleteImage" );
			bool result = true;
			if ( arr != null && arr.Length > 0 )
			{
				for ( int i = 0 ; i < arr.Length ; i++ )
				{
					int imageId = StringUtil.ToInt32(arr[i] );
					if ( !DataFactory.Instance.DeleteDataObject( imageId, CurrentUser) )
					{
						result = false;	
					}
					else
					{
						DataFactory.Instance.NotifyListeners( CachUpdateTypes.File, imageId );
					}
				}
			}
			
			if ( !result )
			{
				// The flag survives the redirect below and is shown and removed by the next
				// Page_Load.
				Session.Add(DELETEIMAGESERRORKEY, true);
			}

			// Redirect the page.
			// Normalize uri and redirect
			UriUtil uri = new UriUtil("ShowImages.aspx");
			uri[ PARAMETER_ALBUMID ] = "" + AlbumId;
			uri[ PARAMETER_RELOADMENUALBUM ] = "" + AlbumId;
			AppendNeccessaryParametersToUrl( uri );

			// The delete-specific parameters are stripped so that the redirected load does not run
			// the deletion again, and the album and menu-reload parameters are merged in.
			UriUtil current = new UriUtil("ShowImages.aspx?" + Request.QueryString );
			current["deleteImage"] = null;
			current["action"] = null;
			current[PARAMETER_IMAGEID] = null;
			current.MergeParameters( uri, false );

			string url = current.ToString();
			// Passing true ends the response here, so the rest of Page_Load does not run for this
			// request.
			Response.Redirect( url, true );
		}

		#region Web Form Designer generated code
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
	}
}
