/*
 * Builds the left-hand album tree menu for the edit interface. It also handles a request that
 * switches the upload component between the old ActiveX control and form upload. Page_Load first
 * checks for that switch request: it flips a cookie-backed setting and redirects, so the rest of
 * the page does not run. Otherwise ShowExtendedMenu fills the extendedTree control with links,
 * icons and the special albums, and the page sets panel visibility, the search button text and a
 * hidden application-mode field. The special albums (upload -1, archive -2, shopping -3, personal
 * -4, plus the root) are built on first access and cached in fields for the rest of the request.
 * Rights checks go through DataFactory.Instance for CurrentUser.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using EPiServer;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Web.UI;
using ImageStoreNET.Controls;
using ImageStoreNET.Classes;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;



namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Left side menu (tree control)
	/// </summary>
	public class Menu2 : ImageStoreNET.Edit.EditBaseForm
	{
		protected System.Web.UI.HtmlControls.HtmlTableCell MenuData;
		protected System.Web.UI.WebControls.Panel pnlAddImage;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnSearch;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkAdvancedSearch;
		protected System.Web.UI.HtmlControls.HtmlInputHidden applicationMode;
		protected ImageStoreNET.Controls.ExtendedAlbumTreeControl extendedTree;
		protected Translate Translate1;
		protected Translate Translate2;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
	

		/// <summary>
		/// Holds "true" or "false" once resolved for this request; null means neither the cookie
		/// nor the configured default has been read yet.
		/// </summary>
		private string _useOldActiveXUploadComponent=null;	
		private string _parameterImageID;
		private string _messageSoapNotInstalled;
		private string _connectionFailedMessage;		
		private string _clientDeployURL;	
		private string _help2Url;
		/// <summary>
		/// Int32.MinValue marks that the album id has not yet been read from the request.
		/// </summary>
		private int _preSelectedAlbumID=Int32.MinValue;
		private Album _shoppingAlbum;
		private Album _personalAlbum;
		private Album _uploadedFilesAlbum;
		private Album _rootAlbum;
		private Album _archiveAlbum;
		private string _webServiceURL;

		/// <summary>
		/// Any rights value above zero counts as having the right; any exception from the lookup
		/// gives false.
		/// </summary>
		public bool IsUploadAlbumRight 
		{
			get
			{
				try
				{
					return DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight,CurrentUser).Value > 0;				
				}
				catch {}
				return false;
			}
		}

		/// <summary>
		/// Same rule as the upload right: a value above zero grants archive read, and a failed
		/// lookup gives false.
		/// </summary>
		public bool IsArchiveAlbumRight
		{
			get
			{
				try
				{
					return DataFactory.Instance.GetEffectiveRights(RightsType.ArchiveAlbumRead,CurrentUser).Value > 0;				
				}
					
				catch (Exception ){}
				return false;
			}
		}

		/// <summary>
		/// The getter checks in this order: widget mode forces false; if configuration enables the
		/// old component and toggling is not allowed, it is forced true; otherwise the cookie
		/// decides, falling back to the configured default. Example: config true, toggle allowed,
		/// cookie "false" gives false. The setter also updates the cached string, so reads later in
		/// the same request see the new value.
		/// </summary>
		public bool UseOldActiveXUploadComponent
		{
			get
			{
				if ((ApplicationMode & ApplicationModes.Widget) > 0)
					return false;
				
				if (DataFactory.Instance.UseOldActiveXUploadComponent && !AllowOldActiveXUploadComponentToggle)
					return true;

				if (_useOldActiveXUploadComponent==null)
				{
					HttpCookie cookie = Request.Cookies["UseOldActiveXUploadComponent"];
					if (cookie==null) 
						_useOldActiveXUploadComponent = DataFactory.Instance.UseOldActiveXUploadComponent ? "true" : "false";
					else 
						_useOldActiveXUploadComponent = cookie.Value;
				}
				// The comparison is exact and case-sensitive, so any cookie value other than
				// "true" means false.
				return _useOldActiveXUploadComponent.Equals("true");
			}
			set
			{
				HttpCookie cookie = new HttpCookie("UseOldActiveXUploadComponent",(value ? "true" : "false"));
				cookie.Expires = DateTime.Now.AddYears(10);
				Response.Cookies.Add(cookie);
				_useOldActiveXUploadComponent = (value ? "true" : "false");
			}
		}
		
		/// <summary>
		/// Offers the component the user would switch to: while the old ActiveX component is in
		/// use, the text offers form upload.
		/// </summary>
		protected string ToggleUploadLinkText
		{
			get 
			{
				if (UseOldActiveXUploadComponent)
					return ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UseFormUpload");
				else
					return ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UseActiveXUpload");
			}
		}
		
		/// <summary>
		/// Toggling is never offered in widget mode, whatever the configuration says.
		/// </summary>
		protected bool AllowOldActiveXUploadComponentToggle 
		{
			get
			{
				if ((ApplicationMode & ApplicationModes.Widget) > 0)
					return false;
				else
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
				if (_parameterImageID == null)
					_parameterImageID = PARAMETER_IMAGEID;
				return _parameterImageID;
			}
		}

		protected string MessageSoapNotInstalled
		{
			get
			{
				if (_messageSoapNotInstalled == null)
				{
					_messageSoapNotInstalled = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/MessageSoapNotInstalled");
				}
				return _messageSoapNotInstalled;
			}
		}

		protected string ConnectionFailedMessage
		{
			get
			{
				if (_connectionFailedMessage == null)
				{
					_connectionFailedMessage = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/WebServiceConnectionFailedMessage");
				}
				return _connectionFailedMessage;
			}
		}

		protected string ClientDeployURL
		{
			get
			{
				if (_clientDeployURL == null)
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
				if (_help2Url == null)
				{
					_help2Url = HelpBaseUrl + "QuickHelp/AddImageToIV.html";
				}
				return _help2Url;
			}
		}

		/// <summary>
		/// Synthetic album with id -3 whose children are filled by GetShoppingAlbums. Its image
		/// count is the sum of its children's counts, so children with 2 and 5 images give 7. Each
		/// child's display name comes from a translation key ending in that child's Name.
		/// </summary>
		Album ShoppingAlbum
		{
			get
			{
				if (_shoppingAlbum == null)
				{
					_shoppingAlbum = new Album("Shopping Album", -3);
					_shoppingAlbum.TranslatedName = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum");
					AlbumList collection = _shoppingAlbum.ChildAlbums;
					DataFactory.Instance.GetShoppingAlbums(CurrentUser,collection);
					// Reset before summing, so only the children's counts make up the total.
					_shoppingAlbum.NrOfImages=0;
					for (int i=0; i<collection.Count; i++)
					{
						_shoppingAlbum.NrOfImages += collection[i].NrOfImages;
						collection[i].TranslatedName =  ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbumStatus/" + collection[i].Name);
					}

				}
				return _shoppingAlbum;

			}
		}

		Album PersonalAlbum
		{
			get
			{
				if ( _personalAlbum == null) 
				{
					_personalAlbum = DataFactory.Instance.GetTreeAlbum(-4,CurrentUser,true,true,false);
					_personalAlbum.TranslatedName = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/PersonalAlbum","My files");
				}
				return _personalAlbum;
			}
		}
		/// <summary>
		/// Synthetic album with id -1 whose children come from GetUploadAlbums. The children are
		/// sorted by translated name before display, and the parent's count is the sum of theirs.
		/// </summary>
		Album UploadedFilesAlbum
		{
			get
			{
				if ( _uploadedFilesAlbum == null) 
				{
					_uploadedFilesAlbum = new Album(ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum"), -1);
					AlbumList collection = _uploadedFilesAlbum.ChildAlbums;
					DataFactory.Instance.GetUploadAlbums(CurrentUser,collection);
					_uploadedFilesAlbum.NrOfImages=0;
					collection.SortByTranslatedName();
					foreach (Album album in collection) 
					{
						_uploadedFilesAlbum.NrOfImages += album.NrOfImages;
					}
				}
				return _uploadedFilesAlbum;
			}
		}

		protected Album RootAlbum
		{
			get
			{
				if ( _rootAlbum == null) 
				{
					_rootAlbum = DataFactory.Instance.GetTreeAlbum(DataFactory.Instance.RootAlbum.Id,CurrentUser,true,true,false);
					_rootAlbum.TranslatedName = DataFactory.Instance.RootAlbum.TranslatedName;
				}
				return _rootAlbum;
			}
		}

		/// <summary>
		/// Built only when the user has the archive read right. Otherwise the getter returns null,
		/// and the rights lookup runs again on each access. ShowExtendedMenu assigns this value
		/// unconditionally, so the tree receives null in that case.
		/// </summary>
		protected Album ArchiveAlbum
		{
			get
			{
				if ( _archiveAlbum == null && IsArchiveAlbumRight)
				{
					_archiveAlbum  = DataFactory.Instance.GetTreeAlbum(-2,CurrentUser,true,true,true);
					_archiveAlbum.Name = "Archived files";
					_archiveAlbum.TranslatedName = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum");
					AlbumList collection = _archiveAlbum.ChildAlbums;
					// Unlike the shopping and upload albums, the children here are already loaded
					// by GetTreeAlbum; only the parent's total is recomputed from them.
					_archiveAlbum.NrOfImages=0;
					foreach (Album album in collection) 
						_archiveAlbum.NrOfImages += album.NrOfImages;

				}
				return _archiveAlbum;
			}
		}

		protected string WebServiceURL
		{
			get
			{
				if (_webServiceURL == null)
				{
					_webServiceURL = DataFactory.Instance.WebServiceURL;
				}
				return _webServiceURL;
			}
		}

		protected int PreSelectedAlbumID
		{
			get 
			{
				if (_preSelectedAlbumID == Int32.MinValue) 
				{
					_preSelectedAlbumID = StringUtil.ToInt(Request[PARAMETER_RELOADMENUALBUM]);
				}
				return _preSelectedAlbumID;
			}
		}
		/// <summary>
		/// The toggle request is handled before anything else, because the redirect ends the
		/// response and the menu does not need to be built on that request.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{			
			string toggleFlag = Request["toggleUploadComponent"];
			// Example: a request with the query string a=1&toggleUploadComponent=1 flips the
			// setting and redirects to Menu2.aspx?a=1. The reloaded page then carries no toggle,
			// so it does not flip the setting back.
			if (toggleFlag!=null && toggleFlag.Length > 0)
			{
				if (UseOldActiveXUploadComponent)
					UseOldActiveXUploadComponent=false;
				else
					UseOldActiveXUploadComponent=true;
			
				string redirectUrl="Menu2.aspx";
			
				string[] keys = Request.QueryString.AllKeys;
				// With zero keys or one key, the redirect goes to the bare page with no query
				// string.
				if (keys.Length > 1)
				{
					redirectUrl+="?";
					for(int i=0;i<keys.Length;i++)
					{
						// Keys that are null, meaning values without a name, are skipped along
						// with the toggle key.
						if (keys[i]!=null && !keys[i].Equals("toggleUploadComponent"))
							redirectUrl+=keys[i]+"="+Request.QueryString[keys[i]]+"&";
					}
					// Removes the trailing ampersand. If every key was skipped, the URL keeps its
					// lone "?".
					if (redirectUrl.EndsWith("&")) 
						redirectUrl = redirectUrl.Substring(0,redirectUrl.Length-1);
				}
				// Response.Redirect with a single argument ends the response, so the menu-building
				// code below does not run for a toggle request.
				Response.Redirect(redirectUrl);
			}
		
			ShowExtendedMenu();

			// In application mode the add-image panel is always shown; otherwise it depends on the
			// upload right.
			if (IsApplicationInApplicationMode)
			{
				pnlAddImage.Visible=true;
			}
			else
			{
				pnlAddImage.Visible = IsUploadAlbumRight;
			}
			btnSearch.Value = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/SearchButton");
			// The ApplicationModes flags are written out as their decimal integer value.
			applicationMode.Value = ""+(int)ApplicationMode;
		}

		/// <summary>
		/// Configures every property of the tree control for this request. The album link URLs end
		/// with an empty albumId= or categoryId= parameter, left open for a value to follow. The
		/// personal and upload links fix albumId to -4 and -1, matching the synthetic albums' ids.
		/// </summary>
		private void ShowExtendedMenu()
		{	
			lnkAdvancedSearch.HRef=AppendNeccessaryParametersToUrl("EditMainFrameset.aspx");
			// Uses "&" when the frameset URL already carries a query string and "?" when it does
			// not, so ShowPage is always a valid parameter.
			if (lnkAdvancedSearch.HRef.IndexOf("?") > -1)
				lnkAdvancedSearch.HRef += "&ShowPage=AdvSearchForm.aspx";
			else
				lnkAdvancedSearch.HRef += "?ShowPage=AdvSearchForm.aspx";
									
			extendedTree.DisplayNumberOfImages=true;
			extendedTree.TreeNodeStateImagePath=EPiServer.Global.EPConfig.RootDir+ "ImageStoreNET/Images/Tree/";
			extendedTree.ShowRegularAlbums = true;
			extendedTree.RootAlbum = RootAlbum;
			extendedTree.RootAlbumID = DataFactory.Instance.RootAlbum.Id;
			extendedTree.TreeNodeProducer = "EditTreeNodeProducer.aspx";
			extendedTree.ClosedAlbumIcon = extendedTree.TreeNodeStateImagePath+"folder.gif";
			extendedTree.ExpandedAlbumIcon = extendedTree.TreeNodeStateImagePath+"folder_open.gif";
			extendedTree.AlbumLinkTarget = "IS_Main";
			// When the mode parameter is present, it is URL-encoded into the link. When it is
			// absent, the placeholder "1=1" keeps the following "&CurrentPage=1" part well formed.
			extendedTree.AlbumLinkURL="EditMainFrameset.aspx?"+(Request[PARAMETER_MODE]!=null?"mode="+HttpUtility.UrlEncode(Request[PARAMETER_MODE]):"1=1")+"&CurrentPage=1&imageScope=1&ApplicationMode="+ ((int)ApplicationMode)+"&albumId=";
			extendedTree.DisplayAlbumCategories=true;
			extendedTree.LockIcon = extendedTree.TreeNodeStateImagePath+"lock.gif";
			if (DataFactory.Instance.EnableMyPicturesAlbum) 
			{
				extendedTree.ShowPersonalAlbum=true;
				extendedTree.PersonalAlbum = PersonalAlbum;
			} 
			else 
			{
				extendedTree.ShowPersonalAlbum=false;
			}
			
			extendedTree.PersonalAlbumLinkURL="EditMainFrameset.aspx?CurrentPage=1&imageScope=1&ApplicationMode="+((int)ApplicationMode)+"&mode="+MenuModeTypes.Personal+"&albumId="+(-4)+"&categoryId=";
			extendedTree.ShowUploadAlbum = IsUploadAlbumRight; 
			extendedTree.UploadedFilesAlbum = UploadedFilesAlbum;
			extendedTree.UploadAlbumLinkURL = "EditMainFrameset.aspx?CurrentPage=1&imageScope=1&ApplicationMode="+((int)ApplicationMode)+"&mode="+MenuModeTypes.Upload+"&albumId="+(-1)+"&categoryId=";
			
			// The archive node is shown only with the archive right, only when the Add flag is not
			// set in ApplicationMode, and never in application mode.
			extendedTree.ShowArchiveAlbum = IsArchiveAlbumRight && (ApplicationMode & ApplicationModes.Add) != ApplicationModes.Add && !IsApplicationInApplicationMode;
			extendedTree.ArchiveAlbum = ArchiveAlbum;
			extendedTree.ArchiveAlbumLinkURL="EditMainFrameset.aspx?mode="+MenuModeTypes.Archive+"&CurrentPage=1&imageScope=1&ApplicationMode="+((int)ApplicationMode)+"&albumId=";
			extendedTree.ClosedArchiveAlbumIcon = extendedTree.TreeNodeStateImagePath+"archive.gif";
			extendedTree.ExpandedArchiveAlbumIcon = extendedTree.TreeNodeStateImagePath+"expandedArchive.gif";
			extendedTree.RootAlbumURL= IS_MainSource;
			extendedTree.ClosedUploadAlbumIcon = extendedTree.TreeNodeStateImagePath+"uploadAlbum.gif";
			extendedTree.ExpandedUploadAlbumIcon= extendedTree.TreeNodeStateImagePath+"uploadAlbum.gif";
			extendedTree.UploadAlbumPersonNodeIcon = extendedTree.TreeNodeStateImagePath+"person.gif";
			extendedTree.ClosedPersonalAlbumIcon = extendedTree.TreeNodeStateImagePath+"person.gif";
			extendedTree.ExpandedPersonalAlbumIcon = extendedTree.TreeNodeStateImagePath+"person.gif";
			extendedTree.ClosedRootNodeIcon = extendedTree.TreeNodeStateImagePath+"root.gif";
			extendedTree.ExpandedRootNodeIcon=extendedTree.TreeNodeStateImagePath+"root.gif";
			extendedTree.CategoryIcon = extendedTree.TreeNodeStateImagePath+"category.gif";

			extendedTree.SelectedAlbumID=PreSelectedAlbumID;
			extendedTree.AlbumPathProducer="EditAlbumPathProducer.aspx";
			extendedTree.MinimumRightsBits=16;
			
			// The order album is only built and shown with the shopping right outside application
			// mode, so GetShoppingAlbums is not called otherwise.
			if (IsShoppingAlbumRight && !IsApplicationInApplicationMode)
			{
				extendedTree.ShowOrderAlbum = true;
				extendedTree.OrderAlbum = ShoppingAlbum;
				extendedTree.OrderAlbumLinkURL="EditMainFrameset.aspx?showpage=orderlist.aspx&CurrentPage=1&imageScope=1&ApplicationMode="+((int)ApplicationMode)+"&mode="+MenuModeTypes.Shopping+"&albumId=";
				extendedTree.ClosedOrderAlbumIcon = extendedTree.TreeNodeStateImagePath+"orders.gif";
				extendedTree.ExpandedOrderAlbumIcon = extendedTree.TreeNodeStateImagePath+"orders.gif";
			}
		}
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent wires Page_Load to the Load event before base.OnInit runs, so the
		/// handler is in place when Load fires.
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
	}
} 
