using System;
using System.ComponentModel;
using System.Web.UI;
using System.Collections;
using EPiServer.Core;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls
{
	#region IVCategoryList class
	/// <summary>
	/// A container for a list of IVCategory objects. 
	/// 
	/// Can be filled from various sources, e.g. a file id, 
	/// a collection of IVCategory objects or a parent file source.
	/// 
	/// Usage: Set the FileId property to get all categories assigned 
	/// to a file, or the DataSource property to use a custom collection. 
	/// If neither is set, the categories of the file from the closest 
	/// parent IFileSource control are used.
	/// 
	/// This control does not generate any markup of its own.
	/// It simply contains a collection of category objects. Use the 
	/// ItemTemplate to set how each category should be displayed.
	/// 
	/// NOTE: Some properties can be set visually in the .aspx file, they
	/// are marked with the "Bindable" attribute.
	/// </summary>
	[ToolboxData("<{0}:IVCategoryList runat=server></{0}:IVCategoryList>")]
	[ParseChildren(ChildrenAsProperties=true)]
	public class IVCategoryList : Control, INamingContainer, IEnumerable
	{
		/// <summary>
		/// ViewState key for FileId. Another control may use the same key string, since each
		/// control has its own ViewState.
		/// </summary>
		private static readonly string FILE_ID = "_ivfileid";
		
		#region Properties
		/// <summary>
		/// Id of the file which categories should be displayed. If no id is
		/// specified, the DataSource or the parent file source is used.
		/// </summary>
		[Bindable(true)]
		public int FileId
		{
			// -1 means "no file id". It is also returned when nothing is stored, which sends
			// Categories on to DataSource or the parent file source.
			get { return (ViewState[FILE_ID] == null) ? -1 : (int)ViewState[FILE_ID]; }
			set { ViewState[FILE_ID] = value; }
		}
		#endregion
		
		#region The category collection

		private IVCategoryCollection _categoryCollection;

        /// <summary>
        /// DataSource. Used when no FileId is set.
        /// Priority: FileId > DataSource > FileSource
        /// </summary>
        private object _dataSource;
        [Bindable(true)]
        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

		/// <summary>
		/// Return a collection of category objects, with respect to:
		/// FileId > DataSource > FileSource
		/// </summary>
		private IVCategoryCollection Categories
		{
			get
			{
				// The collection is built once and cached. DataBind clears it, so a FileId or
				// DataSource changed before DataBind is picked up.
				if (_categoryCollection == null) 
				{
					_categoryCollection = new IVCategoryCollection();

					// FileId takes priority, so when it is set DataSource is ignored.
					if(FileId != -1) 
					{
						IVFileData ivFile = new IVFileData(FileId);
						_categoryCollection = ivFile.Categories;
					}
                    else if (_dataSource != null)
                    {
                        // DataSource must be IEnumerable and each item an IVCategory, or the casts
                        // throw. Items are copied into a new collection, so it never holds the
                        // caller's collection itself.
                        IEnumerator cats = ((IEnumerable)_dataSource).GetEnumerator();
                        cats.Reset();
                        while (cats.MoveNext())
                        {
                            _categoryCollection.Add(((IVCategory)cats.Current));
                        }
                        cats.Reset();
                    }
					else 
					{
						// Fallback is the file of the nearest ancestor IFileSource, for example an
						// IVFileTemplateContainer item of a file list.
						IFileSource ctrl = LoadFileSource();
						_categoryCollection = ctrl.CurrentFile.Categories;
					}
				}
				
				return _categoryCollection;
			}
		}
        #endregion

        #region ItemTemplate
        private ITemplate _itemTemplate;
        [TemplateContainer(typeof(IVCategoryTemplateContainer))]
        public ITemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set { _itemTemplate = value; }
        }
        #endregion

        #region Constructor
        public IVCategoryList()
		{
			// This is set before view state tracking starts, so it acts as a default and is saved
			// only if changed later.
			FileId = -1;
		}
        #endregion

        #region GetCategories()
        /// <summary>
		/// Returns the collection of categories.
		/// </summary>
		/// <returns>IVCategoryCollection</returns>
		protected IVCategoryCollection GetCategories() 
		{	
			return this.Categories;
		}
		#endregion

		#region Render & CreateChildControls
		protected override void Render(HtmlTextWriter writer)
		{
			// Only the template items are written; the control adds no tag of its own.
			this.RenderChildren( writer ); 
		}

		protected override void CreateChildControls()
		{ 
			// Without an ItemTemplate no items are created and the categories are never loaded.
			if(this._itemTemplate != null) 
			{
				IVCategoryCollection categories = GetCategories();
				if(categories.Count > 0) 
				{
					for(int i=0;i<categories.Count;i++) 
					{
						// Each category gets its own naming container, so template controls get
						// unique IDs and can bind to Container.CurrentCategory.
						Control ctrl = new IVCategoryTemplateContainer(categories[i]);
						this._itemTemplate.InstantiateIn(ctrl);
						this.Controls.Add(ctrl);
					}	
				}
			}
		}
		#endregion

		#region DataBind
		public override void DataBind()
		{  
			// Clear fields. Gets reset on next GetCategories() request
			_categoryCollection = null;

			// Raise the DataBinding event
			base.OnDataBinding(EventArgs.Empty); 
		
			// Reset Controls collection and view state 
			Controls.Clear(); 
			// Old child state would otherwise be applied to the newly built items.
			ClearChildViewState(); 
			ChildControlsCreated = false;

			// Create control tree 
			CreateChildControls(); 
			// Marking the children as created stops EnsureChildControls from building the items a
			// second time.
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
		public IEnumerator GetEnumerator() 
		{
			// Enumerating loads the categories with the same FileId > DataSource > FileSource
			// priority as rendering.
			return Categories.GetEnumerator();
		}
		#endregion
		
		#region Loading data 
		/// <summary>
		/// Find the first ancestor control that implements the 
		/// IFileSource interface. 
		/// 
		/// This is the default source of the control when neither FileId
		/// nor DataSource is set.
		/// </summary>
		/// <returns>IFileSource or null if no control was found</returns>
		private IFileSource LoadFileSource() 
		{
			Control ctrl = Parent;
			// The search stops at the Page, so only controls below it are considered.
			while(ctrl != Page && ctrl != null) 
			{
				if(ctrl is IFileSource) 
				{
					return (IFileSource)ctrl;
				}
				
				ctrl = ctrl.Parent;
			}
			
			return null;
		}
        #endregion
    }
    #endregion

    #region IVCategoryTemplateContainer
    /// <summary>
    /// Naming container for one ItemTemplate instance. It exposes the category to binding
    /// expressions.
    /// </summary>
    public class IVCategoryTemplateContainer : Control, INamingContainer
    {
        private IVCategory _category;

        public IVCategory CurrentCategory
        {
            get { return _category; }
        }
        public IVCategoryTemplateContainer(IVCategory category)
        {
            _category = category;
        }
    }
    #endregion
}
