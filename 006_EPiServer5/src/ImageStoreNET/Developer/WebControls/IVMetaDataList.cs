/*
 * Templated control that renders a header, one item per metadata entry of a file, and a footer,
 * each inside its own IVMetaDataTemplateContainer. The metadata comes from FileId when it is set,
 * otherwise from DataSource, otherwise from the nearest ancestor that implements IFileSource. It
 * is cached until DataBind clears it. The control writes no markup of its own, only its children.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using ImageStoreNET.Developer.Core;


namespace ImageStoreNET.Developer.WebControls
{
    /// <summary>
    /// Control listing the meta data of a file.
    /// </summary>
    [
    ToolboxData("<{0}:IVMetaDataList runat=server></{0}:IVMetaDataList>"),
    ParseChildren(ChildrenAsProperties = true)
    ]
    public class IVMetaDataList : Control, INamingContainer, IEnumerable
    {
        private static readonly string FILE_ID = "_ivfileid";

        public IVMetaDataList()
        {
            // -1 is the "no file" value checked in MetaData; seeding it also keeps the casting
            // getter from failing on empty view state.
            FileId = -1;
        }

        #region Properties
        [Bindable(true)]
        public int FileId
        {
            get
            {
                return (int)ViewState[FILE_ID];
            }
            set
            {
                ViewState[FILE_ID] = value;
            }
        } 

        private object _dataSource = null;
        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        private ITemplate _itemTemplate;
        private ITemplate _headerTemplate;
        private ITemplate _footerTemplate;

        IVMetaDataCollection _metaDataCollection = null;
        private IVMetaDataCollection MetaData
        {
            get
            {
                if (_metaDataCollection == null)
                {
                    // Priority is FileId, then DataSource, then the enclosing file source. With
                    // FileId 5 and a DataSource both set, only file 5 is used.
                    if (FileId != -1)
                    {
                        IVFileData f = new IVFileData(FileId);
                        _metaDataCollection = f.MetaData;
                    }
                    else if (_dataSource != null)
                    {
                        _metaDataCollection = new IVMetaDataCollection();
                        // DataSource must enumerate IVMetaData items; anything else fails the
                        // cast.
                        IEnumerator e = ((IEnumerable)_dataSource).GetEnumerator();
                        e.Reset();
                        while (e.MoveNext())
                        {
                            _metaDataCollection.Add((IVMetaData)e.Current);
                        }
                        e.Reset();
                    }
                    else
                    {
                        // Assumes the control sits inside an IFileSource control below the page,
                        // because the result is dereferenced directly.
                        IFileSource fileSource = LoadFileSource();
                        _metaDataCollection = fileSource.CurrentFile.MetaData;
                    }
                }

                return _metaDataCollection;
            }

        }

        /// <summary>
        /// Property Header Template
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVMetaDataTemplateContainer))]
        public ITemplate HeaderTemplate
        {
            get { return _headerTemplate; }
            set { _headerTemplate = value; }
        }

        /// <summary>
        /// Property Footer Template
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(IVMetaDataTemplateContainer))]
        public ITemplate FooterTemplate
        {
            get { return _footerTemplate; }
            set { _footerTemplate = value; }
        }

        [TemplateContainer(typeof(IVMetaDataTemplateContainer)), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate ItemTemplate
        {
            get
            {
                return this._itemTemplate;
            }
            set
            {
                this._itemTemplate = value;
            }
        }
        #endregion

        #region Protected/Private methods
        /// <summary>
        /// Exposes the lazily loaded collection to subclasses.
        /// </summary>
        protected IVMetaDataCollection GetFormats()
        {
            return MetaData;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }

        protected override void CreateChildControls()
        {
            // Header and footer containers get a null data item. The order of the Controls.Add
            // calls fixes the render order as header, items, footer.
            if (_headerTemplate != null)
            {
                Control container = new IVMetaDataTemplateContainer(null);
                _headerTemplate.InstantiateIn(container);
                Controls.Add(container);
            }

            // Without an ItemTemplate the metadata is never loaded here, so no source lookup
            // happens.
            if (_itemTemplate != null)
            {
                if (MetaData.Count != 0)
                {
                    for (int i = 0; i < MetaData.Count; i++)
                    {
                        // Each entry gets its own container, so every template instance is built
                        // around that one entry.
                        Control container = new IVMetaDataTemplateContainer(MetaData[i]);
                        this._itemTemplate.InstantiateIn(container);
                        Controls.Add(container);
                    }
                }
            }
            
            if (_footerTemplate != null)
            {
                Control container = new IVMetaDataTemplateContainer(null);
                _footerTemplate.InstantiateIn(container);
                Controls.Add(container);
            }
        }

        public override void DataBind()
        {
            // Clearing the cache makes the next access reload from the current FileId, DataSource
            // or file source. Child controls are then rebuilt and each child is bound.
            _metaDataCollection = null;
            base.OnDataBinding(EventArgs.Empty);
            this.Controls.Clear();
            this.ClearChildViewState();
            this.ChildControlsCreated = false;
            this.CreateChildControls();
            this.ChildControlsCreated = true;
            TrackViewState();
            for (int i = 0; i < this.Controls.Count; i++)
            {
                Control c = this.Controls[i];
                c.DataBind();
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // Triggers the lazy load, so enumeration works without a prior DataBind.
            return MetaData.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Walks up from the parent and returns the nearest ancestor implementing IFileSource. The
        /// Page itself is not checked, and null is returned when none is found.
        /// </summary>
        private IFileSource LoadFileSource()
        {
            Control ctl = this.Parent;
            while (ctl != Page && ctl != null)
            {
                if (ctl is IFileSource)
                {
                    return ctl as IFileSource;
                }
                ctl = ctl.Parent;
            }
            return null;
        }
    }
}
