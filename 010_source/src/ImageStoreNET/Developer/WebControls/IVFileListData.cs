using System;
using System.ComponentModel;
using System.Collections;

using EPiServer.Core;

using System.Web.UI;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls
{
    /// <summary>
    /// ASP.NET server control to display a list of ImageVault files
    /// </summary>
    [
        ToolboxData("<{0}:IVFileListData runat=server></{0}:IVFileListData>"),
        ParseChildren(true)
    ]
    public class IVFileListData : System.Web.UI.Control, IEnumerable
    {
        /// <summary>
        /// ViewState keys. The value-type properties below unbox their entries without a null
        /// check, so the constructor must give each one a value.
        /// </summary>
        private static readonly string ALBUM_ID = "_ivalbumid";
        private static readonly string ALBUM_PROPERTY = "_ivalbumproperty";
        private static readonly string FILE_LIST_PROPERTY = "_ivfilelistproperty";
        private static readonly string SORT_BY = "_ivsortby";
        private static readonly string SORT_DIRECTION = "_ivsortdirection";
        private static readonly string MAX_COUNT = "_ivmaxcount";
        private static readonly string SKIP_COUNT = "_ivskipcount";
        private static readonly string RECURSIVE = "_ivrecursive";


        /// <summary>
        /// Built once by AddFiles and reused by every later GetFiles call or enumeration. Only
        /// DataBind sets it back to null to force a reload.
        /// </summary>
        private IVFileDataCollection _fileDataCollection = null;
        private object _dataSource = null;

        /// <summary>
        /// Number of data items in this control
        /// </summary>
        public int DataCount
        {
            get
            {
                // Once the children exist, the collection has already been built, so GetFiles just
                // returns it. Before that, the count is 0 unless something has already loaded the
                // files; no load is triggered here.
                if (ChildControlsCreated)
                {
                    return GetFiles().Count;
                }
                else
                {
                    return _fileDataCollection != null ? _fileDataCollection.Count : 0;
                }
            }
        }

        /// <summary>
        /// The page property of images. For example, set this to the page property containing a imagelist.
        /// </summary>
        [Bindable(true)]
        public string FileListProperty
        {
            set
            {
                ViewState[FILE_LIST_PROPERTY] = value;
            }

            get
            {
                return ViewState[FILE_LIST_PROPERTY] as String;
            }
        }

        /// <summary>
        /// What to sort after, Default value is IVFileSortBy.Title
        /// </summary>
        [Bindable(true)]
        public IVFileSortBy SortBy
        {
            set
            {
                ViewState[SORT_BY] = value;
            }

            get
            {
                return (IVFileSortBy)ViewState[SORT_BY];
            }
        }

        /// <summary>
        /// Ascending or descending sorting, Default value is IVSortDirection.Ascending
        /// </summary>
        [Bindable(true)]
        public IVSortDirection SortDirection
        {
            set
            {
                ViewState[SORT_DIRECTION] = value;
            }

            get
            {
                return (IVSortDirection)ViewState[SORT_DIRECTION];
            }
        }

        /// <summary>
        /// Maxixum number of images, Default value is -1 (show all)
        /// </summary>
        [Bindable(true)]
        public int MaxCount
        {
            set
            {
                ViewState[MAX_COUNT] = value;
            }

            get
            {
                return (int)ViewState[MAX_COUNT];
            }
        }

        /// <summary>
        /// Number of images to skip, Default value is 0
        /// </summary>
        [Bindable(true)]
        public int SkipCount
        {
            set
            {
                ViewState[SKIP_COUNT] = value;
            }

            get
            {
                return (int)ViewState[SKIP_COUNT];
            }
        }

        /// <summary>
        /// Recursive lookup in albums, Default value is false
        /// </summary>
        [Bindable(true)]
        public bool Recursive
        {
            set
            {
                ViewState[RECURSIVE] = value;
            }

            get
            {
                return (bool)ViewState[RECURSIVE];
            }
        }

        /// <summary>
        /// Set the album ID to control
        /// </summary>
        [Bindable(true)]
        public int AlbumId
        {
            set
            {
                ViewState[ALBUM_ID] = value;
            }

            get
            {
                return (int)ViewState[ALBUM_ID];
            }
        }

        /// <summary>
        /// Set the property to retrieve the album ID from
        /// </summary>
        [Bindable(true)]
        public string AlbumProperty
        {
            set
            {
                ViewState[ALBUM_PROPERTY] = value;
            }

            get
            {
                return ViewState[ALBUM_PROPERTY] as String;
            }
        }

        /// <summary>
        /// Data source collection for additional member add, must either be a IVDataCollection or
        /// a list of IVFileData members.
        /// </summary>
        public object DataSource
        {
            set
            {
                _dataSource = value;
            }
            get
            {
                return _dataSource;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public IVFileListData()
            : base()
        {
            // Default values
            AlbumId = 0;
            // Every getter unboxes its ViewState entry without a null check, so each property,
            // AlbumId above included, needs a value here or its getter throws. They are set before
            // view state tracking starts, so these defaults are not themselves saved to view
            // state.
            Recursive = false;
            // Any negative value adds no count filter; 0 still adds one.
            MaxCount = -1;
            SkipCount = 0;
            SortBy = IVFileSortBy.Title;
            SortDirection = IVSortDirection.Ascending;
        }

        /// <summary>
        /// Add file data from _dataSource
        /// </summary>
        private void AddFilesFromDataSource(IVFileDataCollection fdc)
        {
            // DataSource must be enumerable and yield only IVFileData items; anything else throws
            // InvalidCastException here.
            if (DataSource != null)
            {
                IEnumerator iem = ((IEnumerable)DataSource).GetEnumerator();
                iem.Reset();
                while (iem.MoveNext())
                {
                    fdc.Add((IVFileData)iem.Current);
                }
                iem.Reset();
            }
        }

        /// <summary>
        /// Add files from FileListProperty
        /// </summary>
        private void AddFilesFromImageList(IVFileDataCollection fdc)
        {
            if (FileListProperty != null)
            {
                // Requires the hosting page to be an EPiServer.PageBase; on any other page this
                // cast throws.
                PropertyDataCollection propData = ((EPiServer.PageBase)this.Page).CurrentPage.Property;
                PropertyData obj = null;

                try
                {
                    // A missing or unreadable property is swallowed and simply adds no files.
                    obj = (PropertyData)propData[FileListProperty];
                }
                catch (Exception)
                {
                }

                if (FileListProperty != null && obj != null)
                {
                    // The property object must itself be enumerable over IVFileData items.
                    IEnumerator iem = ((IEnumerable)obj).GetEnumerator();
                    iem.Reset();
                    while (iem.MoveNext())
                    {
                        fdc.Add((IVFileData)iem.Current);
                    }
                    iem.Reset();
                }
            }
        }

        /// <summary>
        /// Add files from AlbumId
        /// </summary>
        private void AddFilesFromAlbumId(IVFileDataCollection fdc)
        {
            // A value of 0 or below means no album; files then come only from the other sources.
            if (AlbumId>0)
            {

                IVFileDataCollection files_add = null;
                try
                {
                    // A failure while fetching is swallowed, so the list silently lacks that
                    // album's files.
                    files_add = IVDataFactory.GetFiles(this.AlbumId, this.Recursive);
                }
                catch
                {
                }

                if (files_add != null)
                {

                    IEnumerator iem = files_add.GetEnumerator();
                    iem.Reset();
                    while (iem.MoveNext())
                    {
                        fdc.Add((IVFileData)iem.Current);
                    }
                    iem.Reset();

                }
            }

        }

        /// <summary>
        /// Populate _fileDataCollection with images from DataSource, FileListProperty and AlbumId
        /// </summary>
        private void AddFiles()
        {
            // Runs on every call, even when the files are already cached, so a found AlbumProperty
            // keeps overriding AlbumId.
            ParseRootAlbum();

            if (_fileDataCollection == null)
            {
                _fileDataCollection = new IVFileDataCollection();

                // Sources are combined in this order: DataSource first, then PopulateFiles (album,
                // then FileListProperty). The filters run afterwards on the combined collection.
                AddFilesFromDataSource(_fileDataCollection);

                PopulateFiles(_fileDataCollection);

                // Removes the sort, skip and count handlers that the previous build added, so a
                // reload after DataBind does not register them twice. Handlers subscribed through
                // Filter stay in place, and because they were added earlier they run before the
                // created ones.
                _filterEventHandler -= _createdFilterHandler;
                IVFileFilterEventHandler handlersBefore = _filterEventHandler;
                // The call order fixes the filter order: pre-sort filters, then the sort, then
                // skip and max count.
                CreatePreSortFilters();
                CreateSortFilters();
                CreatePostSortFilters();
                // Removing the earlier invocation list leaves only the handlers appended by the
                // three Create methods. For example, with user handler U, adding Sort and Count
                // gives U+Sort+Count; removing U stores Sort+Count for the next run. With no
                // earlier handlers, Remove returns the whole list.
                _createdFilterHandler = (IVFileFilterEventHandler)Delegate.Remove(_filterEventHandler, handlersBefore);

                ExecFilters(_fileDataCollection);
            }
        }

        /// <summary>
        /// parse the root album
        /// </summary>
        private void ParseRootAlbum()
        {
            if (AlbumProperty != null)
            {
                PropertyDataCollection propData = ((EPiServer.PageBase)this.Page).CurrentPage.Property;

                PropertyImageVaultAlbum obj = null;

                try
                {
                    // A property of another type gives null here and is ignored.
                    obj = (propData[AlbumProperty]) as PropertyImageVaultAlbum;
                }
                catch (Exception)
                {
                }

                if (AlbumProperty != null && obj != null)
                {
                    try
                    {
                        // A null or non-int value throws on unboxing; the exception is swallowed
                        // and AlbumId keeps its current value.
                        this.AlbumId = (int)obj.Value;
                    }
                    catch
                    {
                    }
                }
            }
            
        }

        /// <summary>
        /// Get IVFileDataCollection of images, the data
        /// are populated from data source etc. using AddFiles()
        /// </summary>
        protected IVFileDataCollection GetFiles()
        {
            AddFiles();
            return _fileDataCollection;
        }

        /// <summary>
        /// Overridable method for adding pre sort filters. Recommend that every overriden
        /// method calls this base implementation.
        /// </summary>
        protected virtual void CreatePreSortFilters()
        {
        }

        /// <summary>
        /// Overridable method for adding sorting filter. Recommend that every overriden
        /// method calls this base implementation.
        /// </summary>
        protected virtual void CreateSortFilters()
        {
            // Create sorting filter
            if (SortBy != IVFileSortBy.None)
            {
                // SortBy None registers no sort filter, leaving files in the order they were
                // added.
                IVFileFilterSort ivFileFilterSort = new IVFileFilterSort(SortBy, SortDirection);
                Filter += new IVFileFilterEventHandler(ivFileFilterSort.Filter);
            }
        }

        /// <summary>
        /// Overridable method for adding post sort filters. Recommend that every overriden
        /// method calls this base implementation.
        /// </summary>
        protected virtual void CreatePostSortFilters()
        {
            // Create skip count limit filter
            if (SkipCount > 0)
            {
                // Registered before the max count filter, so skipping runs before the count limit.
                IVFileFilterSkipCount ivFileSkipCountMaxFilter = new IVFileFilterSkipCount(SkipCount);
                Filter += new IVFileFilterEventHandler(ivFileSkipCountMaxFilter.Filter);
            }

            // Create max count limit filter
            if (MaxCount >= 0)
            {
                IVFileFilterCount ivFileMaxCountFilter = new IVFileFilterCount(MaxCount);
                Filter += new IVFileFilterEventHandler(ivFileMaxCountFilter.Filter);
            }
        }

        /// <summary>
        /// Overridable method for populate files into collection. Recommend that every overriden
        /// method calls this base implementation.
        /// </summary>
        protected virtual void PopulateFiles(IVFileDataCollection files)
        {
            AddFilesFromAlbumId(files);
            AddFilesFromImageList(files);
        }

        /// <summary>
        /// Overrides Control.DataBind to recreate control upon event.
        /// </summary>
        public override void DataBind()
        {
            // Drops the cached files so the children are rebuilt from freshly loaded data.
            _fileDataCollection = null;
            base.OnDataBinding(EventArgs.Empty);
            Controls.Clear();
            ClearChildViewState();
            // Cleared so CreateChildControls runs now, then set so that a later
            // EnsureChildControls does not build the children a second time.
            ChildControlsCreated = false;
            CreateChildControls();
            ChildControlsCreated = true;
            TrackViewState();
            // The new children are data-bound explicitly so that binding expressions in the
            // templates evaluate against their new containers.
            for (int i = 0; i < Controls.Count; i++)
            {
                Controls[i].DataBind();
            }
        }

        /// <summary>
        /// Implementation of IEnumerable interface
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Builds the collection if needed, so enumeration works before the control renders.
            AddFiles();
            return _fileDataCollection.GetEnumerator();
        }

        // Delegate holding all filter event subscribers
        private IVFileFilterEventHandler _filterEventHandler = null;

        // Filter handlers added by the Create*Filters methods in the last run
        private IVFileFilterEventHandler _createdFilterHandler = null;

        /// <summary>
        /// Event triggered after all files are added and before sorting is made
        /// </summary>
        public event IVFileFilterEventHandler Filter
        {
            add
            {
                _filterEventHandler += value;
            }
            remove
            {
                _filterEventHandler -= value;
            }
        }

        /// <summary>
        /// Execute the Filter event using added filter plugins
        /// </summary>
        protected void ExecFilters(IVFileDataCollection files)
        {
            // With no handlers at all, the collection keeps the order in which files were added.
            if (_filterEventHandler != null)
            {
                _filterEventHandler(this, new IVFileFilterEventArgs(files));
            }
        }
    }
}
