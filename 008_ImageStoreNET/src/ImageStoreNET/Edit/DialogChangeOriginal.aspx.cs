/*
 * Backs a dialog that replaces the stored original file of one existing data object with an
 * uploaded file. On first load it shows the current big thumbnail and its format details, plus a
 * prompt in the empty new-image cell. An upload post-back saves the file for the current user and
 * previews it as a temporary big thumbnail. It then decides, from whether the old and new files
 * are images, whether to offer the change or show a format error. A later post-back whose action
 * matches the translated perform-change text reads the saved names back from the NewFile and
 * NewOriginalFilename request values, calls DataFactory.ChangeOriginal and notifies listeners.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Web;
using System.IO;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Classes;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Summary description for DialogChangeOriginal.
	/// </summary>
	public class DialogChangeOriginal : ImageStoreNET.Edit.EditBaseForm
	{
		protected System.Web.UI.HtmlControls.HtmlTableCell cellNewImage;
		protected System.Web.UI.HtmlControls.HtmlTableCell cellOldImage;
		protected System.Web.UI.HtmlControls.HtmlTableCell cellOldInfo;
		protected System.Web.UI.HtmlControls.HtmlTableCell cellNewInfo;
		protected System.Web.UI.HtmlControls.HtmlTableRow rowConfirmChange;
		protected System.Web.UI.WebControls.Label lblReloadScript;
		
		private int _imageID = -1;
		/// <summary>
		/// Read from the image-id request parameter with 0 as the fallback and then cached. A value
		/// of 0 leaves Image null and skips the current-image section of Page_Load.
		/// </summary>
		protected int ImageID
		{
			get
			{
				if( _imageID < 0 )
				{
					_imageID = Se.AlteTec.StringUtil.ToInt32( Request[ PARAMETER_IMAGEID ] , 0 );
				}
				return _imageID;
			}
		}
		
		private ImageStoreNET.Classes.Data.DataObject _image = null;
		/// <summary>
		/// Loaded through DataFactory on first read, and only when ImageID is positive; otherwise
		/// it stays null. The upload and perform-change branches read its members, so they need a
		/// positive id to be posted.
		/// </summary>
		private ImageStoreNET.Classes.Data.DataObject Image
		{
			get
			{
				if( _image == null && ImageID > 0 )
				{
					ImageStoreNET.Classes.Data.DataFactory.Instance.GetDataObject( ImageID , out _image );
				}
				return _image;
			}
		}

		private bool _showIFrame = false;
		private bool _showIFrameChecked = false;
		/// <summary>
		/// True only when the ShowIFrame request value equals "true", ignoring case.
		/// </summary>
		protected bool ShowIFrame
		{
			get
			{
				if( !_showIFrameChecked )
                {
                    _showIFrame = Request["ShowIFrame"] != null && Request["ShowIFrame"].ToLower().Equals( "true" );
				}
				return _showIFrame;
			}
		}

		private string _translateUpload = null;
		/// <summary>
		/// Page_Load compares the posted action value with this translated caption, so the upload
		/// branch is recognised by the button text in the current language.
		/// </summary>
		protected string TranslateUpload
		{
			get
			{
				if( _translateUpload == null )
				{
					_translateUpload = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/ButtonUploadFile" );
				}
				return _translateUpload;
			}
		}

		private string _selectNewFile = null;
		protected string SelectNewFile
		{
			get
			{
				if( _selectNewFile == null )
				{
					_selectNewFile = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/SelectNewFile" );
				}
				return _selectNewFile;
			}
		}

		private string _uploadFile = null;
		/// <summary>
		/// Uses the same translation key as TranslateUpload, so both properties yield the same
		/// caption.
		/// </summary>
		protected string UploadFile
		{
			get
			{
				if( _uploadFile == null )
				{
					_uploadFile = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/ButtonUploadFile" );
				}
				return _uploadFile;
			}
		}

		private string _performChange = null;
		/// <summary>
		/// Also compared with the posted action value; a match selects the commit branch in
		/// Page_Load.
		/// </summary>
		protected string PerformChange
		{
			get
			{
				if( _performChange == null )
				{
					_performChange = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/PerformChange" );
				}
				return _performChange;
			}
		}

		private string _messageFormatError = null;
		protected string MessageFormatError
		{
			get
			{
				if( _messageFormatError == null )
				{
					_messageFormatError = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/MessageFormatError" );
				}
				return _messageFormatError;
			}
		}

		private string _alertMessageFormatError = null;
		/// <summary>
		/// Same text as MessageFormatError, with HTML line breaks turned into the two-character
		/// escape \n for use inside a script string. For example, Bad&lt;br&gt;format becomes
		/// Bad\nformat.
		/// </summary>
		protected string AlertMessageFormatError
		{
			get
			{
				if( _alertMessageFormatError == null )
				{
					_alertMessageFormatError = MessageFormatError;
					if( _alertMessageFormatError != null )
					{
						_alertMessageFormatError = _alertMessageFormatError.Replace( "<br>" , "\\n" ).Replace( "<BR>" , "\\n" );
					}
				}
				return _alertMessageFormatError;
			}
		}

		private string _newFile = null;
		/// <summary>
		/// Name of the saved upload file. It is set during the upload post-back. On other
		/// post-backs it falls back to the NewFile request value, and on a first load it stays
		/// null.
		/// </summary>
		protected string NewFile
		{
			get
			{
				if( _newFile == null && IsPostBack )
				{
					_newFile = Request[ "NewFile" ];
				}
				return _newFile;
			}
			set
			{
				_newFile = value;
			}
		}

		private string _newOriginalFilename = null;
		/// <summary>
		/// Client-side name of the uploaded file, without any path. It follows the same
		/// set-or-read-back rule as NewFile and is passed to ChangeOriginal with it.
		/// </summary>
		protected string NewOriginalFilename
		{
			get
			{
				if( _newOriginalFilename == null && IsPostBack )
				{
					_newOriginalFilename = Request[ "NewOriginalFilename" ];
				}
				return _newOriginalFilename;
			}
			set
			{
				_newOriginalFilename = value;
			}
		}

		protected System.Web.UI.HtmlControls.HtmlTableCell imagesFormatCell;
		
		private string _imageCellWidth = null;
		/// <summary>
		/// Big-thumbnail width from DataFactory, cached as a string. It is applied to both image
		/// cells so they keep that size even when they are empty.
		/// </summary>
		protected string ImageCellWidth
		{
			get
			{
				if( _imageCellWidth == null )
				{
					_imageCellWidth = "" + ImageStoreNET.Classes.Data.DataFactory.Instance.BigThumbnailWidth;
				}
				return _imageCellWidth;
			}
		}
		
		private string _imageCellHeight = null;
		protected string ImageCellHeight
		{
			get
			{
				if( _imageCellHeight == null )
				{
					_imageCellHeight = "" + ImageStoreNET.Classes.Data.DataFactory.Instance.BigThumbnailHeight;
				}
				return _imageCellHeight;
			}
		}

		protected System.Web.UI.HtmlControls.HtmlTableRow rowErrorInvalidChangeFormat;
	
		/// <summary>
		/// Sizes the cells and hides the format error row. It then renders the current image when
		/// the id is valid, and branches on first load versus post-back and on the posted action.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Set widht and height for images and formats cells (empty cells will not).
			cellOldImage.Width = ImageCellWidth;
			cellOldImage.Height = ImageCellHeight;
			cellNewImage.Width = ImageCellWidth;
			cellNewImage.Height = ImageCellHeight;
			
			// Hide the error row
			rowErrorInvalidChangeFormat.Visible = false;
			
			// Show the current image
			if( ImageID > 0 )
			{
				// The timestamp query argument makes the browser fetch the thumbnail again instead
				// of reusing a cached copy after the original has changed.
				cellOldImage.InnerHtml = "<img src=\"" + ImageStoreNET.Classes.Util.UrlFactory.GetBigThumbnailUrl( Image ) + "?timestamp=" + ImageStoreNET.Controls.ShowImagesControl.ClientTimeStamp + "\">";

				// Show the format information
				string formatHistory = "";
				// Builds a two-column table with one row per FormatInfo entry. Each label is
				// translated from the entry key under HistoryList, and each value is inserted as
				// it is.
				if( Image.FormatInfo != null )
				{
					Hashtable formatHash = Image.FormatInfo.AsHash;
					formatHistory = "<table>";
					foreach( string key in formatHash.Keys )
					{
						formatHistory += "<tr><td><b>"+ImageStoreNET.Classes.TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/HistoryList/" + key )+"</b></td><td>"+formatHash[key]+"</td></tr>";
					}
					formatHistory += "</table>";
				}
				else
				{
					formatHistory = "<table><tr><td>No format-information available</td></tr></table>";
				}
				cellOldInfo.InnerHtml = formatHistory;
			}
			
			// A post-back without any action value falls through, showing only the current image.
			if( IsPostBack )
			{
				String sAction = Request["action"];
				if( sAction != null )
				{
					// Save the uploaded file and show a thumbnail of it
					if( sAction.Equals( TranslateUpload ) )
					{
						HttpPostedFile postedFile = Request.Files["theUploadFile"];
						// When no file was chosen, the method returns before any file is saved or
						// any preview is built.
						if (postedFile == null || postedFile.FileName == null || postedFile.FileName.Length == 0)
						{
							return;
						}
						
						// FileInfo over the client filename serves to keep only its last segment.
						// For example, C:\pics\a.jpg gives a.jpg.
						FileInfo fileUpload = new FileInfo( postedFile.FileName );
						NewOriginalFilename = fileUpload.Name;
						
						// DataFactory supplies the target file for the current user. Its Name
						// becomes NewFile, which the perform-change post-back later hands to
						// ChangeOriginal.
						FileInfo newFileInfo = ImageStoreNET.Classes.Data.DataFactory.Instance.GetUploadFile( CurrentUser , null, postedFile.FileName );
						NewFile = newFileInfo.Name;
						
						postedFile.SaveAs( newFileInfo.FullName );
						// The preview URL addresses the saved file in temporary storage, rendered
						// in the big-thumbnail conversion format.
						ImageStoreNET.Classes.Util.UrlBuilder urlB = ImageStoreNET.Classes.Util.UrlBuilder.Create();
						urlB.Filename = newFileInfo.Name;
						urlB.ConversionFormatId = ImageStoreNET.Classes.Data.DataFactory.Instance.BigThumbnailFormat.ConversionFormatId;
						urlB.StorageType = ImageStoreNET.Classes.Data.ImageStorageTypes.Temporary;
						
						cellNewImage.Controls.Clear();
						cellNewImage.InnerHtml = "<img src=\"" + urlB.ToString() + "?timestamp=" + ImageStoreNET.Controls.ShowImagesControl.ClientTimeStamp + "\">";
						
						// Show the confirm change message
						rowConfirmChange.Visible = true;
						{

								// Information about the files
								ImageStoreNET.Classes.Data.DataObjectFormatInformation newFormatInfo = null;
								
								
								// Analyse the format of the new file.
								String newFormat = ImageStoreNET.Classes.Data.DataFactory.Instance.GetImageGlueFormat( newFileInfo.FullName );
								// The new file counts as convertible when a format is detected and
								// its lower-cased name is not in NoneConvertableFileTypes, where
								// -1 means absent. Image to image and file to file offer
								// confirmation. File to image, and image to a non-convertible
								// file, show the error row instead.
								if( newFormat != null && ImageStoreNET.Classes.Data.DataFactory.Instance.NoneConvertableFileTypes.GetIndex( newFormat.ToLower() ) == -1 )
								{
									newFormatInfo = ImageStoreNET.Classes.Util.ImageUtil.GetImageInformation( newFileInfo );

									if( Image.IsImage )
									{
										// Image replaced by an image
										rowConfirmChange.Visible = true;
										rowErrorInvalidChangeFormat.Visible = false;
									}
									else
									{
										// File replaced by an image
										rowConfirmChange.Visible = false;
										rowErrorInvalidChangeFormat.Visible = true;
									}
								}
								else if( Image.IsImage )
								{
									// Image replaced by a file that can not be converted
									rowConfirmChange.Visible = false;
									rowErrorInvalidChangeFormat.Visible = true;
								}
								else
								{
									// File replaced by a file
									rowConfirmChange.Visible = true;
									rowErrorInvalidChangeFormat.Visible = false;
								}
							
								
								// Create the format information
								string newFormatHistory = "&nbsp;";
								// Format details fall back in order: the image information of a
								// convertible file, then DataObjectFormatInformation.Load, then
								// only the upper-cased extension without its dot. For example,
								// .pdf becomes PDF.
								if( newFormatInfo != null )
								{
									Hashtable formatHash = newFormatInfo.AsHash;
									newFormatHistory = "<table>";
									foreach( string key in formatHash.Keys )
									{
										newFormatHistory += "<tr><td><b>"+ImageStoreNET.Classes.TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/HistoryList/" + key )+"</b></td><td>"+formatHash[key]+"</td></tr>";
									}
									newFormatHistory += "</table>";
								}
								else
								{
									ImageStoreNET.Classes.Data.DataObjectFormatInformation dataInfo = ImageStoreNET.Classes.Data.DataObjectFormatInformation.Load( newFileInfo );
									if( dataInfo != null )
									{
										Hashtable formatHash = dataInfo.AsHash;
										newFormatHistory = "<table>";
										foreach( string key in formatHash.Keys )
										{
											newFormatHistory += "<tr><td><b>"+ImageStoreNET.Classes.TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/HistoryList/" + key )+"</b></td><td>"+formatHash[key]+"</td></tr>";
										}
										newFormatHistory += "</table>";
									}
									else
									{
										newFormatHistory = newFileInfo.Extension;
										if( newFormatHistory != null )
										{
											newFormatHistory = newFormatHistory.Replace( "." , "" ).ToUpper();
										}
									}
								}
								cellNewInfo.InnerHtml = newFormatHistory;
								return;
						}
					}
					else if( sAction.Equals( PerformChange ) )
					{
						// On success the reload label becomes visible and listeners are told of a
						// file change for this object's id. On failure the page only re-renders
						// the current image.
						if( ImageStoreNET.Classes.Data.DataFactory.Instance.ChangeOriginal( Image , NewFile , NewOriginalFilename , CurrentUser ) )
						{
							lblReloadScript.Visible = true;
							ImageStoreNET.Classes.Data.DataFactory.Instance.NotifyListeners( ImageStoreNET.Classes.Data.CachUpdateTypes.File , Image.Id );
						}
						return;
					}
					else
					{
						// Any other action hides the confirmation row.
						rowConfirmChange.Visible = false;
						return;
					}
				}
			}
			else
			{
				// On first load no confirmation is offered, and the new-image cell shows a
				// translated prompt text.
				rowConfirmChange.Visible = false;
				cellNewImage.Controls.Add( new LiteralControl( TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ChangeOriginal/TextNewDocument" ) ) );
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load before base.OnInit runs, so the handler is in
		/// place before the Load event fires.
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
