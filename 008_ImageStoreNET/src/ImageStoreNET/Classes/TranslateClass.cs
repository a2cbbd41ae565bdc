using System.Web;
using Se.AlteTec.Web;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes
{
	public static class TranslateClass
	{
		#region Methods
		public static string TranslateAndEncode(string key)
		{
			// HtmlEncode runs first and EscapeQuotes is applied to its output. The result carries
			// both encodings, so it must not be encoded again.
			return JScriptUtil.EscapeQuotes(HttpUtility.HtmlEncode(Translate(key)));
		}

		/// <summary>
		/// Uses the two-argument Translate, so a missing key yields defaultValue with no English
		/// fallback.
		/// </summary>
		public static string TranslateAndEncode(string key, string defaultValue)
		{
			return JScriptUtil.EscapeQuotes(HttpUtility.HtmlEncode(Translate(key, defaultValue)));
		}


		/// <summary>
		/// Translates and also JScript escapes and HTML encodes the result(!)
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public static string TranslateAndEncode(string key, string defaultValue, string language)
		{
			return JScriptUtil.EscapeQuotes(HttpUtility.HtmlEncode(Translate(key, defaultValue, language)));
		}
		
		/// <summary>
		/// Translates the key, falling back on English if no translation is found.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static string Translate(string key)
		{
			return TranslateWithEnglishFallback(key);
		}

		/// <summary>
		/// Translates using the current language. If the translation is not present
		/// the defaultValue is used. The default value does _not_ fallback on English. 
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static string Translate(string key, string defaultValue)
		{
			return DataFactory.Instance.IConfig.Translate(key, defaultValue);
		}

		/// <summary>
		/// Translates using the language specified. If the translation is not present in that
		/// language the defaultValue is used. The default value does _not_ fallback on English. 
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public static string Translate(string key, string defaultValue, string language)
		{
			return DataFactory.Instance.IConfig.Translate(key, defaultValue, language);
		}
		
		/// <summary>
		/// Translates using the language specified or defaults to a translation using English 
		/// if an item cannot be found in the specified language.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static string TranslateWithEnglishFallback(string key)
		{
			// "n/a" doubles as the not-found marker. A real translation equal to "n/a" also
			// triggers the English lookup, and "n/a" is returned when English lacks the key too.
			string translation = DataFactory.Instance.IConfig.Translate(key, "n/a");
			if(translation == "n/a") 
			{
				translation = DataFactory.Instance.IConfig.Translate(key, "n/a", "en");
			}
			return translation;
		}	

		/// <summary>
		/// Checks if a key is present in the language specified.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static bool Contains(string key)
		{
			// The cast picks the string overload. A null default is the only way to tell an absent
			// key apart, and only the current language is checked.
			string translation = DataFactory.Instance.IConfig.Translate(key, (string)null);
			bool present = translation != null;
			return present;
		}

		/// <summary>
		/// Translates the name of the album.
		/// </summary>
		/// <param name="albumId"></param>
		/// <returns></returns>
		public static string GetTranslatedAlbumName(int albumId)
		{
			// albumId is an int, so only digits and a minus sign go inside the quotes. Example: 7
			// gives /ImageStoreAlbums/AlbumName[@albumId='7'].
			string key = @"/ImageStoreAlbums/AlbumName[@albumId='" + albumId + "']";
			// Returns null when the current language has no entry; there is no English fallback
			// here.
			string translation = Translate( key, null );
			return translation;
		}

		/// <summary>
		/// Translates the name of the category.
		/// </summary>
		/// <param name="categoryId"></param>
		/// <returns></returns>
		public static string GetTranslatedCategoryName(int categoryId)
		{
			string key = @"/ImageStoreCategories/CategoryName[@categoryId='" + categoryId + "']";
			string translation = Translate( key, null );
			return translation;
		}
		
		/// <summary>
		/// Translates the name of the conversionFormat.
		/// </summary>
		/// <param name="conversionFormatId"></param>
		/// <returns></returns>
		public static string GetTranslatedConversionFormat(int conversionFormatId)
		{
			string key = @"/ImageStoreConversionFormats/ConversionFormatName[@conversionFormatId='" + conversionFormatId + "']";
			string translation = Translate( key, null );
			return translation;
		}

		/// <summary>
		/// Translates the name of the metadata.
		/// </summary>
		/// <param name="metaDataId"></param>
		/// <returns></returns>
		public static string GetTranslatedMetaDataName(int metaDataId)
		{
			string key = @"/ImageStoreMetaData/Heading[@metaDataId='" + metaDataId + "']";
			string translation = Translate( key, null );
			return translation;
		}
		#endregion
	}
}
