/*
 * Lists files found by a search instead of by album. PopulateFiles replaces the base population:
 * when a query, category criteria or metadata criteria are set, it calls
 * IVDataFactory.FindFilesWithCriteria, scoped by AlbumId and Recursive. With none of them set, it
 * adds nothing. The base GetFiles pipeline still adds any DataSource files first and then applies
 * the sort, skip and max-count filters. CreateChildControls repeats the base layout, but shows
 * NoFilesTemplate only when a search was actually requested.
 */
using System.ComponentModel;
using System.Web.UI;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls
{
	[ToolboxData("<{0}:IVFileSearch runat=server></{0}:IVFileSearch>")]
	[ParseChildren(ChildrenAsProperties=true)]
	public class IVFileSearch : IVFileList
	{
		private static readonly string SEARCH_QUERY = "_ivsearchquery";
		private IVMetaDataCollection _metaDataCriterias;
		private IVCategoryCollection _categoryCriterias;
		/// <summary>
		/// How the category criteria are combined in the search; defaults to Or.
		/// </summary>
		private IVSearchConditions _catSearch = IVSearchConditions.Or;

		[Bindable(true)]
		public string SearchQuery
		{
			get 
			{
				// An unset query reads as an empty string, which PopulateFiles and the no-files
				// check treat as no query.
				if( ViewState[SEARCH_QUERY] != null )
					return (string) ViewState[SEARCH_QUERY];
				else
					return string.Empty;
			}
			set
			{
				ViewState[SEARCH_QUERY] = value;
			}
		}
		
		public IVMetaDataCollection MetaDataCriterias
		{
			set
			{
				_metaDataCriterias = value;
			}
			get
			{
				return _metaDataCriterias;
			}
		}
		
		public IVCategoryCollection CategoryCriterias 
		{
			set 
			{
				_categoryCriterias = value;
			}
			get 
			{
				return _categoryCriterias;
			}
		}

		[Bindable(true)]
		public IVSearchConditions CategorySearchCondition 
		{
			set 
			{
				_catSearch = value;
			}
			get 
			{
				return _catSearch;
			}
		}
		
		// Populate the files with the custom search criterias
		protected override void PopulateFiles(IVFileDataCollection files) 
		{
			// && binds tighter than ||, so the search runs when any one of the three criteria is
			// non-empty. Otherwise no album files are loaded here, unlike the base PopulateFiles.
			if(SearchQuery != null && SearchQuery.Length > 0 ||
			  (CategoryCriterias != null && CategoryCriterias.Count > 0) ||
			  (MetaDataCriterias != null && MetaDataCriterias.Count > 0)) 
			{
				IVFileDataCollection searchResult = IVDataFactory.FindFilesWithCriteria(
					this.AlbumId,
					SearchQuery,
					CategoryCriterias,
					CategorySearchCondition,
					MetaDataCriterias, 
					Recursive);
					
				files.AddRange(searchResult);
			} 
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
				if (HeaderTemplate != null) 
				{
					Control ctrl = new IVFileTemplateContainer(null);
					HeaderTemplate.InstantiateIn(ctrl);
					this.Controls.Add(ctrl);
				}

				// Counts items since the last album header. For example, with Columns = 3 and one
				// album, the row template is output before the items at indices 3 and 6.
				int itemCounter = 0;				
				for (int i = 0; i < fdc.Count; i++)
				{
					Control ctrl = new IVFileTemplateContainer(fdc[i]);
					// Output a new line template?
					if (NewRowTemplate != null && i > 0 && Columns > 0 && (itemCounter % Columns == 0)) 
					{
						Control rowCtrl = new IVFileTemplateContainer(null);
						NewRowTemplate.InstantiateIn(rowCtrl);
						this.Controls.Add(rowCtrl);
					}
				
					// Output a new album template?
					if (NewAlbumTemplate != null && SortBy == IVFileSortBy.AlbumName) 
					{
						// Depends on the AlbumName sort placing each album's files next to each
						// other; otherwise one album can get several headers.
						if (i == 0 || fdc[i].AlbumId != fdc[i-1].AlbumId) 
						{
							Control albumCtrl = new IVAlbumTemplateContainer(fdc[i].Album);
							NewAlbumTemplate.InstantiateIn(albumCtrl);
							this.Controls.Add(albumCtrl);
							itemCounter = 0;
						}
					}
					
					// Is it an image or a file?
					if (fdc[i].IsImage) 
						ImageTemplate.InstantiateIn(ctrl);
					else 
						DocumentTemplate.InstantiateIn(ctrl);
					
					this.Controls.Add(ctrl);
					itemCounter++;
				}
				
				// Output a footer template
				if (FooterTemplate != null)
				{
					Control footerCtrl = new IVFileTemplateContainer(null);
					FooterTemplate.InstantiateIn(footerCtrl);
					this.Controls.Add(footerCtrl);
				}	
			}
			else 
			{
				// Output a no files template
				if (NoFilesTemplate != null && 
					((SearchQuery != null && SearchQuery.Length > 0) ||
					(CategoryCriterias != null && CategoryCriterias.Count > 0) ||
					(MetaDataCriterias != null && MetaDataCriterias.Count > 0)
					))
				{
					// Reached only with criteria set, so an empty search form shows no "no files"
					// markup.
					Control noFilesCtrl = new IVFileTemplateContainer(null);
					NoFilesTemplate.InstantiateIn(noFilesCtrl);
					this.Controls.Add(noFilesCtrl);
				}	
			}
		}
	}
}
