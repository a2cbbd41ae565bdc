/*
 * Web control that renders one copy of ItemTemplate for each conversion format, each copy inside
 * an IVConversionFormatTemplateContainer. The formats are resolved lazily in Formats and taken
 * from the first source that applies. The order is: the file named by FileId, then the items of
 * DataSource, then the current file of the nearest ancestor IFileSource. DataBind clears the
 * cached formats and rebuilds the children, so FileId or DataSource should be set before it is
 * called. GetEnumerator returns the same formats.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
	[ ToolboxData( "<{0}:IVConversionFormatList runat=server></{0}:IVConversionFormatList>" )]
	[ ParseChildren ( ChildrenAsProperties = true ) ]
	public class IVConversionFormatList : Control , INamingContainer , IEnumerable
	{
		#region Fields

		/// <summary>
		/// ViewState key under which FileId is kept across postbacks.
		/// </summary>
		private const string FILE_ID = "_ivfileid";
		private ITemplate _itemTemplate;

		private IVConversionFormatCollection _conversionFormatCollection;

		private object _dataSource;

		#endregion

		#region Properties

		[ Bindable(true) ]
		public int FileId
		{
			// The constructor stores -1 here first, so the unboxing cast has a value to read; -1
			// means no file is chosen.
			get { return (int) ViewState[ FILE_ID ]; }
			set { ViewState[ FILE_ID ] = value; }
		}

		public object DataSource
		{
			get { return _dataSource; }
			set { _dataSource = value; }
		}

		/// <summary>
		/// Built on first read and cached in _conversionFormatCollection until DataBind resets the
		/// cache.
		/// </summary>
		private IVConversionFormatCollection Formats
		{
			get
			{
				if( _conversionFormatCollection == null )
				{
					_conversionFormatCollection = new IVConversionFormatCollection();

					if( FileId != -1 )
					{
						IVFileData fileData = new IVFileData( FileId );
						_conversionFormatCollection = fileData.ConversionFormats;
					}
					else if( _dataSource != null )
					{
						// DataSource must be IEnumerable and every item must be an
						// IVConversionFormat, or the cast throws.
						IEnumerator enumerator = ((IEnumerable)_dataSource).GetEnumerator();
						enumerator.Reset();
						
						while( enumerator.MoveNext() )
						{
							_conversionFormatCollection.Add( (IVConversionFormat)enumerator.Current );
						}

						enumerator.Reset();
					}
					else
					{
						// Falls back to the file of the closest enclosing IFileSource.
						IFileSource fileSource = LoadFileSource();
						_conversionFormatCollection = fileSource.CurrentFile.ConversionFormats;
					}
				}

				return _conversionFormatCollection;
			}
		}

		[ PersistenceMode( PersistenceMode.InnerProperty ) ]
		[ TemplateContainer( typeof(IVConversionFormatTemplateContainer) ) ]
		public ITemplate ItemTemplate
		{
			get { return _itemTemplate; }
			set { _itemTemplate = value; }
		}

		#endregion

		#region Constructor

		public IVConversionFormatList()
		{
			this.FileId = -1;
		}

		#endregion

		#region Methods

		protected IVConversionFormatCollection GetFormats()
		{
			return this.Formats;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			this.RenderChildren(writer);
		}

		/// <summary>
		/// Builds nothing when there is no template or no format; otherwise it builds one container
		/// per format, in collection order.
		/// </summary>
		protected override void CreateChildControls()
		{
			if( _itemTemplate != null )
			{
				IVConversionFormatCollection conversionFormats = GetFormats();

				if( conversionFormats.Count != 0 )
				{
					for( int i = 0; i < conversionFormats.Count; i++ )
					{
						Control container = new IVConversionFormatTemplateContainer( conversionFormats[i] );
						_itemTemplate.InstantiateIn( container );
						this.Controls.Add( container );
					}
				}
			}
		}

		/// <summary>
		/// The cache is cleared before OnDataBinding, so DataBinding handlers can still change
		/// FileId or DataSource before the formats are resolved again. Setting ChildControlsCreated
		/// to true after the rebuild stops ASP.NET from calling CreateChildControls a second time.
		/// Each container is then bound, so template expressions can read its format.
		/// </summary>
		public override void DataBind()
		{
			_conversionFormatCollection = null;
			OnDataBinding( EventArgs.Empty );
			Controls.Clear();
			ClearChildViewState();
			ChildControlsCreated = false;
			CreateChildControls();
			ChildControlsCreated = true;
			TrackViewState();
			for( int i = 0; i < Controls.Count; i++ )
			{
				Controls[ i ].DataBind();
			}
		}

		public IEnumerator GetEnumerator()
		{
			return Formats.GetEnumerator();
		}

		/// <summary>
		/// Walks up through Parent and stops at the Page; returns null when no ancestor implements
		/// IFileSource.
		/// </summary>
		private IFileSource LoadFileSource()
		{
			Control c = Parent;
			while( c != this.Page && c != null )
			{
				if( c is IFileSource)
				{
					return (IFileSource)c;
				}
				c = c.Parent;
			}
			return null;
		}

		#endregion
	}
}
