/*
 * Serves the album tree's asynchronous web calls: listing tree levels, rendering the special root
 * entries and single nodes as HTML, and moving, deleting and renaming albums. Every call reads
 * albums and rights from DataFactory.Instance and checks them against CurrentUser. Responses echo
 * ControlClientID so the client can route each answer to its tree control. Node and element ids
 * are built by prefixing that control id, and the generated markup calls client functions named
 * after it with "ToggleNode" and "NodeClicked" appended. A typical flow is GetSpecialAlbums for
 * the top-level entries, then GetChildren or GetSpecialChildren as nodes expand, with
 * GetSingleAlbum and GetAlbumPath used to insert or locate individual albums.
 */
namespace ImageStoreNET.WS.Ajax {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Web.Script.Services;
    using System.Web.Services;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    using ImageStoreNET.Classes;
    using ImageStoreNET.Classes.Data;

    using log4net;

    /// <summary>
    /// Ajax service for the album tree.
    /// </summary>
    [WebServiceBinding( ConformsTo = WsiProfiles.BasicProfile1_1 )]
    [WebService( Namespace = "http://tempuri.org/" )]
    [System.Web.Script.Services.ScriptService]
    [ToolboxItem( false )]
    public class TreeService : AjaxBaseService {
        /// <summary>
        /// Shared logger for the class; it records failures in UploadRights and the debug trace of
        /// the upload decision in GetSpecialAlbums.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger( typeof( TreeService ) );

        /// <summary>
        /// Bit mask passed to HasAccess for operations that reshape the tree: moving, deleting and
        /// renaming require it on every album involved, and it produces the "admin" flag in
        /// GetAlbumDraggableDroppable.
        /// </summary>
        private const byte AlbumAdministratorRight = 32;
        /// <summary>
        /// Bit mask checked only in GetAlbumDraggableDroppable; a user holding it on the album gets
        /// the "move" flag.
        /// </summary>
        private const byte AlbumContentAdminRight = 2;

