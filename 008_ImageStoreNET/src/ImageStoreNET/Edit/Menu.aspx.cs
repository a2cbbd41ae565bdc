/*
 * Drives the menu frame of edit mode. Page_Load first handles a toggleUploadComponent request: it
 * flips the cookie-backed choice between the ActiveX and form upload components and redirects back
 * to Menu.aspx without that parameter, ending the request. Otherwise ShowMenu fills atc_tree. It
 * adds the regular root albums first, then up to four pseudo-albums with negative IDs (personal
 * -4, upload -1, archive -2, shopping -3). Each pseudo-album depends on a setting or a user right,
 * and all but the personal one are left out in application mode. Finally the add-image panel, the
 * search button label and the hidden applicationMode field are set.
 */
namespace ImageStoreNET.Edit
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Se.AlteTec;
	using ImageStoreNET.Classes;
	using ImageStoreNET.Classes.Web.UI;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes.Util;
	using ImageStoreNET.Controls;

	/// <summary>
	///		Menu form in ImageStoreEPi image archive edit mode
	/// </summary>
	/// <example>
	///	The Menu frame.
	///	<img basesrc="tutorial" src="Menu_aspx_1.gif">
	///	</example>
	public class Menu : EditBaseForm
	{
		protected System.Web.UI.HtmlControls.HtmlTableCell MenuData;
		protected System.Web.UI.WebControls.Panel pnlAddImage;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnSearch;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkAdvancedSearch;
		protected System.Web.UI.HtmlControls.HtmlInputHidden applicationMode;
		protected ImageStoreNET.Controls.AlbumTreeControl atc_tree;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate1;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate2;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
	

		#region Members
		/// <summary>
		/// Cached as a string: null means not yet resolved; "true" or "false" holds the resolved
		/// choice.
		/// </summary>
		private string _useOldActiveXUploadComponent = null;
		private string _parameterImageID;
		private string _messageSoapNotInstalled;
		private string _connectionFailedMessage;
		private string _clientDeployURL;
		private string _help2Url;

		public bool IsUploadAlbumRight
		{
			get
			{
				try
				{
					return (DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, CurrentUser).Value > 0);
				}
				catch{}
				return false;
			}
		}

		public bool IsArchiveAlbumRight
		{
			get
			{
				try
				{
					// Rights lookup failures count as no archive read right, so the archive node
					// is then left out of the tree.
					return (DataFactory.Instance.GetEffectiveRights(RightsType.ArchiveAlbumRead, CurrentUser).Value > 0);
				}
				catch(Exception){}
				return false;
			}
		}

		public bool UseOldActiveXUploadComponent
		{
			get
			{
                // In image browser mode the ActiveX component is never used, whatever the
                // configuration or the cookie says.
                if ((ApplicationMode & ApplicationModes.ImageBrowser) > 0)
                    return false;

				// When the configuration forces ActiveX and toggling is not allowed, the cookie is
				// ignored.
				if (DataFactory.Instance.UseOldActiveXUploadComponent && !AllowOldActiveXUploadComponentToggle)
				{
					return true;
				}

				if (_useOldActiveXUploadComponent == null)
				{
					// A cookie overrides the configured default. Only the exact value "true"
					// enables ActiveX, so any other cookie value means the form upload.
					HttpCookie  cookie = Request.Cookies["UseOldActiveXUploadComponent"];
					if ( null == cookie )
					{
						_useOldActiveXUploadComponent = DataFactory.Instance.UseOldActiveXUploadComponent?"true":"false";
					}
					else
					{
						_useOldActiveXUploadComponent = cookie.Value ;
					}
				}
				return _useOldActiveXUploadComponent.Equals("true");
			}
			set
			{
				HttpCookie  cookie = new HttpCookie("UseOldActiveXUploadComponent", value?"true":"false");
				// The cookie is made persistent for ten years. The field is also set so the rest
				// of this request sees the new choice.
				cookie.Expires = System.DateTime.Now.AddYears(10);
				Response.Cookies.Add(cookie);
				_useOldActiveXUploadComponent = value?"true":"false";
			}
		}

		/// <summary>
		/// Translated string for use file upload control
		/// </summary>
		protected string ToggleUploadLinkText
		{
			get
			{
				if (UseOldActiveXUploadComponent)
				{
					return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UseFormUpload");
				}
				else
				{
					return TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UseActiveXUpload");
				}
			}
		}

		protected bool AllowOldActiveXUploadComponentToggle
		{
			get
			{
                if ((ApplicationMode & ApplicationModes.ImageBrowser) > 0)
                    return false;

				return DataFactory.Instance.AllowOldActiveXUploadComponentToggle;
			}
		}

		protected bool HasUploadRights
		{
			get
			{
				return IsUploadAlbumRight;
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

		protected string MessageSoapNotInstalled
		{
			get
			{
				if(_messageSoapNotInstalled == null)
				{
					_messageSoapNotInstalled = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/MessageSoapNotInstalled");
				}
				return _messageSoapNotInstalled;
			}
		}

		protected string ConnectionFailedMessage
		{
			get
			{
				if(_connectionFailedMessage == null)
				{
					_connectionFailedMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/WebServiceConnectionFailedMessage");
				}
				return _connectionFailedMessage;
			}
		}

		protected string ClientDeployURL
		{
			get
			{
				if(_clientDeployURL == null)
				{
					_clientDeployURL = DataFactory.Instance.ClientDeployURL;
				}
				return _clientDeployURL;
			}
		}

		protected string Help2Url 
		{
			get
			{
				if(_help2Url == null)
				{
					_help2Url = base.HelpBaseUrl + "QuickHelp/AddImageToIV.html";
				}
				return _help2Url;
			}
		}

		#endregion

		#region Code Behind

		private void Page_Load(object sender, System.EventArgs e)
		{
			string toogleAction = Request["toggleUploadComponent"];
			// Any non-empty value triggers the toggle; the value itself is not used.
			if (toogleAction != null && toogleAction.Length > 0)
			{
				if (UseOldActiveXUploadComponent)
				{
					UseOldActiveXUploadComponent = false;
				}
				else
				{
					UseOldActiveXUploadComponent = true;
				}

				string redirecUrl = "Menu.aspx";
				string[] keys = Request.QueryString.AllKeys;
				// With only one query key there is nothing to keep, so the redirect goes to plain
				// Menu.aspx. For example, ?toggleUploadComponent=1&applicationMode=2 becomes
				// Menu.aspx?applicationMode=2.
				if (keys.Length > 1)
				{
					redirecUrl += "?";
					for (int i = 0; i < keys.Length; i++)
					{
						// Null keys are skipped, as is the toggle key, so the redirect cannot
						// trigger another toggle.
						if (keys[i] != null && !keys[i].Equals("toggleUploadComponent"))
						{
							redirecUrl += keys[i] + "=" + Request.QueryString[keys[i]] + "&";
						}
					}
					if (redirecUrl.EndsWith("&"))
					{
						redirecUrl = redirecUrl.Substring( 0,redirecUrl.Length-1  );
					}
				}
				// Passing true ends the response, so ShowMenu and the code below do not run on a
				// toggle request.
				Response.Redirect(redirecUrl, true);
			}

			ShowMenu();
			// In application mode the add-image panel is always shown. Otherwise it depends on the
			// upload right.
			if (IsApplicationInApplicationMode)
			{
				this.pnlAddImage.Visible = true;
			}
			else
			{
				this.pnlAddImage.Visible = IsUploadAlbumRight;
			}
			btnSearch.Value = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/SearchButton");
			applicationMode.Value = "" + (int)this.ApplicationMode;
		}

		private void ShowMenu()
		{
            lnkAdvancedSearch.HRef = this.AppendNeccessaryParametersToUrl("EditMainFrameset.aspx");
            // The ShowPage parameter is joined with "?" or "&" depending on whether
            // AppendNeccessaryParametersToUrl already added a query string.
            if (lnkAdvancedSearch.HRef.IndexOf("?") > -1)
				lnkAdvancedSearch.HRef += "&ShowPage=AdvSearchForm.aspx";
			else
				lnkAdvancedSearch.HRef += "?ShowPage=AdvSearchForm.aspx";

			// Use is always requested, and View is added unless the Add bit is set. In Add mode
			// the tree is therefore built with the Use right alone.
			EffectiveAlbumRights rights = EffectiveAlbumRights.Use;
			if ((this.ApplicationMode & ApplicationModes.Add) == 0)
			{
				rights |= EffectiveAlbumRights.View;
			}

			Album rootAlbum = DataFactory.Instance.GetAlbumWithItemCount(0, this.CurrentUser, rights, true, false, true);
			AlbumList rootList = rootAlbum.ChildAlbums;
			// Root children are sorted by translated name before they are added to the tree.
			rootList.SortByTranslatedName();
			atc_tree.AddAlbumListToTreeViewNode(MenuModeTypes.Normal, rootList, true, "EditMainFrameset.aspx", "IS_Main", AlbumTreeFlags.DefaultAlbumDisplay, this.ReloadMenuAlbum);

			// If personal albums are enabled, add them to the menu.
			if( DataFactory.Instance.EnableMyPicturesAlbum )
			{
				// The ID -4 matches the album ID passed to GetImages below. This album is built in
				// memory rather than loaded.
				Album myPicturesAlbum = new Album("My pictures", -4);
				myPicturesAlbum.TranslatedName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/PersonalAlbum");
				DataObjectList personalImages = DataFactory.Instance.GetImages(-4, ArchiveSearchOptions.NotArchived, 0, true, false, this.CurrentUser, true);
				CategoryList myPicturesCategories = myPicturesAlbum.Categories;
				// Builds per-category counts over the personal images. An image in two categories
				// counts once in each, so three images with two of them in category X give X a
				// count of 2. NrOfImages is set to the image count, not the sum of the category
				// counts.
				foreach( DataObject dataObject in personalImages )
				{
					CategoryList categories = dataObject.Categories;
					foreach( Category category in categories )
					{
						Category existingCategory = myPicturesCategories.GetCategoryById(category.Id);
						if( existingCategory != null )
						{
							existingCategory.NrOfImages++;
						}
						else
						{
							Category newCategory = new Category(category.Name, category.Id);
							newCategory.NrOfImages = 1;
							myPicturesCategories.Add(newCategory);
						}
					}
				}
				myPicturesAlbum.NrOfImages = personalImages.Count;
				atc_tree.AddAlbumListToTreeViewNode(MenuModeTypes.Personal, myPicturesAlbum, false, "EditMainFrameset.aspx", "IS_Main", AlbumTreeFlags.DefaultAlbumDisplay);
			}

			//uploadalbums are only shown outside applicationmode, and if user have the right to see them
			if(this.IsUploadAlbumRight && !IsApplicationInApplicationMode)
			{
				Album uploadAlbum = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum"), -1);
				rootList = uploadAlbum.ChildAlbums;
				// GetUploadAlbums fills the list it is given. The upload node's total is the sum
				// of its child albums' NrOfImages.
				DataFactory.Instance.GetUploadAlbums(this.CurrentUser, rootList);
				uploadAlbum.NrOfImages = 0;
				for(int i = 0; i < rootList.Count; ++i)
				{
					uploadAlbum.NrOfImages += rootList[i].NrOfImages;
				}
				atc_tree.AddAlbumListToTreeViewNode(MenuModeTypes.Upload, uploadAlbum, true, "EditMainFrameset.aspx", "IS_Main", AlbumTreeFlags.DefaultUploadAlbumDisplay, this.ReloadMenuAlbum);
			}

			// If the user is allowed to read the archive, add that album as a folder.
			if(this.IsArchiveAlbumRight && !IsApplicationInApplicationMode)
			{
				Album diskArchiveAlbum = new Album("Archive Album", -2);
				diskArchiveAlbum.TranslatedName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum");
				rights = EffectiveAlbumRights.Use;
				if ((this.ApplicationMode & ApplicationModes.Add) == 0)
				{
					rights |= EffectiveAlbumRights.View;
				}
				// The root is fetched again with different flags, and its children are reused
				// under the archive pseudo-album.
				rootAlbum = DataFactory.Instance.GetAlbumWithItemCount(0, this.CurrentUser, rights, true, true, false);
				diskArchiveAlbum.ChildAlbums = rootAlbum.ChildAlbums;
				diskArchiveAlbum.NrOfImages = 0;

				// Remove empty albums from the tree.
				AlbumEnumerator en = diskArchiveAlbum.ChildAlbums.GetAlbumEnumerator(true);
				AlbumList emptyFolders = new AlbumList();
				while(en.MoveNext())
				{
					Album current = en.CurrentAlbum;
					if(current.NrOfImagesRecursive == 0)
					{
						emptyFolders.Add(current);
					}
					diskArchiveAlbum.NrOfImages += current.NrOfImages;
				}
				foreach(Album emptyFolder in emptyFolders)
				{
					diskArchiveAlbum.ChildAlbums.RemoveById(emptyFolder.Id, true);
				}
				diskArchiveAlbum.ChildAlbums.SortByTranslatedName();
				atc_tree.AddAlbumListToTreeViewNode(MenuModeTypes.Archive, diskArchiveAlbum, true, "EditMainFrameset.aspx", "IS_Main", AlbumTreeFlags.DefaultArchiveAlbumDisplay, this.ReloadMenuAlbum);
			}

			// If the user is allowed to read the shopping album, add that album as a folder.
			if (this.IsShoppingAlbumRight && !IsApplicationInApplicationMode)
			{
				Album shoppingAlbum = new Album("Shopping Album", -3);
				shoppingAlbum.TranslatedName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum");
				rootList = shoppingAlbum.ChildAlbums;
				DataFactory.Instance.GetShoppingAlbums(this.CurrentUser, rootList);
				shoppingAlbum.NrOfImages = 0;
				for(int i = 0; i < rootList.Count; ++i)
				{
					shoppingAlbum.NrOfImages += rootList[i].NrOfImages;
					// Each shopping status album is named by its Name appended to a translation
					// key path.
					rootList[i].TranslatedName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbumStatus/" + rootList[i].Name);
				}
				atc_tree.AddAlbumListToTreeViewNode(MenuModeTypes.Shopping, shoppingAlbum, true, "EditMainFrameset.aspx?showpage=orderlist.aspx", "IS_Main", AlbumTreeFlags.DefaultShoppingAlbumDisplay, this.ReloadMenuAlbum);
			}

			// If no node was added at all, the tree shows the access-denied message, and search
			// and advanced search are disabled.
			if (atc_tree.RootNode.Count <= 0)
			{
				atc_tree.NoItemsMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/AccessDenied");
				this.btnSearch.Disabled = true;
				this.lnkAdvancedSearch.Visible = false;
			}
		}
		#endregion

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
	}
}
