using System.Web.UI;
using EPiServer.Core;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls
{
	/// <summary>
	///		Summary description for IVFileList.
	/// </summary>
	[ToolboxData("<{0}:IVFileList runat=server></{0}:IVFileList>")]
	public class IVFileList : IVFileListData, INamingContainer
	{
		// Templates that can be used in an IVFileList
		private ITemplate _itemTemplate;
		private ITemplate _documentTemplate;
		private ITemplate _imageTemplate;
		private ITemplate _headerTemplate;
		private ITemplate _footerTemplate;
		private ITemplate _newRowTemplate;
		private ITemplate _newAlbumTemplate;
		private ITemplate _noFilesTemplate;
		// For specifying the number of columns to layout the images with
		private static readonly string NR_OF_COLUMNS = "_ivnrofcolumns";

		/// <summary>
		/// Text enclosed by the tags <HeaderTemplate></HeaderTemplate>
		/// is encapsulated with an IVFileTemplateContainer.
		/// 
		/// The header template is always outputted before an item, image
		/// or file template.
		/// </summary>
		[TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate HeaderTemplate
		{
			get { return _headerTemplate; }
			set { _headerTemplate = value; }
		}
		
		/// <summary>
		/// Text enclosed by the tags <FooterTemplate></FooterTemplate>
		/// is encapsulated with an IVFileTemplateContainer.
		/// 
		/// The Footer template is always outputted after an item, image
		/// or file template.
		/// </summary>
		[TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate FooterTemplate
		{
			get { return _footerTemplate; }
			set { _footerTemplate = value; }
		}
		
		/// <summary>
		/// Text enclosed by the tags <ItemTemplate></ItemTemplate>
		/// is encapsulated with an IVFileTemplateContainer.
		/// 
		/// The item template is outputted for items that are not
		/// images or documents, e.g. only generic file items.
		/// </summary>
		[TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate ItemTemplate
		{
			get { return _itemTemplate; }
			set { _itemTemplate = value; }
		}
		
		/// <summary>
		/// Text enclosed by the tags <ImageTemplate></ImageTemplate>
		/// is encapsulated with an IVFileTemplateContainer.
		/// 
		/// The image template is outputted for file objects that are
		/// images.
		/// </summary>
		[TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate ImageTemplate 
		{
			get { return _imageTemplate; }
			set { _imageTemplate = value; }
		}
		
		/// <summary>
		/// Text enclosed by the tags <DocumentTemplate></DocumentTemplate>
		/// is encapsulated with an IVFileTemplateContainer.
		/// </summary>
		[TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate DocumentTemplate 
		{
			get { return _documentTemplate; }
			set { _documentTemplate = value; }
		}
		
		/// <summary>
		/// Text enclosed by the tags <NewRowTemplate></NewRowTemplate>
		/// is encapsulated with an IVFileTemplateContainer.
		/// 
		/// The new row template is outputted after the amount of files that is specified
		/// in the Columns property. 
		/// </summary>
		[TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate NewRowTemplate 
		{
			get { return _newRowTemplate; }
			set { _newRowTemplate = value; }
		}
		
		/// <summary>
		/// Text enclosed by the tags <NewAlbumTemplate></NewAlbumTemplate>
		/// is encapsulated with an IVAlbumTemplateContainer.
		/// 
		/// The new album template is outputted before the first file with a corresponding
		/// album Id. Use it to e.g. start a new table to use as a image or files listing.
		/// 
		/// Note that the sort order must be set to AlbumName for this template to take effect.
		/// </summary>
		[TemplateContainer(typeof(IVAlbumTemplateContainer))]
		public ITemplate NewAlbumTemplate
		{
			get { return _newAlbumTemplate; }
			set { _newAlbumTemplate = value; }
		}
		/// <summary>
		/// Text enclosed by the tags <NoFilesTemplate></NoFilesTemplate>
		/// is encapsulated with an IVFileTemplateContainer.
		/// 
		/// The NoFiles template is outputted once when no files are shown. Use it 
		/// to e.g. show a generic "there are no files to show" on an empty file list.
		/// </summary>
		[TemplateContainer(typeof(IVFileTemplateContainer))]
		public ITemplate NoFilesTemplate 
		{
			get { return _noFilesTemplate; }
			set { _noFilesTemplate = value; }
		}

		// Property for number of columns to layout the files with
 		public int Columns {
			get {
				// Stored in ViewState so the value survives postbacks. 0 when unset, which turns
				// off row templates.
				if (base.ViewState[NR_OF_COLUMNS] != null)
					return (int) base.ViewState[NR_OF_COLUMNS];
				else
					return 0;
			}
			set {
				base.ViewState[NR_OF_COLUMNS] = value;
			}
		}
		
		protected override void Render(HtmlTextWriter writer)
		{
			// Only the children are written, so the control adds no wrapping tag of its own.
			this.RenderChildren( writer );		
		}
		
		protected override void CreateChildControls() 
		{
			// If all templates are unset, no markup is generated
			if (!SetDefaultTemplates()) 
				return;
			// Get the collection of files
			IVFileDataCollection fdc = GetFiles();
			
			if (fdc.Count > 0) 
			{
				// Output a header template
				if (_headerTemplate != null) 
				{
					Control ctrl = new IVFileTemplateContainer(null);
					_headerTemplate.InstantiateIn(ctrl);
					this.Controls.Add(ctrl);
				}

				int itemCounter = 0;				
				for (int i = 0; i < fdc.Count; i++)
				{
					// The item container is created here but added after any row or album
					// container, so those come first in Controls.
					Control ctrl = new IVFileTemplateContainer(fdc[i]);
					// Output a new line template?
					if (_newRowTemplate != null && i > 0 && Columns > 0 && (itemCounter % Columns == 0)) 
					{
						Control rowCtrl = new IVFileTemplateContainer(null);
						_newRowTemplate.InstantiateIn(rowCtrl);
						this.Controls.Add(rowCtrl);
					}
				
					// Output a new album template?
					if (_newAlbumTemplate != null && SortBy == IVFileSortBy.AlbumName) 
					{
						if (i == 0 || fdc[i].AlbumId != fdc[i-1].AlbumId) 
						{
							Control albumCtrl = new IVAlbumTemplateContainer(fdc[i].Album);
							_newAlbumTemplate.InstantiateIn(albumCtrl);
							this.Controls.Add(albumCtrl);
							// Restarts the column count so rows are counted per album.
							itemCounter = 0;
						}
					}
					
					// Is it an image or a file?
					if (fdc[i].IsImage) 
						_imageTemplate.InstantiateIn(ctrl);
					else 
						_documentTemplate.InstantiateIn(ctrl);
					
					this.Controls.Add(ctrl);
					itemCounter++;
				}
				
				// Output a footer template
				if (_footerTemplate != null)
				{
					Control footerCtrl = new IVFileTemplateContainer(null);
					_footerTemplate.InstantiateIn(footerCtrl);
					this.Controls.Add(footerCtrl);
				}	
			}
			else 
			{
				// Output a no files template
				if (_noFilesTemplate != null)
				{
					Control noFilesCtrl = new IVFileTemplateContainer(null);
					_noFilesTemplate.InstantiateIn(noFilesCtrl);
					this.Controls.Add(noFilesCtrl);
				}	
			}
		}

		/// <summary>
		/// Sets default templates for unspecified templates.
		/// </summary>
		/// <returns></returns>
		
		internal protected bool SetDefaultTemplates() 
		{
			// If all templates are unset, no markup is generated
			if (_itemTemplate == null && _imageTemplate == null && _documentTemplate == null)
				return false;
			// Document falls back to Item, then to Image. Example: with only ImageTemplate set,
			// documents are shown with the image template.
			if (_documentTemplate == null)
				_documentTemplate = (_itemTemplate != null) ? _itemTemplate : _imageTemplate;	
			// Image falls back to Item, then to Document, which is already filled in by the step
			// above.
			if (_imageTemplate == null)
				_imageTemplate = (_itemTemplate != null) ? _itemTemplate : _documentTemplate;	
			return true;
		}
	}
}
