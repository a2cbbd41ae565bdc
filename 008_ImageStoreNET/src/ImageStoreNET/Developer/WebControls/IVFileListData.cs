using System;
using System.ComponentModel;
using System.Web.UI;
using System.Collections;
using EPiServer;
using EPiServer.Core;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls
{
	/// <summary>
	/// This control contains a collection of IVFileData objects.
	/// It can be filled with objects from several sources: a collection of
	/// IVFileData objects set as DataSource, a property on the
	/// current page, or from an ImageVault album.
	/// </summary>
	[ParseChildren(ChildrenAsProperties=true)]
	[ToolboxData("<{0}:IVFileListData runat=server></{0}:IVFileListData>")]
	public class IVFileListData : Control, IEnumerable
	{
		private static readonly string ALBUM_ID = "_ivalbumid";
		private static readonly string ALBUM_PROPERTY = "_ivalbumproperty";
		private static readonly string FILE_LIST_PROPERTY = "_ivfilelistproperty";
		// Sort properties
		private static readonly string SORT_BY = "_ivsortby";
		private static readonly string SORT_DIRECTION = "_ivsortdirection";
		// Count properties
		private static readonly string MAX_COUNT = "_ivmaxcount";
		private static readonly string SKIP_COUNT = "_ivskipcount";
		// Recursive property
		private static readonly string RECURSIVE = "_ivrecursive";

		// Our collection of ImageVault file objects
		private IVFileDataCollection _fileDataCollection;
		// Can be filled from a custom datasource
		private object _dataSource;
		// File filters (added by clients)
		private IVFileFilterEventHandler _filterEventHandler;
		// Filters added by the control itself in the last AddFiles() call
		private IVFileFilterEventHandler _createdFilters;

		/// <summary>
		/// Constructor
		/// </summary>
		public IVFileListData()
		{
			// Every ViewState-backed value property unboxes its entry directly, so each key must
			// get a value here. Reading one that was never set would throw a
			// NullReferenceException.
			AlbumId = 0;
			Recursive = false;
			// A negative MaxCount adds no count filter; zero still adds one.
			MaxCount = -1;
			SkipCount = 0;
			SortBy = IVFileSortBy.Title;
			SortDirection = IVSortDirection.Ascending;
		}
		
		// Properties that can be set visually in the aspx file
		#region Per-control properties
		/// <summary>
		/// Name of the page property that holds the id of an IV album.
		/// </summary>
		[Bindable(true)]
		public string AlbumProperty
		{
			get
			{
				return ViewState[ALBUM_PROPERTY] as string;
				
			}
			set
			{
				ViewState[ALBUM_PROPERTY] = value;
			}
		}

		/// <summary>
		/// Name of the page property that holds a file list.
		/// </summary>
		[Bindable(true)]
		public string FileListProperty
		{
			get
			{
				return ViewState[FILE_LIST_PROPERTY] as string;		
			}
			set
			{
				ViewState[FILE_LIST_PROPERTY] = value;
			}
		}
		
		/// <summary>
		/// The album to load the files from
		/// </summary>
		[Bindable(true)]
		public int AlbumId
		{
			get
			{
				return (int)ViewState[ALBUM_ID];
			}
			set
			{
				ViewState[ALBUM_ID] = value;
			}
		}
		
		[Bindable(true)]
		public IVFileSortBy SortBy
		{
			get
			{
				return (IVFileSortBy)ViewState[SORT_BY];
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
				return (IVSortDirection)ViewState[SORT_DIRECTION];
			}
			set
			{
				ViewState[SORT_DIRECTION] = value;
			}
		}
		
		// Amount of files to show
		[Bindable(true)]
		public int MaxCount
		{
			set
			{
				base.ViewState[MAX_COUNT] = value;
			}
			get
			{
				return (int)base.ViewState[MAX_COUNT];
			}
		}
		
		// Skip amount of files
		[Bindable(true)]
		public int SkipCount
		{
			set
			{
				base.ViewState[SKIP_COUNT] = value;
			}
			get
			{
				return (int)base.ViewState[SKIP_COUNT];
			}
		}
		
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
		#endregion
		
		#region Overriding means
		/// <summary>
		/// Support for alternative means of setting data source
		/// without the ide thinking that it should load at design
		/// time.
		/// </summary>
		public object DataSource
		{
			get 
			{	
				return _dataSource;
			}
			set 
			{
				_dataSource = value;
			}
		}
		#endregion
		
		#region Add files
		/// <summary>
		/// Adds files from the DataSource, if it is set, to 
		/// the provided collection of file objects.
		/// </summary>
		/// <param name="fdc"></param>
		private void AddFilesFromDataSource(IVFileDataCollection fdc) 
		{
			// Do we have a data source with files? If so, add the files from it
			if(this.DataSource != null) 
			{
				// DataSource must be IEnumerable and yield only IVFileData items, or the casts
				// throw. Its enumerator must also support Reset.
				IEnumerator files = ((IEnumerable)this.DataSource).GetEnumerator();
				files.Reset();
				while(files.MoveNext()) 
				{
					fdc.Add((IVFileData)files.Current);
				}
				files.Reset();
			}
		}
		
		/// <summary>
		/// Adds all files in an image list to the provided collection of 
		/// IVFileData objects.
		/// </summary>
		/// <param name="fdc"></param>
		private void AddFilesFromImageList(IVFileDataCollection fdc) 
		{
			// Are the values set?
			if(FileListProperty != null) 
			{
				// Works only on an EPiServer PageBase page; any other page type makes this cast
				// throw.
				PageData currentPage = ((PageBase)Page).CurrentPage;
				// Safety first
				if(FileListProperty != null && currentPage.Property.Exists(FileListProperty) && !currentPage.Property[FileListProperty].IsNull)
				{
					// The property object itself, not its value, is enumerated, so the property
					// type must implement IEnumerable over IVFileData.
					IEnumerator files = ((IEnumerable)currentPage.Property[FileListProperty]).GetEnumerator();
					files.Reset();
					while(files.MoveNext()) 
					{
						fdc.Add((IVFileData)files.Current);
					}
					files.Reset();
				}
			}
		}
		
		/// <summary>
		/// Add all files from an ivalbumid to the recieving fd collection
		/// </summary>
		/// <param name="fdc"></param>
		private void AddFilesFromAlbumId(IVFileDataCollection fdc) 
		{
			// Zero or negative ids mean no album; zero is the default.
			if(this.AlbumId > 0) 
			{
				IVFileDataCollection ivFiles = null;
				
				// Any failure while loading leaves ivFiles null, so the album simply contributes
				// no files.
				try 
				{
					ivFiles = IVDataFactory.GetFiles(AlbumId, Recursive);
				} 
				catch 
				{
					// silently consume the exception, if any.
				}
				
				if(null != ivFiles ) 
				{
					IEnumerator files = ivFiles.GetEnumerator();
					files.Reset();
					while(files.MoveNext()) 
					{
						fdc.Add((IVFileData)files.Current);
					}
					files.Reset();
				}
			}
		}
		
		/// <summary>
		/// Setup the _fileDataCollection with data.
		/// </summary>
		private void AddFiles() 
		{
			// Check first to see if the root album is set by a property. If
			// not specified, the AlbumId property is used.
			ParseRootAlbum();
			
			// The collection is built once and reused, already filtered, until DataBind sets it
			// back to null.
			if (_fileDataCollection == null) 
			{
				_fileDataCollection = new IVFileDataCollection();
				
				// This addition order is important, we fill the _fileDataCollection
				// with all files found in any of the locations specified.
				AddFilesFromDataSource(_fileDataCollection);
				// Before sorting, the order is DataSource files, then album files, then the page
				// file list.
				PopulateFiles(_fileDataCollection);
				
				// Drop the filters created on an earlier pass before creating them again
				_filterEventHandler -= _createdFilters;
				// Snapshot of the client filters, taken before the Create* methods append theirs.
				IVFileFilterEventHandler clientFilters = _filterEventHandler;
				
				// Create customizable pre sort filters
				CreatePreSortFilters();
				// Apply the sorting filters
				CreateSortFilters();
				// Create customizable post sort filters
				CreatePostSortFilters();
				// Delegate.Remove takes the client filters off the front and leaves only what the
				// Create* calls appended. Example: client [A], then [A, Sort, Skip] gives [Sort,
				// Skip].
				_createdFilters = (IVFileFilterEventHandler)Delegate.Remove(_filterEventHandler, clientFilters);
				
				// And finally, exec the files sort and skip/paginate filters 
				ExecFilters(_fileDataCollection);
			}
		}
		
		/// <summary>
		/// Check if a property is set that determines the root album.
		/// </summary>
		private void ParseRootAlbum() 
		{
			// Are we using a page property to determine the root album id?
			if(this.AlbumProperty != null) 
			{
				// Same PageBase requirement as AddFilesFromImageList.
				PageData currentPage = ((PageBase)Page).CurrentPage;
				// Safety first
				if(AlbumProperty != null && currentPage.Property.Exists(AlbumProperty) && !currentPage.Property[AlbumProperty].IsNull)
				{
					try 
					{
						// The value must unbox as int. Anything else is swallowed and AlbumId
						// keeps its previous value. The id is written to ViewState, so it replaces
						// any AlbumId set in markup.
						AlbumId = (int)currentPage[AlbumProperty];
					} 
					catch 
					{
					}
				}
			}
		}
		#endregion
		
		#region Accessor method
		/// <summary>
		/// Return the collection of ivfile objects
		/// </summary>
		/// <returns></returns>
		protected IVFileDataCollection GetFiles() 
		{
			AddFiles();
			return _fileDataCollection;
		}
		#endregion
		
		#region Number of files in the collection
		/// <summary>
		/// The number of existing files in the collection.
		/// The count reflects the state of the _fileDataCollection object, after all filters have been applied.
		/// </summary>
		public int DataCount 
		{
			get
			{
				// Before child controls exist, reading DataCount never triggers a load, and it
				// reports 0 until the collection is built.
				if (base.ChildControlsCreated) 
				{
					return GetFiles().Count;
				}
				else
				{
					if (_fileDataCollection != null)
						return _fileDataCollection.Count;
					else
						return 0;
				}
			}
		}
		#endregion
		
		#region Filter event handlers
		// We support an event model similar to the data source model in asp.net. This is so that
		// the implementor of an IVFileList is free to override and extend the filtering features
		// of the control.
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
		
		// Execute the filters
		protected void ExecFilters(IVFileDataCollection files) 
		{
			// Handlers run in subscription order: client filters first, then the pre-sort, sort
			// and post-sort filters, all on the same collection.
			if (_filterEventHandler != null) 
			{
				_filterEventHandler(this, new IVFileFilterEventArgs(files));
			}
		}
		
		#region CreatingFilters
		/// <summary>
		/// Add your pre sort filters here. Callback member functions added here should
		/// finish their work before the next step in the pipeline, i.e. sorting.
		/// Typical example is 
		/// 
		/// SetupSearchFilter()
		/// {
		///		IVFileFilterSearch filter = new IVFileFilterSearch(SearchQuery);
		///		Filter += new IVFileFilterEventHandler(filter.Filter);
		/// }
		/// </summary>
		protected virtual void CreatePreSortFilters () 
		{
			
		}

		/// <summary>
		/// Add your sort filter function here! Callback member functions added here should
		/// finish their work before the next step in the pipeline is executed. This step
		/// can be used to sort the files based on some property - see IVFileFilterSort for
		/// an example.
		/// </summary>
		protected virtual void CreateSortFilters() 
		{
			// Undefined skips sorting and keeps the gathered order.
			if(SortBy != IVFileSortBy.Undefined) 
			{
				IVFileFilterSort sort = new IVFileFilterSort(SortBy, SortDirection);
				Filter += new IVFileFilterEventHandler(sort.Filter);
			}
		}
		
		/// <summary>
		/// Add your post sort filters here. Callback member functions added here should
		/// finish their work and are the last stage of the filter pipeline. Typical candidates
		/// of filters are "skip x files", "paginate" and so on.
		/// </summary>
		protected virtual void CreatePostSortFilters() 
		{
			// The skip filter is subscribed before the count filter, so it runs first.
			if(SkipCount > 0) 
			{
				IVFileFilterSkipCount skip = new IVFileFilterSkipCount(SkipCount);
				Filter += new IVFileFilterEventHandler(skip.Filter);
			}
			
			if(MaxCount >= 0) 
			{
				IVFileFilterCount count = new IVFileFilterCount(MaxCount);
				Filter += new IVFileFilterEventHandler(count.Filter);
			}			
		}
		#endregion
		#endregion
		
		#region Population methods
		// Set this in subclasses to provide custom file filtering
		protected virtual void PopulateFiles(IVFileDataCollection files) 
		{
			AddFilesFromAlbumId(files);
			AddFilesFromImageList(files);
		}
		#endregion
		
		#region DataBinding
		/// <summary>
		/// Only base.OnDataBinding is called, not base.DataBind, so the child tree is rebuilt and
		/// bound by hand below.
		/// </summary>
		public override void DataBind() 
		{   
			// Clear fields. Gets reset on next GetFiles() request
			_fileDataCollection = null;

			// Raise the DataBinding event
			base.OnDataBinding(EventArgs.Empty);
		
			// Reset Controls collection and view state
			Controls.Clear();
			// Discards the old children's view state so it is not applied to the rebuilt tree.
			ClearChildViewState();
			ChildControlsCreated = false;
			
			// Create control tree
			CreateChildControls();
			// Set after the rebuild so EnsureChildControls does not call CreateChildControls
			// again.
			ChildControlsCreated = true;
			
			// Mark the control for tracking changes
			TrackViewState();
		
			// Bind Repeater controls. Necessary since at this point we have overridden
			// the normal call to DataBind, done in the Databinding event
			for (int i = 0; i < Controls.Count; i++)
			{
				Controls[i].DataBind();
			}
		}
		#endregion
		
		#region Implementing GetEnumerator
		/// <summary>
		/// Returns an IEnumerator so we can iterate through our objects in c#.
		/// </summary>
		/// <returns>IEnumerator</returns>
		public IEnumerator GetEnumerator() {
			// Lazy setting of the _fileDataCollection. Iterating through
			// a datasource or list means that we should check if the _fileDataCollection
			// is setup in all cases, not only if the client did a DataBind() request
			AddFiles();
			
			// AddFiles guarantees _fileDataCollection is non-null here.
			return _fileDataCollection.GetEnumerator();
		}
		#endregion
	}
}
