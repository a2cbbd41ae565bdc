using System;

using Se.AlteTec;


namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// One row of an order: the original image, the conversion format chosen for it, and the raw
	/// format info. All values are fixed at construction.
	/// </summary>
	public class ShoppingOrderRow
	{
        #region Fields

        private int _id = 0;
        private int _imageOriginalId = 0;
        private int _conversionFormatId = 0;
        private string _imagePath = "";
        private string _thumbNailPath = "";
        private string _conversionFormatName = "";
        private string _title = "";
        /// <summary>
        /// Null means FormatInfo has not been parsed yet.
        /// </summary>
        private FormatInfo _formatInfoHash = null;
        private string _formatInfo = "";

        #endregion Fields

        #region Properties

        public static Type Type
        {
            get { return _dummy.GetType(); }
        }

        public int Id
        {
            get { return _id; }
        }

        /// <summary>
        /// The id of the original image this orderrow is based on.
        /// </summary>
        public int ImageOrginalId
        {
            get { return _imageOriginalId; }
        }

        public int ConversionFormatId
        {
            get { return _conversionFormatId; }
        }

        /// <summary>
        /// Path to original image. Always use resolved path (HttpUtilMediumTrust.Resolve) when presenting path.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
        }

        /// <summary>
        /// Path to the original image's thumbnail. Always use resolved path (HttpUtilMediumTrust.Resolve) when presenting path.
        /// </summary>
        public string ThumbNailPath
        {
            get { return _thumbNailPath; }
        }

        public string ConversionFormatName
        {
            get { return _conversionFormatName; }
        }

        public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Information about how the image may be changed, parsed into a FormatInfo.
        /// </summary>
        public FormatInfo FormatInfoHash
        {
            get 
            {
                // Parsed once, on first read. _formatInfo is set only by the constructor, so the
                // cached result never goes stale. Inside this class, new FormatInfo names the
                // type, while this.FormatInfo is the string property.
                if (_formatInfoHash == null)
                {
                    _formatInfoHash = new FormatInfo(this.FormatInfo);
                }

                return _formatInfoHash;
            }
        }

        /// <summary>
        /// Information about how the image may be changed. The data needs to be parsed before it can be used.
        /// </summary>
        public string FormatInfo
        {
            get { return _formatInfo; }
        }

        #endregion Properties

        #region Constructors
        
        /// <summary>
        /// Strings are stored as passed, so a null here replaces the "" field default.
        /// </summary>
        public ShoppingOrderRow(int id, int imageOriginalId, int conversionFormatId, string imagePath, string thumbNailPath, string conversionFormatName, string title, string formatInfo)
        {
            _id = id;
            _imageOriginalId = imageOriginalId;
            _conversionFormatId = conversionFormatId;
            _imagePath = imagePath;
            _thumbNailPath = thumbNailPath;
            _conversionFormatName = conversionFormatName;
            _title = title;
            _formatInfo = formatInfo;
        }

        #endregion Constructors

        #region Private fields

        /// <summary>
        /// Exists only so Type can return typeof(ShoppingOrderRow).
        /// </summary>
        private static ShoppingOrderRow _dummy = new ShoppingOrderRow(0, 0, 0, null, null, null, null, null);

        #endregion Private fields

    }
}
