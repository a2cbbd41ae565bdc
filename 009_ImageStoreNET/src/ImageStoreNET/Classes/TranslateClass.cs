using System.Web;
using System.Xml.XPath;
using static EPiServer.Global;

namespace ImageStoreNET.Classes
{
	/// <summary>
	/// Translate class used for translation.
	/// </summary>
	public class TranslateClass
	{
		/// <summary>
		/// Only static members are used, so no instance is ever created.
		/// </summary>
		private TranslateClass()
		{
		}

		public static string Translate(string Key)
		{
		  // The key itself is passed as the fallback value.
		  return TranslateClass.Translate(Key, Key);
		}

		public static string Translate(string key, string defaultValue)
		{
      return EPLang.TranslateFallback(key, defaultValue);
		}

		/// <summary>
		/// This method just returns the translated string. To be sure the translation exists, use method 
		/// <see cref="TranslateClass.Contains">?</see>. 
		/// </summary>
		/// <example>
		/// string translation = TranslateClass.Translate("/ImageStoreAlbums/AlbumName[@albumId='1']", null, "en");
		/// if ( translation == null )
		/// {
		///    <i>The translation doesn't exist.</i>
		///    translation = "My notranslation";
		/// }
		/// </example>
		public static string Translate(string key, string defaultValue, string language)
		{
		  return EPLang.TranslateFallback( key, defaultValue, language );
		}

		/// <summary>
		/// Check if a key exists to be translated.
		/// </summary>
		/// <param name="key">Key to be translated</param>
		/// <returns>True if a translation exists</returns>
		public static bool Contains(string key)
		{
		  // Uses a null fallback, so a null result is read as "no translation".
		  string translation = EPLang.TranslateFallback( key, null );
		  return translation != null;
		}

		public static string GetTranslatedAlbumName(int albumId)
		{
		  // Keys are paths with an id predicate. Example: album 1 gives
		  // "/ImageStoreAlbums/AlbumName[@albumId='1']". The null default lets callers detect a
		  // missing name.
		  return TranslateClass.Translate( "/ImageStoreAlbums/AlbumName[@albumId='" + albumId + "']", null );
		}

		public static string GetTranslatedCategoryName(int categoryId)
		{
		  return TranslateClass.Translate( "/ImageStoreCategories/CategoryName[@categoryId='" + categoryId + "']", null );
		}

		public static string GetTranslatedConversionFormat(int conversionFormatId)
		{
		  return TranslateClass.Translate( "/ImageStoreConversionFormats/ConversionFormatName[@conversionFormatId='" + conversionFormatId + "']", null );
		}

		public static string GetTranslatedMetaDataName(int MetaDataId)
		{
      return TranslateClass.Translate( "/ImageStoreMetaData/Heading[@metaDataId='" + MetaDataId + "']", null );
		}

	}
}