        /// <summary>
        /// Gets a bitfield that specifies how the user is allowed to upload/manage albums.
        /// </summary>
        /// <value>The upload rights.</value>
        public Rights UploadRights {
            // Folds two separate effective-rights lookups into one bitmask carried in a Rights of
            // type None: bit 1 for the plain upload-album right, bit 2 for the upload-album admin
            // right. A user with both gets 3, with neither 0. GetSpecialAlbums reads bit 2 to
            // decide whether the upload entry can be expanded.
            get {
                try {
                    Int32 Result = 0;

                    Rights ResultRights = DataFactory.Instance.GetEffectiveRights( RightsType.UploadAlbumRight, this.CurrentUser );
                    // A null lookup and a value of 0 both count as not having the right, so each
                    // bit is set only for a positive value.
                    if( ResultRights != null && ResultRights.Value > 0 ) {
                        Result |= 1;
                    }

                    ResultRights = DataFactory.Instance.GetEffectiveRights( RightsType.UploadAlbumAdmin, this.CurrentUser );
                    if( ResultRights != null && ResultRights.Value > 0 ) {
                        Result |= 2;
                    }

                    // The None type marks this as a composite flag set rather than a right of one
                    // type; only Value carries meaning to callers.
                    ResultRights = new Rights( RightsType.None );
                    ResultRights.Value = Result;

                    return ResultRights;
                } catch( Exception e ) {
                    // Any failure in the lookups degrades to a Rights with no bits set, so callers
                    // see a user without upload rights instead of receiving an exception.
                    _log.Error( "Exception getting UploadRights", e );
                    return new Rights( RightsType.None );
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user has the shopping album right.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is shopping album right; otherwise, <c>false</c>.
        /// </value>
        public bool IsShoppingAlbumRight {
            get {
                try {
                    // Looks up the user through ISecurity rather than the CurrentUser property; a
                    // positive value grants the orders entry. Any exception, including one from a
                    // null lookup result, yields false.
                    return DataFactory.Instance.GetEffectiveRights( RightsType.ShoppingAlbumRight, DataFactory.Instance.ISecurity.CurrentUser() ).Value > 0;
                } catch( Exception ) {
                    return false;
                }
            }
        }

        #region Public methods

        /// <summary>
        /// Gets the child albums of a specified album, for an AjaxTree.
        /// </summary>
        /// <param name="controlClientID">The client ID of the control.</param>
        /// <param name="parentAlbumID">The album ID for the album to fetch children for.</param>
        /// <param name="requiredRightsToSelectAlbum">The required rights to select album.</param>
        /// <returns></returns>
        [WebMethod]
        public AjaxTreeResponse GetChildren( string controlClientID, int parentAlbumID, byte requiredRightsToSelectAlbum, bool adminMode ) {
            // Echoes the request parameters back so the answer can be matched to its control and
            // node; Items starts empty, so an album without children returns an empty list rather
            // than null.
            AjaxTreeResponse result = new AjaxTreeResponse();
            result.ParentID = parentAlbumID;
            result.ControlClientID = controlClientID;
            result.AdminMode = adminMode;
		    result.Items = new List<AjaxTreeResponseItem>();

            Album parentAlbum;
            // In admin mode the tree is loaded as the system user, so albums are listed regardless
            // of the caller's own rights; otherwise only what CurrentUser may see is loaded.
            if( adminMode ) {
                parentAlbum = DataFactory.Instance.GetTreeAlbum( parentAlbumID, DataFactory.Instance.SystemUser, false, true, false );
            } else {
                parentAlbum = DataFactory.Instance.GetTreeAlbum( parentAlbumID, this.CurrentUser, false, true, false );
            }

            AlbumList albumsInParent = parentAlbum.ChildAlbums;
            if( albumsInParent != null && albumsInParent.Count > 0 ) {
                // Sorting happens in place on the parent's child list before the items are built,
                // so they are returned in order of translated name.
                albumsInParent.SortByTranslatedName();
                foreach( Album album in albumsInParent ) {
                    bool haveRight;
                    // Positive ids are checked against the requested mask; other ids are always
                    // selectable, and a mask of 0 means no requirement. Example: mask 6 against
                    // album rights 2 gives 6 & 2 = 2, so the album is selectable; against rights 8
                    // it gives 0 and the node is flagged without view rights.
                    if( album.Id > 0 ) {
                        haveRight = requiredRightsToSelectAlbum > 0 ?
                            ( requiredRightsToSelectAlbum & album.Rights ) > 0 : true;
                    } else {
                        haveRight = true;
                    }

                    // The node id is the control id followed by the album id, e.g. "tree" and 15
                    // give "tree15". A negative id keeps its minus sign and also gets the
                    // translated name appended, e.g. "tree-3" followed by the name.
                    string nodeClientID = controlClientID + album.Id;
                    if( album.Id < 0 ) {
                        nodeClientID += album.TranslatedName;
                    }

                    AjaxTreeResponseItem responseItem = new AjaxTreeResponseItem();

                    responseItem.ID = album.Id;
                    responseItem.NodeID = nodeClientID;
                    responseItem.AlbumID = album.Id.ToString();
                    responseItem.HasChildren = album.HaveChildren;
                    responseItem.HasRightsBelow = album.HasRightsBelow;
                    responseItem.HasViewRights = haveRight;
                    // Only the name is HTML-encoded; the description is the translated lock alt
                    // text and is set for every node, whether or not it is selectable.
                    responseItem.Name = Server.HtmlEncode( album.TranslatedName );
                    responseItem.Description = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/AlbumLockAlt" );
                    // Image count and size text are filled only for selectable nodes; other nodes
                    // keep the item's defaults.
                    if( haveRight ) {
                        int numOfImages = 0;
                        string sizelimit = String.Empty;
                        // Admin mode reports 0 images and no size text.
                        if( !adminMode ) {
                            numOfImages = album.NrOfImages;
                            // Size text appears only when the album has a restriction and the
                            // feature is enabled globally. Example: a restriction of 10485760
                            // bytes with 2621440 bytes used gives 10 MB and 25 percent, rendered
                            // as " (25% / 10 " plus the translated megabyte abbreviation and ")".
                            // Both casts truncate, so a 1.5 MB restriction shows as 1.
                            if( album.FileSizeRestriction != 0 && DataFactory.Instance.EnableAlbumSizeRestriction ) {
                                Int32 _restrictionInMb = (Int32) ( (Double) album.FileSizeRestriction / ( 1024.0 * 1024.0 ) );
                                Double _percentFilled = ( (Double) album.TotalPhysicalSize / (Double) album.FileSizeRestriction ) * 100.0;
                                sizelimit = " (" + (Int32) _percentFilled + "% / " + _restrictionInMb + " " + TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/MegabyteShort" ) + ")";
                            }
                        }

                        responseItem.NumberOfImages = numOfImages;
                        responseItem.SizeLimit = sizelimit;
                    }
                    // Every child is added, selectable or not; this method drops no albums, unlike
                    // GetSpecialChildren.
                    result.Items.Add( responseItem );
		        }
	        }

            return result;
	    }

        [WebMethod]
        public AjaxResponse GetSpecialAlbums( string controlClientID, bool adminMode, bool showUploadAlbum, bool showArchiveAlbum, bool showFavoritesAlbum, bool showOrdersAlbum, bool showMyFilesAlbum ) {
            // Builds raw HTML list items, one for each special entry that is both requested and
            // permitted, in the fixed order upload, archive, favorites, orders, my files. Inline
            // handlers concatenate controlClientID with "ToggleNode" and "NodeClicked" to form
            // function names, so the control id must be usable as the start of a script
            // identifier.
            StringBuilder result = new StringBuilder();

            // Are there any cookies?
            bool foundFavoriteCookie = false;
            // The favorites entry is offered only when the request carries a non-empty
            // IVFavoritAlbums cookie; since Split always returns at least one element, any
            // non-empty value counts, whatever its content. Without an HTTP context the flag stays
            // false.
            if( HttpContext.Current != null ) {
                // Get matching cookie.
                HttpCookie cookie = HttpContext.Current.Request.Cookies["IVFavoritAlbums"];
                if( cookie != null ) {
                    string cookieval = cookie.Value;
                    if( cookieval != null && cookieval.Length > 0 ) {
                        string[] albums = cookieval.Split( new char[] { ',' } );
                        if( albums != null && albums.Length > 0 ) {
                            foundFavoriteCookie = true;
                        }
                    }
                }
            }

            // Read once, so the debug trace and the upload decisions below use the same lookup
            // result.
            Rights uploadRights = this.UploadRights;

            if(_log.IsDebugEnabled) {
                _log.Debug("showUploadAlbum=" + showUploadAlbum +
                    ", adminMode=" + adminMode +
                    ", uploadRights.Value=" + ( uploadRights == null ? "null" : uploadRights.Value.ToString() ));
            }

            if( showUploadAlbum ) {
                // Admin mode shows the upload entry unconditionally; otherwise any upload bit in
                // the composite mask is enough.
                if( adminMode || ( uploadRights != null && uploadRights.Value > 0 ) ) {
                    // Math.Abs drops any minus sign from the special index, so the element id
                    // holds only the control id and digits; the script calls still receive the
                    // signed index.
                    string uploadClientID = controlClientID + Math.Abs( Album.UploadAlbumIndex );
                    result.Append( "<li id=\"" + uploadClientID + "\">" );
                    // The entry gets an expand icon only when the user holds the upload-admin bit
                    // (2), has at least one upload album and the tree is not in admin mode; every
                    // other case renders an empty spacer image with the same selectable link.
                    if( ( uploadRights.Value & 2 ) == 2 ) {
                        int nrOfUploadAlbums = DataFactory.Instance.GetUploadAlbumsCount( this.CurrentUser );
                        if( nrOfUploadAlbums > 0 && !adminMode ) {
                            result.Append( "<img class=\"AlbumTreeExpandImage\" src=\"../Images/Tree/plus.gif\" alt=\"\" onclick=\"" + controlClientID + "ToggleNode( this, " + Album.UploadAlbumIndex + " )\" />" );
                            result.Append( "<a class=\"normalUploadAlbum\" id=\"link" + uploadClientID + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + uploadClientID + "', " + Album.UploadAlbumIndex + ", '' ); return false;\">" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/UploadAlbum" ) + "</a>" );
                        } else {
                            result.Append( "<img src=\"../Images/Tree/Empty.gif\" alt=\"\" />" );
                            result.Append( "<a class=\"normalUploadAlbum\" id=\"link" + uploadClientID + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + uploadClientID + "', " + Album.UploadAlbumIndex + ", '' ); return false;\">" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/UploadAlbum" ) + "</a>" );
                        }
                    } else {
                        result.Append( "<img src=\"../Images/Tree/Empty.gif\" alt=\"\" />" );
                        result.Append( "<a class=\"normalUploadAlbum\" id=\"link" + uploadClientID + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + uploadClientID + "', " + Album.UploadAlbumIndex + ", '' ); return false;\">" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/UploadAlbum" ) + "</a>" );
                    }

                    result.Append( "</li>" );
                    result.Append( Environment.NewLine );
                }
            }

            if( showArchiveAlbum ) {
                // The archive entry needs admin mode or a positive ArchiveAlbumRead right. Outside
                // admin mode its expand icon gets the fixed id archivedRootNodeImage, and the link
                // toggles that icon instead of selecting the node, so there the archive root can
                // be opened but not selected.
                if( adminMode || DataFactory.Instance.GetEffectiveRights( RightsType.ArchiveAlbumRead, this.CurrentUser ).Value > 0 ) {
                    string archiveClientID = controlClientID + Math.Abs( Album.ArchiveAlbumIndex );
                    result.Append( "<li id=\"" + archiveClientID + "\">" );
                    if( adminMode ) {
                        result.Append( "<img src=\"../Images/Tree/Empty.gif\" alt=\"\" />" );
                    } else {
                        result.Append( "<img id=\"archivedRootNodeImage\" class=\"AlbumTreeExpandImage\" src=\"../Images/Tree/plus.gif\" alt=\"\" onclick=\"" + controlClientID + "ToggleNode( this, " + Album.ArchiveAlbumIndex + " )\" />" );
                    }

                    if( adminMode ) {
                        result.Append( "<a class=\"normalArchiveAlbum\" id=\"link" + archiveClientID + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + archiveClientID + "', " + Album.ArchiveAlbumIndex + ", '' ); return false;\">" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum" ) + "</a>" );
                    } else {
                        result.Append( "<a class=\"normalArchiveAlbum\" id=\"link" + archiveClientID + "\" href=\"#\" onclick=\"" + controlClientID + "ToggleNode( document.getElementById('archivedRootNodeImage') , " + Album.ArchiveAlbumIndex + " ) \">" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum" ) + "</a>" );
                    }

                    result.Append( "</li>" );
                }
            }

            if( showFavoritesAlbum ) {
                // Favorites is shown in admin mode or when the cookie check succeeded; both
                // branches emit the same link markup, and the entry never has an expander.
                if( adminMode || foundFavoriteCookie ) {
                    string favClientID = controlClientID + Math.Abs( Album.FavoriteAlbumIndex );
                    result.Append( "<li id=\"" + favClientID + "\">" );
                    result.Append( "<img src=\"../Images/Tree/Empty.gif\" alt=\"\" />" );
                    if( adminMode ) {
                        result.Append( "<a class=\"normalFavoriteAlbum\" id=\"link" + favClientID + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + favClientID + "', " + Album.FavoriteAlbumIndex + ", '' ); return false;\">" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/FavoritesAlbum" ) + "</a>" );
                    } else {
                        result.Append( "<a class=\"normalFavoriteAlbum\" id=\"link" + favClientID + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + favClientID + "', " + Album.FavoriteAlbumIndex + ", '' ); return false;\">" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/FavoritesAlbum" ) + "</a>" );
                    }

                    result.Append( "</li>" );
                    result.Append( Environment.NewLine );
                }
            }

            if( showOrdersAlbum ) {
                if( adminMode || this.IsShoppingAlbumRight ) {
                    // A transient album object stands for the orders root; its ChildAlbums list is
                    // handed to GetShoppingAlbums, and the count check below reads that same list
                    // object.
                    Album shoppingAlbum = new Album( "Shopping Album", Album.ShoppingAlbumIndex );
                    AlbumList shoppingAlbums = shoppingAlbum.ChildAlbums;
                    if( !adminMode ) {
                        DataFactory.Instance.GetShoppingAlbums( this.CurrentUser, shoppingAlbums );

                        // The root's image count is the sum of its status children, e.g. children
                        // with 3 and 4 images give "(7)". Each child's display name comes from a
                        // translation key built from its Name.
                        shoppingAlbum.NrOfImages = 0;
                        for( int i = 0; i < shoppingAlbums.Count; i++ ) {
                            shoppingAlbum.NrOfImages += shoppingAlbums[i].NrOfImages;
                            shoppingAlbums[i].TranslatedName = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbumStatus/" + shoppingAlbums[i].Name );
                        }
                    }

                    // Outside admin mode the entry appears only when at least one status album
                    // exists; in admin mode the list is never filled, so the entry is always shown
                    // and has no count.
                    if( adminMode || shoppingAlbum.ChildAlbums.Count > 0 ) {
                        string orderClientID = controlClientID + Math.Abs( Album.ShoppingAlbumIndex );
                        result.Append( "<li id=\"" + orderClientID + "\">" );

                        if( adminMode ) {
                            result.Append( "<img src=\"../Images/Tree/Empty.gif\" alt=\"\" />" );
                        } else {
                            result.Append( "<img class=\"AlbumTreeExpandImage\" src=\"../Images/Tree/plus.gif\" alt=\"\" onclick=\"" + controlClientID + "ToggleNode( this, " + Album.ShoppingAlbumIndex + " )\" />" );
                        }

                        result.Append( "<a class=\"normalOrdersAlbum\" id=\"link" + orderClientID + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + orderClientID + "', " + Album.ShoppingAlbumIndex + ", '' ); return false;\">" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum" ) + ( adminMode ? "" : " (" + shoppingAlbum.NrOfImages + ")" ) + "</a></li>" );

                        result.Append( Environment.NewLine );
                    }
                }
            }

            // My files depends only on the request flag and the global setting, with no per-user
            // rights check and no expander.
            if( showMyFilesAlbum && DataFactory.Instance.EnableMyPicturesAlbum ) {
                string myFilesClientID = controlClientID + Math.Abs( Album.MyFilesAlbumIndex );
                result.Append( "<li id=\"" + myFilesClientID + "\">" );
                result.Append( "<img src=\"../Images/Tree/Empty.gif\" alt=\"\" />" );
                result.Append( "<a class=\"normalMyFilesAlbum\" id=\"link" + myFilesClientID + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + myFilesClientID + "', " + Album.MyFilesAlbumIndex + ", '' ); return false;\">" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/PersonalAlbum" ) + "</a></li>" );
                result.Append( Environment.NewLine );
            }

            // The markup is returned as one string; an empty string means no special entry
            // applied.
            AjaxResponse response = new AjaxResponse();
            response.ControlClientID = controlClientID;
            response.HTML = result.ToString();
            return response;
        }

        /// <summary>
        /// Gets the children of a special album (Upload, archived, favoites, orders).
        /// </summary>
        /// <param name="controlClientID">The control client ID.</param>
        /// <param name="albumID">The album ID for the special album.</param>
        /// <param name="requiredRightsToSelectAlbum">The required rights to select album.</param>
        /// <returns></returns>
        [WebMethod]
        public AjaxTreeResponse GetSpecialChildren( string controlClientID, int albumID, byte requiredRightsToSelectAlbum ) {
            // Lists the children of a special entry or, for any other id, of an indexed album
            // shown in the archive view. Unlike GetChildren, every positive id is checked through
            // HasAccess, even when the required mask is 0.
            AjaxTreeResponse result = new AjaxTreeResponse();

            result.Items = new List<AjaxTreeResponseItem>();

            result.ParentID = albumID;
            result.ControlClientID = controlClientID;

            AlbumList childAlbums = new AlbumList();
            bool isArchived = false;
            // Favorites and my files leave the list empty, so they return no items. Archive uses
            // the root album's children and marks them archived. The default branch looks the id
            // up in the indexed tree, appends "Sub" to the returned control id, and returns an
            // empty list when the id is unknown.
            switch( albumID ) {
                case Album.UploadAlbumIndex:
                    DataFactory.Instance.GetUploadAlbums( this.CurrentUser, childAlbums );
                    break;
                case Album.ShoppingAlbumIndex: {
                        // Status albums get display names from translation keys built from their
                        // Name, as in GetSpecialAlbums.
                        DataFactory.Instance.GetShoppingAlbums( this.CurrentUser, childAlbums );
                        for( int i = 0; i < childAlbums.Count; i++ ) {
                            childAlbums[i].TranslatedName = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbumStatus/" + childAlbums[i].Name );
                        }
                    }
                    break;
                case Album.ArchiveAlbumIndex: {
                        childAlbums = DataFactory.Instance.RootAlbum.ChildAlbums;
                        isArchived = true;
                    }
                    break;
                case Album.FavoriteAlbumIndex:
                    break;
                case Album.MyFilesAlbumIndex:
                    break;
                default: {
                        Album temp = DataFactory.Instance.RootAlbum.GetIndexedAlbum( albumID );
                        if( temp != null ) { childAlbums = temp.ChildAlbums; }
                        isArchived = true;
                        result.ControlClientID += "Sub";
                    }
                    break;
            }

            foreach( Album album in childAlbums ) {
                // rightsBelow starts true and is computed only for positive albums the user cannot
                // select, so an inaccessible album is kept only when some descendant is
                // accessible; every other album is kept.
                bool rightsBelow = true;
                bool haveRight;
                if( album.Id > 0 ) {
                    haveRight = DataFactory.Instance.HasAccess( album.Id, requiredRightsToSelectAlbum, this.CurrentUser );
                    if( !haveRight ) {
                        rightsBelow = HaveRightsBelow( album, requiredRightsToSelectAlbum );
                    }
                } else {
                    haveRight = true;
                }

                // Ids here carry "Sub" and the absolute album id, e.g. "tree" and 12 give
                // "treeSub12"; negative ids also append the translated name.
                string nodeClientID = controlClientID + "Sub" + Math.Abs( album.Id );
                if( album.Id < 0 ) {
                    // Remove \ so the IDs doesn't get messed up in javascript.
                    nodeClientID += album.TranslatedName.Replace( @"\", @"" );
                }
                // Albums without access are still emitted when access exists further down, so the
                // reachable descendants can be browsed through them.
                if( haveRight || rightsBelow ) {
                    AjaxTreeResponseItem responseItem = new AjaxTreeResponseItem();

                    responseItem.ID = album.Id;
                    responseItem.NodeID = nodeClientID;
                    responseItem.AlbumID = album.Id.ToString();
                    responseItem.HasChildren = album.HaveChildren;
                    responseItem.HasRightsBelow = album.HasRightsBelow;
                    responseItem.HasViewRights = haveRight;
                    responseItem.Name = Server.HtmlEncode( album.TranslatedName );
                    responseItem.Description = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/AlbumLockAlt" );
                    responseItem.IsArchived = isArchived;
                    if( haveRight ) {
                        string sizelimit = String.Empty;
                        if( album.FileSizeRestriction != 0 && DataFactory.Instance.EnableAlbumSizeRestriction ) {
                            Int32 _restrictionInMb = (Int32) ( (Double) album.FileSizeRestriction / ( 1024.0 * 1024.0 ) );
                            Double _percentFilled = ( (Double) album.TotalPhysicalSize / (Double) album.FileSizeRestriction ) * 100.0;
                            sizelimit = " (" + (Int32) _percentFilled + "% / " + _restrictionInMb + " " + TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/MegabyteShort" ) + ")";
                        }

                        // Archived items take their count from ArchivedAlbumCount, keyed by album
                        // id, instead of NrOfImages, and are marked as having rights below
                        // whatever the album's own flag says.
                        if( isArchived ) {
                            responseItem.NumberOfImages = DataFactory.Instance.ArchivedAlbumCount[album.Id];
                            responseItem.HasRightsBelow = true; // Archived albums always has rights below.
                        } else {
                            responseItem.NumberOfImages = album.NrOfImages;
                        }

                        responseItem.SizeLimit = sizelimit;
                    }
                    result.Items.Add( responseItem );
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the html to add a single album to the tree, including the album id as value in the album link.
        /// </summary>
        /// <param name="controlClientID">The client ID of the control.</param>
        /// <param name="albumID">The album id for the album to get/create.</param>
        /// <param name="requiredRightsToSelectAlbum">The required rights to select album.</param>
        /// <returns>The html of the album.</returns>
        [WebMethod]
        public AlbumAjaxResponse GetSingleAlbum( string controlClientID, int albumID, byte requiredRightsToSelectAlbum, bool adminMode ) {
            // Returns one tree node both as structured fields and as a complete li element;
            // ListItemContent holds the same markup without the li wrapper. If the id is not
            // indexed, HTML is empty and only the control id and album id are filled in.
            AlbumAjaxResponse result = new AlbumAjaxResponse();
            result.ControlClientID = controlClientID;
            result.AlbumID = albumID;

            StringBuilder sb = new StringBuilder();
            Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum( albumID );
            if( album != null ) {
                result.ParentID = album.ParentAlbumId;
                result.Name = album.Name;
                result.DisplayName = album.TranslatedName;
                bool haveRight;
                bool haveRightsBelow = true;
                // For real albums, selectability uses HasAccess only when a mask is given, and
                // HasVisibleChildren comes from HaveRightsBelow with adminMode passed through, so
                // in admin mode it only means the album has children. Non-positive ids are always
                // selectable and keep haveRightsBelow true.
                if( album.Id > 0 ) {
                    haveRight = requiredRightsToSelectAlbum > 0 ? DataFactory.Instance.HasAccess( album.Id, requiredRightsToSelectAlbum, this.CurrentUser ) : true;
                    result.HasVisibleChildren = HaveRightsBelow( album, requiredRightsToSelectAlbum, adminMode );
                    haveRightsBelow = result.HasVisibleChildren;
                } else {
                    haveRight = true;
                }

                string clientId = controlClientID + album.Id;
                if( album.Id < 0 ) {
                    clientId += album.TranslatedName;
                }

                result.ListItemID = clientId;

                // Nothing is rendered when the album is neither selectable nor has accessible
                // descendants; the response then carries ListItemID but empty HTML.
                if( haveRight || haveRightsBelow ) {
                    sb.Append( "<li id=\"" + clientId + "\">" );

                    StringBuilder albumIcon = new StringBuilder();
                    // The expander depends only on whether child albums exist, not on whether the
                    // user can reach them.
                    if( album.ChildAlbums != null && album.ChildAlbums.Count > 0 ) {
                        albumIcon.Append( "<img class=\"AlbumTreeExpandImage\" src=\"../Images/Tree/plus.gif\" alt=\"\" onclick=\"" + controlClientID + "ToggleNode( this, " + album.Id + " )\" />" );
                    } else {
                        albumIcon.Append( "<img src=\"../Images/Tree/Empty.gif\" alt=\"\" />" );
                    }

                    if( haveRight ) {
                        // The image count is read from the parent as loaded for the current user,
                        // by finding this album among its children; it stays 0 if the album is not
                        // there. The display name then becomes e.g. "Summer (12)" plus any size
                        // text, computed as in GetChildren.
                        if( !adminMode ) {
                            int albumCount = 0;
                            Album parent = DataFactory.Instance.GetTreeAlbum( album.ParentAlbumId, this.CurrentUser, false, true, false );
                            foreach( Album cand in parent.ChildAlbums ) {
                                if( cand.Id == albumID ) {
                                    albumCount = cand.NrOfImages;
                                }
                            }

                            string sizelimit = String.Empty;
                            if( album.FileSizeRestriction != 0 && DataFactory.Instance.EnableAlbumSizeRestriction ) {
                                Int64 _totalPhysicalSize = album.TotalPhysicalSize;
                                Int32 _restrictionInMb = (Int32) ( (Double) album.FileSizeRestriction / ( 1024.0 * 1024.0 ) );
                                Double _percentFilled = ( (Double) _totalPhysicalSize / (Double) album.FileSizeRestriction ) * 100.0;
                                sizelimit = " (" + (Int32) _percentFilled + "% / " + _restrictionInMb + " " + TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/MegabyteShort" ) + ")";
                            }

                            result.DisplayName = result.DisplayName + " (" + albumCount + ")" + sizelimit;
                        }

                        // The translated name is escaped for a single-quoted script string
                        // (backslash, single and double quotes) and then HTML-encoded because it
                        // sits inside an attribute; O'Neil, for example, becomes O\'Neil before
                        // encoding. The visible text is the display name with its count, and the
                        // albumID attribute puts the id on the anchor.
                        string isLink = "<a class=\"normal\" id=\"link" + clientId + "\" albumID=\"" + album.Id + "\" href=\"#\" onclick=\"" + controlClientID + "NodeClicked( 'link" + clientId + "', " + album.Id + ", '" + Server.HtmlEncode(album.TranslatedName.Replace(@"\", @"\\").Replace("'", @"\'").Replace("\"", "\\\"")) + "' ); return false;\">" + Server.HtmlEncode( result.DisplayName ) + "</a>";

                        albumIcon.Append( isLink );
                        result.LinkClientID = "link" + clientId;
                    } else {
                        // A locked node shows its encoded name with a lock icon and no link, so
                        // clicking it selects nothing.
                        albumIcon.Append( "<span class=\"LockedTreeItem normal\">" + Server.HtmlEncode( album.TranslatedName ) + "<img class=\"LockImage\" src=\"../Images/Tree/lock.gif\" alt=\"" + TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/AlbumLockAlt" ) + "\" /></span>" );
                    }
                    result.ListItemContent = albumIcon.ToString();
                    sb.Append( albumIcon.ToString() );

                    sb.Append( "</li>" );
                }
            }

            result.HTML = sb.ToString();
            // DisplayName is encoded only now, after its raw value was used for the link text, so
            // each place gets exactly one encoding.
            result.DisplayName = Server.HtmlEncode( result.DisplayName );
            return result;
        }

        [WebMethod]
        public AjaxResponse GetAlbumNamePath( int albumId ) {
            AjaxResponse result = new AjaxResponse();

            // Turns the id path into a slash-separated name string: the root contributes "/",
            // every other album "Name/", and the last slash is trimmed. Example: for a path [root,
            // 5, 9] with names A and B this gives "/A/B/" and then "/A/B". A non-positive, root or
            // unknown id gives an empty path and empty HTML.
            int[] albumPath = this.GetAlbumPath( albumId );
            String path = "";
            foreach( int i in albumPath ) {
                if( i != DataFactory.Instance.RootAlbum.Id ) {
                    Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum( i );
                    path = path + album.Name + "/";
                }
                else
                    path += "/";
            }
            result.HTML = path.Length > 0 ? path.Substring( 0, path.Length - 1 ) : path;

            return result;
        }

        [WebMethod]
        public AjaxResponse GetAlbumDraggableDroppable( int albumId, string controlId ) {
            // Reports the caller's abilities on one album as a concatenated flag string:
            // "adminmove", "admin", "move" or empty, always in that order.
            AjaxResponse result = new AjaxResponse();
            result.ControlClientID = controlId;
            result.HTML = "";

            if( DataFactory.Instance.HasAccess( albumId, AlbumAdministratorRight, this.CurrentUser ) ) {
                result.HTML += "admin";
            }

            if( DataFactory.Instance.HasAccess( albumId, AlbumContentAdminRight, this.CurrentUser ) ) {
                result.HTML += "move";
            }

            return result;
        }

        /// <summary>
        /// Pastes an album into another album. This method in only valid to use from the image store.
        /// </summary>
        /// <param name="cutAlbum">The album id of the album to grab.</param>
        /// <param name="parentAlbum">The album id of the album to paste the grabbed album into.</param>
        /// <returns>The old parent album id. Empty html if the parents album is the same as the destination album.</returns>
        [WebMethod]
        public AjaxResponse PasteAlbum( int cutAlbum, int parentAlbum ) {
            AjaxResponse result = new AjaxResponse();
            result.HTML = "";
            // Empty HTML means nothing moved: the source and destination are the same, or the
            // caller lacks the administrator bit on either album.
            if( cutAlbum == parentAlbum
                || !DataFactory.Instance.HasAccess( cutAlbum, AlbumAdministratorRight, this.CurrentUser )
                || !DataFactory.Instance.HasAccess( parentAlbum, AlbumAdministratorRight, this.CurrentUser ) ) {
                return result;
            }

            Album destParent = DataFactory.Instance.RootAlbum.GetIndexedAlbum( parentAlbum );

            // Walks up from the destination until it reaches a child of the root; if any album on
            // that path has the source as its parent, the destination lies inside the source and
            // the move is refused with an exception. Example: moving X onto its grandchild G
            // checks G's parent C, then C's parent X, and throws. A destination directly under the
            // root skips the loop.
            if( parentAlbum != DataFactory.Instance.RootAlbum.Id ) {
                while( destParent.ParentAlbumId != DataFactory.Instance.RootAlbum.Id ) {
                    if( destParent.ParentAlbumId == cutAlbum ) {
                        throw new Exception( TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/ToSubAlbumVarning", "The destination album can not be a sub subalbum of the source album." ) );
                    }
                    destParent = destParent.ParentAlbum;
                }
            }

            // The move is a change of ParentAlbumId saved through UpdateAlbum; both parents are
            // reported, the old one as text in HTML and the new one in ParentID.
            Album albumToCut = DataFactory.Instance.RootAlbum.GetIndexedAlbum( cutAlbum );
            int oldParent = albumToCut.ParentAlbumId;
            albumToCut.MetaData = albumToCut.MetaData;
            albumToCut.ParentAlbumId = parentAlbum;
            DataFactory.Instance.UpdateAlbum( albumToCut );

            result.ParentID = parentAlbum;
            result.HTML = oldParent.ToString();
            return result;
        }

        /// <summary>
        /// Deletes the album.
        /// </summary>
        /// <param name="albumId">The album id of the album to delete.</param>
        /// <param name="deleteFilesAndSubAlbums">if set to true then files and subalbums will be deleted too.</param>
        /// <param name="forceDelete">Forces the deletion of images used in live mode.</param>
        /// <returns>If the method was succesful then the result.HTML returns a string telling if the deletion was successful.
        /// If the method failed due to non empty albums then the result.HTML returns a string containing info about how to proceed.
        /// If the method succeeded the result.ParentID contains the album id of the parent of the deleted album.</returns>
        [WebMethod]
        public AlbumAjaxResponse DeleteAlbum( int albumId, bool deleteFilesAndSubAlbums, bool forceDelete ) {
            AlbumAjaxResponse result = new AlbumAjaxResponse();
            // AlbumID stays 0 unless the caller must confirm; it is set to the album id when the
            // next step is choosing to delete the contents or to force the deletion.
            result.AlbumID = 0;

            // The root album is never deleted, and the administrator bit is required on the
            // target.
            if( albumId == DataFactory.Instance.RootAlbum.Id || !DataFactory.Instance.HasAccess( albumId, AlbumAdministratorRight, this.CurrentUser ) ) {
                result.HTML = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/ErrorDeleting" );
                return result;
            }


            // An empty album is deleted directly; its parent id is read before deletion and stays
            // at its default if the album is not indexed.
            if( DataFactory.Instance.IsAlbumEmpty( albumId ) ) {
                Album parent = DataFactory.Instance.RootAlbum.GetIndexedAlbum( albumId );
                if( parent != null ) {
                    result.ParentID = parent.ParentAlbumId;
                }
                DataFactory.Instance.DeleteAlbum( albumId );
                result.HTML = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/AlbumDeleted" );
            } else if( deleteFilesAndSubAlbums == true ) {
                // For a non-empty album with content deletion requested, a normal delete is tried
                // first. If it fails while forced deletion is allowed but not yet requested, the
                // reply lists the pages using the album's images, sets AlbumID and asks for
                // confirmation; a repeated call with forceDelete then deletes with force.
                result.ParentID = DataFactory.Instance.RootAlbum.GetIndexedAlbum( albumId ).ParentAlbumId;
                if( DataFactory.Instance.DeleteAlbumAndEverythingInIt( albumId, false ) ) {
                    result.HTML = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/AlbumDeleted" );
                } else {
                    if( DataFactory.Instance.AllowForcedDeletion && !forceDelete ) {
                        result.AlbumID = albumId;
                        UsedImageList imagesInfo = new UsedImageList();
                        UsedImageList imagesInfoTemp = new UsedImageList();
                        // Usage records of every in-use image, archived ones included, are
                        // gathered into one list and then reduced to distinct pages, so each page
                        // is named once in the message.
                        DataObjectList albumImages = DataFactory.Instance.GetImages( albumId, ArchiveSearchOptions.Both, this.CurrentUser, true );
                        foreach( DataObject item in albumImages ) {
                            if( DataFactory.Instance.UsedImagesProvider.IsImageInUse( item.Id ) ) {
                                DataFactory.Instance.UsedImagesProvider.GetUsageOfImage( item.Id, imagesInfo );
                                foreach( UsedImage usedImage in imagesInfo ) {
                                    imagesInfoTemp.Add( usedImage );
                                }
                                imagesInfo.Clear();
                                DataFactory.Instance.UsedImagesProvider.TryRemoveUsedImagesInfo( imagesInfoTemp );
                            }
                        }
                        imagesInfoTemp = imagesInfoTemp.GetDistinctPages();
                        result.HTML = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/ConfirmForcedDeletePart1" ) + "\n\n";
                        foreach( UsedImage usedImage in imagesInfoTemp ) {
                            result.HTML = result.HTML + DataFactory.Instance.IPage.GetParsedUsageInfo( usedImage, false );
                        }
                        result.HTML = result.HTML + "\n" + TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/ConfirmForcedDeletePart2" );
                    } else if( DataFactory.Instance.AllowForcedDeletion && forceDelete != false ) {
                        // The second, forced call deletes with the force flag set; if that also
                        // fails, the generic error text is returned.
                        if( DataFactory.Instance.DeleteAlbumAndEverythingInIt( albumId, true ) ) {
                            result.HTML = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/AlbumDeleted" );
                        } else {
                            result.HTML = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/ErrorDeleting" );
                        }
                    } else {
                        // With forced deletion disabled, a failed normal delete only reports the
                        // generic error.
                        result.HTML = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/ErrorDeleting" );
                    }
                }
            } else {
                // A non-empty album without permission to delete its contents is left in place;
                // AlbumID is set and the message asks whether files and sub-albums should be
                // deleted.
                result.AlbumID = albumId;
                result.HTML = TranslateClass.Translate( "/ImageStoreEPi/AlbumsAdmin/ConfirmFileSubfolderDelete" );
            }
            return result;
        }

        /// <summary>
        /// Changes the name of the album specified.
        /// </summary>
        /// <param name="albumId">The album id of the album to rename.</param>
        /// <param name="newName">The new name of the album.</param>
        /// <returns>The result.ParentAlbumID returns the parent album id of the album that was renamed.
        /// result.AlbumID returns the albumId passed to the method.
        /// result.Name returns the new name of the album.</returns>
        [WebMethod]
        public AjaxResponse RenameAlbum( int albumId, string newName ) {
            // Returns null, not an error response, when the album is the root or the caller lacks
            // the administrator bit; otherwise the name is saved through UpdateAlbum and echoed
            // back with the parent and album ids.
            Album a = DataFactory.Instance.RootAlbum.GetIndexedAlbum( albumId );
            if( a == DataFactory.Instance.RootAlbum || !DataFactory.Instance.HasAccess( albumId, AlbumAdministratorRight, this.CurrentUser ) ) {
                return null;
            }

            a.Name = newName;
            DataFactory.Instance.UpdateAlbum( a );
            return new AlbumAjaxResponse() {
                ParentID = a.ParentAlbumId,
                AlbumID = albumId,
                Name = a.Name
            };
        }

        /// <summary>
        /// Gets an array with all the album ids in the path to an album.
        /// </summary>
        /// <param name="albumID">The id of the album.</param>
        /// <returns>Returns an array containing all the album ids in the path to the album specified.</returns>
        [WebMethod]
        public int[] GetAlbumPath( int albumID ) {
            // Collects the album and then each ancestor through ParentAlbum, and reverses the list
            // so the topmost album comes first. Example: album 9 under 5, whose parent is the
            // root, gives [9, 5, root], reversed to [root, 5, 9]. Non-positive ids, the root
            // itself and unknown ids give an empty array.
            List<Int32> result = new List<int>();
            if( albumID > 0 && albumID != DataFactory.Instance.RootAlbum.Id ) {
                Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum( albumID );
                if( album != null ) {
                    result.Add( albumID );
                    Album current = album.ParentAlbum;
                    while( current != null ) {
                        result.Add( current.Id );
                        current = current.ParentAlbum;
                    }
                }
            }
            result.Reverse();
            return result.ToArray();
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Gets the icon used for an album in the tree.
        /// </summary>
        /// <param name="albumID"></param>
        /// <returns></returns>
        private static string GetAlbumIcon( int albumID ) {
            // The upload entry uses the person icon; every other id uses the folder icon.
            return( albumID == Album.UploadAlbumIndex ) ? "person.gif" : "Folder.gif";
        }

        /// <summary>
        /// Gets the album count.
        /// </summary>
        /// <param name="parentAlbumID">The parent album ID.</param>
        /// <param name="currentAlubum">The current alubum.</param>
        /// <param name="username">The username.</param>
        /// <param name="archived">if set to <c>true</c> [archived].</param>
        /// <returns></returns>
        private static int GetAlbumCount( int parentAlbumID, Album currentAlubum, string username, bool archived ) {
            // The archived flag overrides the parent id so that the archive count table is used.
            // Upload counts are keyed by user name, archive and general counts by the album's id,
            // and shopping albums use the album's own NrOfImages.
            if( archived ) {
                parentAlbumID = Album.ArchiveAlbumIndex;
            }

            int result;
            switch( parentAlbumID ) {
                case Album.UploadAlbumIndex:
                    result = DataFactory.Instance.UploadedAlbumCount[username];
                    break;
                case Album.ArchiveAlbumIndex:
                    result = DataFactory.Instance.ArchivedAlbumCount[currentAlubum.Id];
                    break;
                case Album.ShoppingAlbumIndex:
                    result = currentAlubum.NrOfImages;
                    break;
                default:
                    result = DataFactory.Instance.AlbumCount[currentAlubum.Id];
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the album count.
        /// </summary>
        /// <param name="parentAlbumID">The parent album ID.</param>
        /// <param name="currentAlubum">The current alubum.</param>
        /// <param name="username">The username.</param>
        /// <returns></returns>
        private static int GetAlbumCount( int parentAlbumID, Album currentAlubum, string username ) {
            // Overload for non-archived counts; it always passes false for the archived flag.
            return GetAlbumCount( parentAlbumID, currentAlubum, username, false );
        }

        /// <summary>
        /// Test for rights anywhere below the album.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        private bool HaveRightsBelow( Album parent, byte requiredRights, bool adminMode ) {
            // Three cases: with no required mask outside admin mode every album counts as
            // reachable; admin mode only asks whether the album has children; otherwise every
            // descendant is searched with HasAccess.
            if( requiredRights == 0 && !adminMode ) {
                return true;
            } else if( adminMode ) {
                return parent.ChildAlbums.Count > 0;
            } else {
                // The copied list grows while it is iterated: each inaccessible album appends its
                // children, so descendants are visited level by level and the search stops at the
                // first accessible one. Example: children A and B, both locked, with C under A
                // accessible: A, B and C are visited and C returns true.
                AlbumList childs = new AlbumList();
                childs.AddRange( parent.ChildAlbums );

                for( int i = 0; i < childs.Count; ++i ) {
                    Album candidate = childs[i];
                    if( DataFactory.Instance.HasAccess( candidate.Id, requiredRights, this.CurrentUser ) ) {
                        return true;
                    } else {
                        childs.AddRange( candidate.ChildAlbums );
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Overload without admin mode, used by GetSpecialChildren.
        /// </summary>
        private bool HaveRightsBelow( Album parent, byte requiredRights ) {
            return this.HaveRightsBelow( parent, requiredRights, false );
        }

        #endregion
    }
}
