/*
 * Renders a paged listing of image and file objects as server-built HTML, in thumbnail, detail or
 * description layout, with a header for paging and page size and several client scripts. Assigning
 * Images forces a rebuild through CreateChildControls, which renders the header, picks a layout
 * from ViewMode and then emits scripts for preselected ids, album rights and conversion formats.
 * Paging state is read lazily from the request or cookies and cached in fields for the life of the
 * instance: HitsPerPage, Step, PageCount and the ImageListSection slice of Images. Order matters
 * in the detail layout: it sorts Images before the slice is first read. Rows fill AlbumRightsHash
 * through GetAlbumRights, so the rights script must be written after the rows.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes;
using ImageStoreNET.Edit;
using ViewModes = ImageStoreNET.Classes.Data.ViewModes;
using Se.AlteTec;

namespace ImageStoreNET.Controls
{
	/// <summary>
	/// Abstract base for listing controls; derived markup is expected to supply the two
	/// placeholders that the client scripts are written into.
	/// </summary>
	public abstract class ShowImagesControl : ImageStoreNET.Controls.BaseControl
	{
		/// <summary>
		/// Receives the album-rights script; made visible and filled only when the list has at
		/// least one object.
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder plhAlbumRights;
        /// <summary>
        /// Receives the conversion-format script for the current page; filled only when the list
        /// has at least one object.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder plhConversionFormats;

		/// <summary>
		/// Holds the count, page-size and paging header; it is added to Controls ahead of the
		/// listing so it renders above it.
		/// </summary>
		private Panel topPanel = new Panel();
		
		public ApplicationModes ApplicationMode;
		public string QueryString;
        public int CategoryId = 0; 
		public GroupByTypes GroupBy = GroupByTypes.None;
		public string NoImagesMessage;

		private DataObjectList _images;
		public DataObjectList Images
		{
			get
			{
				return _images;
			}
			set
			{
				// Clearing the flag and calling EnsureChildControls rebuilds the control tree at
				// once from the new list, because CreateChildControls checks ChildControlsCreated
				// before doing any work.
				_images = value;
				this.ChildControlsCreated = false;
				this.EnsureChildControls();
			}
		}

		DataObjectList _imageListSection;
		DataObjectList ImageListSection
		{
			get
			{
				// The slice is built once and then cached, so sorting Images after the first read
				// does not change it. Example: HitsPerPage 20 and Step 2 give positions 40 to 59;
				// with 45 objects only 40 to 44 are copied.
				if( _imageListSection == null )
				{
					_imageListSection = new DataObjectList();

					int hpp = this.HitsPerPage;
					int startPos = this.Step * hpp;
					int endPos = startPos + hpp;

					// The Count bound keeps the last page short instead of failing. An empty list
					// gives an empty slice.
					for( int i = startPos ; i < Images.Count && i < endPos ; i++ )
					{
						_imageListSection.Add( Images[ i ] );
					}	
				}
				return _imageListSection;
			}
		}

		int[] _preSelectedImages;
		protected int[] PreSelectedImages
		{
			get
			{
				// The Request indexer checks every request collection, but the values are then
				// taken from Form on postback and from QueryString otherwise, so repeated imageId
				// values are all kept.
				if( _preSelectedImages == null && Request[ "imageId" ] != null )
				{
					string[] strArr = null;
					if( IsPostBack )
					{
						strArr = Request.Form.GetValues( "imageId" );
					}
					else
					{
						strArr = Request.QueryString.GetValues( "imageId" );
					}

					if( strArr != null )
					{
						_preSelectedImages = new int[ strArr.Length ];
						for( int i = 0 ; i < strArr.Length ; i++ )
						{
							// An entry that does not parse becomes 0 rather than throwing.
							_preSelectedImages[ i ] = StringUtil.ToInt( strArr[ i ], 0 );
						}
					}
				}
				if( _preSelectedImages == null )
				{
					// When there is no selection the result is an empty array, not null, so
					// callers can test Length directly.
					_preSelectedImages = new int[ 0 ];
				}
				return _preSelectedImages;
			}
		}


		private string _titleColumnName;
		private string TitleColumnName
		{
			get
			{
				// The column title is the translated name of the first metadata field marked
				// DefaultShow. It is cached after the first lookup.
				if( _titleColumnName == null )
				{
					MetaDataList metaDataList = DataFactory.Instance.MetaData;
					for( int i = 0 ; i < metaDataList.Count ; i++ )
					{
						if( metaDataList[ i ].DefaultShow )
						{
							_titleColumnName = metaDataList[ i ].TranslatedName;
							break;
						}
					}
					if( _titleColumnName == null )
					{
						// Falls back to a translated label, with "Name" as the default text, when
						// no metadata field is marked DefaultShow.
						_titleColumnName = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ShowImage/TitleColumnFilename", "Name" );
					}
				}
				return _titleColumnName;
			}

		}

        private MenuModeTypes _mode = MenuModeTypes.Invalid; 
        public MenuModeTypes Mode
        {
            get
            {
                // Invalid marks a value that has not been read yet. If the request maps to
                // Invalid, the lookup is repeated on every access.
                if( this._mode == MenuModeTypes.Invalid )
                {
				    this._mode = ConstantStore.GetMenuModeType( Request[ "mode" ] );
                }
                return _mode;
            }
        }


		private ViewModes _viewMode;
		public ViewModes ViewMode
		{
			get
			{
				// The value is not cached. Every read rechecks the request, and an explicit
				// viewmode in the request wins over the cookie and over anything assigned through
				// the setter.
				if( Request[ "viewmode" ] != null )
				{
					// A missing or unparseable value becomes 0, which is then cast to ViewModes.
					_viewMode = ( ViewModes )StringUtil.ToInt32( Request[ "viewmode" ], 0 );
				
					// Keeps the chosen layout for one year so later requests without the parameter
					// reuse it. The cookie is added again on each read while the parameter is
					// present.
					HttpCookie c = new HttpCookie( "ViewMode", (int)_viewMode + "" );
					c.Expires = DateTime.Now.AddYears( 1 );
					this.Response.Cookies.Add( c );
				}
				else if( this.Request.Cookies[ "ViewMode" ] != null )
				{
					HttpCookie c = this.Request.Cookies[ "ViewMode" ];
					_viewMode = ( ViewModes )StringUtil.ToInt32( c.Value, 0 ) ;
				}
				else if( _viewMode == ViewModes.Invalid )
				{
					// The default applies only when neither the request nor the cookie gives a
					// value and the field still holds ViewModes.Invalid.
					this._viewMode = ViewModes.Thumbnails;
				}
				return _viewMode;
			}
			set
			{
				this._viewMode = value;
			}
		}

		private bool _isSearching;
		private bool isSearchingChecked = false;
		private bool IsSearching
		{
			get
			{
				if( !this.isSearchingChecked )
				{
					// Either a text search or a category search counts as searching. Presence
					// alone decides, so even an empty value sets it. The result is computed once
					// per instance.
					this._isSearching = ( Request[ "SearchString" ] != null || Request[ "CategorySearchCondition" ] != null );
					this.isSearchingChecked = true;
				}
				return _isSearching;
			}
		}

		private bool _isUploadAlbum;
		private bool isUploadAlbumChecked = false;
		private bool IsUploadAlbum
		{
			get
			{
				if( !this.isUploadAlbumChecked )
				{
                    // Album id -1 marks the upload album. This switches on the extra user column
                    // in the detail layout.
                    this._isUploadAlbum = (Request["albumId"] != null && StringUtil.ToInt32(Request["albumId"], 0) == -1);
					this.isUploadAlbumChecked = true;
				}
				return _isUploadAlbum;
			}
		}

        private Hashtable _albumRightsHash;
        /// <summary>
        /// Maps album id to the rights value computed by GetAlbumRights. It is filled while rows
        /// render and then written to the client by RenderAlbumRightsForClient.
        /// </summary>
        protected Hashtable AlbumRightsHash
        {
            get
            {
                if (_albumRightsHash == null)
                {
                    _albumRightsHash = new Hashtable();
                }
                return _albumRightsHash;
            }

        }

		public EditBaseForm EditBaseForm
		{
			get
			{
				// A direct cast, so it throws InvalidCastException when the hosting page is not an
				// EditBaseForm.
				return( EditBaseForm ) this.Page;
			}
		}

		private string SortBy
		{
			get
			{
				if( Request[ "sortBy" ] != null )
				{
					// Lowercased so the sort switch in PrintDetails can match header links in any
					// case. An empty string falls through to the title sort.
					return Request[ "sortBy" ].ToLower();
				}
				return "";
			}
		}

		private bool RevertSortOrder
		{
			get
			{
				if( Request[ "reverse" ] == null )
				{
					return false;
				}
				// Only the exact, case-sensitive string "true" reverses the order.
				return Request[ "reverse" ].Equals( "true" );
			}
		}

		private int _hitsPerPage = -1;
		protected int HitsPerPage
		{
			get
			{
				// The first entry of PageListStepOptions is the fallback for missing, unparseable
				// or non-positive values.
				int defaultHitsPerPage = ConstantStore.PageListStepOptions[ 0 ];
				if( _hitsPerPage < 1 )
				{
					string hitsPerPageValue = Request[ "HitsPerPage" ];
					if( hitsPerPageValue == null )
					{
						// With no request value, the size saved earlier in the cookie is used.
						hitsPerPageValue = GetCookieValue( "IVHitsPerPage" );
					}
					else
					{
						// An explicit request value is saved to the cookie so the page size
						// carries over to later requests.
						SetCookieValue( "IVHitsPerPage", hitsPerPageValue, true );
					}
					_hitsPerPage = StringUtil.ToInt( hitsPerPageValue, defaultHitsPerPage );
				}
				// Catches values that parsed but are below 1. Example: HitsPerPage=0 parses to 0
				// and is replaced by the default.
				if( _hitsPerPage < 1 )
				{
					_hitsPerPage = defaultHitsPerPage;
				}
				return _hitsPerPage;
			}
		}

		private int _step = -1;
		protected int Step
		{
			get
			{
				// The step is zero-based and read once. Example with 3 pages: step=5 is first cut
				// to 2 and kept. step=3 fails the first test but not the second, so it also
				// becomes 2.
				if( _step < 0 )
				{
					// Reading Step also reads PageCount, so Images must already be set.
					_step = ( Request[ "step" ] == null ) ? 0 : StringUtil.ToInt32( Request[ "step" ], 0 );
					if( _step > PageCount )
					{
						_step = PageCount - 1;
					}
					if( _step + 1 > PageCount )
					{
						_step--;
					}
				}
				return _step;
			}
		}

		private int _pageCount = -1;
		protected int PageCount
		{
			get
			{
				if( _pageCount < 0 )
				{
					// Ceiling division: 45 objects at 20 per page give 2 full pages plus a
					// remainder of 5, so 3 pages.
					_pageCount = Images.Count / HitsPerPage;
					if( Images.Count % HitsPerPage > 0 )
					{
						_pageCount++;
					}
				}
				return _pageCount;
			}
		}

		private string _hitsPerPageURL;
		protected string HitsPerPageURL
		{
			get
			{
				// Rebuilds the current URL without any HitsPerPage key, matched without regard to
				// case, and ends it with "HitsPerPage=" so the caller appends the number. Other
				// keys, step among them, are kept, and the Step clamp then fits the page index to
				// the new size.
				if( _hitsPerPageURL == null )
				{
					_hitsPerPageURL = Request.Path + "?";
					string[] keys = Request.QueryString.AllKeys;
					for( int i = 0 ; i < keys.Length ; i++ )
					{
						// Null keys, which come from query values without a name, are skipped.
						// Repeated keys are kept once per value.
						if( keys[ i ] != null && ! keys[ i ].ToLower().Equals( "hitsperpage" ) )
						{
							string[] values = Request.QueryString.GetValues( keys[ i ] );
							foreach( string value in values )
							{
								_hitsPerPageURL += Server.UrlEncode( keys[ i ] ) + "=" + Server.UrlEncode( value ) + "&";
							}
						}
					}
					// With no other parameters the URL is "path?", which becomes
					// "path?&HitsPerPage=" after this step.
					if( ! _hitsPerPageURL.EndsWith( "&" ) )
					{
						_hitsPerPageURL += "&";
					}
					_hitsPerPageURL += "HitsPerPage=";
				}
				return _hitsPerPageURL;
			}
		}

		private string _stepUrl;
		protected string StepUrl
		{
			get
			{
				// Built in the same way as HitsPerPageURL but drops the step key, so callers
				// append a zero-based page index.
				if( _stepUrl == null )
				{
					_stepUrl = Request.Path + "?";
					string[] keys = Request.QueryString.AllKeys;
					for( int i = 0 ; i < keys.Length ; i++ )
					{
						if( keys[ i ] != null && ! keys[ i ].ToLower().Equals( "step" ) )
						{
							string[] values = Request.QueryString.GetValues( keys[ i ] );
							foreach( string value in values )
							{
								_stepUrl += Server.UrlEncode( keys[ i ] ) + "=" + Server.UrlEncode( value ) + "&";
							}
						}
					}
					if( ! _stepUrl.EndsWith( "&" ) )
					{
						_stepUrl += "&";
					}
					_stepUrl += "step=";
				}
				return _stepUrl;
			}
		}

		private Album _currentAlbum;
		protected Album CurrentAlbum
		{
			get
			{
				// The album is looked up on every access until a non-null result is cached. An
				// unparseable albumId is looked up as 0.
				if( _currentAlbum == null && Request[ "albumId" ] != null )
				{
					int albumId = StringUtil.ToInt32( Request[ "albumId" ], 0 );
					_currentAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum( albumId );
				}
				return _currentAlbum;
			}
		}

		public static string ClientTimeStamp
		{
			get
			{
				// Current ticks are appended to thumbnail URLs so each render asks for a distinct
				// URL, which avoids a stale cached image in the browser.
				return DateTime.Now.Ticks + "";
			}
		}

		private ConversionFormatList _conversionFormats;
		protected ConversionFormatList ConversionFormats
		{
			get
			{
				// Uses the current album's formats when there is an album, otherwise an empty
				// list. The result is never null.
				if( _conversionFormats == null && CurrentAlbum != null )
				{
					_conversionFormats = CurrentAlbum.ConversionFormats;
				}
				if( _conversionFormats == null )
				{
					_conversionFormats = new ConversionFormatList();
				}
				return _conversionFormats;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
           
		}

		protected override void CreateChildControls()
		{
			// The guard stops a second build within the same request. The Images setter clears it
			// to force a rebuild.
			if( !ChildControlsCreated )
			{
                if (Images != null && Images.Count > 0)
				{
					// The header comes first so it renders above the rows.
					this.RenderTopPanel();

					// Description and Details share one renderer, and the flag adds the per-object
					// detail row. Any other value, Thumbnails included, gives the thumbnail grid.
					switch( this.ViewMode )
					{
						case ViewModes.Description:
							this.PrintDetails( true );
							break;
						case ViewModes.Details:
							this.PrintDetails( false );
							break;
						default:
							this.PrintThumbnails();
							break;
					}

					if( this.PreSelectedImages.Length > 0 )
					{
						this.CreatePreselectScript();
					}

                    // Must follow the row rendering, because GetAlbumRights fills AlbumRightsHash
                    // while the rows are built.
                    this.RenderAlbumRightsForClient();
                    this.RenderConversionFormatsForClient();

                }
                else
                {
                    Label l = new Label();
                    l.Attributes.Add("class", "EP-systemMessage");

                    // The message tells a search with no hits apart from an empty album.
                    if (this.IsSearching)
                    {
                       
                        l.Text = Server.HtmlDecode(EPiTranslate("/ImageStoreEPi/EditImageStore/ShowImage/NoSearchHits"));
                    }
                    else
                    {
                        l.Text = Server.HtmlDecode(EPiTranslate("/ImageStoreEPi/EditImageStore/ShowImage/NoImagesFound"));
                    }

                    this.Controls.Add(l);
                }
        		
				this.ChildControlsCreated = true;
			}
		}

		private void CreatePreselectScript()
		{
			// Writes the preselected ids into a client array. The values are ints, so they need no
			// escaping.
			string script = @"<script language=JavaScript>
var preSelectedImages = new Array();
";
			for( int i = 0 ; i < this.PreSelectedImages.Length ; i++ )
			{
				script += "preSelectedImages[ preSelectedImages.length ] = " + this.PreSelectedImages[ i ] + @";
";
			}
			script += @"
</script>";
			this.Controls.Add( new LiteralControl( script ) );
		}

		/// <summary>
		/// Builds two header rows. The first shows the total count and one link for each page-size
		/// option, with the current size in brackets. The second shows previous and next links,
		/// "page X of Y" and, when there is more than one page, a go-to-page box with its script.
		/// </summary>
		private void RenderTopPanel()
		{
			this.Controls.Add( this.topPanel );

			HtmlTable tbl = new HtmlTable();
			tbl.Attributes.Add( "unselectable", "on" );
			this.topPanel.Controls.Add( tbl );
			tbl.Width = "100%";

			HtmlTableRow tr;
			HtmlTableCell td;

			tr = new HtmlTableRow();
			tr.Attributes.Add( "unselectable", "on" );
			td = new HtmlTableCell();
			td.Attributes.Add( "unselectable", "on" );
			
			
			tr.Cells.Add( td );
			tbl.Rows.Add( tr );
			td.Style.Add( "border-top", "solid gray 1px" );
			td.Style.Add( "border-bottom", "solid gray 1px" );

			HtmlTable numberHitsTable = new HtmlTable();
			numberHitsTable.Attributes.Add( "unselectable", "on" );
			HtmlTableRow r = new HtmlTableRow();
			r.Attributes.Add( "unselectable", "on" );
			numberHitsTable.Rows.Add( r );
			r.Attributes.Add( "class", "IV-ImageListPageInfoRow" );

			HtmlTableCell c;
			c = new HtmlTableCell();
			c.Attributes.Add( "unselectable", "on" );
			
			r.Cells.Add( c );
			c.InnerHtml = TranslateClass.Translate( "/ImageStoreEPi/Application/ShowImage/TotalNumberOfObjects" ) + ": " + this.Images.Count;
			r.Cells.Add( c );
			c = new HtmlTableCell();
			c.Attributes.Add( "unselectable", "on" );
			
			r.Cells.Add( c );
			c.Attributes.Add( "class", "IV-ImageListPageInfoRowSeparatorCell" );
			c.InnerHtml = "|&nbsp;";
			c = new HtmlTableCell();
			c.Attributes.Add( "unselectable", "on" );
			c.InnerHtml = TranslateClass.Translate( "/ImageStoreEPi/Application/ShowImage/NumberOfObjectsPerPage" );
			r.Cells.Add( c );
			c = new HtmlTableCell();
			c.Attributes.Add( "unselectable", "on" );
			
			r.Cells.Add( c );
			c.Attributes.Add( "class", "IV-ImageListPageInfoRowStepOptionsCell" );
			c.InnerHtml = "";
			int hitsPerPage = this.HitsPerPage;
			int option;
			bool current;
			// Each link is HitsPerPageURL plus the option value. The option equal to the active
			// HitsPerPage is shown as "[n]".
			for( int i = 0 ; i < ConstantStore.PageListStepOptions.Length ; i++ )
			{
				option = ConstantStore.PageListStepOptions[ i ];
				current = option == hitsPerPage;
				c.InnerHtml += "&nbsp;<a href=\"" + this.HitsPerPageURL + option + "\" unselectable=\"on\">" + ( current ? "[" : "" ) + option + ( current ? "]" : "" )  + "</a>&nbsp;";
			}
			td.Controls.Add( numberHitsTable );

			tr = new HtmlTableRow();
			tr.Attributes.Add( "unselectable", "on" );
			td = new HtmlTableCell();
			td.Attributes.Add( "unselectable", "on" );
			tr.Cells.Add( td );
			tbl.Rows.Add( tr );

			HtmlTable tbl2 = new HtmlTable();
			tbl2.Attributes.Add( "unselectable", "on" );
			td.Controls.Add( tbl2 );

			HtmlTableRow r2 = new HtmlTableRow();
			r2.Attributes.Add( "unselectable", "on" );
			tbl2.Rows.Add( r2 );
			r2.Attributes.Add( "class", "IV-ImageListPageInfoRow" );

			HtmlTableCell c2;
			c2 = new HtmlTableCell();
			c2.Attributes.Add( "unselectable", "on" );
			// The first page, step 0, gets a blank cell instead of a previous link.
			if( Step == 0 )
			{
				c2.InnerHtml = "&nbsp;";
			}
			else
			{
				c2.InnerHtml = "<a href=\"" + this.StepUrl + ( Step - 1 ) + "\" unselectable=\"on\">&laquo;&nbsp;" + TranslateClass.Translate( "/ImageStoreEPi/Application/ShowImage/GoToPreviousPage" ) + "</a>";
			}
			r2.Cells.Add( c2 );
			c2 = new HtmlTableCell();
			c2.Attributes.Add( "unselectable", "on" );
			r2.Cells.Add( c2 );
			c2.Attributes.Add( "class", "IV-ImageListPageInfoRowSeparatorCell" );
			c2.InnerHtml = "|&nbsp;";
			c2 = new HtmlTableCell();
			c2.Attributes.Add( "unselectable", "on" );
			r2.Cells.Add( c2 );
			string pageXOfY = TranslateClass.Translate( "/ImageStoreEPi/Application/ShowImage/PageXOfY" );
			// Step is zero-based, so 1 is added for display. Example: step 0 of 3 pages fills the
			// placeholders with 1 and 3.
			pageXOfY = pageXOfY.Replace( "$CURRENTPAGE$", ( Step + 1 ) + "" ).Replace( "$TOTALNUMBEROFPAGES$", PageCount + "" );
			c2.InnerHtml = pageXOfY;
			c2 = new HtmlTableCell();
			c2.Attributes.Add( "unselectable", "on" );
			r2.Cells.Add( c2 );
			c2.Attributes.Add( "class", "IV-ImageListPageInfoRowSeparatorCell" );
			c2.InnerHtml = "|&nbsp;";
			c2 = new HtmlTableCell();
			c2.Attributes.Add( "unselectable", "on" );
			r2.Cells.Add( c2 );
			// A next link appears only while a later page exists. On the last page, Step + 1
			// equals PageCount.
			if( Step + 1 < PageCount )
			{
				c2.InnerHtml = "<a href=\"" + this.StepUrl + ( Step + 1 ) + "\" unselectable=\"on\">" + TranslateClass.Translate( "/ImageStoreEPi/Application/ShowImage/GoToNextPage" ) + "&nbsp;&raquo;</a>";
			}
			else
			{
				c2.InnerHtml = "&nbsp;";
			}
			// The go-to-page box is rendered only when there is more than one page.
			if( PageCount > 1 )
			{
				c2 = new HtmlTableCell();
				c2.Attributes.Add( "unselectable", "on" );
				r2.Cells.Add( c2 );
				c2.NoWrap = true;
				c2.InnerHtml = @"<table unselectable=""on""><tr class=""IV-ImageListPageInfoRow"" unselectable=""on""><td unselectable=""on"">" + TranslateClass.Translate( "/ImageStoreEPi/Application/ShowImage/GoToPage" ) + @"</td><td unselectable=""on""><input id=""stepinput"" type=""text"" size=""4"" class=""IV-ImageListPageInfoRowStepInput""></td><td unselectable=""on""><input type=""button"" value=""" + TranslateClass.Translate( "/ImageStoreEPi/Application/ShowImage/GoToPageButton" ) + @""" class=""IV-ImageListPageInfoRowStepButton"" onclick=""goToPage()""></td></tr></table>";
			}
			// goToPage turns the one-based number typed by the user into a zero-based step and
			// bounds it between 0 and PageCount. Non-numeric input does nothing. Example with 3
			// pages: typing 2 goes to step 1, and typing 10 gives step 3, which the server-side
			// Step clamp turns into 2.
			string temp = @"<script language=""JavaScript"">";
			temp += @"function goToPage(){
	var inp = document.getElementById( ""stepinput"" )
	if( inp ){
		var step = 0;
		if( ! isNaN( parseInt( inp.value ) ) ){
			var step = (parseInt( inp.value ) - 1);
			if( step > " + this.PageCount + @" ){
				step = " + this.PageCount + @";
			}else if( step < 0 ){
				step = 0;
			}
			location = """ + this.StepUrl + @""" + step;
		}
	}
}
</script>";
			this.topPanel.Controls.Add( new LiteralControl( temp ) );
		}

		private void RenderAlbumRightsForClient()
		{
			this.plhAlbumRights.Visible = true;
			// Serializes the album id to rights map into a client array. getAlbumRights returns 0
			// for any album that did not appear on this page.
			string temp = @"
var albumRightsArray = new Array()
";

			IDictionaryEnumerator enumerator = this.AlbumRightsHash.GetEnumerator();
			while( enumerator.MoveNext() )
			{
			    temp += "albumRightsArray[" + ( int ) enumerator.Entry.Key + "] = " + ( int ) enumerator.Entry.Value + ";";
			}

			temp += @"
function getAlbumRights( albumID ){
	var r = albumRightsArray[ albumID ];
	if( isNaN( parseInt( r ) ) ){
		r = 0;
	}
	return r;
}
";
			this.plhAlbumRights.Controls.Add( new LiteralControl( temp ) );
		}
       
        private void RenderConversionFormatsForClient()
        {
            this.plhConversionFormats.Visible = true;
            // Only the files on the current page are passed, so the client format arrays cover
            // just their albums.
            plhConversionFormats.Controls.Add(new System.Web.UI.LiteralControl(GetConversionFormatSelectionScript(this.ImageListSection)));
        }

		protected string EPiTranslate( string key )
		{
			return TranslateClass.Translate( key );
		}

		/// <summary>
		/// Renders the detail table, with a second detail row per object when addDetails is true.
		/// The extra columns depend on searching, the upload album and personal mode.
		/// </summary>
		private void PrintDetails( bool addDetails )
		{
			string queryString = "";
			
			String[] keys = this.Request.QueryString.AllKeys;
			for( int i = 0 ; i < keys.Length ; i ++ )
			{
				// Drops sortBy and reverse so each header link can set its own sort column and a
				// flipped direction.
				if( keys[ i ] != null && ! keys[ i ].ToLower().Equals( "sortby" ) && ! keys[ i ].ToLower().Equals( "reverse" ) )
				{
					queryString += Server.UrlEncode( keys[ i ] ) + "=" + Server.UrlEncode( this.Request.QueryString[ keys[ i ] ] ) + "&";
				}
			}
			// Each header link carries the opposite of the current direction, so clicking a column
			// again reverses it. A request without reverse gets reverse=true links.
			queryString += "reverse=" + (( RevertSortOrder )?"false":"true" );

			StringBuilder sb = new StringBuilder();
			sb.Append( "<table unselectable=on border=0 width=\"100%\" cellpadding=3 cellspacing=0>\n" );
			sb.Append( "<tr unselectable=on class=\"IV-CollumnsHeading\">" );
			sb.Append( "<td unselectable=on>&nbsp;</td>" );
			sb.Append( @"<td unselectable=on nowrap style=""padding:5px""><b unselectable=""on""><a href=""?" + queryString + @"&sortBy=title"" unselectable=""on"">" + Server.HtmlEncode( TitleColumnName ) + "</a></b></td>" );
			if( this.IsSearching )
			{
				sb.Append( @"<td unselectable=on nowrap style=""padding:5px""><b unselectable=""on""><a href=""?" + queryString + @"&sortBy=album"" unselectable=""on"">" + Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageListHeadingAlbum" ) ) + "</a></b></td>" );
			}
			
			if( this.IsUploadAlbum )
			{
				sb.Append( @"<td unselectable=on nowrap style=""padding:5px""><b unselectable=""on""><a href=""?" + queryString + @"&sortBy=username"" unselectable=""on"">" + Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageListHeadingUser" ) ) + "</a></b></td>" );
			}
			sb.Append( @"<td unselectable=on nowrap style=""padding:5px""><b unselectable=""on""><a href=""?" + queryString + @"&sortBy=width"" unselectable=""on"">" + Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageListHeadingWidth" ) ) + "</a></b></td>" );
			sb.Append( @"<td unselectable=on nowrap style=""padding:5px""><b unselectable=""on""><a href=""?" + queryString + @"&sortBy=height"" unselectable=""on"">" +  Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageListHeadingHeight" ) ) + "</a></b></td>" );
			sb.Append( @"<td unselectable=on nowrap style=""padding:5px""><b unselectable=""on""><a href=""?" + queryString + @"&sortBy=format"" unselectable=""on"">" +  Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageListHeadingFormat" ) ) + "</a></b></td>" );
			sb.Append( @"<td unselectable=on nowrap style=""padding:5px""><b unselectable=""on""><a href=""?" + queryString + @"&sortBy=date"" unselectable=""on"">" +  Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageListHeadingDateAdded" ) ) + "</a></b></td>" );
			if( this.Mode == MenuModeTypes.Personal )
			{
				sb.Append( @"<td unselectable=on nowrap style=""padding:5px""><b unselectable=""on""><a href=""?" + queryString + @"&sortBy=album"" unselectable=""on"">" +  Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageListHeadingPath" ) ) + "</a></b></td>" );
			}
			sb.Append( "</tr>\n" );

			//Select sort column
			switch( this.SortBy )
			{
				case ( "title" ):
					this.Images.SortByTitle();
					break;
				case ( "width" ):
					this.Images.SortByWidth();
					break;
				case ( "height" ):
					this.Images.SortByHeight();
					break;
				case ( "format" ):
					this.Images.SortByFormat();
					break;
				case ( "date" ):
					this.Images.SortByDateAdded();
					break;
				case ( "album" ):
					this.Images.SortByTranslatedAlbumName();
					break;
				case( "username" ):
					this.Images.SortByUsername();
					break;
				default:
					this.Images.SortByTitle();
					break;
			}
			// Reverse is applied after the chosen sort, so reverse=true turns that order around.
			if( this.RevertSortOrder ) this.Images.Reverse();

			bool evenRow = true;
			
			// Column span for the spacer and detail rows. With no search, no upload album and no
			// personal mode, the header has 6 cells, which matches 6.
			int columnCount = 6 + ( ( this.IsSearching || this.IsUploadAlbum ) ? 1 : 0 );

			for( int i = 0 ; i < this.ImageListSection.Count ; i++ )
			{
				DataObject image = this.ImageListSection[ i ];
				
				sb.Append( "<tr unselectable=on class=\"IV-ListingSpaceRow\"><td unselectable=on colspan=" + columnCount + " class=\"IV-ListingSpaceRow\"><img src=\"../Images/mty.gif\" height=\"1\"></td></tr>" );
				
				// In description mode, SelectNextRow marks the first row so client script can
				// treat its detail row with it. GetControlAttributes supplies the click handlers
				// and data attributes.
				sb.Append( "<tr " + ( ( addDetails )?"SelectNextRow=\"true\" ":"" ) + "unselectable=on style=\"cursor:hand;\" " + GetControlAttributes( image, true ) );
				sb.Append( "class=\"IV-ListingRow\" " );
			    // The rights value also lands in AlbumRightsHash, and that map is serialized after
			    // all rows are built.
			    sb.Append( " AlbumRights=\"" + GetAlbumRights( this.CurrentUser, image ) + "\"" );
				sb.Append(">" );
				evenRow = !evenRow;
				// In description mode the image cell spans the main row and the detail row and
				// uses the small thumbnail. Details mode uses the icon thumbnail, centred
				// vertically.
				sb.Append( "<td unselectable=on align=center valign=" + ( ( addDetails )?"top rowspan=\"2\"":"middle" ) + ">" );
				sb.Append( "<img src=\"" + ( ( addDetails )?UrlFactory.GetSmallThumbnailUrl( image.Id ):UrlFactory.GetIconThumbnailUrl( image.Id ) )  + "?timestamp=" + ClientTimeStamp + "\" border=\"0\" unselectable=\"on\" alt=\"" + GetFileToolTip( image ) + "\">" );
				sb.Append( "</td><td unselectable=on nowrap>" + Server.HtmlEncode( image.MetaDataDefaultValue ) + "</td>" );

				if( this.IsSearching )
				{
					sb.Append( "<td unselectable=on nowrap>" + Server.HtmlEncode( image.TranslatedAlbumName ) + "</td>" );
				}
				
				if( this.IsUploadAlbum )
				{
					sb.Append( "<td unselectable=on nowrap>" + Server.HtmlEncode( image.UserName ) + "</td>" );
				}

				sb.Append( "<td unselectable=on>" + ( ( image.IsImage )?image.Width + "":"&nbsp;" ) + "</td>" );
				sb.Append( "<td unselectable=on>" + ( ( image.IsImage )?image.Height + "":"&nbsp;" ) + "</td>" );
				// Images show their Format, or blank when it is null. Other files show the
				// uppercased original extension unless it is "unknown".
				sb.Append( "<td unselectable=on>" + ( ( image.IsImage )?( ( image.Format == null )?"":image.Format ):( ( image.OriginalFileExtension != "unknown" )?image.OriginalFileExtension.ToUpper():"" ) ) + "</td>" );
				sb.Append( "<td unselectable=on>" + image.DateAdded.ToLocalTime().ToString( "yyyy-MM-dd" ) + "</td>" );
				
				if( this.Mode == MenuModeTypes.Personal )
				{
					sb.Append( "<td unselectable=on><nobr unselectable=on>" + Server.HtmlEncode( image.Album.AlbumTranslatedPath ) + "</nobr></td>" );
				}

				sb.Append( "</tr>\n" );

				if( addDetails )
				{
					// The detail row takes the same attributes and handlers but no id, so the
					// element id stays with the main row, where client script looks objects up
					// with getElementById.
					sb.Append( "<tr unselectable=on style=\"cursor:hand;\" " + GetControlAttributes( image, true, false ) + " class=\"IV-ListingRow\"><td unselectable=on valign=top colspan=" + columnCount + ">" );

					sb.Append( "<table unselectable=on>" );
					sb.Append( "<tr unselectable=on><td unselectable=on><b unselectable=on>" + Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/CategoriesHeading" ) ) + ":</b></td><td unselectable=on>" + this.GetImageCategories( image ) + "</td></tr>" );
					// The detail row lists categories first, then every album metadata field with
					// its translated name.
					MetaDataList metaData = image.AlbumMetaData;
					foreach( MetaData metaDataItem in metaData )
					{
						sb.Append( "<tr unselectable=on><td unselectable=on><b unselectable=on>" + Server.HtmlEncode( metaDataItem.TranslatedName ) + ":</b></td><td>" + Server.HtmlEncode( metaDataItem.Value ) + "</td></tr>" );
					}
					sb.Append( "</table>" );
				
					sb.Append( "</td></tr>" );							
				}
			}
			sb.Append( "</table>\n" );
			this.Controls.Add( new LiteralControl( sb.ToString() ) );
		}

        private void PrintThumbnails()
        {
            // The thumbnail grid always sorts by title and ignores sortBy and reverse. This
            // happens before the slice is first read.
            this.Images.SortByTitle();
            for (int i = 0; i < this.ImageListSection.Count; i++)
            {
                DataObject image = this.ImageListSection[i];
                // Each object is a fixed-size box sized from the small thumbnail format, with the
                // image above and its clipped title below. The box carries the same attributes as
                // a detail row.
                string imageInfo = "<span style=\"height: " + ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.Height +
                    "px; width: " + ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.Width +
                    "px; text-align: center; cursor: hand; border: solid gray 1px; margin: 2px;\""
                    + GetControlAttributes(image, true) + " AlbumRights=\"" + GetAlbumRights(this.CurrentUser, image) + "\" unselectable=\"on\" class=\"IV-ListingRow\"><table width=\"100%\" height=\"100%\" unselectable=\"on\">" +
                    "<tr unselectable=\"on\" height=\"" + ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.Height +
                    "\"><td unselectable=\"on\" style=\"text-align:center;vertical-align:middle;\"><img src=\"" + UrlFactory.GetSmallThumbnailUrl(image.Id) +
                    "?timestamp=" + ClientTimeStamp + "\" border=\"0\" unselectable=\"on\" alt=\"" + GetFileToolTip(image) +
                    "\"></td></tr><tr unselectable=\"on\"><td style=\"width: " + ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.Width +
                    "px; OVERFLOW: hidden; white-space: nowrap;\" align=\"center\" valign=\"bottom\" height=\"100%\" unselectable=\"on\">" +
                    Server.HtmlEncode(image.MetaDataDefaultValue) + "</td></tr></table></span>\n";
                this.Controls.Add(new LiteralControl(imageInfo));
            }
        }

        /// <summary>
        /// Convenience overload that always includes the element id.
        /// </summary>
        public static string GetControlAttributes(DataObject image, bool addScriptFunctionCalls)
        {
            return (GetControlAttributes(image, addScriptFunctionCalls, true));
        }

        /// <summary>
        /// Builds the attribute string that client script reads from an object's element. Text
        /// values are HTML-encoded, and each attribute ends with a space so the caller can append
        /// more. Width and height are emitted only for images, and the id attribute only when addId
        /// is true.
        /// </summary>
        public static string GetControlAttributes(DataObject image, bool addScriptFunctionCalls, bool addId)
        {
            StringBuilder sb = new StringBuilder();

            if (addScriptFunctionCalls)
            {
                sb.Append("onclick=\"imageObjectClicked(this," + image.Id + ")\" ");
                sb.Append("ondblclick=\"viewImage()\" ");
                sb.Append("oncontextmenu=\"contextMenuOnObject(this," + image.Id + ")\" ");
                sb.Append("isfileobjectcontainer=\"true\" ");
            }
            sb.Append("imagetitle=\"" + HttpUtility.HtmlEncode(image.MetaDataDefaultValue) + "\" ");
            sb.Append("IsEditable=\"" + (image.IsEditable ? "true" : "false") + "\" ");
            sb.Append("IsImage=\"" + (image.IsImage ? "true" : "false") + "\" ");
            sb.Append("AltText=\"" + HttpUtility.HtmlEncode(image.AltText) + "\" ");
            if (addId)
            {
                sb.Append("id=\"" + image.Id + "\" ");
            }
            sb.Append("AlbumName=\"" + HttpUtility.HtmlEncode(image.TranslatedAlbumName) + "\" ");
            // GMCF in the conversion-format script reads FileAlbumID from the element found by id
            // to work out which albums the selection spans.
            sb.Append("FileAlbumID=\"" + image.AlbumId + "\" ");
            if (image.IsImage)
            {
                sb.Append("ImageWidth=\"" + (image.Width) + "\" ");
                sb.Append("ImageHeight=\"" + (image.Height) + "\" ");
            }

            sb.Append("IsNoneConvertable=\"" + (image.IsNoneConvertable ? "true" : "false") + "\" ");
            sb.Append("OriginalFileName=\"" + HttpUtility.HtmlEncode(image.OriginalFilename) + "\" ");
            sb.Append("OriginalFileExtension=\"" + image.OriginalFileExtension + "\" ");

            return sb.ToString();
        }

	
		/// <summary>
		/// Builds tab-aligned, newline-separated text for the thumbnail alt attribute. It returns
		/// an empty string for null input. Any exception ends the build, and the text gathered up
		/// to that point is returned trimmed.
		/// </summary>
		public static string GetFileToolTip(DataObjectBase file)
		{
			if(file == null )
			{
				return "";
			}

			string tooltip = "";
			try
			{
				// Title, album, user, metadata and categories are added only when the object is a
				// DataObject. Other DataObjectBase instances get only the id, format, size and
				// file lines.
				DataObject image = file as DataObject;

				if(image != null)
				{
					tooltip += TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageTitle") + ":\t\t" + System.Web.HttpUtility.HtmlEncode(image.MetaDataDefaultValue) + "\n";
				}
				tooltip += TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageID") + ":\t\t" + file.Id + "\n";
				if(image != null)
				{
					if(image.Album != null)
					{
						tooltip += TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbum") + "\t\t" + System.Web.HttpUtility.HtmlEncode(image.Album.TranslatedName) + "\n";
						tooltip += TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbumID") + ":\t" + image.AlbumId + "\n";
					}
					if(image.User != null && image.User.Name != null)
					{
						// Backslashes in the user name are doubled.
						tooltip += TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/AddedBy") + ":\t" + image.User.Name.Replace( @"\", @"\\" ) + "\n";
					}
				}
				tooltip += TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Format") + "\t\t" + (!file.IsImage ? (file.OriginalFileExtension.ToUpper()) : (file.Format == null ? "" : file.Format)) + "\n";
				if(file.IsImage)
				{
					tooltip += TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Width") + "\t\t" + file.Width + "px\n";
					tooltip += TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Height") + "\t\t" + file.Height + "px\n";
					tooltip += TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Resolution") + "\t" + file.FormatInfo.Resolution + "\n";
					tooltip += TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Depth") + "\t" + file.FormatInfo.Depth + "\n";
				}
				tooltip += TranslateClass.Translate("/ImageStoreEPi/ImageFormat/OriginalName") + "\t" + file.OriginalFilename + "\n";
				if(file.FormatInfo != null)
				{
					tooltip += TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Filesize") + "\t\t" + DataFactory.ConvertFileSize(file.FormatInfo.FileSize) + "\n";
				}

				if( image != null )
				{
					tooltip += "\n" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ShowImage/MetadataHeading" ) + "\n";
					// Objects in a real album, with a positive id, list that album's metadata.
					// Others list their own metadata. In both cases only fields with a non-empty
					// value are included.
					if( image.AlbumId > 0 )
					{
						MetaDataList albumMetadata = image.AlbumMetaData;
						foreach( MetaData data in albumMetadata )
						{
							if( data.Value != null && data.Value.Length > 0 )
							{
								tooltip += System.Web.HttpUtility.HtmlEncode( data.Name ) + ":\t\t" + System.Web.HttpUtility.HtmlEncode( data.Value ) + "\n";
							}
						}
					}
					else
					{
						MetaDataList metadata = image.MetaData;
			
						foreach ( MetaData data in metadata )
						{
							if( data.Value != null && data.Value.Length > 0 )
							{
								tooltip += System.Web.HttpUtility.HtmlEncode( data.Name ) + ":\t\t" + System.Web.HttpUtility.HtmlEncode( data.Value ) + "\n";
							}
						}
					}

					//Categories
					if( image.Categories != null && image.Categories.Count > 0 )
					{
						tooltip += "\n" + TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageCategories" ) + "\n";
						// Category names are joined with ", " and no trailing separator.
						for( int i = 0 ; i < image.Categories.Count ; i++ )
						{
							if( i > 0 )
							{
								tooltip += ", ";
							}
							tooltip += System.Web.HttpUtility.HtmlEncode( image.Categories[ i ].TranslatedName );
						}
					}
				}
			}
			catch{}
			return tooltip.Trim();
		}
	
        /// <summary>
        /// Emits a script with two arrays keyed by album id, holding all conversion formats and the
        /// web-safe ones, plus GMCF. GMCF takes selected element ids and returns the formats that
        /// every album involved shares.
        /// </summary>
        internal static string GetConversionFormatSelectionScript(DataObjectList files)
        {
            AlbumList albums = new AlbumList();

            // Only positive album ids are collected, each album once, with Contains checked before
            // adding.
            for (int i = 0; i < files.Count; i++)
            {
                if (files[i].AlbumId > 0 && !albums.Contains(files[i].AlbumId, false))
                {
                    albums.Add(files[i].Album);
                }
            }

            StringBuilder sb = new StringBuilder(@"<script language=JavaScript>
function ConversionFormat( name, id, width, height, keepRatio ){
	this.name = name;
	this.id = id;
	this.width = width;
	this.height = height;
	this.keepRatio = keepRatio;
}
var conversionFormatsArray = new Array();
var webSafeConversionFormatsArray = new Array();
");
            for (int i = 0; i < albums.Count; i++)
            {
                ConversionFormatList cfList = albums[i].ConversionFormats;
                sb.Append("conversionFormatsArray[ " + albums[i].Id + " ] = new Array();" + System.Environment.NewLine);

                // count numbers the client array entries so an Original entry added after the
                // album's own formats takes the next index.
                int count = 0;
                for (int x = 0; x < cfList.Count; x++)
                {
                    sb.Append("conversionFormatsArray[ " + albums[i].Id + " ][ " + (count++) + " ] = new ConversionFormat( '" + cfList[x].TranslatedName + "', " + cfList[x].ConversionFormatId + ", " + cfList[x].Width + ", " + cfList[x].Height + ", " + (cfList[x].KeepAspectRatio ? "true" : "false") + " );" + System.Environment.NewLine);
                }

                // With global original download enabled, Original is appended to each album unless
                // its list already holds it. Otherwise it is appended only when per-album
                // originals are enabled and that album has one.
                if (ImageStoreNET.Classes.Data.DataFactory.Instance.EnableGlobalOriginalFormatDownload)
                {
                    if (!cfList.Contains(ImageStoreNET.Classes.Data.ConversionFormat.Original))
                    {
                        sb.Append("conversionFormatsArray[ " + albums[i].Id + " ][ " + (count++) + " ] = new ConversionFormat( '" + ImageStoreNET.Classes.Data.ConversionFormat.Original.TranslatedName + "', " + ImageStoreNET.Classes.Data.ConversionFormat.Original.ConversionFormatId + ", " + ImageStoreNET.Classes.Data.ConversionFormat.Original.Width + ", " + ImageStoreNET.Classes.Data.ConversionFormat.Original.Height + ", true );" + System.Environment.NewLine);
                    }
                }
                else if (ImageStoreNET.Classes.Data.DataFactory.Instance.EnableOriginalFormatPerAlbum && !cfList.Contains(ImageStoreNET.Classes.Data.ConversionFormat.Original) && ImageStoreNET.Classes.Data.DataFactory.Instance.AlbumHasOriginalFormat(albums[i].Id))
                {
                    sb.Append("conversionFormatsArray[ " + albums[i].Id + " ][ " + (count) + " ] = new ConversionFormat( '" + ImageStoreNET.Classes.Data.ConversionFormat.Original.TranslatedName + "', " + ImageStoreNET.Classes.Data.ConversionFormat.Original.ConversionFormatId + ", " + ImageStoreNET.Classes.Data.ConversionFormat.Original.Width + ", " + ImageStoreNET.Classes.Data.ConversionFormat.Original.Height + ", true );" + System.Environment.NewLine);
                }
            }
            sb.Append(System.Environment.NewLine);
            // Repeats the same construction over each album's web-safe subset.
            for (int i = 0; i < albums.Count; i++)
            {
                ConversionFormatList cfList = albums[i].ConversionFormats.WebSafeFormats;
                sb.Append("webSafeConversionFormatsArray[ " + albums[i].Id + " ] = new Array();" + System.Environment.NewLine);

                int count = 0;
                for (int x = 0; x < cfList.Count; x++)
                {
                    sb.Append("webSafeConversionFormatsArray[ " + albums[i].Id + " ][ " + (count++) + " ] = new ConversionFormat( '" + cfList[x].TranslatedName + "', " + cfList[x].ConversionFormatId + ", " + cfList[x].Width + ", " + cfList[x].Height + ", " + (cfList[x].KeepAspectRatio ? "true" : "false") + " );" + System.Environment.NewLine);
                }
                if (ImageStoreNET.Classes.Data.DataFactory.Instance.EnableGlobalOriginalFormatDownload)
                {
                    if (!cfList.Contains(ImageStoreNET.Classes.Data.ConversionFormat.Original))
                    {
                        sb.Append("webSafeConversionFormatsArray[ " + albums[i].Id + " ][ " + (count++) + " ] = new ConversionFormat( '" + ImageStoreNET.Classes.Data.ConversionFormat.Original.TranslatedName + "', " + ImageStoreNET.Classes.Data.ConversionFormat.Original.ConversionFormatId + ", " + ImageStoreNET.Classes.Data.ConversionFormat.Original.Width + ", " + ImageStoreNET.Classes.Data.ConversionFormat.Original.Height + ", true );" + System.Environment.NewLine);
                    }
                }
                else if (ImageStoreNET.Classes.Data.DataFactory.Instance.EnableOriginalFormatPerAlbum && !cfList.Contains(ImageStoreNET.Classes.Data.ConversionFormat.Original) && ImageStoreNET.Classes.Data.DataFactory.Instance.AlbumHasOriginalFormat(albums[i].Id))
                {
                    sb.Append("webSafeConversionFormatsArray[ " + albums[i].Id + " ][ " + (count) + " ] = new ConversionFormat( '" + ImageStoreNET.Classes.Data.ConversionFormat.Original.TranslatedName + "', " + ImageStoreNET.Classes.Data.ConversionFormat.Original.ConversionFormatId + ", " + ImageStoreNET.Classes.Data.ConversionFormat.Original.Width + ", " + ImageStoreNET.Classes.Data.ConversionFormat.Original.Height + ", true );" + System.Environment.NewLine);
                }
            }
            sb.Append(System.Environment.NewLine);
            // GMCF starts from the first album's formats and drops any format, compared by id,
            // that a later album lacks. Example: album 5 has formats {1,2,3} and album 7 has
            // {2,3,4}, which leaves {2,3}. Albums without an array or with an empty one are
            // skipped, and removal builds new arrays, so the stored arrays are left unchanged.
            sb.Append(@"
function arrayContainsFormat( arr, val ){
	for( var i = 0; i < arr.length; i++ ){
		if( arr[ i ].id == val.id ){
			return true;
		}
	}
	return false;
}
function arrayContainsAlbumID( arr, id ){
	for( var i = 0; i < arr.length; i++ ){
		if( arr[ i ] == id ){
			return true;
		}
	}
	return false;
}
function removeArrayFormatElement( arr, val ){
	var tmp = new Array();
	for( var i = 0; i < arr.length; i++ ){
		if( arr[ i ].id != val.id ){
			tmp[ tmp.length ] = arr[ i ];
		}
	}
	return tmp;
}
function GMCF( selectedFiles, conversionFormatsToCheck ){
	var albums = new Array();
	for( var i = 0; i < selectedFiles.length; i++ ){
		var f = document.getElementById( selectedFiles[ i ] );
		if( f ){
			var albumID = f.getAttribute( 'FileAlbumID' );
			if( ! isNaN( parseInt( albumID ) ) ){
				if( ! arrayContainsAlbumID( albums, albumID ) ){
					albums[ albums.length ] = albumID;
				}
			}
		}
	}
	var mutualFormats = new Array();
	if( albums.length == 0 ){
		return mutualFormats;
	}
	mutualFormats = conversionFormatsToCheck[ albums[ 0 ] ];
	for( var i = 1; i < albums.length; i++ ){
		var formats = conversionFormatsToCheck[ albums[ i ] ];
		if( formats && formats.length > 0 ){
			for( var x = 0; x < mutualFormats.length; x++ ){
				if( ! arrayContainsFormat( formats, mutualFormats[ x ] ) ){
					mutualFormats = removeArrayFormatElement( mutualFormats, mutualFormats[ x ] );
					x--;
				}
			}
		}
	}
	return mutualFormats;
}
function getMutualConversionFormats( selectedFileArray ){
	return GMCF( selectedFileArray, conversionFormatsArray );
}
function getMutualWebsafeConversionFormats( selectedFileArray ){
	return GMCF( selectedFileArray, webSafeConversionFormatsArray );
}
");
            sb.Append(@"
</script>");
            return sb.ToString();
        }
		
		/// <summary>
		/// Returns HTML-encoded category names joined with ", ", or a translated placeholder in
		/// italics when there are none.
		/// </summary>
		private string GetImageCategories( DataObject image )
		{
			CategoryList categorylist = image.Categories;
			if( categorylist.Count == 0 )
			{
				return "<i unselectable=on>(" + Server.HtmlEncode( EPiTranslate( "/ImageStoreEPi/EditImageStore/ShowImage/NoCategories" ) ) + ")</i>";
			}

			StringBuilder sb = new StringBuilder();
			for( int i = 0 ; i < categorylist.Count ; i++ )
			{
				sb.Append( Server.HtmlEncode( categorylist[ i ].TranslatedName ) );
				if( i + 1 < categorylist.Count )
				{
					sb.Append( ", " );
				}
			}
			return sb.ToString();
		}

        private ImageStoreNET.CMS.Data.User _currentUser;
        private ImageStoreNET.CMS.Data.User CurrentUser
        {
            get
            {
                if (this._currentUser == null)
                {
                    // A direct cast, so the page must derive from BaseForm. The user is cached
                    // after the first read.
                    this._currentUser = ((BaseForm)this.Page).CurrentUser;
                }
                return _currentUser;
            }
        }

        /// <summary>
        /// Computes and caches a rights value for each album id. A zero result is cached as well,
        /// so each album is queried once per instance.
        /// </summary>
        private int GetAlbumRights(ImageStoreNET.CMS.Data.User user, DataObject image)
        {
            object oRights = this.AlbumRightsHash[image.AlbumId];
            if (oRights == null)
            {
                oRights = 0;
                if (image.AlbumId > 0)
                {
                    // Positive ids use the direct rights of CurrentUser. The user parameter is
                    // consulted only for the special negative album ids below.
                    oRights = DataFactory.Instance.GetDirectUserRights(image.AlbumId, CurrentUser); 
                }
                else if (image.AlbumId == -1)
                {
                    // For album ids -1, -2 and -3, the fixed values in these branches are granted
                    // only when the matching effective right has a value above 0. Otherwise the
                    // entry stays 0.
                    Rights uploadAlbumRight = DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, user);
                    if (uploadAlbumRight != null && uploadAlbumRight.Value > 0)
                    {
                        oRights = 30;
                    }
                }
                else if (image.AlbumId == -2)
                {
                    Rights archiveRight = DataFactory.Instance.GetEffectiveRights(RightsType.ArchiveAlbumChange, user);
                    if (archiveRight != null && archiveRight.Value > 0)
                    {
                        oRights = 63;
                    }
                }

                else if (image.AlbumId == -3)
                {
                    Rights sspRight = DataFactory.Instance.GetEffectiveRights(RightsType.ShoppingAlbumRight, user);
                    if (sspRight != null && sspRight.Value > 0)
                    {
                        oRights = 63;
                    }
                }              
                // Add cannot meet a duplicate here, because the lookup above returned null for
                // this key.
                this.AlbumRightsHash.Add(image.AlbumId, oRights);
            }

            // The unboxing cast expects the cached value to be a boxed int.
            return (int)oRights;
        }
	
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first, so the Load handler is attached before base
			// initialization.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler( this.Page_Load );
		}
		#endregion
	}
}
