/*
 * Renders an album hierarchy as nested ASP.NET templates. CreateChildControls takes the albums
 * from GetAlbums and links them into AlbumTreeNode objects in TreeNodes, keyed by album id. It
 * then picks a root and adds header, indent, descendant items, unindent and footer containers in
 * document order. AddNode recurses depth-first through each descendant. Every container is an
 * IVAlbumTemplateContainer bound to one album's data. Render writes only these children, so output
 * appears only when ItemTemplate is set.
 */
using System.Collections.Generic;
using System.Web.UI;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
    [ToolboxData("<{0}:IVAlbumTree runat=server></{0}:IVAlbumTree>")]
    public class IVAlbumTree : IVAlbumTreeData, INamingContainer
    {
        public IVAlbumTree() 
        {
        }

        /// <summary>
        /// These are the item variants; SetDefaultTemplates fills the selected and expanded ones
        /// from ItemTemplate when they are left unset.
        /// </summary>
        private ITemplate _itemTemplate;
        private ITemplate _selectedItemTemplate;
        private ITemplate _expandedItemTemplate;
        private ITemplate _selectedExpandedItemTemplate;
        private ITemplate _headerTemplate;
        private ITemplate _footerTemplate;

        /// <summary>
        /// These are optional wrappers; each is instantiated only when set, so leaving one null
        /// just drops that markup.
        /// </summary>
        private ITemplate _itemHeaderTemplate;
        private ITemplate _itemFooterTemplate;
        private ITemplate _itemIndentTemplate;
        private ITemplate _itemUnindentTemplate;

        /// <summary>
        /// Maps album id to node, including placeholder entries created for parent ids seen before
        /// their own album, or without it.
        /// </summary>
        private Dictionary<int, AlbumTreeNode> _treeNodes = new Dictionary<int, AlbumTreeNode>();

        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate HeaderTemplate
        {
            get { return _headerTemplate; }
            set { _headerTemplate = value; }
        }

        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate FooterTemplate
        {
            get { return _footerTemplate; }
            set { _footerTemplate = value; }
        }

        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set { _itemTemplate = value; }
        }

        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate SelectedItemTemplate
        {
            get { return _selectedItemTemplate; }
            set { _selectedItemTemplate = value; }
        }

        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate ExpandedItemTemplate
        {
            get { return _expandedItemTemplate; }
            set { _expandedItemTemplate = value; }
        }

        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate SelectedExpandedItemTemplate
        {
            get { return _selectedExpandedItemTemplate; }
            set { _selectedExpandedItemTemplate = value; }
        }

        public ITemplate ItemHeaderTemplate
        {
            get { return _itemHeaderTemplate; }
            set { _itemHeaderTemplate = value; }
        }

        public ITemplate ItemFooterTemplate
        {
            get { return _itemFooterTemplate; }
            set { _itemFooterTemplate = value; }
        }

        public ITemplate ItemIndentTemplate
        {
            get { return _itemIndentTemplate; }
            set { _itemIndentTemplate = value; }
        }

        public ITemplate ItemUnindentTemplate
        {
            get { return _itemUnindentTemplate; }
            set { _itemUnindentTemplate = value; }
        }

        private Dictionary<int, AlbumTreeNode> TreeNodes
        {
            get { return _treeNodes; }
            set { _treeNodes = value; }
        }

        /// <summary>
        /// Writes only the child containers, with no enclosing tag of its own.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }

        protected override void CreateChildControls()
        {
            // Without ItemTemplate nothing is built, and Render then outputs nothing.
            if (_itemTemplate != null)
            {
                // Must run before AddNode, which instantiates the selected and expanded templates
                // without null checks.
                SetDefaultTemplates();
                IVAlbumDataCollection albums = GetAlbums();


                if (albums.Count != 0)
                {
                    AlbumTreeNode node;
                    AlbumTreeNode dummyParrent;
                    // Links each album under its parent in one pass, whatever the input order.
                    // Example: A(id 1, parent 0), B(2, parent 1), C(3, parent 1) gives a
                    // placeholder 0 with child A, and node 1 with children B and C.
                    foreach (IVAlbumData album in albums)
                    {
                        node = null;
                        // The node may already exist as a placeholder made for a child; here its
                        // data is replaced with the real album.
                        if (TreeNodes.ContainsKey(album.Id))
                        {
                            TreeNodes[album.Id].IVAlbumData = album;
                            node = TreeNodes[album.Id];
                        }
                        else
                        {
                            node = new AlbumTreeNode(album);
                            TreeNodes.Add(album.Id, node);
                        }

                        // The placeholder holds the child's album data until the parent album
                        // itself arrives; if it never does, that data stays.
                        if (!TreeNodes.ContainsKey(album.ParentAlbumId))
                        {
                            dummyParrent = new AlbumTreeNode(album);
                            TreeNodes.Add(album.ParentAlbumId, dummyParrent);
                        }

                        TreeNodes[album.ParentAlbumId].children.Add(node);
                    }

                    Control temp;

                    AlbumTreeNode root = null;

                    // Without RootAlbum, the first album returned becomes the root, so the order
                    // from GetAlbums decides it; with A, B, C above, the root is A and B and C are
                    // rendered. RootAlbum.Id must be a key in TreeNodes, either an album id or a
                    // parent id seen above.
                    if (RootAlbum == null)
                    {
                        root = TreeNodes[albums[0].Id];
                    }
                    else
                    {
                        root = TreeNodes[RootAlbum.Id];
                    }

                    // The root itself is not rendered as an item; header and footer are bound to
                    // its data instead.
                    if (this.HeaderTemplate != null)
                    {
                        temp = new IVAlbumTemplateContainer(root.IVAlbumData);
                        this.HeaderTemplate.InstantiateIn(temp);
                        this.Controls.Add(temp);
                    }
                    // Indent and unindent bracket the root's children only when it has any.
                    if (root.children.Count > 0)
                    {
                        if (this.ItemIndentTemplate != null)
                        {
                            temp = new IVAlbumTemplateContainer(root.IVAlbumData);
                            this.ItemIndentTemplate.InstantiateIn(temp);
                            this.Controls.Add(temp);
                        }
                        foreach (AlbumTreeNode n in root.children)
                        {
                            AddNode(n.IVAlbumData.Id);
                        }
                        if (this.ItemUnindentTemplate != null)
                        {
                            temp = new IVAlbumTemplateContainer(root.IVAlbumData);
                            this.ItemUnindentTemplate.InstantiateIn(temp);
                            this.Controls.Add(temp);
                        }

                    }
                    if (this.FooterTemplate != null)
                    {
                        temp = new IVAlbumTemplateContainer(root.IVAlbumData);
                        this.FooterTemplate.InstantiateIn(temp);
                        this.Controls.Add(temp);
                    }
                }
            }
        }

        /// <summary>
        /// Emits one album and, recursively, its subtree in depth-first order: item header, the
        /// chosen item template, indented children, then item footer.
        /// </summary>
        private void AddNode(int albumId)
        {
            AlbumTreeNode node = TreeNodes[albumId];
            Control temp;

            if (_itemHeaderTemplate != null)
            {
                temp = new IVAlbumTemplateContainer(node.IVAlbumData);
                _itemHeaderTemplate.InstantiateIn(temp);
                this.Controls.Add(temp);
            }

            temp = new IVAlbumTemplateContainer(node.IVAlbumData);
            // Expanded means having children, not being open. Example: album 5 with children and
            // OpenAlbum 5 uses SelectedExpandedItemTemplate; a childless album 5 uses
            // SelectedItemTemplate; any other album with children uses ExpandedItemTemplate.
            if(node.IVAlbumData.Id == this.OpenAlbum && node.children.Count > 0)
            {
                _selectedExpandedItemTemplate.InstantiateIn(temp);
            }
            else if (node.children.Count > 0)
            {
                _expandedItemTemplate.InstantiateIn(temp);
            }
            else if (node.IVAlbumData.Id == this.OpenAlbum)
            {
                _selectedItemTemplate.InstantiateIn(temp);
            }
            else
            {
                _itemTemplate.InstantiateIn(temp);
            }
            Controls.Add(temp);

            // Children are wrapped in indent and unindent containers bound to this album, so the
            // nesting depth shows in the markup.
            if (node.children.Count > 0)
            {
                if (_itemIndentTemplate != null)
                {
                    temp = new IVAlbumTemplateContainer(node.IVAlbumData);
                    _itemIndentTemplate.InstantiateIn(temp);
                    Controls.Add(temp);
                }
                foreach (AlbumTreeNode n in node.children)
                {
                    AddNode(n.IVAlbumData.Id);
                }
                if (_itemUnindentTemplate != null)
                {
                    temp = new IVAlbumTemplateContainer(node.IVAlbumData);
                    _itemUnindentTemplate.InstantiateIn(temp);
                    Controls.Add(temp);
                }
            }

            if (_itemFooterTemplate != null)
            {
                temp = new IVAlbumTemplateContainer(node.IVAlbumData);
                _itemFooterTemplate.InstantiateIn(temp);
                Controls.Add(temp);
            }

        }

        /// <summary>
        /// Order matters here. SelectedExpanded falls back to Selected, which has already fallen
        /// back to Item. So with only ItemTemplate and ExpandedItemTemplate set, a selected album
        /// with children uses ItemTemplate.
        /// </summary>
        private void SetDefaultTemplates()
        {
            if (_selectedItemTemplate == null) _selectedItemTemplate = _itemTemplate;
            if (_expandedItemTemplate == null) _expandedItemTemplate = _itemTemplate;
            if (_selectedExpandedItemTemplate == null) _selectedExpandedItemTemplate = _selectedItemTemplate;
        }

        /// <summary>
        /// A tree node holds the album's data plus its child nodes, in the order the albums were
        /// read.
        /// </summary>
        private class AlbumTreeNode
        {
            public List<AlbumTreeNode> children = new List<AlbumTreeNode>();

            public IVAlbumData IVAlbumData;

            public AlbumTreeNode(IVAlbumData iVAlbumData)
            {
                IVAlbumData = iVAlbumData;
            }
        }
    }
}
