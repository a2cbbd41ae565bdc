using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls {
	/// <summary>
	/// Finds files using different search criterias - keyword, metadata and categories.
	/// </summary>
	[ToolboxData("<{0}:IVFileSearch runat=server></{0}:IVFileSearch>")]
	[ParseChildren(true)]
	public class IVFileSearch : IVFileList {

		static readonly string SEARCH_QUERY = "_ivsearchquery";

		#region Properties
		/// <summary>
		/// These criteria live only in fields, not ViewState, so they must be set again on every
		/// request.
		/// </summary>
		private IVMetaDataCollection _metaDataCriterias = null;
		private IVCategoryCollection _categoryCriterias = null;

		/// <summary>
		/// A simple keyword search, better known as a Query
		/// </summary>
		[Bindable(true)]
		public string SearchQuery {
			set {
				ViewState[SEARCH_QUERY] = value;
			}
			get {
				// The query survives postbacks through ViewState; the getter never returns null.
				if(ViewState[SEARCH_QUERY]!=null) {
					return (string)ViewState[SEARCH_QUERY];
				} else {
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// A metadata collection containing metadata name and value pairs. The
		/// metadata name must be an existing metadata and the value
		/// can not be empty.
		/// </summary>
		public IVMetaDataCollection MetaDataCriterias {
			set {
				_metaDataCriterias = value;
			}
			get {
				return _metaDataCriterias;
			}
		}

		/// <summary>
		/// A collection of categories to search for
		/// </summary>
		public IVCategoryCollection CategoryCriterias {
			set {
				_categoryCriterias = value;
			}
			get {
				return _categoryCriterias;
			}
		}

		private IVSearchConditions _catSearch = IVSearchConditions.Or;
		/// <summary>
		/// A search using either AND or OR. If AND the found files must contain all given
		/// categories, if OR just one of the given categories will be enough
		/// </summary>
		[Bindable(true)]
		public IVSearchConditions CategorySearchCondition {
			set {
				_catSearch = value;
			}
			get {
				return _catSearch;
			}
		}
		#endregion
		
		#region Other methods

		/// <summary>
		/// Search files from the IVDataFactory using the given criterias
		/// </summary>
		protected override void PopulateFiles(IVFileDataCollection files) {
			// With no keyword, category or metadata criteria, the factory is not queried and the
			// collection is left as passed in.
			if((this.SearchQuery==null || this.SearchQuery.Length==0) && (this.CategoryCriterias==null || this.CategoryCriterias.Count==0) && (this.MetaDataCriterias==null || this.MetaDataCriterias.Count==0)) {
				return;
			}

			files.AddRange(IVDataFactory.FindFilesWithCriteria(AlbumId, SearchQuery, CategoryCriterias, CategorySearchCondition, MetaDataCriterias, Recursive));
		}
		protected override void CreateChildControls() {
			// Set default templates if any are missing
			if(!this.SetDefaultTemplates()) {
				return;
			}

			// Here the actual content of the file list is created
			IVFileDataCollection files = GetFiles();
			if(files.Count>0) {
				if(HeaderTemplate!=null) {
					IVFileTemplateContainer headerContainer = new IVFileTemplateContainer(null);
					HeaderTemplate.InstantiateIn(headerContainer);
					Controls.Add(headerContainer);
				}

				int rowItemCounter = 0;
				for(int i=0; i<files.Count; i++) {
					IVFileTemplateContainer container = new IVFileTemplateContainer(files[i]);

					// A separator goes in before every item whose position since the last album
					// header is a multiple of Columns, never before the first. With Columns = 3 it
					// falls before items 3, 6, 9. Columns > 0 guards the modulo against division
					// by zero.
					if(this.NewRowTemplate!=null && i>0 && this.Columns>0 && (rowItemCounter%this.Columns)==0) {
						IVFileTemplateContainer newRowContainer = new IVFileTemplateContainer(null);
						this.NewRowTemplate.InstantiateIn(newRowContainer);
						this.Controls.Add(newRowContainer);
					}

					// New album ?
					if(this.NewAlbumTemplate!=null && this.SortBy== Filters.IVFileSortBy.AlbumName) {
						// Album headers assume files of one album are adjacent, which holds only
						// when sorted by album name. Each header restarts the column count, so its
						// album begins a fresh row.
						if(i==0 || files[i].AlbumId != files[i-1].AlbumId) {
							IVAlbumTemplateContainer albumContainer = new IVAlbumTemplateContainer(files[i].Album);
							this.NewAlbumTemplate.InstantiateIn(albumContainer);
							this.Controls.Add(albumContainer);
							// Reset column count - albums are probably columns
							rowItemCounter = 0;
						}
					}

					if(files[i].IsImage) {
						ImageTemplate.InstantiateIn(container);
					} else {
						DocumentTemplate.InstantiateIn(container);
					}

					this.Controls.Add(container);
					rowItemCounter++;
				}

				if(FooterTemplate!=null) {
					IVFileTemplateContainer footerContainer = new IVFileTemplateContainer(null);
					FooterTemplate.InstantiateIn(footerContainer);
					Controls.Add(footerContainer);
				}
			} else {
				// The no-files template appears only when some criterion was given, so an empty
				// search renders nothing instead of a "no files" message.
				if(NoFilesTemplate!=null && ((this.SearchQuery!=null && SearchQuery.Length>0) || (this.CategoryCriterias!=null && this.CategoryCriterias.Count>0) || (this.MetaDataCriterias!=null && this.MetaDataCriterias.Count>0))) {
					IVFileTemplateContainer noFileContainer = new IVFileTemplateContainer(null);
					NoFilesTemplate.InstantiateIn(noFileContainer);
					Controls.Add(noFileContainer);
				}
			}
		}

		#endregion
	}
}
