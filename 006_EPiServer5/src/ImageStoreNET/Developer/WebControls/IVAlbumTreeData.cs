/*
 * Non-rendering data control that loads an album tree and exposes it through IEnumerable so other
 * controls can bind to it. Settings are read from request parameters first and view state second,
 * and a page property named by AlbumProperty can supply the album id. The first enumeration or
 * GetAlbums call loads albums from DataSource or IVDataFactory and records the first one as
 * RootAlbum. It then runs the sort filter and any other Filter subscribers over the cached
 * collection. DataBind drops that cache so the next access reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web;
using EPiServer;
using ImageStoreNET.Developer.Filters;
using ImageVault.EPiServer5.Legacy.Developer.Filters;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
    /// <summary>
    /// Control providing the albums of an album tree.
    /// </summary>
    [
    ToolboxData("<{0}:IVAlbumTreeData runat=server></{0}:IVAlbumTreeData>"),
    ParseChildren(ChildrenAsProperties = true)
    ]

    public class IVAlbumTreeData : Control, IEnumerable
    {
        /// <summary>
        /// Each key is both a query or form parameter name and a ViewState key. For NumberOfLevels,
        /// OpenAlbum, AlbumId and AlbumProperty, a non-empty request value wins over the view
        /// state.
        /// </summary>
        internal static readonly string ALBUM_ID = "_ivalbumid";
        internal static readonly string ALBUM_PROPERTY = "_ivalbumproperty"; // Used to load the current page and check for the property to look up the album id
        internal static readonly string NR_OF_LEVELS = "_ivnrOfLevels";
        internal static readonly string EXPAND_ALL = "_ivexpandAll";        //Showing all subtrees, not only those open
        internal static readonly string OPEN_ALBUM = "_ivopenalbum";
        internal static readonly string SORT_BY = "_ivalbumsortby";
        internal static readonly string SORT_DIRECTION = "_ivalbumsortdirection";

        /// <summary>
        /// Seeds view state so the casting getters find a value. AlbumProperty, SortBy and
        /// SortDirection stay unset and fall back to null, None and Descending.
        /// </summary>
        public IVAlbumTreeData()
        {
            AlbumId = 0;
            NumberOfLevels = -1;
            ExpandAll = false;
            OpenAlbum = 0;
        }

        #region Public Properties

        public int NumberOfLevels
        {
            get
            {
                if (string.IsNullOrEmpty(HttpContext.Current.Request[NR_OF_LEVELS]))
                {
                    return (int)ViewState[NR_OF_LEVELS];
                }
                // int.Parse throws on a non-numeric parameter. With ?_ivnrOfLevels=2 the getter
                // returns 2, whatever was set in markup.
                return int.Parse(HttpContext.Current.Request[NR_OF_LEVELS]);
            }
            set
            {
                ViewState[NR_OF_LEVELS] = value;
            }
        }

        public bool ExpandAll
        {
            get
            {
                // Unlike the other settings, ExpandAll has no request override.
                return (bool)ViewState[EXPAND_ALL];
            }
            set
            {
                ViewState[EXPAND_ALL] = value;
            }
        }

        public int OpenAlbum
        {
            get
            {
                if (string.IsNullOrEmpty(HttpContext.Current.Request[OPEN_ALBUM]))
                {
                    return (int)ViewState[OPEN_ALBUM];
                }
                return int.Parse(HttpContext.Current.Request[OPEN_ALBUM]);
            }
            set
            {
                ViewState[OPEN_ALBUM] = value;
            }
        }
        [Bindable(true)]
        public int AlbumId
        {
            get
            {
                if (string.IsNullOrEmpty(HttpContext.Current.Request[ALBUM_ID]))
                {
                    return (int)ViewState[ALBUM_ID];
                }
                return int.Parse(HttpContext.Current.Request[ALBUM_ID]);
            }
            set
            {
                ViewState[ALBUM_ID] = value;
            }
        }
        [Bindable(true)]
        public string AlbumProperty
        {
            get
            {
                if (string.IsNullOrEmpty(HttpContext.Current.Request[ALBUM_PROPERTY]))
                {
                    return ViewState[ALBUM_PROPERTY] as string;
                }
                return HttpContext.Current.Request[ALBUM_PROPERTY];
            }
            set
            {
                ViewState[ALBUM_PROPERTY] = value;
            }
        }

        private object _dataSource;

        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }


        /// <summary>
        /// Gets or sets the SortBy
        /// </summary>
        [Bindable(true)]
        public IVAlbumSortBy SortBy
        {
            get
            {
                if (ViewState[SORT_BY] == null)
                {
                    return IVAlbumSortBy.None;
                }
                else
                {
                    return (IVAlbumSortBy)ViewState[SORT_BY];
                }
            }
            set { ViewState[SORT_BY] = value; }
        }

        /// <summary>
        /// Gets or sets the SortDirection
        /// </summary>
        [Bindable(true)]
        public IVSortDirection SortDirection
        {
            get
            {
                if (ViewState[SORT_DIRECTION] == null)
                {
                    return IVSortDirection.Descending;
                }
                else
                {
                    return (IVSortDirection)ViewState[SORT_DIRECTION];
                }
            }
            set { ViewState[SORT_DIRECTION] = value; }
        }

        /// <summary>
        /// Gets or sets the root album
        /// </summary>
        IVAlbumData _rootAlbum;
        internal IVAlbumData RootAlbum
        {
            get { return _rootAlbum; }
            set { _rootAlbum = value; }
        }
        #endregion

        #region Protected methods

        private void AddAlbums()
        {
            // Runs first so a page property can overwrite AlbumId before it is read below.
            ParseRootAlbum();

            // Loads only once per binding cycle; this null check relies on DataBind resetting the
            // field.
            if (_albumDataCollection == null)
            {
                _albumDataCollection = new IVAlbumDataCollection();
                if (this.DataSource != null)
                {
                    // DataSource takes precedence over AlbumId and must enumerate IVAlbumData
                    // items, otherwise the cast throws InvalidCastException.
                    IEnumerator e = ((IEnumerable)this.DataSource).GetEnumerator();
                    e.Reset();
                    while (e.MoveNext())
                    {
                        _albumDataCollection.Add((IVAlbumData)e.Current);
                    }
                    e.Reset();
                }
                else
                {
                    // An AlbumId of 0 or below leaves the collection empty and does not query the
                    // factory.
                    if (AlbumId > 0)
                    {
                        if (ExpandAll == false)
                        {
                            // Without ExpandAll, only the branch toward OpenAlbum is requested;
                            // with it, the complete tree is requested. Both calls also receive
                            // NumberOfLevels, which is -1 by default.
                            _albumDataCollection.AddRange(IVDataFactory.GetAlbumTree(AlbumId, OpenAlbum, NumberOfLevels));
                        }
                        else
                        {
                            _albumDataCollection.AddRange(IVDataFactory.GetCompleteAlbumTree(AlbumId, NumberOfLevels));
                        }
                    }

                }
                if (_albumDataCollection.Count > 0)
                {
                    // RootAlbum is taken before the filters run, so it is the first album as
                    // loaded, not the first after sorting. An empty result leaves RootAlbum
                    // unchanged.
                    RootAlbum = _albumDataCollection[0];
                }

                CreateSortFilters();
                ExecFilters(_albumDataCollection);
            }
        }

        /// <summary>
        /// Parses the root album for an album id if one is specified
        /// </summary>
        private void ParseRootAlbum()
        {
            // Requires the hosting page to be an EPiServer PageBase, since the cast throws
            // otherwise. A failing property lookup, or a value that is not a boxed int, is ignored
            // and AlbumId keeps its value. When the lookup succeeds the id is stored in view
            // state, but a non-empty _ivalbumid request parameter still takes precedence in the
            // getter.
            if (AlbumProperty != null)
            {
                EPiServer.Core.PageData pd = ((PageBase)this.Page).CurrentPage;

                object pdObject = null;
                try
                {
                    pdObject = pd[AlbumProperty];
                }
                catch (Exception) { }

                if (AlbumProperty != null && pdObject != null)
                {
                    try
                    {
                        AlbumId = (int)pdObject;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Gives subclasses the loaded collection and triggers the load if needed.
        /// </summary>
        protected IVAlbumDataCollection GetAlbums()
        {
            AddAlbums();
            return _albumDataCollection;
        }

        public override void DataBind()
        {
            // The cache is dropped before DataBinding is raised, so a handler can change
            // DataSource or the settings and the next load sees them.
            _albumDataCollection = null;
            base.OnDataBinding(EventArgs.Empty);
            this.Controls.Clear();
            this.ClearChildViewState();
            // Child controls are rebuilt and marked as created before each child is bound. Binding
            // therefore runs on the fresh controls, and view state tracking restarts for them.
            this.ChildControlsCreated = false;
            this.CreateChildControls();
            this.ChildControlsCreated = true;
            this.TrackViewState();
            for (int i = 0; i < this.Controls.Count; i++)
            {
                Control c = this.Controls[i];
                c.DataBind();
            }
        }

        #endregion
 
        #region Protected/Private methods

        private IVAlbumDataCollection _albumDataCollection;
        public IEnumerator GetEnumerator()
        {
            AddAlbums();
            return _albumDataCollection.GetEnumerator();
        }

        #endregion
    
        #region Filters

        /// <summary>
        /// Adds the filters for sorting
        /// </summary>
        protected virtual void CreateSortFilters()
        {
            // Virtual so subclasses can register other filters. With SortBy left at None, no sort
            // handler is added.
            if (SortBy != IVAlbumSortBy.None)
            {
                IVAlbumFilterSort f = new IVAlbumFilterSort(SortBy, SortDirection);
                Filter += f.Filter;
            }
        }
       
        /// <summary>
        /// An event handler used for filtering
        /// </summary>
        IVAlbumFilterEventHandler _filterEventHandler;
        /// <summary>
        /// Custom accessors store subscribers in the private delegate that ExecFilters invokes.
        /// </summary>
        public event IVAlbumFilterEventHandler Filter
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
        /// Filters the album collcection by executing all subscribed classes
        /// </summary>
        /// <param name="albums"></param>
        protected void ExecFilters(IVAlbumDataCollection albums)
        {
            // Subscribers run in subscription order on the same collection instance and change it
            // in place; nothing happens when there are none.
            if (_filterEventHandler != null)
            {
                _filterEventHandler(this, new IVAlbumFilterEventArgs(albums));
            }
        }
        #endregion
    }

}
