/*
 * Renders a list of files through user-supplied templates. CreateChildControls fills missing item
 * templates with SetDefaultTemplates and fetches the files from the base class. It then adds a
 * header, one container per file using the image or document template, optional new-row separators
 * every Columns files, optional album headings when sorting by album name, and a footer. An empty
 * list shows NoFilesTemplate instead. IVFileSearch reuses this layout but fills the list from a
 * search, and shows NoFilesTemplate only once a criterion has been given.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;
using System.ComponentModel;


namespace ImageStoreNET.Developer.WebControls
{
    [
        ToolboxData("<{0}:IVFileList runat=server></{0}:IVFileList>")
    ]
    public class IVFileList : IVFileListData, INamingContainer
    {
        /// <summary>
        /// ViewState key for Columns, so the column count survives postbacks.
        /// </summary>
        private static readonly string NR_OF_COLUMNS = "_ivnrofcolumns";

        /// <summary>
        /// SetDefaultTemplates fills the image and document templates from each other or from this
        /// one before anything is rendered.
        /// </summary>
        private ITemplate _itemTemplate;
        private ITemplate _documentTemplate;
        private ITemplate _imageTemplate;
        private ITemplate _headerTemplate;
        private ITemplate _footerTemplate;
        private ITemplate _newRowTemplate;
        private ITemplate _newAlbumTemplate;
        private ITemplate _noFilesTemplate;

        #region Templates
        /// <summary>
        /// Gets or sets the template for the header of the file list
        /// </summary>
        [TemplateContainer(typeof(IVFileTemplateContainer))]
        public ITemplate HeaderTemplate
        {
            get { return _headerTemplate; }
            set { _headerTemplate = value; }
        }
        /// <summary>
        /// Gets or sets the template for the footer of the file list
        /// </summary>
        [TemplateContainer(typeof(IVFileTemplateContainer))]
        public ITemplate FooterTemplate
        {
            get { return _footerTemplate; }
            set { _footerTemplate = value; }
        }

        /// <summary>
        /// The template to use if an item is found.  This template will be used
        /// if no specific template (ImageTemplate or DocumentTemplate) or the ItemTemplate
        /// theirself can't be found
        /// </summary>
        [TemplateContainer(typeof(IVFileTemplateContainer))]
        public ITemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set { _itemTemplate = value; }
        }

        /// <summary>
        /// The template to use when a file is found and it is an document (as in it has
        /// an extension that specifies an "other" file type.  If this type isn't set, the
        /// ItemTemplate will be used.
        /// </summary>
        [TemplateContainer(typeof(IVFileTemplateContainer))]
        public ITemplate DocumentTemplate
        {
            get { return _documentTemplate; }
            set { _documentTemplate = value; }
        }

        /// <summary>
        /// The template to use when a file is found and it is an image (as in it has
        /// an extension that specifies an "image" file type.  If this type isn't set, the
        /// ItemTemplate will be used.
        /// </summary>
        [TemplateContainer(typeof(IVFileTemplateContainer))]
        public ITemplate ImageTemplate
        {
            get { return _imageTemplate; }
            set { _imageTemplate = value; }
        }

        /// <summary>
        /// Gets or sets the template used for new rows (if Columns is set to 
        /// something other than 0).
        /// </summary>
        [TemplateContainer(typeof(IVFileTemplateContainer))]
        public ITemplate NewRowTemplate
        {
            get { return _newRowTemplate; }
            set { _newRowTemplate = value; }
        }

        /// <summary>
        /// Bound to an album container rather than a file container, so its bindings see the album
        /// of the first file in each group.
        /// </summary>
        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate NewAlbumTemplate
        {
            get { return _newAlbumTemplate; }
            set { _newAlbumTemplate = value; }
        }

        /// <summary>
        /// Shown on its own, with no header or footer, when the list has no files.
        /// </summary>
        [TemplateContainer(typeof(IVFileTemplateContainer))]
        public ITemplate NoFilesTemplate
        {
            get { return _noFilesTemplate; }
            set { _noFilesTemplate = value; }
        }


        #endregion //Templates
        public int Columns
        {
            get
            {
                // An unset value reads as 0, which turns off new-row separators.
                if (ViewState[NR_OF_COLUMNS] != null)
                {
                    return (int)ViewState[NR_OF_COLUMNS];
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                ViewState[NR_OF_COLUMNS] = value;
            }
        }
        protected override void Render(HtmlTextWriter writer) 
        {
            // Only the children are written, so the control adds no wrapping element of its own.
            RenderChildren(writer);
        }



		/// <summary>
		/// Merge all templates, assumes all templates are != null
		/// </summary>
        protected override void CreateChildControls()
        {
            // Without an item, image or document template, nothing is added at all, not even
            // NoFilesTemplate.
            if (!SetDefaultTemplates())
            {
                return;
            }

            IVFileDataCollection files = GetFiles();
            if (files.Count != 0)
            {
                if (_headerTemplate != null)
                {
                    // Header, footer and separator containers are created with a null file, so
                    // their templates have no file item to bind to.
                    Control header = new IVFileTemplateContainer(null);
                    _headerTemplate.InstantiateIn(header);
                    this.Controls.Add(header);
                }

                //needed to calcualte if we should start a new row
                int currentColumn = 0;

                for (int i = 0; i < files.Count; i++)
                {
                    Control ivFileTemplateContainer = new IVFileTemplateContainer(files[i]);

                    //check if we should start a new row
                    if (_newRowTemplate != null && i > 0 && Columns > 0 && (currentColumn % Columns) == 0)
                    {
                        // A separator goes before a file once currentColumn is a nonzero multiple
                        // of Columns, and this check runs before any album reset. With Columns 3
                        // and one album, rows break before the fourth and seventh files.
                        Control newRow = new IVFileTemplateContainer(null);
                        _newRowTemplate.InstantiateIn(newRow);
                        this.Controls.Add(newRow);
                    }
                    if (_newAlbumTemplate != null && SortBy == IVFileSortBy.AlbumName)
                    {
                        // Applies only when SortBy is AlbumName. A change of AlbumId between
                        // neighbouring files opens a new group, and the first file always opens
                        // one.
                        if (i == 0 || files[i].AlbumId != files[i - 1].AlbumId)
                        {
                            Control newAlbum = new IVAlbumTemplateContainer(files[i].Album);
                            _newAlbumTemplate.InstantiateIn(newAlbum);
                            this.Controls.Add(newAlbum);
                            // Restarting the count makes rows restart in each album. With Columns
                            // 2 and a new album at the fourth file, the count goes back to 0, so
                            // the next separator comes before the sixth file rather than the
                            // fifth.
                            currentColumn = 0;
                        }
                    }
                    // SetDefaultTemplates has made both templates non-null, so one of them always
                    // applies.
                    if (files[i].IsImage)
                    {
                        _imageTemplate.InstantiateIn(ivFileTemplateContainer);
                    }
                    else
                    {
                        _documentTemplate.InstantiateIn(ivFileTemplateContainer);
                    }

                    this.Controls.Add(ivFileTemplateContainer);
                    // Incremented after the separator check, so the count reflects the files
                    // already placed since the last album start.
                    currentColumn++;
                }

                if (_footerTemplate != null)
                {
                    Control footer = new IVFileTemplateContainer(null);
                    _footerTemplate.InstantiateIn(footer);
                    this.Controls.Add(footer);
                }
            }
            else if (_noFilesTemplate != null)
            {
                Control footer = new IVFileTemplateContainer(null);
                _noFilesTemplate.InstantiateIn(footer);
                this.Controls.Add(footer);

            }
        }
		/// <summary>
		/// Replaces a null
		/// </summary>
        protected internal bool SetDefaultTemplates()
        {
            if (_itemTemplate == null && _imageTemplate == null &&
                _documentTemplate == null)
            {
                // Returning false tells CreateChildControls to add nothing.
                return false;
            }

            if (_documentTemplate == null)
            {
                // A missing document template takes the item template, else the image one. For
                // example, with only ImageTemplate set, both kinds of file render with it.
                _documentTemplate = _itemTemplate ?? _imageTemplate;
            }
            if (_imageTemplate == null)
            {
                // Runs after the document fallback, so _documentTemplate is already non-null here
                // and the image template is never left null.
                _imageTemplate = _itemTemplate ?? _documentTemplate;
            }
            // A true result means both the image and the document templates are set.
            return true;
        }
    }

}


namespace ImageStoreNET.Developer.WebControls
{
    /// <summary>
    /// ParseChildren with ChildrenAsProperties maps inner markup elements to properties such as the
    /// templates and the criteria collections.
    /// </summary>
    [
        ToolboxData("<{0}:IVFileSearch runat=server></{0}:IVFileSearch>"),
        ParseChildren(ChildrenAsProperties = true)
    ]
    public class IVFileSearch : IVFileList
    {
        /// <summary>
        /// ViewState key that keeps the query across postbacks.
        /// </summary>
        private static readonly string SEARCH_QUERY = "_ivsearchquery";
        /// <summary>
        /// The category search condition defaults to Or and is passed unchanged to the search.
        /// </summary>
        IVSearchConditions _catSearch = IVSearchConditions.Or;

        #region Properties

        [Bindable(true)]
        public string SearchQuery
        {
            get
            {
                if (this.ViewState[SEARCH_QUERY] != null)
                {
                    return (string)ViewState[SEARCH_QUERY];
                }
                // An unset query reads as empty, which counts as no search.
                return string.Empty;
            }
            set
            {
                this.ViewState[SEARCH_QUERY] = value;
            }
        }

        /// <summary>
        /// A null collection and an empty collection both count as no criterion, here and in
        /// CreateChildControls.
        /// </summary>
        private IVMetaDataCollection _metaDataCriterias;
        public IVMetaDataCollection MetaDataCriterias
        {
            get { return _metaDataCriterias; }
            set { _metaDataCriterias = value; }
        }


        private IVCategoryCollection _categoryCriterias;
        public IVCategoryCollection CategoryCriterias
        {
            get { return _categoryCriterias; }
            set { _categoryCriterias = value; }
        }


        [Bindable(true)]
        public IVSearchConditions CategorySearchCondition
        {
            get { return _catSearch; }
            set { _catSearch = value; }
        }
        #endregion Properties

        protected override void PopulateFiles(IVFileDataCollection files)
        {
            // With no query, category or metadata criterion, the collection is left untouched, so
            // a page that has not been searched shows no files.
            if ((string.IsNullOrEmpty(this.SearchQuery)) &&
                (this.CategoryCriterias == null || this.CategoryCriterias.Count == 0) &&
                (this.MetaDataCriterias == null || this.MetaDataCriterias.Count == 0) )
            {
                //the user hasn't done any search
                return;
            }
            else
            {
                // The base class's AlbumId and Recursive bound the search, and the results are
                // appended to the collection passed in.
                files.AddRange(IVDataFactory.FindFilesWithCriteria(this.AlbumId,
                    this.SearchQuery, this.CategoryCriterias, this.CategorySearchCondition,
                    this.MetaDataCriterias, this.Recursive));
            }
        }


        /// <summary>
        /// Merge all templates
        /// </summary>
        protected override void CreateChildControls()
        {
            // Follows the same layout steps as IVFileList but reads the templates through the
            // public properties. After SetDefaultTemplates returns true, ImageTemplate and
            // DocumentTemplate are non-null.
            if (!SetDefaultTemplates())
            {
                return;
            }

            IVFileDataCollection files = GetFiles();

            if (files.Count > 0)
            {
                if (HeaderTemplate != null)
                {
                    Control header = new IVFileTemplateContainer(null);
                    HeaderTemplate.InstantiateIn(header);
                    this.Controls.Add(header);
                }
                //needed to calcualte if we should start a new row
                int currentColumn = 0;

                for (int i = 0; i < files.Count; i++)
                {
                    Control ivFileTemplateContainer = new IVFileTemplateContainer(files[i]);

                    // Same row rule as the base list: a separator precedes each file whose running
                    // count is a nonzero multiple of Columns.
                    if (NewRowTemplate != null && i > 0 && Columns > 0 && (currentColumn % Columns) == 0)
                    {
                        Control newRow = new IVFileTemplateContainer(null);
                        NewRowTemplate.InstantiateIn(newRow);
                        this.Controls.Add(newRow);
                    }

                    if (NewAlbumTemplate != null && SortBy == IVFileSortBy.AlbumName)
                    {
                        if (i == 0 || files[i].AlbumId != files[i - 1].AlbumId)
                        {
                            Control newAlbum = new IVAlbumTemplateContainer(files[i].Album);
                            NewAlbumTemplate.InstantiateIn(newAlbum);
                            this.Controls.Add(newAlbum);
                            // Resets the row count at each new album, as the base list does.
                            currentColumn = 0;
                        }
                    }

                    if (files[i].IsImage)
                    {
                        ImageTemplate.InstantiateIn(ivFileTemplateContainer);
                    }
                    else
                    {
                        DocumentTemplate.InstantiateIn(ivFileTemplateContainer);
                    }
                    this.Controls.Add(ivFileTemplateContainer);
                    currentColumn++;
                }
                if (FooterTemplate != null)
                {
                    Control footer = new IVFileTemplateContainer(null);
                    FooterTemplate.InstantiateIn(footer);
                    this.Controls.Add(footer);
                }
            }
            else if (NoFilesTemplate != null)
            {
                //only tell that nothing was found when the user has searched
                if (!string.IsNullOrEmpty(this.SearchQuery) ||
                    (this.CategoryCriterias != null && this.CategoryCriterias.Count > 0) ||
                    (this.MetaDataCriterias != null && this.MetaDataCriterias.Count > 0))
                {
                    Control footer = new IVFileTemplateContainer(null);
                    NoFilesTemplate.InstantiateIn(footer);
                    this.Controls.Add(footer);
                }
            }
        }
    }
}
