/*
 * Code-behind for a popup that shows a larger, web-safe version of an image for cropping and
 * zooming. The image id and conversion format id come from the query string, or else from
 * ViewState. Those ids drive lazily cached lookups of the conversion format, the image object and
 * the crop size, and the display size and zoom URL are derived from them. Page_Load only sets the
 * UI language from the "lang" query parameter.
 */
using System;
using System.Drawing;
using System.Web.UI;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Summary description for CropZoomImagePopup.
	/// </summary>
	public class CropZoomImagePopup : Page
    {
        private Size _size = Size.Empty;
        private string _zoomImageUrl;
        private ConversionFormat _conversionFormat;
        private DataObject _imageObject;
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        /// <summary>
        /// Scales the crop size by 1.30 and truncates. Example: a crop size of 400 by 300 gives 520
        /// by 390.
        /// </summary>
        protected int Width
        {
            get
            {
                return (int) (ConvertedImageSize.Width*1.30);
            }
        }

        protected int Height
        {
            get
            {
                return (int) (ConvertedImageSize.Height*1.30);
            }
        }

        protected int ImageId
        {
            get
            {
                // A query-string value takes priority even when it does not parse. ViewState is
                // used only when the query parameter is absent and the stored id is positive.
                // Otherwise the result is 0. The setter writes only ViewState, so it has no effect
                // while the query parameter is present.
                if(Request["imageId"] != null)
                {
                    return StringUtil.ToInt32(Request["imageId"], 0);
                }
                else if(ViewState["imageId"] != null)
                {
                    if((int) ViewState["imageId"] > 0)
                    {
                        return (int) ViewState["imageId"];
                    }
                }

                return 0;
            }
            set
            {
                ViewState["imageId"] = value;
            }
        }

        protected int ConversionFormatId
        {
            get 
            {
                // Follows the same precedence as ImageId: query string first, then a positive
                // ViewState value, otherwise 0.
                if(Request["conversionFormatId"] != null)
                {
                    return StringUtil.ToInt32(Request["conversionFormatId"], 0);
                }
                else if(ViewState["conversionFormatId"] != null)
                {
                    if((int) ViewState["conversionFormatId"] > 0)
                    {
                        return (int) ViewState["conversionFormatId"];
                    }
                }

                return 0;
            }
            set
            {
                ViewState["conversionFormatId"] = value;
            }
        }

        protected string ZoomImageUrl
        {
            get 
            {
                // Built once per page instance. It asks for the scaled Width and Height while
                // keeping the aspect ratio, so the image fits inside that box.
                if (_zoomImageUrl == null)
                {
                    UrlBuilder builder = UrlBuilder.Create();
                    builder.Id = ImageId;
                    builder.Width = Width;
                    builder.Height = Height;
                    builder.PreserveAspectRatio = true;
                    builder.ConversionFormatType = ConversionFormatTypes.WebSafe;

                    _zoomImageUrl = builder.ToString();
                }
                return _zoomImageUrl;
            }
        }

        private ConversionFormat ConversionFormat
        {
            get
            {
                return _conversionFormat ?? (_conversionFormat = DataFactory.Instance.GetConversionFormat(ConversionFormatId));
            }
        }

        protected Size ConvertedImageSize
        {
            get
            {
                // Size.Empty marks "not yet calculated". If the calculation itself returns an
                // empty size, it is repeated on every access.
                if (_size == Size.Empty)
                {
                    _size = ImageUtil.CalculateCropSize(ConversionFormat, ImageId);
                }
                return _size;
            }
        }

        protected int OriginalImageWidth
        {
            get
            {
                return ImageObject.Width;
            }
        }

        protected int OriginalImageHeight
        {
            get
            {
                return ImageObject.Height;
            }
        }

        private DataObject ImageObject
        {
            get
            {
                // Loaded through the out parameter on first use and cached. A null result is
                // looked up again on the next access.
                if(_imageObject == null)
                {
                    DataFactory.Instance.GetDataObject(ImageId, out _imageObject);
                }
                return _imageObject;
            }
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            DataFactory.Instance.IConfig.SetLanuage(Request.QueryString["lang"]);
        }
    }
}
