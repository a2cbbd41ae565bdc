/*
 * Album tree data source for web pages, which callers enumerate to get IVAlbumData items. Its
 * settings live in ViewState, but AlbumId, NumberOfLevels, OpenAlbum and AlbumProperty are
 * overridden by request parameters of the same name when those are present and non-empty. The
 * first enumeration builds the album list once: it first resolves the root id from a page
 * property, then loads albums from DataSource or the data factory, and finally runs sort and
 * custom filter handlers over the list. DataBind throws away the cached list so the next
 * enumeration rebuilds it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;

using EPiServer;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;


namespace ImageStoreNET.Developer.WebControls
{
	[ParseChildren(ChildrenAsProperties=true)]	
	[ToolboxData("<{0}:IVAlbumTreeData runat=server></{0}:IVAlbumTreeData>")]
	public class IVAlbumTreeData : Control, IEnumerable
	{
        /// <summary>
        /// Each key is both a ViewState slot and a request parameter name; IVAlbumData.LinkURL also
        /// strips and re-adds OPEN_ALBUM.
        /// </summary>
        internal static readonly string ALBUM_ID = "_ivalbumid";
        internal static readonly string ALBUM_PROPERTY = "_ivalbumproperty";
        internal static readonly string NR_OF_LEVELS = "_ivnrOfLevels";
        internal static readonly string EXPAND_ALL = "_ivexpandAll";
        internal static readonly string OPEN_ALBUM = "_ivopenalbum";
        internal static readonly string SORT_BY = "_ivalbumsortby";
        internal static readonly string SORT_DIRECTION = "_ivalbumsortdirection";

		private IVAlbumDataCollection _albumDataCollection;
		private object _dataSource;
		private IVAlbumData _rootAlbum;

        private IVAlbumFilterEventHandler _filterEventHandler;


        
        /// <summary>
        /// Seeds ViewState so the unboxing casts in the getters never meet a missing entry.
        /// NumberOfLevels -1 and AlbumId 0 are the "unset" values.
        /// </summary>
        public IVAlbumTreeData()
        {
            this.AlbumId = 0;
            this.NumberOfLevels = -1;
            this.ExpandAll = false;
            this.OpenAlbum = 0;
        }

        public int NumberOfLevels
        {
            get
            {
                // this is for 2 frames support
                if (System.Web.HttpContext.Current.Request[NR_OF_LEVELS] != null && System.Web.HttpContext.Current.Request[NR_OF_LEVELS].ToString() != string.Empty)
                    return int.Parse(System.Web.HttpContext.Current.Request[NR_OF_LEVELS].ToString());
                return (int)ViewState[NR_OF_LEVELS];
                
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
                // Unlike the id and level settings, ExpandAll has no request override.
                return (bool) ViewState[EXPAND_ALL];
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
                // this is for 2 frames support
                if (System.Web.HttpContext.Current.Request[OPEN_ALBUM] != null && System.Web.HttpContext.Current.Request[OPEN_ALBUM].ToString() != string.Empty)
                    return int.Parse(System.Web.HttpContext.Current.Request[OPEN_ALBUM].ToString());
                return (int)ViewState[OPEN_ALBUM];
                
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
                // this is for 2 frames support
                if (System.Web.HttpContext.Current.Request[ALBUM_ID] != null && System.Web.HttpContext.Current.Request[ALBUM_ID].ToString() != string.Empty)
                    return int.Parse(System.Web.HttpContext.Current.Request[ALBUM_ID].ToString());
                return (int)this.ViewState[ALBUM_ID];
            }
            set
            {
                this.ViewState[ALBUM_ID] = value;
            }
		}



        [Bindable(true)]
        public string AlbumProperty
        {
            get
            {
                if (System.Web.HttpContext.Current.Request[ALBUM_PROPERTY] != null && System.Web.HttpContext.Current.Request[ALBUM_PROPERTY].ToString() != string.Empty)
                    return System.Web.HttpContext.Current.Request[ALBUM_PROPERTY].ToString();
                return this.ViewState[ALBUM_PROPERTY] as string;
            }
            set
            {
                this.ViewState[ALBUM_PROPERTY] = value;
            }
        }

        public object DataSource
		{
			get
			{
				return this._dataSource;
			}
			set
			{
				this._dataSource = value;
			}
		}

        [Bindable(true)]
        public ImageVault.EPiServer5.Legacy.Developer.Filters.IVAlbumSortBy SortBy
        {
            get
            {
                // With no sort stored, the value reads as None and CreateSortFilters adds no sort
                // filter.
                if( ViewState[SORT_BY] == null)
                    return ImageVault.EPiServer5.Legacy.Developer.Filters.IVAlbumSortBy.None;
                return (ImageVault.EPiServer5.Legacy.Developer.Filters.IVAlbumSortBy) ViewState[SORT_BY];

            }
            set
            {
                ViewState[SORT_BY] = value;
            }

        }

        [Bindable(true)]
        public IVSortDirection SortDirection
        {
            get
            {
                if( ViewState[SORT_DIRECTION] == null)
                    return IVSortDirection.Descending;
                return (IVSortDirection) ViewState[SORT_DIRECTION];
            }
            set
            {
                ViewState[SORT_DIRECTION] = value;
            }
        }


        /// <summary>
        /// Set by AddAlbums to the first loaded album; it stays unchanged when the loaded list is
        /// empty.
        /// </summary>
        internal IVAlbumData RootAlbum
        {
            get
            {
                return this._rootAlbum;
            }
            set
            {
                this._rootAlbum = value;
            }
        }

        /// <summary>
        /// Builds the list only while _albumDataCollection is null. ParseRootAlbum runs first so a
        /// page property can replace AlbumId before loading. A non-null DataSource wins over
        /// AlbumId. When AlbumId is 0 or below and there is no DataSource, the list stays empty.
        /// </summary>
        private void AddAlbums()
        {
            ParseRootAlbum();
		    if(this._albumDataCollection == null)
		    {
                this._albumDataCollection = new IVAlbumDataCollection();
			    if (DataSource != null)
			    {
				    // DataSource must be enumerable and yield IVAlbumData items; anything else
				    // fails the casts.
				    IEnumerator enumerator = ((IEnumerable) this._dataSource).GetEnumerator();
				    while(enumerator.MoveNext())
					    _albumDataCollection.Add((IVAlbumData)enumerator.Current);
			    }
			    else if (this.AlbumId > 0)
			    {
				    // ExpandAll loads the whole tree down to NumberOfLevels; otherwise the tree is
				    // loaded opened only along OpenAlbum.
				    if (ExpandAll)
				    {
					    _albumDataCollection.AddRange(IVDataFactory.GetCompleteAlbumTree(this.AlbumId, this.NumberOfLevels));
				    }
				    else
				    {
					    _albumDataCollection.AddRange(IVDataFactory.GetAlbumTree(this.AlbumId,this.OpenAlbum, this.NumberOfLevels));
				    }
			    }
			    if (_albumDataCollection.Count > 0)
			    {
				    this._rootAlbum = (IVAlbumData)_albumDataCollection[0];
			    }
                // Sorting is registered as one more Filter handler, so it runs together with any
                // handlers callers attached, in the order they were added.
                CreateSortFilters();
                ExecFilters(_albumDataCollection);
		    }
	    }
	
	    /// <summary>
	    /// Needs Page to be a PageBase. An error while reading the property is swallowed, and so is
	    /// a value that is not a boxed int. In both cases AlbumId keeps whatever the request or
	    /// ViewState gave it.
	    /// </summary>
	    private void ParseRootAlbum()
	    {
            // Add album support for page properties
            if( AlbumProperty != null )
            {
                EPiServer.Core.PageData page = ((PageBase)Page).CurrentPage;
                object albumId = null;

                try
                {
                    albumId = page[this.AlbumProperty];
                }
                catch (Exception)
                {
                    // do nothing
                }
                if( AlbumProperty != null && albumId != null)
                {
                    try
                    {
                        // An unboxing cast, so a value stored as any type other than int lands in
                        // the empty catch.
                        this.AlbumId = (int) albumId;
                    }
                    catch
                    {
                    }
                }
            }
	    }

		protected IVAlbumDataCollection GetAlbums()
		{
            AddAlbums();
			return this._albumDataCollection;
		}
		
		public override void DataBind()
		{
			// Clearing the cache here makes the CreateChildControls and enumeration that follow
			// rebuild from the current settings.
			this._albumDataCollection = null;
			
			OnDataBinding(EventArgs.Empty);

			//Clear the binding
			Controls.Clear();
			ClearChildViewState();
		
			//Create the child controls and start tracking ViewState
			ChildControlsCreated = false;
			CreateChildControls();
			ChildControlsCreated = true;
			TrackViewState();

			for (int i=0;i<Controls.Count;i++)
				Controls[i].DataBind();
		}

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
		    // Loads the list lazily, so repeated enumerations share one build until DataBind
		    // resets it.
		    AddAlbums();
			return this._albumDataCollection.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Overridable hook; by default it adds one IVAlbumFilterSort handler when SortBy is not
        /// None.
        /// </summary>
        protected virtual void CreateSortFilters()
        {
            if(this.SortBy != ImageVault.EPiServer5.Legacy.Developer.Filters.IVAlbumSortBy.None)
            {
                ImageVault.EPiServer5.Legacy.Developer.Filters.IVAlbumFilterSort tempFilter = new ImageVault.EPiServer5.Legacy.Developer.Filters.IVAlbumFilterSort( this.SortBy, this.SortDirection );
                this.Filter += new IVAlbumFilterEventHandler( tempFilter.Filter );
            }
        }

        public event IVAlbumFilterEventHandler Filter
        {
            add
            {
                this._filterEventHandler += value;
            }
            remove
            {
                this._filterEventHandler -= value;
            }
        }

        /// <summary>
        /// Calls every attached handler, with this control as the sender and the list wrapped in
        /// the event args; nothing happens when no handler is attached.
        /// </summary>
        protected void ExecFilters(IVAlbumDataCollection albums)
        {
            if( this._filterEventHandler != null )
            {
                this._filterEventHandler( this, new IVAlbumFilterEventArgs( albums ) );
            }
        }


    }

}
