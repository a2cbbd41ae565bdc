/*
 * Builds the album tree pane of the admin area, with a toolbar of album actions above an
 * ExtendedAlbumTreeControl. Page_Load sets up the toolbar buttons and shows or hides them by admin
 * mode, then calls ShowExtendedMenu, which gives the tree its icons, link URLs and special albums.
 * The root, shopping, upload and archive albums come from lazily built properties that cache in
 * private fields, so every read during one request gets the same object. The toolbar and the tree
 * are tied together only by shared attribute name strings: the buttons carry contextMenuEnabled,
 * enabled and clickFunction attributes, and the tree is told those same names.
 */
namespace ImageStoreNET.Admin
{
	using System;
	using EPiServer.Configuration;
	using ImageStoreNET.Classes.Data;
	using Se.AlteTec.Web.JScript;
	using ImageStoreNET.Classes;
	using ImageStoreNET.Controls;
    using Se.AlteTec.Web.UI;

	/// <summary>
	/// Summary description for AlbumTreeForm.
	/// </summary>
    public class AlbumTreeForm : AdminBaseForm
    {
        /// <summary>
        /// Page_Load configures these five buttons, and the tree treats them as context-menu items
        /// through the attribute names set at the end of ShowExtendedMenu.
        /// </summary>
        protected ExtendedAlbumTreeControl extendedAdminTree;
        protected ToolbarButton tb_newFolder;
        protected ToolbarButton tb_delete;
        protected ToolbarButton tb_refresh;
        protected ToolbarButton tb_cutAlbum;
        protected ToolbarButton tb_pasteAlbum;

        /// <summary>
        /// Each special album is built on its first read and kept in one of these fields for the
        /// life of this page instance, so ShowExtendedMenu can read a property several times and
        /// get one object.
        /// </summary>
        private Album _rootAlbum = null;
        private Album _shoppingAlbum = null;
        private Album _uploadedFilesAlbum = null;
        private Album _archiveAlbum = null;

        public string DeleteFolderConfirmMessage
        {
            get
            {
                return TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmDeleteMessage");
            }
        }

