using System;
using System.ComponentModel;
using System.Web.UI;
using System.Collections;
using EPiServer.Core;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
	#region IVConversionFormatList class
	/// <summary>
	/// A container for a list of IVConversionFormat objects. 
	/// 
	/// Can be filled from various sources, e.g. a file id, 
	/// a collection of IVConversionFormat objects or a parent file source.
	/// 
	/// Usage: Set the FileId property to get all conversion formats 
	/// of a file, or the DataSource property to use a custom collection. 
	/// If neither is set, the conversion formats of the file from the 
	/// closest parent IFileSource control are used.
	/// 
	/// This control does not generate any markup of its own.
	/// It simply contains a collection of conversion format objects. Use the 
	/// ItemTemplate to set how each conversion format should be displayed.
	/// 
	/// NOTE: Some properties can be set visually in the .aspx file, they
	/// are marked with the "Bindable" attribute.
	/// </summary>
	[ParseChildren(ChildrenAsProperties=true)]
	[ToolboxData("<{0}:IVConversionFormatList runat=server></{0}:IVConversionFormatList>")]
	public class IVConversionFormatList : Control, INamingContainer, IEnumerable
	{
		/// <summary>
		/// ViewState key for FileId. It is scoped to this control's own ViewState.
		/// </summary>
		private static readonly string FILE_ID = "_ivfileid";
		
		#region Properties
		/// <summary>
		/// Id of the file which conversion formats should be displayed. If no id is
		/// specified, the DataSource or the parent file source is used.
		/// </summary>
		[Bindable(true)]
		public int FileId
		{
			// -1 means "no file id". It is also the value when nothing is stored, so Formats falls
			// through to DataSource or the parent file source.
			get { return (ViewState[FILE_ID] == null) ? -1 : (int)ViewState[FILE_ID]; }
			set { ViewState[FILE_ID] = value; }
		}
		#endregion
		
		#region The conversion formats collection
		private IVConversionFormatCollection _conversionFormatCollection;

        /// <summary>
        /// DataSource. Used when no FileId is set.
        /// Priority: FileId > DataSource > FileSource
        /// </summary>
        private object _dataSource;
        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

		#region The formats collection
		/// <summary>
		/// Return a collection of conversion format objects, with respect to:
		/// FileId > DataSource > FileSource
		/// </summary>
		private IVConversionFormatCollection Formats
		{
			get
			{
				// The collection is loaded once per instance. DataBind nulls it so the next access
				// reloads from the current FileId or DataSource.
				if (_conversionFormatCollection == null) 
				{
					_conversionFormatCollection = new IVConversionFormatCollection();

					// FileId wins over DataSource when both are set.
					if(FileId != -1) 
					{
						IVFileData ivFile = new IVFileData(FileId);
						_conversionFormatCollection = ivFile.ConversionFormats;
					}
                    else if (_dataSource != null)
                    {
                        // DataSource must be IEnumerable with every item an IVConversionFormat, or
                        // the casts throw. Items are copied, not the collection reference kept.
                        IEnumerator formats = ((IEnumerable)_dataSource).GetEnumerator();
                        formats.Reset();
                        while (formats.MoveNext())
                        {
                            _conversionFormatCollection.Add(((IVConversionFormat)formats.Current));
                        }
                        formats.Reset();
                    }
					else 
					{
						// When neither FileId nor DataSource is given, this uses the file of the
						// nearest ancestor IFileSource.
						IFileSource ctrl = LoadFileSource();
						_conversionFormatCollection = ctrl.CurrentFile.ConversionFormats;
					}
				}
				
				return _conversionFormatCollection;
			}
		}
		#endregion
        #endregion

        #region ItemTemplate
        private ITemplate _itemTemplate;
        [TemplateContainer(typeof(IVConversionFormatTemplateContainer))]
        public ITemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set { _itemTemplate = value; }
        }
        #endregion

        #region Constructor
        public IVConversionFormatList()
		{
			// This is assigned before view state tracking, so it is a default that is not
			// persisted unless changed afterwards.
			FileId = -1;
		}
		#endregion

        #region GetFormats()
        protected IVConversionFormatCollection GetFormats() 
		{	
			return this.Formats;
		}
		#endregion

		#region Render & CreateChildControls
		protected override void Render(HtmlTextWriter writer)
		{
			// Only child markup is written; there is no wrapping element.
			this.RenderChildren( writer ); 
		}

		protected override void CreateChildControls()
		{ 
			// No ItemTemplate means no items and no loading of formats.
			if(this._itemTemplate != null) 
			{
				IVConversionFormatCollection formats = GetFormats();
				if(formats.Count > 0) 
				{
					for(int i = 0; i < formats.Count; i++) 
					{
						// A separate naming container per format keeps template control IDs unique
						// and exposes Container.CurrentFormat.
						Control ctrl = new IVConversionFormatTemplateContainer(formats[i]);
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
			// Clear fields. Gets reset on next GetFormats() request
			_conversionFormatCollection = null;

			// Raise the DataBinding event
			base.OnDataBinding(EventArgs.Empty); 
		
			// Reset Controls collection and view state 
			Controls.Clear(); 
			// This keeps state saved for earlier items from being applied to the rebuilt ones.
			ClearChildViewState(); 
			ChildControlsCreated = false;

			// Create control tree 
			CreateChildControls(); 
			// Setting the flag after building prevents EnsureChildControls from adding the items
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
		public IEnumerator GetEnumerator() 
		{
			// Enumeration triggers the same lazy load and source priority as rendering.
			return Formats.GetEnumerator();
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
			// The walk ends at the Page; controls above it are never checked.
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

	#region IVConversionFormatTemplateContainer
	/// <summary>
	/// Container for one ItemTemplate instance, giving binding expressions access to its format.
	/// </summary>
	public class IVConversionFormatTemplateContainer : Control, INamingContainer
	{
		private IVConversionFormat _conversionFormat;

		public IVConversionFormat CurrentFormat 
		{
			get { return _conversionFormat; }
		}
		
		public IVConversionFormatTemplateContainer(IVConversionFormat conversionFormat)
		{
			_conversionFormat = conversionFormat;
		}
	}
	#endregion
}
