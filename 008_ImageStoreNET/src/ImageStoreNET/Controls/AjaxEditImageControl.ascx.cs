/*
 * Supports an image-editing control. It works out which image to edit from the request and, on the
 * first load, makes sure a temporary working file exists. Most properties compute their value once
 * from the request, the session or DataFactory, then cache it in a field. OnInit registers a
 * client script call with the edit master page. CreateChildControls sets TemporaryFilename, and
 * DataObjectFormatInformation reads that file, so it is only meaningful after that step.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Edit;
using System.IO;
using Se.AlteTec.Web;
using Se.AlteTec;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec.IO.Compress;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.WS.Ajax;

namespace ImageStoreNET.Controls
{
	/// <summary>
	///		Summary description for AjaxEditImageControl.
	/// </summary>
    public class AjaxEditImageControl : BaseControl
	{
		private string _blankHtml = null;
		private string _imageFilePath = null;
		/// <summary>
		/// This starting message is translated when the control is constructed. HasError stays
		/// false until the ErrorMessage setter runs.
		/// </summary>
		private string _errorMessage = TranslateClass.Translate("/ImageStoreEPi/Edit/Working");
		private int _imageID = 0;
		private string _defaultCropRatio = null;
		private DataObjectFormatInformation _dataObjectFormatInformation;
		private string _revertToOriginalUrl = null;
		private string _altText = null;

		#region public enums
        public enum AjaxEditImageTiles
        {
            None,
            Standard,
            SpecialEffects
        }

		public enum AjaxEditImageTools
		{
			None,
			ChangeSize,
			Convert,
			Rotate,
			Crop,
			ImageMap,
			Information,
			AutoLevels,
			Brightness,
			Contrast,
			UnsharpMask,
			GreyScale
		}
		#endregion

		#region Properties
		protected string PageFolderId
		{
			get
			{
				return (String) Session["pageFolderId"];
			}
		}

		protected string PageId
		{
			get
			{
				return (String) Session["pageId"];
			}
		}

		protected string ParentId
		{
			get
			{
				return (String) Session["parentId"];
			}
		}

		/// <summary>
		/// This is not cached: each read fetches the data object for ImageID again. It is true only
		/// when the object exists and its album id is -1.
		/// </summary>
		protected bool IsUploadAlbum
		{
			get
			{
				DataObject dataObject;

				DataFactory.Instance.GetDataObject(ImageID, out dataObject);

				return (dataObject!=null && dataObject.AlbumId == -1);
			}
		}

		protected string BlankHtml
		{
			get
			{
				if(_blankHtml == null)
				{
					_blankHtml = DataFactory.Instance.IConfig.RootDir() + "ImageStoreNET/Edit/blank.htm";
				}
				return _blankHtml;
			}
		}

		protected string ImageFilePath
		{
			get
			{
				// The copy to a temporary location is made at most once per control instance. When
				// the request has no ImageFilePath, the field stays null and the check repeats on
				// every read.
				if(_imageFilePath == null)
				{
					if(Request["ImageFilePath"] != null)
					{
						_imageFilePath = ImageHandler.CopyUrlToTemp(Request["ImageFilePath"], DataFactory.Instance.CurrentUser);
					}
				}
				return _imageFilePath;
			}
		}
		
		public int ImageID
		{
			get
			{
				// While the id is zero or negative, it is parsed from the ImageFilePath request
				// value. If parsing returns null, the id stays 0 and the parse is attempted again
				// on the next read.
				if (this._imageID <= 0)
				{
					var imageFilePath = Request["ImageFilePath"];
					UrlBuilder ub = UrlBuilder.ParseUrl(imageFilePath);
					if (ub != null) {
						this._imageID = ub.Id;
					}
				}
				return this._imageID;
			}
			set
			{
				this._imageID = value;
			}
		}

		protected string DefaultCropRatio
		{
			get
			{
				if(_defaultCropRatio == null)
				{
					// When the request has no crop ratio, the literal string "false" is used and
					// cached.
					_defaultCropRatio = Request["IVEditorCropRatio"] ?? "false";
				}
				return _defaultCropRatio;
			}
		}

		protected string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
			set
			{
				HasError = true;
				_errorMessage = value;
			}
		}

		protected bool HasError { get; set; }

		protected string TemporaryFilename { get; set; }

		protected DataObjectFormatInformation DataObjectFormatInformation
		{
			get
			{
				if(_dataObjectFormatInformation == null)
				{
					// This passes TemporaryFilename, which is set only in CreateChildControls on a
					// first request. Reading it earlier, or on a postback, passes null.
					_dataObjectFormatInformation = ImageUtil.GetImageInformation(TemporaryFilename, true);
				}
				return _dataObjectFormatInformation;
			}
		}

		protected string RevertToOriginalURL
		{
			get
			{
				if(_revertToOriginalUrl == null)
				{
					// Example: path /edit.aspx, image 12 and mode value 3 give
					// "/edit.aspx?imageId=12&ApplicationMode2=3".
					_revertToOriginalUrl = string.Format("{0}?imageId={1}&ApplicationMode2={2}", Request.Path, ImageID, (int)ApplicationMode2);
				}
				return _revertToOriginalUrl;
			}

		}

		protected string AltText
		{
			get
			{
				if(_altText == null)
				{
					// The alt text is resolved in this order: the query string, then the stored
					// object's alt text as left by the BeforeInsertFile event handlers, then an
					// empty string. The result is cached.
					_altText = Request.QueryString["altText"];
					if(String.IsNullOrEmpty(_altText) && ImageID > 0)
					{
						var dataObject = AjaxImageService.GetDataObject(ImageID);
						if(dataObject != null)
						{
							var args = new IVDataEventArgs(dataObject.Id, IVDataEventArgs.IVEventTypes.InsertFile) { AltText = dataObject.AltText, CanBeCanceled = false};
							DataFactory.Instance.IIVEventFactory.BeforeInsertFile(args);
							_altText = args.AltText != dataObject.AltText ? args.AltText : dataObject.AltText;
						}
					}
					if (_altText == null)
					{
						_altText = string.Empty;
					}
				}

				return _altText;
			}
		}

		protected bool DisableImageMaps
		{
			get
			{
				// This is true when inserting is disabled, or when the DisableImageMaps bit is set
				// in ApplicationMode2 alongside any other flags.
				return DisableInsert || (ApplicationMode2 & ApplicationModes2.DisableImageMaps) == ApplicationModes2.DisableImageMaps;
			}
		}
		#endregion

		#region Methods
		protected override void OnInit(EventArgs e)
		{
            var masterPage = Page.Master as ImageStoreNET.MasterPages.IVEditMaster;
			// The image-map setup script is queued only when the control is visible and the page
			// uses IVEditMaster.
			if (Visible && masterPage != null)
            {
                masterPage.OnLoadClientScriptCalls.Add("doInitImageMaps();");
            }

			base.OnInit(e);
		}

        protected override void CreateChildControls()
        {
            // Only the first request resolves a file. On postback, TemporaryFilename is not set
            // here.
            if (!IsPostBack)
            {
                string filename = ImageFilePath;

                if (filename == null)
                {
                    // With no ImageFilePath in the request, the stored image's path is used. When
                    // neither source gives a file, the method returns and TemporaryFilename stays
                    // null.
                    if (ImageID > 0)
                    {
                        // ImageID > 0 means we are editing an already existing image
                        filename = ImageUtil.GetImagePaths(ImageID);
                    }

                    if (filename == null)
                    {
                        return;
                    }
                }
				// A file from ImageFilePath is already a temporary copy, so it is used as is. A
				// stored image is copied to a new temporary file instead. Backslashes are then
				// turned into forward slashes, e.g. a\b.jpg becomes a/b.jpg.
				TemporaryFilename = ImageFilePath == null ? ImageUtil.CopyToTempFile(filename, "none", Server) : filename;
				if (TemporaryFilename != null && TemporaryFilename.Contains("\\"))
                {
                    TemporaryFilename = TemporaryFilename.Replace("\\", "/");
                }
            }
        }
		#endregion
	}
}