        /// <summary>
        /// Builds a detached copy of the data store's root album, with its id and translated name,
        /// and fills it with copies of only the root's direct children; deeper levels are not
        /// copied here.
        /// </summary>
        protected Album RootAlbum
        {
            get
            {
                if (_rootAlbum == null)
                {
                    _rootAlbum = new Album("Root", DataFactory.Instance.RootAlbum.Id);  //Dummy root album used for anchor in treeview.
                    _rootAlbum.TranslatedName = DataFactory.Instance.RootAlbum.TranslatedName;

                    AlbumList originalChildAlbums = DataFactory.Instance.RootAlbum.ChildAlbums;
                    AlbumList newChildAlbums = _rootAlbum.ChildAlbums;

                    //Add children as visible albums (so that folders visible in menu)
                    foreach (Album originalAlbum in originalChildAlbums)
                    {
                        // Each copy keeps the original's name, id, translated name, Left, Right
                        // and parent id, but Rights is fixed at 1 and NrOfCategories at 0 whatever
                        // the original holds.
                        Album newAlbum = new Album(originalAlbum.Name, originalAlbum.Id);
                        newAlbum.Rights = 1;
                        newAlbum.NrOfCategories = 0;
                        newAlbum.TranslatedName = originalAlbum.TranslatedName;
                        newAlbum.Left = originalAlbum.Left;
                        newAlbum.Right = originalAlbum.Right;
                        newAlbum.ParentAlbumId = originalAlbum.ParentAlbumId;

                        newChildAlbums.Add(newAlbum);
                    }

                }

                return _rootAlbum;
            }
        }
        private Album ShoppingAlbum
        {
            get
            {
                if (_shoppingAlbum == null)
                {
                    // The shopping, upload and archive albums get the fixed ids -3, -1 and -2, and
                    // UploadAlbumLinkURL later appends "-1" to match the upload album's id.
                    _shoppingAlbum = new Album("Shopping Album", -3);
                    _shoppingAlbum.TranslatedName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum");
                }
                return _shoppingAlbum;
            }
        }
        private Album UploadedFilesAlbum
        {
            get
            {
                if (_uploadedFilesAlbum == null)
                {
                    // Unlike the shopping album, the translated text goes into the name itself and
                    // TranslatedName is not set.
                    _uploadedFilesAlbum = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum"), -1);
                }
                return _uploadedFilesAlbum;
            }
        }
        private Album ArchiveAlbum
        {
            get
            {
                if (_archiveAlbum == null)
                {
                    _archiveAlbum = new Album("Archived files", -2);
                    // Only the archive album gets Left and Right values, 1 and 2; the shopping and
                    // upload albums leave them unset.
                    _archiveAlbum.Left = 1;
                    _archiveAlbum.Right = 2;
                }
                return _archiveAlbum;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // InitializeComponent runs before base.OnInit so that Page_Load is attached to the
            // Load event during initialization.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            this.RegisterClientScriptIncludeBlock(typeof(Functions));

            tb_newFolder.ToolTip = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/NewAlbumButton");
            SetToolBarButtonProperties(tb_newFolder, "createAlbum", "gif");
            tb_newFolder.Attributes.Add("contextMenuEnabled", "true");
            tb_newFolder.Attributes.Add("enabled", "true");
            // The clickFunction values are plain strings that name client functions, so renaming a
            // client function needs a matching change here.
            tb_newFolder.Attributes.Add("clickFunction", "NewFolder");

            tb_delete.ToolTip = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/DeleteButton");
            SetToolBarButtonProperties(tb_delete, "deleteAlbum", "gif");
            tb_delete.Attributes.Add("contextMenuEnabled", "true");
            tb_delete.Attributes.Add("enabled", "true");
            tb_delete.Attributes.Add("clickFunction", "DeleteFolder");

            tb_cutAlbum.ToolTip = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/CutButton");   
            // Cut and paste take their images from Images/EditToolbar/ instead of the default
            // Images/Tree/, and they start with enabled set to "false", while the other buttons
            // start with "true".
            SetToolBarButtonProperties(tb_cutAlbum, "cutImage", "gif", "Images/EditToolbar/");
            tb_cutAlbum.Attributes.Add("contextMenuEnabled", "true");
            tb_cutAlbum.Attributes.Add("enabled", "false");
            tb_cutAlbum.Attributes.Add("clickFunction", "CutFolder");

            tb_pasteAlbum.ToolTip = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/PasteButton");
            SetToolBarButtonProperties(tb_pasteAlbum, "pasteImage", "gif", "Images/EditToolbar/");
            tb_pasteAlbum.Attributes.Add("contextMenuEnabled", "true");
            tb_pasteAlbum.Attributes.Add("enabled", "false");
            tb_pasteAlbum.Attributes.Add("clickFunction", "PasteFolder");

            tb_refresh.ToolTip = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/RefreshButton");
            tb_refresh.Attributes.Add("contextMenuEnabled", "true");
            tb_refresh.Attributes.Add("enabled", "true");
            tb_refresh.Attributes.Add("clickFunction", "Refresh");
            SetToolBarButtonProperties(tb_refresh, "refresh", "gif");

            // set buttons to no visible
            tb_newFolder.Visible = false;
            // Refresh is shown in every mode, and new and delete appear only in the Albums admin
            // mode; this method never changes the visibility of cut and paste.
            tb_delete.Visible = false;
            tb_refresh.Visible = true;

            if (AlbumAdminMode == AlbumAdminModes.Albums)
            {
                tb_newFolder.Visible = true;
                tb_delete.Visible = true;
            }

            ShowExtendedMenu();

        }

        private void ShowExtendedMenu()
        {
            // This path is set first because every icon property below is built by appending a
            // file name to it.
            this.extendedAdminTree.TreeNodeStateImagePath = EPiServer.Global.EPConfig.RootDir + "ImageStoreNET/Images/Tree/";
            this.extendedAdminTree.ShowRegularAlbums = true;
            this.extendedAdminTree.RootAlbum = RootAlbum;
            this.extendedAdminTree.RootAlbumID = RootAlbum.Id;
            this.extendedAdminTree.TreeNodeProducer = "AdminTreeNodeProducer.aspx";
            this.extendedAdminTree.AlbumPathProducer = "AdminAlbumPathProducer.aspx";
            this.extendedAdminTree.ClosedAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "folder.gif");
            this.extendedAdminTree.ExpandedAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "folder_open.gif");
            this.extendedAdminTree.AlbumLinkTarget = "IS_AlbumAdminMain";
            // With mode=2 in the request and ApplicationMode 0, this gives
            // "AlbumAdmin.aspx?mode=2&CurrentPage=1&imageScope=1&ApplicationMode=0&albumId=";
            // without a mode, "1=1" fills the first slot so the later "&" pairs still form a valid
            // query.
            this.extendedAdminTree.AlbumLinkURL = "AlbumAdmin.aspx?" + (Request[PARAMETER_MODE] != null ? "mode=" + Request[PARAMETER_MODE] : "1=1") + "&CurrentPage=1&imageScope=1&ApplicationMode=" + (int)ApplicationMode + "&albumId=";
            this.extendedAdminTree.DisplayAlbumCategories = false;
            this.extendedAdminTree.LockIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "lock.gif");
            this.extendedAdminTree.ShowPersonalAlbum = false;
            this.extendedAdminTree.ShowUploadAlbum = true;
            this.extendedAdminTree.UploadedFilesAlbum = this.UploadedFilesAlbum;
            // The upload link ends in -1, the upload album's id, while the archive and order links
            // reuse AlbumLinkURL with nothing after albumId=.
            this.extendedAdminTree.UploadAlbumLinkURL = this.extendedAdminTree.AlbumLinkURL + "-1";
            this.extendedAdminTree.ShowArchiveAlbum = true;
            this.extendedAdminTree.ArchiveAlbum = this.ArchiveAlbum;
            this.extendedAdminTree.ArchiveAlbumLinkURL = this.extendedAdminTree.AlbumLinkURL;
            this.extendedAdminTree.ClosedArchiveAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "archive.gif");
            this.extendedAdminTree.ExpandedArchiveAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "expandedArchive.gif");
            // RootAlbum returns its cached copy, so this URL, RootAlbum and RootAlbumID above all
            // describe the same object.
            this.extendedAdminTree.RootAlbumURL = this.extendedAdminTree.AlbumLinkURL + RootAlbum.Id;
            this.extendedAdminTree.ClosedUploadAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "uploadAlbum.gif");
            this.extendedAdminTree.ExpandedUploadAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "uploadAlbum.gif");
            this.extendedAdminTree.UploadAlbumPersonNodeIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "person.gif");
            this.extendedAdminTree.ClosedPersonalAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "person.gif");
            this.extendedAdminTree.ExpandedPersonalAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "person.gif");
            this.extendedAdminTree.ClosedRootNodeIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "root.gif");
            this.extendedAdminTree.ExpandedRootNodeIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "root.gif");
            this.extendedAdminTree.CategoryIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "category.gif");
            this.extendedAdminTree.ShowOrderAlbum = true;
            this.extendedAdminTree.OrderAlbum = this.ShoppingAlbum;
            this.extendedAdminTree.OrderAlbumLinkURL = (this.extendedAdminTree.AlbumLinkURL);
            this.extendedAdminTree.ClosedOrderAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "orders.gif");
            this.extendedAdminTree.ExpandedOrderAlbumIcon = (this.extendedAdminTree.TreeNodeStateImagePath + "orders.gif");
            // These names have to match what Page_Load puts on the toolbar buttons: the attributes
            // contextMenuEnabled, enabled and clickFunction, on img elements, inside the container
            // named treeToolbarButtons.
            this.extendedAdminTree.ContextMenuItemContainer = "treeToolbarButtons";
            this.extendedAdminTree.ContextMenuItemAttribute = "contextMenuEnabled";
            this.extendedAdminTree.ContextMenuEnabledAttribute = "enabled";
            this.extendedAdminTree.ContextMenuItemTagName = "img";
            this.extendedAdminTree.ContextMenuItemClickFunctionAttribute = "clickFunction";
        }

        /// <summary>
        /// Uses the tree image folder Images/Tree/ when no folder is given.
        /// </summary>
        private void SetToolBarButtonProperties(ToolbarButton btn, string image, string imageExtension)
        {
            this.SetToolBarButtonProperties(btn, image, imageExtension, "Images/Tree/");
        }

        private void SetToolBarButtonProperties(ToolbarButton btn, string image, string imageExtension, string imageVirtual)
        {
            // For image "createAlbum" and extension "gif", this gives createAlbum.gif for normal
            // and selected, createAlbum_MO.gif for mouse-over, createAlbum_MD.gif for
            // mouse-over-selected and createAlbum_D.gif for disabled, all under
            // ImageVaultVirtualPath plus the folder.
            imageVirtual = ImageVaultVirtualPath + imageVirtual;
            btn.ToolbarButtonType = ToolbarButtonTypes.Link;
            btn.Image = (imageVirtual + image + "." + imageExtension);
            btn.SelectedImage = (imageVirtual + image + "." + imageExtension);
            btn.MouseOverImage = (imageVirtual + image + "_MO." + imageExtension);
            btn.MouseOverSelectedImage = (imageVirtual + image + "_MD." + imageExtension);
            btn.DisabledImage = (imageVirtual + image + "_D." + imageExtension);
            btn.Width = 23;
            btn.Height = 23;

        }
    }
}
