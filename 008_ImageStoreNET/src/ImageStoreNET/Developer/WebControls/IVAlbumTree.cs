/*
 * Renders the flat album list from GetAlbums through user templates. Each album after the first
 * gets its own IVAlbumTemplateContainer. The first album in the list only feeds the header and
 * footer. Each container's template is chosen by two tests: whether the album is OpenAlbum, and
 * whether the next entry is indented deeper. Nothing is built unless ItemTemplate is set.
 */
using System.Web.UI;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
    /// <summary>
    /// 	Templated control to list information about an albums child albums
    /// </summary>
    [ToolboxData("<{0}:IVAlbumTree runat=server></{0}:IVAlbumTree>")]
    public class IVAlbumTree : IVAlbumTreeData, INamingContainer
    {
        /// <summary>
        /// ItemTemplate is the only required template; SetDefaultTemplates fills the selected and
        /// expanded ones from it.
        /// </summary>
        ITemplate _itemTemplate;
        ITemplate _selectedItemTemplate;
        ITemplate _expandedItemTemplate;
        ITemplate _selectedExpandedItemTemplate;
        ITemplate _headerTemplate;
        ITemplate _footerTemplate;


		#region "Template - get/set"

        /// <summary>
        ///     Gets, sets the Header user template
        /// </summary>
        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate HeaderTemplate
        {
            get
            {
                return _headerTemplate;
            }
            set
            {
                _headerTemplate = value;
            }
        }

        /// <summary>
        ///     Gets, sets the Footer user template
        /// </summary>
        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate FooterTemplate
        {
            get
            {
                return _footerTemplate;
            }
            set
            {
                _footerTemplate = value;
            }
        }

        /// <summary>
        ///     Gets, sets the Items user template
        /// </summary>
        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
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

        /// <summary>
        ///     Gets, sets the SelectedItems user template
        /// </summary>
        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate SelectedItemTemplate
        {
            get
            {
                return _selectedItemTemplate;
            }
            set
            {
                _selectedItemTemplate = value;
            }
        }

        /// <summary>
        ///     Gets, sets the ExpandedItems user template
        /// </summary>
        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate ExpandedItemTemplate
        {
            get
            {
                return _expandedItemTemplate;
            }
            set
            {
                _expandedItemTemplate = value;
            }
        }

        /// <summary>
        ///     Gets, sets the SelectedExpandedItems user template
        /// </summary>
        [TemplateContainer(typeof(IVAlbumTemplateContainer))]
        public ITemplate SelectedExpandedItemTemplate
        {
            get
            {
                return _selectedExpandedItemTemplate;
            }
            set
            {
                _selectedExpandedItemTemplate = value;
            }
        }
        #endregion

		/// <summary>
		///     Renders the child controls.
		/// </summary>
		/// <param name="writer">Output stream</param>
		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			// Writes only the template containers, with no markup of its own around them.
			RenderChildren(writer);
		}

		/// <summary>
		///     Creates the child controls from the templates.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Without ItemTemplate no containers are created, header and footer included.
			if (_itemTemplate != null)
			{
				// Must run before the loop, so each template chosen below is non-null.
				SetDefaultTemplates();

                IVAlbumDataCollection albums = GetAlbums();
                // Entries from index 1 onward become items.
                for (int i = 0; i < albums.Count; i++)
                {
                    Control list;
                    if (i > 0) // non existing roottemplate - backward compatibility
                    {
                        list = new IVAlbumTemplateContainer(albums[i]);

                        // An album counts as expanded when the next entry has a deeper Indent,
                        // meaning its children follow it. With Indent values 0,1,2,1, the entry at
                        // index 1 is expanded and the one at index 3 is not, since it is last.
                        if (albums[i].Id == OpenAlbum && albums.Count > (i + 1) && albums[i].Indent < albums[i + 1].Indent)
                        {
                            _selectedExpandedItemTemplate.InstantiateIn(list);
                        }
                        else if (albums.Count > (i + 1) && albums[i].Indent < albums[i + 1].Indent)
                        {
                            _expandedItemTemplate.InstantiateIn(list);
                        }
                        else if (albums[i].Id == OpenAlbum)
                        {
                            // The open album has no child entries listed after it, so it gets the
                            // plain selected template.
                            _selectedItemTemplate.InstantiateIn(list);
                        }
                        else
                        {
                            _itemTemplate.InstantiateIn(list);
                        }

                        this.Controls.Add(list);
                    }
                    else if (_headerTemplate != null) //can be empty from outside
                    {
                        // The header container holds the first album, so header bindings to
                        // CurrentAlbum see that album.
                        list = new IVAlbumTemplateContainer(albums[0]);
                        _headerTemplate.InstantiateIn(list);
                        this.Controls.Add(list);
                    }
                }

                // A footer is added only when at least one album was loaded, and it is bound to
                // the first album like the header.
                if( albums.Count > 0 )
                {
                    if (_footerTemplate != null) //can be empty from outside
                    {
                        Control list = new IVAlbumTemplateContainer(albums[0]);
                        _footerTemplate.InstantiateIn(list);
                        this.Controls.Add(list);
                    }
                }
			}
		}

		/// <summary>
		///     Sets the templates to the default (ItemTemplate) if not assigned.
		/// </summary>
		private void SetDefaultTemplates()
		{
			// The fallbacks are stored in the fields. If ItemTemplate changes after this runs,
			// these still point to the old template.
			if (_selectedItemTemplate == null)
			{
				_selectedItemTemplate = _itemTemplate;
			}

			if (_expandedItemTemplate == null)
			{
				_expandedItemTemplate = _itemTemplate;
			}

			// This runs after SelectedItemTemplate has been defaulted. So it falls back to
			// SelectedItemTemplate if one was set, and otherwise to ItemTemplate.
			if (_selectedExpandedItemTemplate == null)
			{
				_selectedExpandedItemTemplate = _selectedItemTemplate;
			}
		}
    }
}
