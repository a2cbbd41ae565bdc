/*
 * Renders albums, and optionally their categories, as nodes of a TreeView. Each node gets an HTML
 * link title, an icon chosen by menu mode and an id that encodes its path. The public
 * AddAlbumListToTreeViewNode overloads narrow to one private method, which starts at RootNode with
 * level 0 and an empty id prefix and calls itself for child albums. RootNode creates a default
 * root on first use, so the add methods and OnPreRender need no setup. OnPreRender shows the tree
 * only when the root has children, and otherwise Label1 shows NoItemsMessage.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using Se.AlteTec;
using Se.AlteTec.Web.UI;

namespace ImageStoreNET.Controls
{
    /// <summary>
    /// Summary description for AlbumTreeControl.
    /// </summary>
    public abstract class AlbumTreeControl : BaseControl
    {
        /// <summary>
        /// Shown in place of the tree when no nodes were added; its text is NoItemsMessage.
        /// </summary>
        protected System.Web.UI.WebControls.Label Label1;
        protected Se.AlteTec.Web.UI.TreeView TreeView1;

        /// <summary>
        /// The getter builds a default root that links to the blank edit page under the translated
        /// album collection label, passing true as its last argument. A root set from outside is
        /// kept as it is.
        /// </summary>
        public TreeViewNode RootNode
        {
            get
            {
                if(TreeView1.RootNode == null)
                {
                    RootNode = new TreeViewNode("0", "<a href='../Edit/blank.htm' target='IS_AlbumAdminMain'>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AlbumCol") + "</a>", TreeViewNodeIcons.FolderOpen, TreeViewNodeIcons.Folder, true);
                }
                return TreeView1.RootNode;
            }
            set
            {
                TreeView1.RootNode = value;
            }
        }

        /// <summary>
        /// Only stored here; Page_Load copies it to TreeView1.ShowRootNode.
        /// </summary>
        public bool ShowRootNode { get; set; }

        public string NoItemsMessage
        {
            get { return Label1.Text; }
            set { Label1.Text = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs first so the Load handler is attached before the Load event
            // fires.
            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);

        }

        protected override void OnPreRender(EventArgs e)
        {
            // Reading RootNode makes sure a root exists, so a control with no albums shows the
            // label instead of failing.
            bool hasItems = RootNode.Count > 0;
            Label1.Visible = !hasItems;
            TreeView1.Visible = hasItems;

            base.OnPreRender(e);            
        }

        public void AddAlbumListToTreeViewNode(MenuModeTypes menuModeType, Album album, bool recursive, string link,
                                               string target, AlbumTreeFlags displayFlags)
        {
            // Passes an expandedAlbumId of 0, which the expand test treats as no selection, so no
            // node opens.
            AddAlbumListToTreeViewNode(menuModeType, album, recursive, link, target, displayFlags, 0);
        }

        public void AddAlbumListToTreeViewNode(MenuModeTypes menuModeType, Album album, bool recursive, string link,
                                               string target, AlbumTreeFlags displayFlags, int expandedAlbumId)
        {
            // Wraps the single album in a list so it goes through the list overload.
            var albumList = new AlbumList {album};
            AddAlbumListToTreeViewNode(menuModeType, albumList, recursive, link, target, displayFlags, expandedAlbumId);
        }

        public void AddAlbumListToTreeViewNode(MenuModeTypes menuModeType, AlbumList albums, bool recursive, string link,
                                               string target, AlbumTreeFlags displayFlags, int expandedAlbumId)
        {
            // Starts at the root node with level 0 and an empty id prefix; the level decides
            // top-level icons and the count format.
            AddAlbumListToTreeViewNode(menuModeType, albums, RootNode, recursive, link, target, displayFlags, 0, "", expandedAlbumId);
        }

        /// <summary>
        /// level counts depth from the top albums, and baseId is the id prefix of the parent path.
        /// Example: album 12 under album 5 gets id "5_12", and its category 7 gets "5_12:7".
        /// </summary>
        private void AddAlbumListToTreeViewNode(MenuModeTypes menuModeType, AlbumList albums, TreeViewNode rootNode,
                                                bool recursive, string link, string target,
                                                AlbumTreeFlags displayFlags, int level, string baseId, int expandedAlbumId)
        {
            // One UriUtil per call, built from link after AppendNeccessaryParametersToUrl, with
            // mode set. The loop rewrites albumId, categoryId and CurrentPage before each href is
            // built, so each link matches its node. With a null link, titles are plain text.
            UriUtil linkUrl = null;
            if (link != null)
            {
                linkUrl = new UriUtil(AppendNeccessaryParametersToUrl(link));
                linkUrl["mode"] = menuModeType.ToString();
            }

            foreach (Album organisationUnit in albums)
            {
                string title = "";
                if (linkUrl != null)
                {
                    linkUrl["albumId"] = organisationUnit.Id.ToString();
                    // The category loop of the previous album leaves its last category id in the
                    // shared UriUtil, so categoryId is reset to 0 here.
                    linkUrl["categoryId"] = "0";
                    linkUrl["CurrentPage"] = "1";

                    // The UriUtil becomes a string here, so the href holds the parameters as they
                    // stand at this moment.
                    title = "<a href=\"" + linkUrl + "\"";
                    if (target != null)
                    {
                        title += " target=\"" + target + "\"";
                    }
                    title += ">";
                }

                string name = "";
                // Example: with DisplayOriginalName and DisplayTranslatedName, Name "Summer" and
                // TranslatedName "Sommar" give "Summer (Sommar)"; if the two names match, only
                // "Summer" is shown.
                if ((displayFlags & AlbumTreeFlags.DisplayOriginalName) > 0)
                {
                    name += organisationUnit.Name;
                    if ((displayFlags & AlbumTreeFlags.DisplayTranslatedName) > 0 && organisationUnit.Name != organisationUnit.TranslatedName)
                    {
                        name += " (" + organisationUnit.TranslatedName + ")";
                    }
                }
                else if ((displayFlags & AlbumTreeFlags.DisplayTranslatedName) > 0)
                {
                    name += organisationUnit.TranslatedName;
                }
                else
                {
                    name += organisationUnit.Name;
                }

                // Encoding comes before the bold tags and counts are added, so only the album name
                // is escaped and the markup stays intact.
                name = Server.HtmlEncode(name);

                if ((displayFlags & AlbumTreeFlags.DisplayBoldName) > 0)
                {
                    name = "<b>" + name + "</b>";
                }

                // Masks the two count flags so exactly one case applies. Example: with both flags,
                // 3 direct images and 10 including sub-albums gives "(3|10)". Counts of 10 and 10
                // give "(10)", as does any top-level album in Archive mode.
                switch (displayFlags & (AlbumTreeFlags.DisplayItemCount | AlbumTreeFlags.DisplayRecursiveItemCount))
                {
                    case AlbumTreeFlags.DisplayItemCount:
                        name += " (" + organisationUnit.NrOfImages + ")";
                        break;
                    case AlbumTreeFlags.DisplayRecursiveItemCount:
                        name += " (" + organisationUnit.NrOfImagesRecursive + ")";
                        break;
                    case AlbumTreeFlags.DisplayItemCount | AlbumTreeFlags.DisplayRecursiveItemCount:
                        if (organisationUnit.NrOfImages == organisationUnit.NrOfImagesRecursive || (menuModeType == MenuModeTypes.Archive && level == 0))
                        {
                            name += " (" + organisationUnit.NrOfImages + ")";
                        }
                        else
                        {
                            name += " (" + organisationUnit.NrOfImages + "|" + organisationUnit.NrOfImagesRecursive + ")";
                        }
                        break;
                }

                title += name;

                if (linkUrl != null)
                {
                    title += "</a>";
                }

                // Menu modes not listed below keep 0 for both icons.
                TreeViewNodeIcons icon = 0;
                TreeViewNodeIcons expandedIcon = 0;
                switch (menuModeType)
                {
                    case MenuModeTypes.Normal:
                        icon = TreeViewNodeIcons.FolderOpen;
                        expandedIcon = TreeViewNodeIcons.Folder;
                        break;

                    case MenuModeTypes.Upload:
                        if (level == 0)
                        {
                            icon = TreeViewNodeIcons.PcOpen;
                            expandedIcon = icon;
                        }
                        else
                        {
                            icon = TreeViewNodeIcons.FolderOpenPen;
                            expandedIcon = icon;
                        }
                        break;

                    case MenuModeTypes.Archive:
                        if (level == 0)
                        {
                            icon = TreeViewNodeIcons.Page;
                            expandedIcon = icon;
                        }
                        else
                        {
                            icon = TreeViewNodeIcons.FolderOpen;
                            expandedIcon = TreeViewNodeIcons.Folder;
                        }
                        break;

                    case MenuModeTypes.Shopping:
                        if (level == 0)
                        {
                            icon = TreeViewNodeIcons.CartCheck;
                            expandedIcon = TreeViewNodeIcons.CartOpen;
                        }
                        else
                        {
                            icon = TreeViewNodeIcons.CartCheck;
                            expandedIcon = icon;
                        }
                        break;

                    case MenuModeTypes.Personal:
                        icon = TreeViewNodeIcons.FolderOpenPen;
                        expandedIcon = TreeViewNodeIcons.FolderOpenPen;
                        break;

                    default:
                        break;
                }

                // A node is expanded when its album is the target, or when its ChildAlbums report
                // the target through Contains(expandedAlbumId, true). That opens the path down to
                // the chosen album; an expandedAlbumId of 0 expands nothing.
                bool expandItem = expandedAlbumId != 0 && (organisationUnit.Id == expandedAlbumId || (organisationUnit.ChildAlbums != null && organisationUnit.ChildAlbums.Contains(expandedAlbumId, true)));
                var rootItem = new TreeViewNode(baseId + organisationUnit.Id, title, icon, expandedIcon, expandItem);
                rootNode.Add(rootItem);

                // Child albums are added under this node before its categories, so they come first
                // among its children. Their id prefix gains this album's id and "_".
                if (recursive && organisationUnit.ChildAlbums != null && organisationUnit.ChildAlbums.Count > 0)
                {
                    AddAlbumListToTreeViewNode(menuModeType, organisationUnit.ChildAlbums, rootItem, recursive, link, target, displayFlags, level + 1, baseId + organisationUnit.Id + "_", expandedAlbumId);
                }

                if ((displayFlags & AlbumTreeFlags.DisplayCategories) > 0)
                {
                    CategoryList categories = organisationUnit.Categories;
                    // SortByTranslatedName is called on the list the album returns, before any
                    // category node is built.
                    categories.SortByTranslatedName();
                    foreach (Category category in categories)
                    {
                        title = "";
                        if (linkUrl != null)
                        {
                            linkUrl["albumId"] = organisationUnit.Id.ToString();
                            linkUrl["categoryId"] = category.Id.ToString();

                            title = "<a href=\"" + linkUrl + "\"";
                            if (target != null)
                            {
                                title += " target=\"" + target + "\"";
                            }
                            title += ">";
                        }

                        name = "";
                        if ((displayFlags & AlbumTreeFlags.DisplayOriginalName) > 0)
                        {
                            name += category.Name;
                            if ((displayFlags & AlbumTreeFlags.DisplayTranslatedName) > 0 && category.Name != category.TranslatedName)
                            {
                                name += " (" + category.TranslatedName + ")";
                            }
                        }
                        else if ((displayFlags & AlbumTreeFlags.DisplayTranslatedName) > 0)
                        {
                            name += category.TranslatedName;
                        }
                        else
                        {
                            name += category.Name;
                        }

                        name = Server.HtmlEncode(name);

                        if ((displayFlags & AlbumTreeFlags.DisplayBoldName) > 0)
                        {
                            name = "<b>" + name + "</b>";
                        }

                        // Categories show only the direct NrOfImages, and only when
                        // DisplayItemCount is set; DisplayRecursiveItemCount alone shows no count.
                        if ((displayFlags & AlbumTreeFlags.DisplayItemCount) > 0)
                        {
                            name += " (" + category.NrOfImages + ")";
                        }

                        title += name;

                        if (linkUrl != null)
                        {
                            title += "</a>";
                        }

                        icon = TreeViewNodeIcons.Tag;
                        expandedIcon = icon;

                        // Category ids append ":" and the category id to the album path. Category
                        // nodes use the Tag icon and are never expanded.
                        rootItem.Add(new TreeViewNode(baseId + organisationUnit.Id + ":" + category.Id, title, icon, expandedIcon, false));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on Load, wired up in InitializeComponent, so ShowRootNode must be set before then
        /// to take effect.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            TreeView1.ShowRootNode = ShowRootNode;
        }
    }
}
