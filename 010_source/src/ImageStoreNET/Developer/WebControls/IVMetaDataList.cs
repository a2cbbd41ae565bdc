namespace ImageStoreNET.Developer.WebControls
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Collections;
	using ImageStoreNET.Developer.Core;

	/// <summary>
	/// This webcontrol divides a file's metadata into sections.
	/// Each file can contain 0-n sections and each section can contain 0-n metadata-entities.
	/// Each section usually contains localized text about an image, this control allows to
	/// place metadata from different sections in a header and footer tag.
	/// </summary>
	/// <example>Example below uses 3 different metadata keys from a file seperated into 2 sections, divided by &lt;hr&gt; tags.&lt;br&gt;
	///   &lt;%@ Register TagPrefix="icm" Namespace="ImageStoreNET.Developer.WebControls" Assembly="IVDevAPI 1.0.10"%&gt;<br/>
	///   &lt;icm:IVMetaDataList runat=server&gt;
	///    &lt;ItemTemplate&gt;
	///     Title: &lt;%# Eval("SWEDISH:TITLE") %&gt;&lt;br/&gt;
	///     Description: &lt;%# Eval("SWEDISH:DESCRIPTION") %&gt;&lt;br/&gt;
	///     &lt;hr&gt;
	///     Title: &lt;%# Eval("ENGLISH:TITLE") %&gt;&lt;br/&gt;
	///     Description: &lt;%# Eval("ENGLISH:DESCRIPTION") %&gt;&lt;br/&gt;
	///    &lt;/ItemTemplate&gt;
	///    &lt;FooterTemplate&gt;
	///    &lt;hr&gt;&lt;br/&gt;
	///    Com: &lt;%# Eval("ENGLISH:COM") %&gt;
	///    &lt;/FooterTemplate&gt;
	///   &lt;/icm:IVMetaDataList&gt;
	///  </example>
	[ToolboxData("<{0}:IVMetaDataList runat=server></{0}:IVMetaDataList>"),ParseChildren(true)]
	public class IVMetaDataList : Control, INamingContainer, System.Collections.IEnumerable
	{
		private static readonly string FILE_ID = "_ivfileid";

		private ITemplate _itemTemplate;
		private ITemplate _headerTemplate;
		private ITemplate _footerTemplate;
		IVMetaDataCollection _metaDataCollection;

		private object _dataSource;

		/// <summary>
		/// Sets the fileid that should be used.
		/// </summary>
		/// <example>
		///  Example shows how to generate the file id:
		///    string imageURL = "/ImageVault/ImageVaultHandler.aspx?res=org&amp;fileid=" + &lt;%# Eval("Id") %&gt; + "&amp;album=" + albumId;
		/// </example>
		[Bindable(true)]
		public int FileId
		{
			get
			{
				// The constructor stores -1, so the unboxing cast always finds a value; -1 means
				// no file id was set.
				return (int)ViewState[FILE_ID];
			}
			set
			{
				ViewState[FILE_ID]=value;
			}
		}


		public object DataSource
		{
			get
			{
				return _dataSource;
			}
			set
			{
				_dataSource=value;
			}
		}

		
		private IVMetaDataCollection MetaData
		{
			// Sources are tried in order: an explicit FileId, then DataSource, then the nearest
			// IFileSource ancestor. The result is cached until DataBind clears it.
			get
			{
				// load metadata if not loaded
				if(_metaDataCollection==null)
				{
					if(FileId!=-1)
					{
						IVFileData ifd=new IVFileData(FileId);
						_metaDataCollection=ifd.MetaData;
					}
					else if(_dataSource!=null)
					{
						_metaDataCollection=new IVMetaDataCollection();
						// Every item of DataSource must be an IVMetaData, or the cast below
						// throws.
						IEnumerator le=((IEnumerable)_dataSource).GetEnumerator();
						le.Reset();
						while(le.MoveNext())
						{
							_metaDataCollection.Add((IVMetaData)le.Current);
						}
						le.Reset();						
					}
					else
					{
						IFileSource ift=LoadFileSource();
						_metaDataCollection=ift.CurrentFile.MetaData;
					}
				}
				return _metaDataCollection;
			}
		}


		[TemplateContainer(typeof(IVMetaDataTemplateContainer))]
		public ITemplate HeaderTemplate
		{
			get
			{
				return _headerTemplate;
			}
			set
			{
				_headerTemplate=value;
			}
		}

		[TemplateContainer(typeof(IVMetaDataTemplateContainer))]
		public ITemplate FooterTemplate
		{
			get
			{
				return _footerTemplate;
			}
			set
			{
				_footerTemplate=value;
			}
		}

		[TemplateContainer(typeof(IVMetaDataTemplateContainer))]
		public ITemplate ItemTemplate
		{
			get
			{
				return _itemTemplate;
			}
			set
			{
				_itemTemplate=value;
			}
		}

		public IVMetaDataList()
		{
			FileId=-1;
		}

		/// <summary>
		/// Called to get the metadata that should be displayed.
		/// </summary>
		/// <returns>IVMetaDataCollection</returns>
		protected IVMetaDataCollection GetFormats()
		{
			return MetaData;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Only the template containers are written; the control adds no tag of its own.
			base.RenderChildren(writer);
		}

		protected override void CreateChildControls()
		{
			if (_headerTemplate != null)
			{
				// Header and footer containers are built with a null metadata item.
				Control hder = new IVMetaDataTemplateContainer(null);
				_headerTemplate.InstantiateIn(hder);
				Controls.Add(hder);
			}

			if (_itemTemplate != null)
			{
				// One item template is built per metadata entry; with no entries only the header
				// and footer appear.
				if(MetaData.Count!=0)
				{
					for(int i=0;i<MetaData.Count;i++)
					{
						Control it=new IVMetaDataTemplateContainer(MetaData[i]);

						_itemTemplate.InstantiateIn(it);
						Controls.Add(it);
					}
				}
			}

			if (_footerTemplate!=null)
			{
				Control ft=new IVMetaDataTemplateContainer(null);
				_footerTemplate.InstantiateIn(ft);
				Controls.Add(ft);
			}
		}


		public override void DataBind()
		{
			// ok, reload metadata
			_metaDataCollection=null;

			base.OnDataBinding (System.EventArgs.Empty);
			// Old children are dropped so that rebuilding does not add a second set of templates.
			Controls.Clear();
			ClearChildViewState();

			base.ChildControlsCreated = false;
			this.CreateChildControls();
			// Marked as created so that EnsureChildControls does not build the templates again.
			base.ChildControlsCreated = true;
			TrackViewState();

			for (int i = 0; i < base.Controls.Count; i++)
			{
				// Binding each container runs the data-binding expressions in its template.
				base.Controls[i].DataBind();
			}
		}


		/// <summary>
		/// Enumerates the same metadata the items are built from, loading it first if needed.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return MetaData.GetEnumerator();
		}

		private IFileSource LoadFileSource()
		{
			// step up and look for a IFilesource
			Control con=Parent;
			// Stops at the Page and returns null when no ancestor implements IFileSource.
			while (con!=Page && con!=null)
			{
				if (con is IFileSource)
				{
					return (IFileSource)con;
				}
				else con=con.Parent;
			}
			return null;
		}

	}
}
