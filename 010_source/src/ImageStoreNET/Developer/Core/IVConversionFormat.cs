#region Imports

using System;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

#endregion

namespace ImageStoreNET.Developer.Core
{
	#region IVConversionFormat

	/// <summary>
	/// Contains data about a conversion format
	/// </summary>
	public class IVConversionFormat
	{
		#region Private members

		/// <summary>
		/// Only _conversionFormat and _fileId are set by the constructor. _name and _linkURL are
		/// caches that are filled on first read.
		/// </summary>
		private ConversionFormat _conversionFormat;
		private int _fileId;
		private string _name;
		private string _linkURL;
		private double _aspectRatio;

		#endregion

		/// <summary>
		/// The conversion format id
		/// </summary>
		public int ConversionFormatId
		{
			get
			{
				return _conversionFormat.ConversionFormatId;
			}
		}

		/// <summary>
		/// The name of the format
		/// </summary>
		public string Name
		{
			get
			{
				if(_name == null)
					_name = _conversionFormat.TranslatedName;
				return _name;
			}
		}

		/// <summary>
		/// A linkURL including the conversion format
		/// </summary>
		public string LinkURL
		{
			get
			{
				// Built once from the file id and this format's id, then cached for the life of
				// the instance.
				if(_linkURL == null)
				{
					UrlBuilder ub = UrlBuilder.Create();
					ub.Id = _fileId;
					ub.ConversionFormatId = ConversionFormatId;
					_linkURL = ub.ToString();
				}
				return _linkURL;
			}
		}

		/// <summary>
		/// The height
		/// </summary>
		public int Height
		{
			get
			{
				return _conversionFormat.Height;
			}
		}

		/// <summary>
		/// The width
		/// </summary>
		public int Width
		{
			get
			{
				return _conversionFormat.Width;
			}
		}

		/// <summary>
		/// The DPI
		/// </summary>
		public int DPI
		{
			get
			{
				return _conversionFormat.DPI;
			}
		}

		/// <summary>
		/// Designates if the aspect ratio should be kept
		/// </summary>
		public bool KeepAspectRatio
		{
			get
			{
				return _conversionFormat.KeepAspectRatio;
			}
		}

		/// <summary>
		/// The aspect ratio
		/// </summary>
		public decimal AspectRatio
		{
			get
			{
				return _conversionFormat.AspectRatio;
			}
		}

        /// <summary>
        /// Obsolete use Format property instead, or Extension on a IVFileData object
        /// </summary>
        [Obsolete("Obsolete use Format property instead, or Extension on a IVFileData object", true)]
        public string Extension
        {
            get
            {
                // Marked obsolete as an error, so code that references it does not compile.
                // Returns null when the file id no longer resolves.
                DataObject dataObject;
                DataFactory.Instance.GetDataObject(_fileId, out dataObject);
                if (dataObject == null)
                    return null;
                return dataObject.FormatInfo.Format;
            }
        }

        /// <summary>
        /// The format
        /// </summary>
        public string Format
        {
            get
            {
                // Returns the enum member name of the format type. Enum.GetName returns null for a
                // value that has no named member.
                return Enum.GetName(typeof(ConversionFormatTypes), _conversionFormat.ConversionFormatType);
            }
        }

		/// <summary>
		/// The compression quality (0-100), valid for conversion formats with format jpg
		/// </summary>
		public int CompressionQuality
		{
			get
			{
				return _conversionFormat.CompressionQuality;
			}
		}

		/// <summary>
		/// fileId is not validated. It is used only to build LinkURL.
		/// </summary>
		internal IVConversionFormat(ConversionFormat conversionFormat, int fileId)
		{
			if(conversionFormat == null)
				throw new NullReferenceException("Parameter conversionFormat can not be null");
			_conversionFormat = conversionFormat;
			_fileId = fileId;
		}

		internal ConversionFormat GetConversionFormat()
		{
			return _conversionFormat;
		}
	}
	#endregion
}
