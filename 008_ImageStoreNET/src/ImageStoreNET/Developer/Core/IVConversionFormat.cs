/*
 * Wraps a ConversionFormat for one particular file. Name and LinkURL are computed on first read
 * and cached, while ConversionFormatId, Height, Width, DPI and KeepAspectRatio pass straight
 * through to the wrapped format. The file id is used only to build LinkURL, so the same format
 * wrapped for two files yields two different URLs.
 */
using System;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
    /// <summary>
    /// ConversionFormat represents a image manipulation. A Format will manipulate a image to a specified size with a specified DPI.
    /// </summary>
    public class IVConversionFormat
    {
        private ConversionFormat _conversionFormat;
        /// <summary>
        /// Supplied by the creator rather than taken from the format; IVConversionFormatCollection
        /// passes the same id to every format it wraps.
        /// </summary>
        private int _fileId;
        public int ConversionFormatId
        {
            get
            {
                return _conversionFormat.ConversionFormatId;
            }
        }

        private string _name = null;
        /// <summary>
        /// The Name of the format
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == null) _name = _conversionFormat.Name;
                return _name;
            }
        }

        private string _linkURL = null;
        /// <summary>
        /// The Url that will resolve this format.
        /// </summary>
        public string LinkURL
        {
            get
            {
                if (_linkURL == null)
                {
                    // The URL combines the file id and the format id through UrlBuilder and is
                    // built once per instance.
                    ImageStoreNET.Classes.Util.UrlBuilder urlBuilder = new ImageStoreNET.Classes.Util.UrlBuilder();
                    urlBuilder.Id = _fileId;
                    urlBuilder.ConversionFormatId = this.ConversionFormatId;
                    _linkURL = urlBuilder.ToString();
                }
                return _linkURL;
            }
        }

        public int Height
        {
            get
            {
                return _conversionFormat.Height;
            }
        }

        public int Width
        {
            get
            {
                return _conversionFormat.Width;
            }
        }

        public int DPI
        {
            get
            {
                return _conversionFormat.DPI;
            }
        }

        public bool KeepAspectRatio
        {
            get
            {
                return _conversionFormat.KeepAspectRatio;
            }
        }

        internal IVConversionFormat(ConversionFormat conversionFormat, int fileId)
        {
            // Checked here because every getter dereferences _conversionFormat.
            if(conversionFormat == null) throw new NullReferenceException("Parameter conversionFormat can not be null");

            _conversionFormat = conversionFormat;
            _fileId = fileId;
        }
    }
}
