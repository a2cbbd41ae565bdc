/*
 * Exposes image conversion, effects, colour reduction, metadata reading and IPTC updating as ASMX
 * SOAP web methods that implement the IImageConverter contract. Every web method does no work of
 * its own and passes its arguments unchanged to one ImageConverter instance, returning that
 * object's result as is. The instance is created lazily through the ImageConverter property and is
 * shared by all calls made on the same service object. Because ASMX normally builds a new service
 * object for each request, that sharing lasts for one request.
 */
using System.Web;
using System.Web.Services;

namespace ImageConverterService
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ImageConverterService : System.Web.Services.WebService, ImageStoreNET.Classes.Interfaces.IImageConverter
    {
        /// <summary>
        /// Backing field for the lazily created converter; it stays null until the ImageConverter
        /// property is first read.
        /// </summary>
        private ImageConverter _imageConverter;
        private ImageConverter ImageConverter
        {
            get
            {
                // The converter is built on the first read and then reused, so later calls on the
                // same service object reach the same converter and any state it holds.
                if (_imageConverter == null)
                {
                    _imageConverter = new ImageConverter();
                }
                return _imageConverter;
            }
        }

        #region IImageConverter Members

        /// <summary>
        /// Version queries take no input and return whatever VersionData the converter supplies.
        /// </summary>
        [WebMethod]
        public ImageStoreNET.Classes.Data.VersionData GetImageGlueVersion()
        {
            return this.ImageConverter.GetImageGlueVersion();
        }

        [WebMethod]
        public ImageStoreNET.Classes.Data.VersionData GetQuickTimeVersion()
        {
            return this.ImageConverter.GetQuickTimeVersion();
        }

        [WebMethod]
        public ImageStoreNET.Classes.Data.DataObjectFormatInformation LoadDataObjectFormatInformation(string fullFilename)
        {
            return this.ImageConverter.LoadDataObjectFormatInformation(fullFilename);
        }

        [WebMethod]
        public Se.AlteTec.Xml.XMLSerializableDictionary GetImageIPTCandExifData(string fullFilename)
        {
            return this.ImageConverter.GetImageIPTCandExifData(fullFilename);
        }

        /// <summary>
        /// The boolean result comes straight from the converter; this layer neither validates the
        /// dictionary nor catches errors.
        /// </summary>
        [WebMethod]
        public bool UpdateImageIPTCData(string fullFilename, Se.AlteTec.Xml.XMLSerializableDictionary keyValueList)
        {
            return this.ImageConverter.UpdateImageIPTCData(fullFilename, keyValueList);
        }

        [WebMethod]
        public string GetImageGlueFormat(string fullFilename)
        {
            return this.ImageConverter.GetImageGlueFormat(fullFilename);
        }

        [WebMethod]
        public string ApplyImageEffect(string effect, string settings, string fullFilename, string tempFilename)
        {
            return this.ImageConverter.ApplyImageEffect(effect, settings, fullFilename, tempFilename);
        }

        /// <summary>
        /// The scope enum is carried through unchanged, so the converter alone decides what it
        /// selects.
        /// </summary>
        [WebMethod]
        public string ImageManipulation(string effect, string parameters, string fullFilename, string tempFilename, ImageStoreNET.Classes.Handlers.ImageScopes scope)
        {
            return this.ImageConverter.ImageManipulation(effect, parameters, fullFilename, tempFilename, scope);
        }

        [WebMethod]
        public string ConvertImage(ImageStoreNET.Classes.Data.ConversionFormat format, string fullFilename, string tempFilename, ImageStoreNET.Classes.Handlers.ImageScopes scope)
        {
            return this.ImageConverter.ConvertImage(format, fullFilename, tempFilename, scope);
        }

        [WebMethod]
        public string ApplyImageMask(string fullFilename, string tempFilename, ImageStoreNET.Classes.Handlers.ImageScopes scope)
        {
            return this.ImageConverter.ApplyImageMask(fullFilename, tempFilename, scope);
        }

        /// <summary>
        /// The palette string and the colour count go to the converter as given, with no range
        /// check here.
        /// </summary>
        [WebMethod]
        public string ReduceImageColors(string fullFilename, string tempFilename, string palette, int numberOfColors)
        {
            return this.ImageConverter.ReduceImageColors(fullFilename, tempFilename, palette, numberOfColors);
        }

        #endregion

    }
}
