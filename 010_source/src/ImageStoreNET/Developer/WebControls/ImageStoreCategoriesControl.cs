/*
 * Renders an item template once per category, wrapping each category in an
 * IVCategoryTemplateContainer child control. The category list is built lazily by one of three
 * sources, chosen in order: an explicit FileId, then a bound DataSource, then the nearest ancestor
 * control implementing IFileSource. DataBind discards the cached list, rebuilds the children from
 * the template and then binds each child. The control writes no markup of its own, only its
 * children, and it can also be enumerated directly over the same categories.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ImageStoreNET.Developer.WebControls
{
	/// <summary>
	/// ImageStoreNet databinder for Categories.
	/// Handles both individual categories and iteration on a
	/// file which has multiple categories.
	/// </summary>
	/// <remarks>
	/// The control works in three ways.
	/// Either you set FileId property,
	/// or you bind it with an IVCategoryCollection object
	/// or else it searches for a IFileSource interface in its parents
	/// </remarks>
	[ParseChildren(true)]
	[ToolboxData("<{0}:IVCategoryList runat=server></{0}:IVCategoryList>")]
	public class IVCategoryList : Control, INamingContainer, IEnumerable
	{
		/// <summary>
		/// ViewState key under which FileId is stored, so the value survives postbacks.
		/// </summary>
		private static readonly string FILE_ID = "_ivfileid";

		private ITemplate _itemTemplate;

		/// <summary>
		/// Cached result of Categories; null means it must be rebuilt on next access.
		/// </summary>
		private Core.IVCategoryCollection _categoryCollection;

		#region Properties
		[Bindable(true)]
		public int FileId
		{
			// The cast requires a value to be in ViewState, which the constructor guarantees by
			// storing -1.
			get
			{
				return (int)ViewState[ FILE_ID ];
			}
			set
			{
				ViewState[ FILE_ID ] = value;
			}
		}	

		private object _dataSource;

		/// <summary>
		/// Must be an IEnumerable whose items are IVCategory instances, or the casts in Categories
		/// throw.
		/// </summary>
		[Bindable(true)]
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
		private Core.IVCategoryCollection Categories
		{
			get
			{
				// FileId takes precedence over DataSource; -1 means no file was set, so a bound
				// DataSource is used, and failing that the enclosing IFileSource's current file.
				if (_categoryCollection == null)
				{
					_categoryCollection = new Core.IVCategoryCollection();
					if( this.FileId != -1 )
					{
						Core.IVFileData f = new Core.IVFileData( this.FileId );
						_categoryCollection = f.Categories;
					}
					else if ( _dataSource != null )
					{
						// Each item is copied into a fresh collection so later enumeration does
						// not depend on the source object.
						IEnumerator enumerator = ((System.Collections.IEnumerable) this._dataSource).GetEnumerator();
						enumerator.Reset();
						while ( enumerator.MoveNext() )
						{
							_categoryCollection.Add( (Core.IVCategory) enumerator.Current );
						}
						enumerator.Reset();
					}
					else
					{
						Core.IFileSource f = this.LoadFileSource();
						_categoryCollection = f.CurrentFile.Categories;
					}
				}
				return _categoryCollection;
			}
		}

		[ TemplateContainer( typeof( IVCategoryTemplateContainer ) ) ]
		public ITemplate ItemTemplate
		{
			get
			{
				return _itemTemplate;
			}
			set
			{
				_itemTemplate = value;
			}
		}

		#endregion Properties


		/// <summary>
		/// Seeds ViewState with -1 so FileId can be read before anything assigns it.
		/// </summary>
		public IVCategoryList()
		{
			FileId = -1;
		}

		protected Core.IVCategoryCollection GetCategories()
		{
			return this.Categories;
		}

		/// <summary>
		/// Only children are rendered, so no wrapping element appears in the output.
		/// </summary>
		protected override void Render( HtmlTextWriter writer )
		{
			base.RenderChildren( writer );
		}

		protected override void CreateChildControls()
		{
			if ( _itemTemplate != null )
			{
				// Each category gets its own container, so template bindings inside it resolve
				// against that single category.
				Core.IVCategoryCollection categories = GetCategories();
				if ( categories.Count != 0 )
				{
					for ( int i=0; i<categories.Count; i++ )
					{
						Control container = new IVCategoryTemplateContainer( categories[i] );
						_itemTemplate.InstantiateIn( container );
						base.Controls.Add( container );
					}
				}
			}
		}

		public override void DataBind()
		{
			// Clearing the cache forces Categories to re-read its source, picking up a DataSource
			// or FileId changed since the last bind.
			_categoryCollection = null;
			base.OnDataBinding(EventArgs.Empty);
			
			// Existing children and their view state are discarded before rebuilding, otherwise
			// old and new containers would both render.
			this.Controls.Clear();
			this.ClearChildViewState();
			this.ChildControlsCreated = false;
			this.CreateChildControls();
			this.ChildControlsCreated = true;

			this.TrackViewState();

			// Children are bound only after all containers exist, so each template's binding
			// expressions evaluate against its category.
			for (int i = 0; i < this.Controls.Count; i++)
			{
				this.Controls[i].DataBind();
			}
		}
		public IEnumerator GetEnumerator()
		{
			return this.Categories.GetEnumerator();
		}

		/// <summary>
		/// Walks up the parent chain, stopping at the page, and returns null when no ancestor
		/// implements IFileSource.
		/// </summary>
		private Core.IFileSource LoadFileSource()
		{
			Control parent = base.Parent;
			while ( parent != base.Page && parent != null )
			{
				if ( parent is Core.IFileSource )
				{
					return ( Core.IFileSource) parent;
				}
				else
				{
					parent = parent.Parent;
				}
			}
			return null;
		}
	}
}
