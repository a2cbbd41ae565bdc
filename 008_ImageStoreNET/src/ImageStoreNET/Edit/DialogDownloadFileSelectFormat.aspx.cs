/*
 * Renders a format picker for one or more data objects named by repeated image-id query values.
 * Once a format is chosen, it instead emits a script that returns their download URLs to the
 * caller. Images resolves each positive id through DataFactory. MutualConversionFormats holds the
 * formats common to all of them, with Original put first when global original download is enabled.
 * The add, download and select flags choose the JavaScript function and caption of the button.
 * When showFrame is true, Page_Load adds nothing. A post-back, or a conversion-format parameter of
 * 0 or more, makes the page write a script that sets returnValue to the URL array and closes the
 * window.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using Se.AlteTec;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Summary description for DialogDownloadFileSelectFormat.
	/// </summary>
	public class DialogDownloadFileSelectFormat : ImageStoreNET.Edit.EditBaseForm
	{
		protected System.Web.UI.WebControls.Panel pnlContent;

		/// <summary>
		/// Display frameset around the actual contente.
		/// </summary>
		protected bool ShowFrame
		{
			get
			{
				return Request[ "showFrame" ] != null && Request[ "showFrame" ].ToLower().Equals( "true" );
			}
		}
		
		private string _queryStringParameters = null;
		/// <summary>
		/// Rebuilds the query string without showFrame, prefixing each pair with &amp;. The
		/// image-id key may repeat, so all its values are written; other keys use their combined
		/// value. For example, with image key P, ?P=3&amp;P=5&amp;showFrame=true&amp;add=true gives
		/// &amp;P=3&amp;P=5&amp;add=true.
		/// </summary>
		protected string QueryStringParameters
		{
			get
			{
				if( _queryStringParameters == null )
				{
					_queryStringParameters = "";
					string[] keys = Request.QueryString.AllKeys;
					for( int i = 0 ; i < keys.Length ; i++ )
					{
						if( keys[ i ] != null && !keys[ i ].ToLower().Equals( "showframe" ) )
						{
							if( keys[ i ].ToLower().Equals( ParameterImageID.ToLower() ) )
							{
								string[] values = Request.QueryString.GetValues( keys[ i ] );
								foreach( string val in values )
								{
									_queryStringParameters += "&" + keys[ i ] + "=" + val;
								}
							}
							else
							{
								_queryStringParameters += "&" + keys[ i ] + "=" + Request.QueryString[ keys[ i ] ];
							}
						}
					}
				}
				return _queryStringParameters;
			}
		}
		
		
		private int _downloadImageID = -1;
		
		private DataObjectList _images = null;
		/// <summary>
		/// Built once from all image-id query values. Non-numeric or non-positive values, and ids
		/// DataFactory cannot resolve, are skipped, so the list may be shorter than the query or
		/// empty.
		/// </summary>
		private DataObjectList Images
		{
			get
			{
				if( _images == null )
				{
					string[] imageIds = Request.QueryString.GetValues( ParameterImageID );
					_images = new DataObjectList();
					for( int i = 0 ; imageIds != null && i < imageIds.Length ; i++ )
					{
						
						int imageId = StringUtil.ToInt32( imageIds[i] , 0 );
						if( imageId > 0 )
						{
							DataObject tmp;
							DataFactory.Instance.GetDataObject( imageId , out tmp );
							if( tmp != null )
							{
								_images.Add( tmp );
							}
						}
					}
				}
				return _images;
			}
		}

		/// <summary>
		/// Id of the first resolved image, or 0 when none resolved; cached after the first read.
		/// </summary>
		protected int DownloadImageID
		{
			get
			{
				if( _downloadImageID < 0 )
				{
					if( Images.Count > 0 )
					{
						_downloadImageID = Images[ 0 ].Id;
					}
					else
					{
						_downloadImageID = 0;
					}
				}
				return _downloadImageID;
			}
		}

		
		protected string ParameterImageID
		{
			get
			{
				return PARAMETER_IMAGEID;
			}
		}
		
		private string _parameterConversionFormatID = null;
		protected string ParameterConversionFormatID
		{
			get
			{
				if( _parameterConversionFormatID == null )
				{
					_parameterConversionFormatID = PARAMETER_CONVERSIONFORMATID;
				}
				return _parameterConversionFormatID;
			}
		}
		
		/// <summary>
		/// Parsed on every read, with -1 when the value is absent or not a number. With -1 on a
		/// first load, no URL script is emitted.
		/// </summary>
		private int ConversionFormatID
		{
			get
			{
				return StringUtil.ToInt32( Request[ ParameterConversionFormatID ] , -1 );
			}
		}
		
		private bool AddMode
		{
			get
			{
				return Request[ "add" ] != null && Request[ "add" ].ToLower().Equals( "true" );
			}
		}
		
		private string _clickFunction = null;
		/// <summary>
		/// Checks add, then download, then select, so the first true flag wins. With none set the
		/// value stays null, is evaluated again on each read, and the switch in Page_Load falls to
		/// the insert caption.
		/// </summary>
		private string ClickFunction
		{
			get
			{
				if( _clickFunction == null )
				{
					if( Request[ "add" ] != null && Request[ "add" ].ToLower().Equals( "true" ) )
					{
						_clickFunction = "selectFormat()";
					}
					else if( Request[ "download" ] != null && Request[ "download" ].ToLower().Equals( "true" ) )
					{
						_clickFunction = "downloadFormat()";
					}
					else if( Request[ "select" ] != null && Request[ "select" ].ToLower().Equals( "true" ) )
					{
						_clickFunction = "returnFormat()";
					}
				}
				return _clickFunction;
			}
		}
		
		private ConversionFormatList _mutualConversionFormats = null;
		/// <summary>
		/// Original is inserted only when at least one image resolved and it is not already in the
		/// list, so it never appears twice.
		/// </summary>
		private ConversionFormatList MutualConversionFormats
		{
			get
			{
				if( _mutualConversionFormats == null )
				{
					_mutualConversionFormats = DataFactory.Instance.GetMutualConversionFormats( Images );
					if( Images.Count > 0 && DataFactory.Instance.EnableGlobalOriginalFormatDownload && !_mutualConversionFormats.Contains( ConversionFormat.Original ) )
					{
						_mutualConversionFormats.InsertFirst( ConversionFormat.Original );
					}
				}
				return _mutualConversionFormats;
			}
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			if( !ShowFrame )
			{
				ConversionFormatList convs;
				if( Images.Count > 0 )
				{
					string sButton;
					// The add and download flags both get the download caption; the select flag
					// gets the select caption.
					switch( ClickFunction )
					{
						case "selectFormat()":
							sButton = Translate( "/ImageStoreEPi/Application/ShowImage/DownloadLink" );
							break;
						case "returnFormat()":
							sButton = Translate( "/ImageStoreEPi/Application/ShowImage/SelectButton" );
							break;
						case "downloadFormat()":
							sButton = Translate( "/ImageStoreEPi/Application/ShowImage/DownloadLink" );
							break;
						default:
							sButton = Translate( "/ImageStoreEPi/Application/ShowImage/InsertButton" );
							break;
					}

					string tableHtml;

					convs = MutualConversionFormats;
					if( convs.Count > 0 )
					{
						tableHtml = 	"<table width=\"100%\">\r\n" +
										"\t<tr>\r\n" +
										"\t\t<td colspan=\"2\"><b>" + Server.HtmlEncode( Translate( "/ImageStoreEPi/Application/ShowImage/SelectConversionFormatForSelectedImages" ) ) + "</b></td>\r\n" +
										"\t</tr>\r\n" +
										"\t<tr>\r\n" +
										"\t\t<td>\r\n" +
										"\t\t\t<select size=\"1\" id=\"FormatSelect\">";

						// Each option's value is a conversion format id, and its text is the
						// translated format name.
						foreach( ConversionFormat c in convs )
						{
							tableHtml += "<option value=\"" + c.ConversionFormatId + "\">" + c.TranslatedName + "</option>";
						}
								
								tableHtml +=
								"</select>\r\n" +
								"\t\t</td>\r\n" +
								"\t\t<td>\r\n" +
								"\t\t\t<input type=\"button\" value=\"" + sButton  +"\" onclick=\"" + ClickFunction + "\">\r\n" +
								"\t\t</td>\r\n" +
								"\t</tr>\r\n" +
								"</table>";
					}
					else
					{
						tableHtml = Translate( "/ImageStoreEPi/Application/ShowImage/NoMutualConversionFormatsFound" );
					}
					
					this.Controls.Add( new LiteralControl( tableHtml ) );
					
					
				}
				else
				{
					this.Controls.Add( new LiteralControl( Translate( "/ImageStoreEPi/Application/EditImage/ImageNotFound" ) ) );
				}


				// Format ids above 0 give format-specific URLs. An id of 0, or a post-back with
				// -1, uses each image's default download URL. For example, format 7 with images 3
				// and 5 gives URLs built from (7,3) and (7,5), in image order.
				if( IsPostBack || ConversionFormatID > -1 )
				{
					StringList urls = new StringList();
					
					if( ConversionFormatID > 0 )
					{
						for( int imageIdx=0; imageIdx<Images.Count; imageIdx++ )
						{
							urls.Add( ImageStoreNET.Classes.Util.UrlFactory.GetDownloadUrl( ConversionFormatID , Images[ imageIdx ].Id ) );
						}
					}
					else
					{
						for( int imageIdx=0; imageIdx<Images.Count; imageIdx++ )
						{
							urls.Add( ImageStoreNET.Classes.Util.UrlFactory.GetDownloadUrl( Images[ imageIdx ].Id ) );
						}
					}
					
					// The script runs immediately. It fills an array with the URLs, assigns it to
					// returnValue and closes the dialog window.
					string script = "<script language=\"JavaScript\">\r\n"+
										" function insertTheImages(){\r\n" +
											"var convArr = new Array();\r\n";
					
											for( int urlIdx = 0 ; urlIdx < urls.Count ; urlIdx++ )
											{
												script += "convArr[ convArr.length ] = \"" + urls[ urlIdx ] + "\";\r\n";
											}
					
												script += 	"returnValue = convArr;\r\n" +
											"window.close();}\r\n";
					
					
												script += "insertTheImages();</script>";
					
					this.Controls.Add( new LiteralControl( script ) );
				}
			}
		
		}

		protected System.Web.UI.WebControls.Label lblICCProfile;
		
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
