/*
 * Builds HTML context menus for the album tree, the admin album tree and the image list, and
 * returns them to script callers in AjaxResponse.HTML. Each menu method picks its entries from
 * album identity, effective rights, request mode flags and a favorites cookie. Every entry is
 * rendered through GenerateMenuItem as a list item whose onclick calls a client-side function. For
 * the image list, the caller's control client ID is prefixed to function names, so it is first
 * checked to hold only identifier characters.
 */
using System;
using System.Linq;
using System.Web;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Services;
using System.ComponentModel;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS;
using System.Collections;

namespace ImageStoreNET.WS.Ajax
{
	[WebService(Namespace = "http://tempuri.org/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	[ScriptService]
	public class ContextMenuService : AjaxBaseService
	{
		/// <summary>
		/// Combines two upload rights of the current user into a bit value: 1 when the
		/// UploadAlbumRight lookup has a positive value and 2 for UploadAlbumAdmin, so both give 3
		/// and neither gives 0. Any exception during the lookups yields a Rights built without
		/// setting Value.
		/// </summary>
		public Rights UploadRights
		{
			get
			{
				try
				{
					int tmpValue = 0;
					Rights tmpRights = DataFactory.Instance.GetEffectiveRights( RightsType.UploadAlbumRight, CurrentUser);
					if (tmpRights != null && tmpRights.Value > 0)
					{
						tmpValue = tmpValue | 1;
					}
					tmpRights = DataFactory.Instance.GetEffectiveRights( RightsType.UploadAlbumAdmin, CurrentUser);
					if (tmpRights != null && tmpRights.Value > 0)
					{
						tmpValue = tmpValue | 2;
					}
					return new Rights( RightsType.None) {Value = tmpValue};
				}
				catch (Exception)
				{
					return new Rights( RightsType.None);
				}
			}
		}
       
		/// <summary>
		/// Heads the menu with the album's HTML-encoded name, falling back to a "Not found" album
		/// with ID 0 when the ID is not indexed. Editing entries appear only when HasAccess grants
		/// the checked right on this album. Delete, cut and rename are withheld for the root album,
		/// and the disable entry is always added.
		/// </summary>
		[WebMethod]
		public AjaxResponse GetTreeContextMenu(int albumID)
		{
			// Create the response
			AjaxResponse response = new AjaxResponse();

			// Get the album that the menutrigger is placed at
			Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumID) ?? new Album("Not found", 0);

			StringBuilder html = new StringBuilder();
			html.Append("<div class=\"inner\"><h2>" + HttpUtility.HtmlEncode(album.TranslatedName) + "</h2><ul>");
            if (DataFactory.Instance.HasAccess(albumID, 32, CurrentUser))
            {
				html.Append(GenerateMenuItem("albumMenuNew",TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/NewAlbumButton"), "return createSubAlbum", albumID));
				if (album.Id != DataFactory.Instance.RootAlbum.Id)
				{
					html.Append(GenerateMenuItem("albumMenuDelete",TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/DeleteButton"), "return deleteAlbum", albumID));
					html.Append(GenerateMenuItem("albumMenuCut",TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/CutButton"), "return cutAlbum", albumID));
					// Rename gets the album name as a second, quoted script argument, escaped with
					// EscapeQuotes; for album 7 named Trip the call renders as renameAlbum( 7,
					// 'Trip' ).
					html.Append(GenerateMenuItem("albumMenuRename",TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/RenameButton"), "return renameAlbum", albumID, "'" + Se.AlteTec.Web.JScriptUtil.EscapeQuotes(album.Name) + "'"));
				}
				html.Append(GenerateMenuItem("albumMenuPaste",TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/PasteButton"), "return pasteAlbum", albumID));
				html.Append(GenerateMenuItem("albumMenuRefresh",TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/RefreshButton"), "return refresh", albumID));
			}
			html.Append(GenerateMenuItem("menuItemDisableContextMenu",TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Toolbar/DisableContextMenu"), "DisableContextMenu()"));
			html.Append("</ul></div>");

			response.HTML = html.ToString();

			return response;
		}

		/// <summary>
		/// Gets the admin tree context menu.
		/// </summary>
		/// <param name="albumID">The album ID.</param>
		/// <returns></returns>
        [WebMethod]
		public AjaxResponse GetAdminTreeContextMenu(int albumID)
		{
			// Get the album that the menutrigger is placed at
            Album album;
            // Only positive IDs are looked up in the album index. Zero and negative IDs map to
            // placeholder albums named from translation keys, with -2 and -3 sharing the same key,
            // and any other value gives "Not found".
            if (albumID > 0)
            {
                album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumID) ?? new Album("Not found", 0);
            }
            else
            {
                switch (albumID)
                {
                    case -1:
						album = new Album(TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/UploadAlbum"), -1);
                        break;
                    case -2:
						album = new Album(TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum"), -2);
                        break;
                    case -3:
						album = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum"), -3);
                        break;
                    case -4:
						album = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/PersonalAlbum"), -4);
                        break;
					case -5:
						album = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum"), -5);
						break;
                    default:
                        album = new Album("Not found", 0);
                        break;
                }
            }


			// Create the response
			AjaxResponse response = new AjaxResponse();

			StringBuilder html = new StringBuilder();
			html.Append("<div class=\"inner\"><h2>" + HttpUtility.HtmlEncode(album.TranslatedName) + "</h2><ul>");
			// Only albums with a positive Id get editing entries, so the placeholders from the
			// switch and the "Not found" fallback show just the disable entry. Unlike the plain
			// tree menu, this one has no rights check and no rename entry.
			if (album.Id > 0)
			{
				html.Append(GenerateMenuItem("albumMenuNew", TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/NewAlbumButton"), "return createSubAlbum", albumID));
				if (album.Id != DataFactory.Instance.RootAlbum.Id)
				{
					html.Append(GenerateMenuItem("albumMenuDelete", TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/DeleteButton"), "return deleteAlbum", albumID));
					html.Append(GenerateMenuItem("albumMenuCut", TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/CutButton"), "return cutAlbum", albumID));
				}
				html.Append(GenerateMenuItem("albumMenuPaste", TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/PasteButton"), "return pasteAlbum", albumID));
				html.Append(GenerateMenuItem("albumMenuRefresh", TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/RefreshButton"), "return refresh", albumID));
			}
			
			html.Append(GenerateMenuItem("menuItemDisableContextMenu", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/DisableContextMenu"), "return DisableContextMenu()"));
			html.Append("</ul></div>");

			response.HTML = html.ToString();
			// ParentID echoes the requested ID back to the caller, including the negative
			// placeholder IDs.
			response.ParentID = albumID;
			return response;
		}

		[WebMethod]
        public AjaxResponse GetImageListContextMenu(string controlClientID, int[] selectedFiles, int applicationMode)
		{
			// controlClientID is concatenated into function names such as <id>InsertFiles, so any
			// value with characters other than letters, digits, underscore and dollar is rejected.
			if (!IsClientIdentifier(controlClientID))
				throw new ArgumentException("Invalid control client ID", "controlClientID");

			// applicationMode is a bit set, and each Disable flag is tested on its own; for
			// example, a value combining DisableEditor and DisableInsert removes the edit entry
			// and all three insert entries.
			ApplicationModes2 currentMode = (ApplicationModes2)applicationMode;

			bool disableNonImages = (currentMode & ApplicationModes2.DisableNonImages) == ApplicationModes2.DisableNonImages;
			bool disableLink = (currentMode & ApplicationModes2.DisableLinkInsert) == ApplicationModes2.DisableLinkInsert;
			bool disableMultipleInsert = (currentMode & ApplicationModes2.DisableMultipleInserts) == ApplicationModes2.DisableMultipleInserts;
			bool disableEditor = (currentMode & ApplicationModes2.DisableEditor) == ApplicationModes2.DisableEditor;
			bool disableInsert = (currentMode & ApplicationModes2.DisableInsert) == ApplicationModes2.DisableInsert;

			bool showEdit = true;
			bool isInTrashedView=false;
			
			AjaxResponse response = new AjaxResponse();

			StringBuilder html = new StringBuilder();
			html.Append("<div class=\"inner\"><ul class=\"noheading\">");

			ImageStoreNET.Classes.Data.EffectiveAlbumRights totalRights = ImageStoreNET.Classes.Data.EffectiveAlbumRights.None;
			HttpContext context = HttpContext.Current;

		    // File-specific entries are built only when there is a current HTTP context and at
		    // least one selected file; otherwise the menu holds just select-all and disable.
		    if (context != null && selectedFiles != null && selectedFiles.Length > 0)
			{
				DataObjectList dataObjects = AjaxImageService.GetDataObjects(selectedFiles);
				// Returns null, not an empty menu, when none of the selected IDs resolve to data
				// objects.
				if (dataObjects.Count == 0)
					return null;

				Hashtable foundAlbums = new Hashtable();

				StringBuilder fileIDs = new StringBuilder();
				foreach (DataObject dataObject in dataObjects)
				{
					if (fileIDs.Length > 0)
						fileIDs.Append( ",");

					fileIDs.Append(dataObject.Id);

					// A single non-image in the selection turns off entries that require images,
					// such as edit and thumbnail insert.
					if (!dataObject.IsImage)
						showEdit = false;

					// Files in album -1 are treated as trashed, and when the user has any upload
					// right, totalRights is set to move, change, delete and view. Other files OR
					// their direct album rights into the total, so a right held in any one file's
					// album counts for the whole selection.
					if (dataObject.AlbumId == -1)
					{
						if (UploadRights.Value > 0)
							totalRights = ImageStoreNET.Classes.Data.EffectiveAlbumRights.Move | ImageStoreNET.Classes.Data.EffectiveAlbumRights.Change | ImageStoreNET.Classes.Data.EffectiveAlbumRights.Delete | ImageStoreNET.Classes.Data.EffectiveAlbumRights.View;
					}
					else
						totalRights = (EffectiveAlbumRights) ((byte)totalRights | (byte)DataFactory.Instance.GetDirectUserRights( dataObject.AlbumId, CurrentUser));

					if (!foundAlbums.Contains(dataObject.AlbumId))
					{
						Album albumForFile = DataFactory.Instance.RootAlbum.GetIndexedAlbum(  dataObject.AlbumId );
						if (albumForFile != null)
							foundAlbums.Add(  albumForFile.Id, albumForFile);
					}

					if( dataObject.AlbumId==-1)
					{
					    isInTrashedView=true;
					}
				}

				// Example: View|Delete rights, two selected files and DisableMultipleInserts set
				// give showInsert false, so no insert entries, while showDelete is true. View,
				// download, statistics and change original need exactly one selected file.
				bool canView = (totalRights & ImageStoreNET.Classes.Data.EffectiveAlbumRights.View) == ImageStoreNET.Classes.Data.EffectiveAlbumRights.View;
				bool canChange = (totalRights & ImageStoreNET.Classes.Data.EffectiveAlbumRights.Change) == ImageStoreNET.Classes.Data.EffectiveAlbumRights.Change;
				bool canDelete = (totalRights & ImageStoreNET.Classes.Data.EffectiveAlbumRights.Delete) == ImageStoreNET.Classes.Data.EffectiveAlbumRights.Delete;
				bool singleFile = selectedFiles.Length == 1;

				bool showInsert = !disableInsert && canView && (singleFile || !disableMultipleInsert);
				bool addImage = showInsert && (showEdit || !disableNonImages);
				bool addThumbImage = showInsert && showEdit && !disableLink;
				bool addLink = showInsert && !disableLink;
				bool editImage = singleFile && !disableEditor && showEdit;
				bool showView = singleFile && canView;
				bool showDelete = canDelete;
				bool showEditProperties = canChange;
				bool showChangeOriginal = singleFile && canChange;

				bool showStatistics = singleFile && canView;
				bool showDownload = singleFile && canView;


				if( addImage)
				{
					// The insert call gets the comma-separated IDs of the resolved objects and
					// whether all of them are images, for example ctl1InsertFiles('12,40', true).
					html.Append( GenerateMenuItem( "menuItemInsertImages", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/AddImage"), controlClientID + "InsertFiles('" + fileIDs + "', " + (showEdit ? "true": "false" ) + ")"));
				}

				if( addThumbImage)
				{
					html.Append( GenerateMenuItem( "menuItemInsertThumbnailedImages", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/InsertThumbnailedImages"), controlClientID + "InsertThumbnailedFiles()"));
				}

				if( addLink)
				{
					html.Append( GenerateMenuItem( "menuItemInsertLinks", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/AddAnchor"), controlClientID + "InsertLinks()"));
				}


				if( editImage)
				{
					// Edit passes the first selected ID; editImage already requires a single file.
					html.Append( GenerateMenuItem( "menuItemEditImage", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/EditImage"), controlClientID + "EditImage", selectedFiles[0]));
				}


				if( showView)
				{
					html.Append( GenerateMenuItem( "menuItemViewFile", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ViewImage"), controlClientID + "DoubleClick()"));
				}

				if( showDelete)
				{
					html.Append( GenerateMenuItem( "menuItemDeleteImage", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/DeleteImage"), controlClientID + "DeleteImage()"));
				}

				#region Edit properties
				if (showEditProperties)
				{
					html.Append(GenerateMenuItem("menuItemEditProperties", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/EditProperties"), controlClientID + "EditImageProperties()"));
				}
				#endregion

				if( showChangeOriginal)
				{
					html.Append( GenerateMenuItem( "menuItemChangeOriginal", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ChangeOriginal"), controlClientID + "ChangeOriginal()"));
				}

				if( showStatistics)
				{
					html.Append( GenerateMenuItem( "menuItemShowUsage", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ShowUsage"), controlClientID + "ShowUsage()"));
				}

				if( showDownload)
				{
					html.Append( GenerateMenuItem( "menuItemDownloadFile", TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/DownloadImage"), controlClientID + "DownloadFile()"));
				}
			    bool showRemoveFav = false;

                #region Favorites
                // Favorites come from the IVFavoritAlbums cookie as comma-separated values, and
                // showRemoveFav is true when any selected ID matches one. For example, cookie
                // "12,40" with selection [40, 7] shows a remove entry instead of an add entry.
                if (System.Web.HttpContext.Current != null)
                {
                    var cookie = System.Web.HttpContext.Current.Request.Cookies["IVFavoritAlbums"];
                    if (cookie != null)
                    {
                        if (!string.IsNullOrEmpty(cookie.Value))
                        {
                            string[] currentFavourites = cookie.Value.Split(',');
                            if(currentFavourites.Length>0)
                            {
                                showRemoveFav = selectedFiles.Select(selectedFile => currentFavourites.Any(favourite => selectedFile.ToString().Equals(favourite))).Any(b => b);
                            }
                        }
                    }
                }
                // fileString joins the requested IDs, not only the resolved ones, so [40, 7]
                // becomes "40,7" and is passed as one quoted argument.
                string fileString="";
                for(int i=0; i<selectedFiles.Length; i++)
                {
                    fileString+= selectedFiles[i].ToString();
                    if(i!= selectedFiles.Length-1) fileString+= ",";
                }
			    // The add entry is suppressed when any selected file lies in album -1, but the
			    // remove entry is shown either way.
			    if (!showRemoveFav)
			    {
			        if(!isInTrashedView)
			        {
                        html.Append(GenerateMenuItem("menuFavorite", TranslateClass.Translate("/ImageStoreEPi/Favorites/AddToFavorites"), "return addToFavorites", "'" + fileString + "'"));
			        }
			    }
			    else
			    {
                    html.Append(GenerateMenuItem("menuRemoveFavorite", TranslateClass.Translate("/ImageStoreEPi/Favorites/RemoveFromFavorites"), "return removeFromFavorites", "'" + fileString + "'"));
			    }
                #endregion
			}

			// Select-all and disable are appended whether or not any files were selected.
			html.Append(GenerateMenuItem("menuItemSelectAll", TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Toolbar/SelectAll"), "return selectAllFiles", "'" + controlClientID + "'" ));       
			html.Append(GenerateMenuItem("menuItemDisableContextMenu", TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Toolbar/DisableContextMenu"), "DisableContextMenu()"));

			html.Append("</ul></div>");
			response.HTML = html.ToString();
			return response;
		}

		/// <summary>
		/// Accepts null or empty, and otherwise only strings made of characters that
		/// char.IsLetterOrDigit accepts plus underscore and dollar.
		/// </summary>
		private static bool IsClientIdentifier(string value)
		{
			if (string.IsNullOrEmpty(value))
				return true;
			foreach (char c in value)
			{
				if (!char.IsLetterOrDigit(c) && c != '_' && c != '$')
					return false;
			}
			return true;
		}

		/// <summary>
		/// Renders one list item with a link whose onclick is the script followed by "; return
		/// false;", so the # href is not followed. With parameters the script becomes onclick( p1,
		/// p2 ). Without parameters, onclick is used as given, so callers write their own
		/// parentheses.
		/// </summary>
		private static string GenerateMenuItem(string iconClass, string text, string onclick,params object[] onclickParameters)
		{
			StringBuilder item = new StringBuilder();
			StringBuilder script = new StringBuilder();

			item.Append("<li>");

			item.Append("<a href=\"#\" ");
			item.Append("onclick=\"");
			script.Append(onclick);
			if (onclickParameters.Length > 0)
			{
				script.Append("( ");
				for (int i = 0; i < onclickParameters.Length; i++)
				{
					object obj = onclickParameters[i];
					System.Array arr = obj as System.Array;
					// Array arguments render as a brace list of id: pairs; for example, new[] {3,
					// 5} gives {id:3,id:5}, and a null element leaves only its separator.
					if (arr != null)
					{
						string hp = "{";
						for (int access = 0; access < arr.Length; access++)
						{
							object aces = arr.GetValue(access);
							if (aces != null)
								hp = hp + "id:" + aces;

							if (access + 1 < arr.Length)
								hp = hp + ",";
						}
						hp = hp + "}";
						script.Append(hp);
					}
					else
					{
						string param = onclickParameters[i].ToString();
						// .NET renders booleans as True and False, so they are lowercased into
						// script literals; any other string that matches those words
						// case-insensitively is lowercased too.
						if ("FALSE".Equals(param.ToUpper()) || "TRUE".Equals(param.ToUpper()))
							param = param.ToLower();

						script.Append(param);
					}

					if (i + 1 < onclickParameters.Length)
						script.Append(", ");
				}
				script.Append(" )");
			}
			// The script is attribute-encoded before it goes into onclick. Example: ("m",
			// "Refresh", "return refresh", 5) yields <li><a href="#" onclick="return refresh( 5 );
			// return false;">Refresh</a></li>.
			item.Append(HttpUtility.HtmlAttributeEncode(script.ToString()));
			item.AppendFormat("; return false;\">{0}", text);

			item.Append("</a></li>");

			return item.ToString();
		}
	}
}
