/*
 * Builds a list of image files for data binding and enumeration. The files come from an optional
 * DataSource, an album id (set directly or read from a page album property) and a page file-list
 * property, and the combined collection is passed through filter handlers. Settings are kept in
 * ViewState, and the built collection is cached in a field until DataBind clears it.
 * GetEnumerator, DataCount and GetFiles all go through AddFiles, which fills the cache once.
 * AddFiles runs the externally subscribed Filter handlers first, then the pre-sort, sort, skip and
 * count filters.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;

using ImageStoreNET.Developer.Filters;
using EPiServer.Core;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.Security;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
	[
	ParseChildren(ChildrenAsProperties=true)
	]
	[
	ToolboxData("<{0}:IVFileListData runat=server></{0}:IVFileListData>"),
	]
	public class IVFileListData : Control, IEnumerable
	{
		//store
		private const string ALBUM_ID         = "_ivalbumid";
		private const string ALBUM_PROPERTY   = "_ivalbumproperty";
		private const string FILE_LIST_PROPERTY = "_ivfilelistproperty";
		private const string SORT_BY          = "_ivsortby";
		private const string SORT_DIRECTION   = "_ivsortdirection";
		private const string MAX_COUNT        = "_ivmaxcount";
		private const string SKIP_COUNT       = "_ivskipcount";
		private const string RECURSIVE        = "_ivrecursive";

		//local
		private IVFileDataCollection _fileDataCollection;
		private object _dataSource = null;
		/// <summary>
		/// Multicast delegate behind the Filter event; AddFiles temporarily extends it with
		/// built-in filters and restores it afterwards.
		/// </summary>
		private IVFileFilterEventHandler _filterEventHandler = null;

		public IVFileListData()
		{
			// Defaults: no album (0 is skipped by AddFilesFromAlbumId), non-recursive, no count
			// limit (-1), no skip, sorted by title ascending. They are needed because the getters
			// unbox ViewState values, and unboxing a missing entry to int or bool throws.
			this.AlbumId = 0;
			this.ViewState[RECURSIVE] = false;
			this.ViewState[MAX_COUNT] = -1;
			this.ViewState[SKIP_COUNT] = 0;
			this.ViewState[SORT_BY] = IVFileSortBy.Title;
			this.ViewState[SORT_DIRECTION] = IVSortDirection.Ascending;
		}

		#region Public properties

		public int DataCount
		{
			get
			{
				// Once child controls exist, reading the count forces the collection to be built;
				// before that it only reports an already cached collection, or 0.
				if(ChildControlsCreated)
					return GetFiles().Count;

				if(this._fileDataCollection != null)
					return this._fileDataCollection.Count;

				return 0;
			}
		}

		[Bindable(true)]
		public string FileListProperty
		{
			get { return ViewState[FILE_LIST_PROPERTY] as string; }
			set { ViewState[FILE_LIST_PROPERTY] = value; }
		}

		[Bindable(true)]
		public IVFileSortBy SortBy
		{
			get { return (IVFileSortBy) ViewState[SORT_BY]; }
			set { ViewState[SORT_BY] = value; }
		}

		[Bindable(true)]
		public IVSortDirection SortDirection
		{
			get { return (IVSortDirection) ViewState[SORT_DIRECTION]; }
			set { ViewState[SORT_DIRECTION] = value; }
		}

		/// <summary>
		/// A negative value means no limit; 0 or more adds a count filter in CreatePostSortFilters.
		/// </summary>
		[Bindable(true)]
		public int MaxCount
		{
			get { return (int) ViewState[MAX_COUNT]; }
			set { ViewState[MAX_COUNT] = value; }
		}

		[Bindable(true)]
		public int SkipCount
		{
			get { return (int) ViewState[SKIP_COUNT]; }
			set { ViewState[SKIP_COUNT] = value; }
		}

		[Bindable(true)]
		public bool Recursive
		{
			get { return (bool) ViewState[RECURSIVE]; }
			set { ViewState[RECURSIVE] = value; }
		}

		[Bindable(true)]
		public int AlbumId
		{
			get { return (int) ViewState[ALBUM_ID]; }
			set { ViewState[ALBUM_ID] = value; }
		}

		[Bindable(true)]
		public string AlbumProperty
		{
			get { return ViewState[ALBUM_PROPERTY] as string; }
			set { ViewState[ALBUM_PROPERTY] = value; }
		}

		/// <summary>
		/// Kept only in a field, not in ViewState, so it has to be set again on each request before
		/// enumeration.
		/// </summary>
		public object DataSource
		{
			get { return _dataSource; }
			set { _dataSource = value; }
		}

		#endregion

		#region Private functions

		private void AddFilesFromDataSource( IVFileDataCollection fdc )
		{
			if(this.DataSource != null)
			{
				// The source must implement IEnumerable and every item must be an IVFileData, or
				// the casts throw.
				IEnumerator files = ((IEnumerable) this.DataSource).GetEnumerator();
				files.Reset();
				while(files.MoveNext())
				{
					fdc.Add((IVFileData) files.Current);
				}
				files.Reset();
			}
		}

		private void AddFilesFromImageList(IVFileDataCollection fdc)
		{
			if(this.FileListProperty != null)
			{
				// The hosting page must be an EPiServer PageBase; an error while looking up the
				// property is swallowed, so a missing property contributes no files.
				PageData p = ((EPiServer.PageBase)Page).CurrentPage;
				PropertyData myProp = null;
				try 
				{
					myProp = p.Property[this.FileListProperty];
				}
				catch (Exception){}
				
				if(this.FileListProperty != null && myProp != null)
				{
					// The property object itself is enumerated, and each entry is cast to
					// IVFileData.
					IEnumerator files = ((IEnumerable) myProp).GetEnumerator();
					files.Reset();
					while(files.MoveNext())
					{
						fdc.Add((IVFileData) files.Current);
					}
					files.Reset();
				}
			}
		}

        private void AddFilesFromAlbumId(IVFileDataCollection fdc)
        {
            if(this.AlbumId > 0)
            {
                IVFileDataCollection files = null;
                try 
                {
                    // With legacy URLs the two-argument overload is used; otherwise access checks
                    // are explicitly ignored. Any exception leaves files null, so the album
                    // contributes nothing.
                    if (DataFactory.Instance.UseLegacyUrls)
                    {
                        files = IVDataFactory.GetFiles(this.AlbumId, this.Recursive);
                    }
                    else
                    {
                        files = IVDataFactory.GetFiles(this.AlbumId, this.Recursive, IVAccessLevel.IgnoreAccess);
                    }		
                }catch{}
                
                if(files != null)
                {
                    IEnumerator collection = files.GetEnumerator();
                    collection.Reset();
                    while(collection.MoveNext())
                    {
                        fdc.Add((IVFileData) collection.Current);
                    }
                    collection.Reset();
                }
            }
        }

		private void AddFiles()
		{
			// Runs even when the collection is already cached, so AlbumProperty can overwrite
			// AlbumId in ViewState on every call.
			ParseRootAlbum();
			if(this._fileDataCollection == null)
			{
				this._fileDataCollection = new IVFileDataCollection();
				// Items are added in this order: DataSource entries, then album files, then
				// file-list property files.
				this.AddFilesFromDataSource(this._fileDataCollection);
				this.PopulateFiles(this._fileDataCollection);
				// Snapshot of the externally subscribed handlers. The built-in filters appended
				// next apply only to this build and do not pile up on later calls. Delegates are
				// immutable, so the later += calls do not change the snapshot.
				IVFileFilterEventHandler handlers = this._filterEventHandler;
				this.CreatePreSortFilters();
				this.CreateSortFilters();
				this.CreatePostSortFilters();
				// Every handler receives the same collection, in subscription order: external
				// handlers, then pre-sort, sort, skip and count filters.
				this.ExecFilters(this._fileDataCollection);
				this._filterEventHandler = handlers;
			}
		}

		private void ParseRootAlbum()
		{
			if(this.AlbumProperty != null)
			{
				PageData p = ((EPiServer.PageBase)Page).CurrentPage;
                PropertyImageVaultAlbum myProp = null;
				try 
				{
					myProp = p.Property[this.AlbumProperty] as PropertyImageVaultAlbum;
				}catch{}
                if(this.AlbumProperty != null && myProp != null)
				{
					try
					{
						// A value that cannot be cast to int leaves AlbumId as it was.
						this.AlbumId = (int) myProp.Value;
					}catch{}
				}
			}
		}


		#endregion

		#region Protected helpers

		protected IVFileDataCollection GetFiles()
		{
			AddFiles();
			return this._fileDataCollection;
		}
		
		protected virtual void CreatePreSortFilters()
		{
		}

		protected virtual void CreateSortFilters()
		{
			// IVFileSortBy.None turns sorting off; the constructor default is Title ascending.
			if(this.SortBy != IVFileSortBy.None)
			{
				IVFileFilterSort sortFilter = new IVFileFilterSort(this.SortBy, this.SortDirection);
				this.Filter += new IVFileFilterEventHandler(sortFilter.Filter);
			}
		}

		protected virtual void CreatePostSortFilters()
		{
			// The skip filter is subscribed before the count filter, so with SkipCount 2 and
			// MaxCount 5 the skip filter runs first and the count filter runs after it on the same
			// collection.
			if(this.SkipCount > 0)
			{
				IVFileFilterSkipCount skipCount = new IVFileFilterSkipCount(this.SkipCount);
				this.Filter += new IVFileFilterEventHandler(skipCount.Filter);
			}

			if(this.MaxCount >= 0)
			{
				IVFileFilterCount maxCount = new IVFileFilterCount(this.MaxCount);
				this.Filter += new IVFileFilterEventHandler(maxCount.Filter);
			}
		}

		/// <summary>
		/// Overridable source step; the base version adds album files before file-list property
		/// files.
		/// </summary>
		protected virtual void PopulateFiles(IVFileDataCollection files)
		{
			this.AddFilesFromAlbumId(files);
			this.AddFilesFromImageList(files);
		}

		#endregion

		#region DataBind

		public override void DataBind()
		{
			// re-bind
			this._fileDataCollection = null;
			// The cache was cleared just above, so the next enumeration rebuilds from current
			// settings; child controls are then recreated from scratch and each is data bound in
			// turn.
			base.OnDataBinding(new EventArgs());
			Controls.Clear();
			ClearChildViewState();
			ChildControlsCreated = false;
			CreateChildControls();
			ChildControlsCreated = true;
			TrackViewState();
			for(int i=0;i<this.Controls.Count;i++)
			{
				this.Controls[i].DataBind();
			}
		}

		#endregion

		#region IEnumerable implementation

		public IEnumerator GetEnumerator()
		{
			// Builds the collection on first use; later calls reuse it until DataBind clears it.
			AddFiles();
			return this._fileDataCollection.GetEnumerator();
		}

		#endregion

		#region Filter helpers

		/// <summary>
		/// Handlers get the assembled collection wrapped in IVFileFilterEventArgs each time the
		/// collection is built.
		/// </summary>
		public event IVFileFilterEventHandler Filter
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

		protected void ExecFilters( IVFileDataCollection files )
		{
			if(this._filterEventHandler != null)
			{
				this._filterEventHandler(this, new ImageStoreNET.Developer.Filters.IVFileFilterEventArgs(files));
			}
		}

		#endregion
	}
}
