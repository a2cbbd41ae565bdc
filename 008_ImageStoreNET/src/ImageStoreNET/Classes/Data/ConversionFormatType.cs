/*
 * Offers static helpers for image conversion formats. They map a format name to
 * ConversionFormatTypes, a type to a display text or file extension, and two types to the one that
 * takes precedence. GetDescription indexes ConversionFormatDescriptions by the enum's numeric
 * value, so that array must follow the enum's order. MergeFormatTypes walks
 * ConversionFormatTypesOrderOfPrecedence from the front to find the weaker of two types.
 */
using System;
using System.IO;

namespace ImageStoreNET.Classes.Data
{
	#region Static factory class ConversionFormatTypeFactory

	public class ConversionFormatTypeFactory
	{
		public static string[] ConversionFormatDescriptions = new[] {"Gif", "Jpeg", "Tiff", "EPS", "PNG", "WebSafe", "Original"};
		/// <summary>
		/// Earlier entries lose a merge. For Tiff and Jpeg, Tiff is met first at index 3, so Jpeg
		/// wins; Gif, which comes last, beats every other type.
		/// </summary>
		private static readonly ConversionFormatTypes[] ConversionFormatTypesOrderOfPrecedence = new[]
																		{
																			ConversionFormatTypes.Unknown,
																			ConversionFormatTypes.Original,
																			ConversionFormatTypes.Eps,
																			ConversionFormatTypes.Tiff,
																			ConversionFormatTypes.WebSafe,
																			ConversionFormatTypes.Png,
																			ConversionFormatTypes.Jpeg,
																			ConversionFormatTypes.Gif
																		};

		// This is a 'static' factory class and is not meant to be instantiated
		private ConversionFormatTypeFactory()
		{
		}

		/// <summary>
		/// An enum value outside the array throws IndexOutOfRangeException, which the catch
		/// swallows, so "Unknown type" is returned.
		/// </summary>
		public static string GetDescription(ConversionFormatTypes type)
		{
			try
			{
				return ConversionFormatDescriptions[(int) type];
			}
			catch
			{
				// Do nothing - return default description!
			}

			return "Unknown type";
		}

		public static ConversionFormatTypes GetConversionFormatType(string formatName)
		{
			return GetConversionFormatType(formatName, ConversionFormatTypes.Unknown);
		}

		/// <summary>
		/// Matching ignores case through ToUpper but does not trim. "jpg" gives Jpeg, and "BMP"
		/// maps to Original. Null or an unknown name returns defaultType.
		/// </summary>
		public static ConversionFormatTypes GetConversionFormatType(string formatName, ConversionFormatTypes defaultType)
		{
			if (formatName == null)
				return defaultType;

			switch (formatName.ToUpper())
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
				case "BMP":
				case "ORIGINAL":
					return ConversionFormatTypes.Original;
			}

			return defaultType;
		}

		public static string GetFormatExtension(ConversionFormatTypes type, FileInfo originalFile)
		{
			return GetFormatExtension(type, originalFile.Extension);
		}

		/// <summary>
		/// Original and WebSafe take Path.GetExtension of the given string, so a full file name and
		/// a bare ".bmp" both work. Other unknown types return null.
		/// </summary>
		public static string GetFormatExtension(ConversionFormatTypes type, string originalFileExtension)
		{
			switch (type)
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
					return Path.GetExtension(originalFileExtension);
				case ConversionFormatTypes.WebSafe:
					string ext = Path.GetExtension(originalFileExtension);
					ext = (ext != null) ? ext.ToLower() : "";
					switch (ext)
					{
						case ".gif":
						case ".jpg":
						case ".jpeg":
						case ".png":
							// Returns the original extension with its original casing, not the
							// lowercased copy used for matching.
							return Path.GetExtension(originalFileExtension);
						case ".tif":
							return ".png";
						default:
							// Any extension not matched above, including ".tif", becomes ".png"
							// for WebSafe.
							return ".png";
					}
				default:
					return null; // Applies to unknown types
			}
		}

		/// <summary>
		/// This method returns the conversionformat with the 
		/// highest order of precedence of the two given formats
		/// </summary>
		public static ConversionFormatTypes MergeFormatTypes(ConversionFormatTypes a, ConversionFormatTypes b)
		{
			if (a == b)
				return a;

			foreach (ConversionFormatTypes c in ConversionFormatTypesOrderOfPrecedence)
			{
				if (a == c)
					return b;
				if (b == c)
					return a;
			}

			// Reached only when a type is missing from the precedence array, since any listed type
			// ends the loop early.
			throw new NotImplementedException("The conversionformatType " + a + " and " + b + " has no defined order of precedence!");
		}
	}

	#endregion
}
