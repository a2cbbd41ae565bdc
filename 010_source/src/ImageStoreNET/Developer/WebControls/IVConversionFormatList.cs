/*
 * Repeater-style control that instantiates ItemTemplate once for each conversion format of a file
 * and renders only those children. The formats are chosen, in order of priority, from an explicit
 * FileId, then DataSource, then the nearest ancestor that implements IFileSource, and the result
 * is cached until DataBind clears it. The control can also be enumerated directly over the same
 * format list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;


using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
    [ToolboxData("<{0}:IVConversionFormatList runat=server></{0}:IVConversionFormatList>")]
    [ParseChildren(ChildrenAsProperties=true)]
    public class IVConversionFormatList : Control, INamingContainer, IEnumerable
    {
        /// <summary>
        /// ViewState key for FileId; the constructor sets -1, which means no explicit file.
        /// </summary>
        private static readonly string FILE_ID = "_ivfileid";	

        private ITemplate _itemTemplate;
        
        private IVConversionFormatCollection _conversionFormatCollection;
		private object _dataSource;

        public IVConversionFormatList() : base()
        {
            this.FileId = -1;
        }
        
        [Bindable(true)]
        public int FileId
        {
            get
            {
                return (int) ViewState[FILE_ID];
            }
            set
            {
                ViewState[FILE_ID] = value;
            }
        }

        public object DataSource
        {
            get
            {
                return this._dataSource;
            }
            set
            {
                this._dataSource = value;
            }
        }

        private IVConversionFormatCollection Formats
        {
            get
            {
                // Example: with FileId 12 the formats are those of IVFileData(12), and DataSource
                // and ancestors are ignored. The empty collection created first is kept only when
                // DataSource is used.
                if (this._conversionFormatCollection == null)
                {
                    this._conversionFormatCollection = new IVConversionFormatCollection();
                    if (FileId != -1)
                    {
                        IVFileData file = new IVFileData(FileId);
                        _conversionFormatCollection = file.ConversionFormats;
                    }
                    else if (this._dataSource != null)
                    {
                        IEnumerator enumerator = ((IEnumerable) this._dataSource).GetEnumerator();
                        // The enumerator is reset both before and after copying, so the source's
                        // position is at its start either way.
                        enumerator.Reset();
                        while(enumerator.MoveNext())
                            _conversionFormatCollection.Add((IVConversionFormat)enumerator.Current);
                        enumerator.Reset();
                    }
                    else
                    {
                        // LoadFileSource returns null when no ancestor below Page implements
                        // IFileSource, and the next line then throws a NullReferenceException.
                        IFileSource fs = LoadFileSource();
                        this._conversionFormatCollection = fs.CurrentFile.ConversionFormats;
                    }
                }

                return this._conversionFormatCollection;
            }
        }

        [TemplateContainer(typeof(IVConversionFormatTemplateContainer))]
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
		
        protected IVConversionFormatCollection GetFormats()
        {
            return Formats;	
        }

        protected override void Render(HtmlTextWriter writer) 
        {
	        RenderChildren(writer);
        }
		
        protected override void CreateChildControls()
        {  
            // With no template, or with no formats, the control produces no children at all.
            if (this._itemTemplate != null)
            {
                IVConversionFormatCollection formats = GetFormats();
                if (formats.Count != 0)
                {
                    for (int i = 0; i < formats.Count; i++)
                    {
                        // Each format gets its own naming container, so binding expressions inside
                        // the template can reach that format.
                        Control container = new IVConversionFormatTemplateContainer(formats[i]);
			            this._itemTemplate.InstantiateIn(container);
			            Controls.Add(container);
                    }
                }
            }
        }

		public override void DataBind()
		{
            // Resetting the cache makes GetFormats below re-resolve formats against the current
            // FileId, DataSource or ancestor.
            _conversionFormatCollection = null;
			
			OnDataBinding(EventArgs.Empty);

			//Clear the binding
			Controls.Clear();
			ClearChildViewState();
		
			//Create the child controls and start tracking ViewState
			ChildControlsCreated = false;
			CreateChildControls();
			ChildControlsCreated = true;
			TrackViewState();

			for (int i=0;i<Controls.Count;i++)
				Controls[i].DataBind();
		}


        public IEnumerator GetEnumerator()
        {
            return Formats.GetEnumerator();
        }

        private IFileSource LoadFileSource() 
        {
		    // The walk stops before Page, so the page itself is never taken as a file source.
		    for (Control parent = Parent; parent != Page && parent != null; parent = parent.Parent)
            {
			    if (parent is IFileSource)
				    return (IFileSource) parent;
            }
            return null;
        }
    }
}
