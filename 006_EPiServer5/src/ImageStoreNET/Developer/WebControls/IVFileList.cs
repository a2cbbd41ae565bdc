using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls {
	/// <summary>
	/// Displays a list of files. Create a template with item containers to create a row.
	/// When creating new items (or files) in that row they will be inserted after each other
	/// until the end of the row is reached.
	/// </summary>
	[ToolboxData("<{0}:IVFileList runat=server></{0}:IVFileList>")]
	public class IVFileList : IVFileListData, INamingContainer {
		
		/// <summary>
		/// ViewState key behind Columns. An unset key reads back as 0.
		/// </summary>
		static readonly string NR_OF_COLUMNS = "_ivnrofcolumns";

		#region Properties

		ITemplate _itemTemplate = null;
		ITemplate _documentTemplate = null;
		ITemplate _imageTemplate = null;
		ITemplate _headerTemplate = null;
		ITemplate _footerTemplate = null;
		ITemplate _newRowTemplate = null;
		ITemplate _newAlbumTemplate = null;
		ITemplate _noFilesTemplate = null;


		/// <summary>
		/// This template appears in the beginning of the list
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate HeaderTemplate {
			set {
				_headerTemplate = value;
			}
			get {
				return _headerTemplate;
			}
		}

		/// <summary>
		/// This template appears in the end of the list
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate FooterTemplate {
			set {
				_footerTemplate = value;
			}
			get {
				return _footerTemplate;
			}
		}

		
		/// <summary>
		/// This template is mandatory, it should always contain a link
		///  containing the property FileContainerId
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate ItemTemplate {
			set {
				_itemTemplate = value;
			}
			get {
				return _itemTemplate;
			}
		}

		/// <summary>
		/// This template will be displayed for files detected as "documents". If it is not
		/// set ItemTemplate will be used.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate DocumentTemplate {
			set {
				_documentTemplate = value;
			}
			get {
				return _documentTemplate;
			}
		}

		/// <summary>
		/// This template will be displayed for files detected as "images". If it is not
		/// set ItemTemplate will be used.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate ImageTemplate {
			set {
				_imageTemplate = value;
			}
			get {
				return _imageTemplate;
			}
		}


		/// <summary>
		/// This template will be displayed between each row. The new row template will
		/// only occur if the Columns property is set and a new row is detected.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate NewRowTemplate {
			set {
				_newRowTemplate = value;
			}
			get {
				return _newRowTemplate;
			}
		}

		/// <summary>
		/// This template will be displayed when a new album is detected. This
		/// will only happen if SortBy is set to AlbumName and each row in the
		/// displayed list alphabetically belongs to an album.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVAlbumTemplateContainer))]
		public ITemplate NewAlbumTemplate {
			set {
				_newAlbumTemplate = value;
			}
			get {
				return _newAlbumTemplate;
			}
		}

		/// <summary>
		/// If a template for this case is presented it will be displayed when no files were found.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate NoFilesTemplate {
			set {
				_noFilesTemplate = value;
			}
			get {
				return _noFilesTemplate;
			}
		}

		/// <summary>
		/// Number of columns to display. This is important when using a NewRowTemplate.
		/// </summary>
		public int Columns {
			get {
				// A missing entry means 0, and 0 turns NewRowTemplate off because
				// CreateChildControls only inserts rows when Columns > 0.
				if(this.ViewState[NR_OF_COLUMNS]!=null) {
					return (int)this.ViewState[NR_OF_COLUMNS];
				} else {
					return 0;
				}
			}
			set {
				this.ViewState[NR_OF_COLUMNS] = value;
			}
		}

		#endregion
		

		#region Overrided methods
		/// <summary>
		/// Create if needed and then render all child controls ie looping files, using template containers.
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer) {
			// Only the children are rendered, so the control writes no wrapping tag of its own
			// around the list.
			base.RenderChildren(writer);
		}

		/// <summary>
		/// Creates the content of the program - ie fetching files from the database and display
		/// it in the given templates.
		/// </summary>
		protected override void CreateChildControls() {
			// Set default templates if any are missing
			if(!this.SetDefaultTemplates()) {
				// With no item, image or document template nothing is created at all, and
				// NoFilesTemplate is not shown either.
				return;
			}

			// Here the actual content of the file list is created
			IVFileDataCollection files = GetFiles();
			if(files.Count>0) {
				if(_headerTemplate!=null) {
					IVFileTemplateContainer headerContainer = new IVFileTemplateContainer(null);
					_headerTemplate.InstantiateIn(headerContainer);
					Controls.Add(headerContainer);
				}

				int rowItemCounter = 0;
				for(int i=0; i<files.Count; i++) {
					IVFileTemplateContainer container = new IVFileTemplateContainer(files[i]);

					// A row break goes before an item whose position in the row is a multiple of
					// Columns, never before the first item. With Columns=3 and 7 files, breaks
					// come before files 4 and 7. This check runs before the album check, so a row
					// break can come just before an album header for the same item.
					if(this._newRowTemplate!=null && i>0 && this.Columns>0 && (rowItemCounter%this.Columns)==0) {
						IVFileTemplateContainer newRowContainer = new IVFileTemplateContainer(null);
						this._newRowTemplate.InstantiateIn(newRowContainer);
						this.Controls.Add(newRowContainer);
					}

					// New album ?
					if(this._newAlbumTemplate!=null && this.SortBy== Filters.IVFileSortBy.AlbumName) {
						// This detects albums only by comparing each file with the one before it.
						// That works only when files of one album are next to each other, which
						// the AlbumName sort provides.
						if(i==0 || files[i].AlbumId != files[i-1].AlbumId) {
							IVAlbumTemplateContainer albumContainer = new IVAlbumTemplateContainer(files[i].Album);
							this._newAlbumTemplate.InstantiateIn(albumContainer);
							this.Controls.Add(albumContainer);
							// Reset column count - albums are probably columns
							rowItemCounter = 0;
						}
					}

					// SetDefaultTemplates has already put ItemTemplate in place of a missing image
					// or document template.
					if(files[i].IsImage) {
						_imageTemplate.InstantiateIn(container);
					} else if(_documentTemplate!=null) {
						_documentTemplate.InstantiateIn(container);
					}

					// The container is added even when no template was instantiated into it. An
					// empty container still counts toward the row.
					this.Controls.Add(container);

					rowItemCounter++;
				}

				if(_footerTemplate!=null) {
					IVFileTemplateContainer footerContainer = new IVFileTemplateContainer(null);
					_footerTemplate.InstantiateIn(footerContainer);
					Controls.Add(footerContainer);
				}
			} else {
				// NoFilesTemplate is used only when the list has no files. Header and footer are
				// skipped in that case.
				if(_noFilesTemplate!=null) {
					IVFileTemplateContainer noFileContainer = new IVFileTemplateContainer(null);
					_noFilesTemplate.InstantiateIn(noFileContainer);
					Controls.Add(noFileContainer);
				}
			}
		}
		#endregion
		

		#region Other methods

		/// <summary>
		/// Set a default template if none is supplied. Returns true if templates seems valid.
		/// </summary>
		internal protected bool SetDefaultTemplates() { 
			// At least one of the three file templates must be set. Otherwise no file could be
			// rendered.
			if(_itemTemplate==null && _imageTemplate==null && _documentTemplate==null) {
				return false; // no sensible templates so we abort
			}

			// This overwrites the field itself, so afterwards DocumentTemplate and ImageTemplate
			// return ItemTemplate instead of null.
			if(_documentTemplate==null) {
				_documentTemplate = _itemTemplate;
			}
			if(_imageTemplate==null) {
				_imageTemplate = _itemTemplate;
			}
			return true;
		}

		#endregion
	}
}
