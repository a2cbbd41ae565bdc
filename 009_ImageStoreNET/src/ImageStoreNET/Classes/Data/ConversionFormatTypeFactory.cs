/*
 * Converts between ConversionFormatTypes values and their names, descriptions and file extensions,
 * and decides which type wins when two formats are merged. Name parsing ignores case and accepts
 * common spellings, and merging walks a fixed precedence table.
 */
using System;
using System.IO;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for ConversionFormatTypeFactory.
	/// </summary>
	public class ConversionFormatTypeFactory
	{
		private ConversionFormatTypeFactory()
		{}

		public static string[] ConversionFormatDescriptions = new string[]{"Gif", "Jpeg", "Tiff", "EPS", "PNG", "WebSafe", "Original"}; 
		
		/// <summary>
		/// Uses the enum's numeric value as an index into ConversionFormatDescriptions, so the
		/// array order must follow the enum. Values outside the array give "Unknown type".
		/// </summary>
		public static string GetDescription(ConversionFormatTypes type)
		{
			try
			{
				return ConversionFormatDescriptions[ (int)type ] ;
			}
			catch{}
			return "Unknown type";
		}
		#region "Conversion format type"

		public static ConversionFormatTypes GetConversionFormatType( string formatName )
		{
			return GetConversionFormatType( formatName, ConversionFormatTypes.Unknown );
		}

		/// <summary>
		/// JPG/JPEG and TIF/TIFF are accepted as synonyms; null or unmatched names give
		/// defaultType.
		/// </summary>
		public static ConversionFormatTypes GetConversionFormatType( string formatName, ConversionFormatTypes defaultType )
		{
			if(formatName == null)
			{
				return defaultType;
			}
			
			switch( formatName.ToUpper() )
			{
				case "JPEG":
				case "JPG":
					return ConversionFormatTypes.Jpeg;
				case "GIF":
					return ConversionFormatTypes.Gif;
				case "EPS":
					return ConversionFormatTypes.Eps;
				case "TIF":
				case "TIFF":
					return ConversionFormatTypes.Tiff;
				case "PNG":
					return ConversionFormatTypes.Png;
				case "WEBSAFE":
					return ConversionFormatTypes.WebSafe;
				case "ORIGINAL":
					return ConversionFormatTypes.Original;
			}
			return defaultType;
		}

		/// <summary>
		/// originalFile is read only for Original and WebSafe. Original returns the file's
		/// extension with its leading dot and its case kept; Unknown returns null.
		/// </summary>
		public static string GetFormatExtension( ConversionFormatTypes type, FileInfo originalFile)
		{
			switch( type )
			{
				case ConversionFormatTypes.Gif:
					return ".gif";
				case ConversionFormatTypes.Jpeg:
					return ".jpg";
				case ConversionFormatTypes.Tiff:
					return ".tif";
				case ConversionFormatTypes.Eps:
					return ".eps";
				case ConversionFormatTypes.Png:
					return ".png";
				case ConversionFormatTypes.Original:
					return originalFile.Extension;
				case ConversionFormatTypes.WebSafe:
                    string imgExtension = originalFile.Extension;
                    if(imgExtension != null)
                    {
						imgExtension = imgExtension.ToLower();
                    }
                    else
                    {
                        imgExtension = "";
                    }
                    // Web-friendly originals keep their own extension, so ".PNG" stays ".PNG";
                    // anything else, such as ".tif", becomes ".jpg".
                    switch( imgExtension )
					{
						case ".gif":
						case ".jpg":
						case ".jpeg":
						case ".png":
							return originalFile.Extension;
						default:
							return ".jpg";
					}
				default:
					return null;
			}
		}

		private static ConversionFormatTypes[] ConversionFormatTypesOrderOfPrecedence = new ConversionFormatTypes[] { ConversionFormatTypes.Unknown, ConversionFormatTypes.Original, ConversionFormatTypes.Eps, ConversionFormatTypes.Tiff, ConversionFormatTypes.WebSafe, ConversionFormatTypes.Png, ConversionFormatTypes.Jpeg, ConversionFormatTypes.Gif };
		/// <summary>
		/// The type found earlier in the precedence array loses, so later entries win. Jpeg with
		/// Png gives Jpeg, Tiff with Original gives Tiff, and Gif beats every listed type. The
		/// exception is reached only when neither type is in the array.
		/// </summary>
		public static ConversionFormatTypes MergeFormatTypes( ConversionFormatTypes a, ConversionFormatTypes b )
		{
			if(a == b)
			{
				return a;
			}
			foreach( ConversionFormatTypes type in ConversionFormatTypesOrderOfPrecedence )
			{
				if( a == type )
				{
					return b;
				}
				if( b == type )
				{
					return a;
				}
			}
			throw new NotImplementedException("The conversionformatType " + a.ToString() + " and " + b.ToString() + " has no defined order of precedence!");
		}
		#endregion
	}
}
