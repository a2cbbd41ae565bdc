/*
 * Holds one read-only row of a shopping order: the row id, the original image id, the conversion
 * format id, the image and thumbnail paths, the format name and the title. The constructor sets
 * them all once. FormatInfo is looked up from the original image through DataFactory on first
 * access and kept.
 */
namespace ImageStoreNET.Classes.Data
{
	public class ShoppingOrderRow
	{
		[System.Obsolete("Use typeof(ShoppingOrderRow) instead")]
		public static System.Type Type
		{
			get { return typeof (ShoppingOrderRow); }
		}

		public int Id { get; private set; }
		public int ImageOrginalId { get; private set; }
		public int ConversionFormatId { get; private set; }
		
		public string ImagePath
		{
			get { return _imagePath; }
		}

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

		public DataObjectFormatInformation FormatInfo
		{
			get
			{
				// If no data object is found, _formatInfo stays null and the next read tries the
				// lookup again.
				if (_formatInfo == null)
				{
                    DataObject dataObject;
                    DataFactory.Instance.GetDataObject(ImageOrginalId, out dataObject);
                    if (dataObject != null) _formatInfo = dataObject.FormatInfo;
				}
				return _formatInfo;
			}
		}

		/// <summary>
		/// The constructor always overwrites these, so passing null leaves the property null rather
		/// than "".
		/// </summary>
		private readonly string _imagePath = "";
		private readonly string _thumbNailPath = "";
        private readonly string _conversionFormatName = "";
        private readonly string _title = "";
	    private DataObjectFormatInformation _formatInfo;

	    public ShoppingOrderRow(int id, int imageOriginalId, int conversionFormatId, string imagePath, string thumbNailPath, string conversionFormatName, string title)
		{
			Id = id;
			ImageOrginalId = imageOriginalId;
			ConversionFormatId = conversionFormatId;
			_imagePath = imagePath;
			_thumbNailPath = thumbNailPath;
			_conversionFormatName = conversionFormatName;
			_title = title;
		}
	}
}
