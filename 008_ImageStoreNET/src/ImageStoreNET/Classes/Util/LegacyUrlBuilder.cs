/*
 * Converts between UrlBuilder settings and legacy image urls of the form PreUrl, then key_value
 * segments joined by "/", then PostUrl. The string constructor uses GetUrlData to pull out the
 * part between the two markers and reads each setting from it, falling back to a default for each
 * one. CreateUrl does the reverse: it writes every parameter, then drops those still at their
 * defaults, so parsing and building the same settings gives the same url. FindImagesInData and
 * IsValidUrl find or test urls by the same markers. Both markers depend on
 * DataFactory.ApplicationBasePath, which is read again each time.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Web;

using Se.AlteTec;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Classes.Util
{
	/// <summary>
	/// URL Builder for the legacy ImageStore url format, where all parameters are written
	/// as key_value pairs between PreUrl and PostUrl:
	/// ~/ImageVault/Images/id_120/width_100/height_100/ImageVaultHandler.aspx
	/// </summary>
	public class LegacyUrlBuilder : UrlBuilder
	{
		// This is the post url path, it has to be in sync with the ImageVaultHandler
		private const string UrlFile = "ImageVaultHandler.aspx";

		/// <summary>
		/// Gets the PreUrl string used by the legacy urls.
		/// </summary>
		public static string PreUrl
		{
			get { return DataFactory.ApplicationBasePath + "ImageVault/Images/"; }
		}

		/// <summary>
		/// Gets the PostUrl string used by the legacy urls.
		/// </summary>
		public static string PostUrl
		{
			get { return UrlFile; }
		}

		internal LegacyUrlBuilder()
		{
		}

		/// <summary>
		/// Throws ArgumentNullException on null and ArgumentException when no PreUrl…PostUrl span
		/// is found. Settings that are absent or cannot be parsed keep zero, null or the defaults
		/// given below.
		/// </summary>
		internal LegacyUrlBuilder(string url)
		{
			if ( url == null ) throw new ArgumentNullException("url");

			string urlData = GetUrlData(url);

			if ( urlData == null ) throw new ArgumentException("The supplied url '" + url + "' is not a valid LegacyUrlBuilder url.");

			// The data is split into pairs on "/" and each pair into key and value on "_", with
			// each part url-decoded. For example, "id_120/width_100" gives 120 and 100.
			HashtableString parms = HashtableString.Parse(urlData, "_", "/", HttpUtility.UrlDecode);

			Id = StringUtil.ToInt(parms[ParameterId], 0);

			Filename = parms[ParameterFilename];
			StorageType = ImageStorageTypesParser.Parse(parms[ParameterStorageType], ImageStorageTypes.Original);

			OrderId = StringUtil.ToInt(parms[ParameterOrderId], 0);
			// Any positive order id overrides the storage type parsed just above, so a url with an
			// order is always read as a shopping order file.
			if ( OrderId > 0 )
			{
				StorageType = ImageStorageTypes.ShoppingOrder;
			}
			HistoryId = StringUtil.ToInt32(parms[ParameterHistoryId], 0);

			AddImageScope(ParseImageScopes(parms[ParameterImageScope, null]));
			if ( parms[ParameterIconThumb, null] != null )
				AddImageScope(ImageScopes.IconThumbnail);
			if ( parms[ParameterSmallThumb, null] != null )
				AddImageScope(ImageScopes.SmallThumbnail);
			if ( parms[ParameterBigThumb, null] != null )
				AddImageScope(ImageScopes.BigThumbnail);
			if ( parms[ParameterLinkIconImage, null] != null )
				AddImageScope(ImageScopes.LinkIconImage);
			if ( parms[ParameterLegacyDownload, null] != null )
				AddImageScope(ImageScopes.Download);

			Width = StringUtil.ToInt(parms[ParameterWidth], 0);
			Height = StringUtil.ToInt(parms[ParameterHeight], 0);
			Dpi = StringUtil.ToInt(parms[ParameterDpi], 0);
			AspectRatio = ImageUtil.ParseDecimal(parms[ParameterAspectRatio], 0);
			// PreserveAspectRatio is on unless the parameter is "0", and UnsharpMask is off unless
			// present and not "0". CreateUrl writes these only when they differ from these
			// defaults.
			PreserveAspectRatio = parms[ParameterPreserveAspectRatio, "1"] != "0";
			UnsharpMask = parms[ParameterUnsharpMask, "0"] != "0";
			CompressionQuality = StringUtil.ToInt(parms[ParameterCompressionQuality], 0);
			ConversionFormatType = ConversionFormatTypeFactory.GetConversionFormatType(parms[ParameterConversionFormatType], ConversionFormatTypes.Original);
			ICCProfile = parms[ParameterICCProfile, null];

			// Last, since changing the format parameters above resets the conversion format
			ConversionFormatId = StringUtil.ToInt32(parms[ParameterLegacyConversionFormatId], 0);
		}

		/// <summary>
		/// Starts from every entry in Parameters, then overwrites scope, filename and storage type,
		/// and removes each optional key whose value is zero, negative, null or the default. An id
		/// of 0 therefore leaves no id segment in the url.
		/// </summary>
		protected override string CreateUrl()
		{
			HashtableString parms = new HashtableString();
			foreach ( DictionaryEntry entry in Parameters )
			{
				parms[(string)entry.Key] = (string)entry.Value;
			}

			// We only need scope if it is different from the default scope
			if ( Scope != ImageScopes.None )
				parms[ParameterImageScope] = "" + (int)Scope;
			else
				parms.Remove(ParameterImageScope);

			if ( Filename != null )
			{
				parms[ParameterFilename] = Filename;
				parms[ParameterStorageType] = StorageType.ToString();
			}
			else
			{
				parms.Remove(ParameterFilename);
				parms.Remove(ParameterStorageType);
			}

			// Now remove the optional parameters if they are not present
			if ( ICCProfile == null )
				parms.Remove(ParameterICCProfile);
			if ( Id <= 0 )
				parms.Remove(ParameterId);
			if ( OrderId <= 0 )
				parms.Remove(ParameterOrderId);
			if ( ConversionFormatId <= 0 )
				parms.Remove(ParameterLegacyConversionFormatId);
			if ( HistoryId <= 0 )
				parms.Remove(ParameterHistoryId);
			if ( Width <= 0 )
				parms.Remove(ParameterWidth);
			if ( Height <= 0 )
				parms.Remove(ParameterHeight);
			if ( Dpi <= 0 )
				parms.Remove(ParameterDpi);
			if ( CompressionQuality <= 0 )
				parms.Remove(ParameterCompressionQuality);
			if ( AspectRatio == 0 )
				parms.Remove(ParameterAspectRatio);
			if ( !UnsharpMask )
				parms.Remove(ParameterUnsharpMask);
			if ( PreserveAspectRatio )
				parms.Remove(ParameterPreserveAspectRatio);
			if ( ConversionFormatType == ConversionFormatTypes.Original )
				parms.Remove(ParameterConversionFormatType);

			// Create a string and encode it
			string s = parms.ToString("_", "/", HttpUtility.UrlEncode);

			// This fails when all parameters were removed, because the url would then be only
			// PreUrl followed by "/" and PostUrl.
			if ( s.Length == 0 )
				throw new ArgumentException("Can't create an empty ImageUrl");

			// For example, the data "id_120/width_100" becomes ApplicationBasePath +
			// "ImageVault/Images/id_120/width_100/ImageVaultHandler.aspx".
			return PreUrl + s + "/" + PostUrl;
		}

		protected override UrlBuilder[] FindImagesInData(string data)
		{
			// Both markers are escaped so that characters such as "." match literally. The lazy
			// ".*?" ends each match at the nearest PostUrl, so two urls in the same text give two
			// matches, and the match ignores case.
			MatchCollection mc = Regex.Matches(data, Regex.Escape(PreUrl) + ".*?" + Regex.Escape(PostUrl), RegexOptions.IgnoreCase);

			UrlBuilder[] builders = new UrlBuilder[mc.Count];

			for ( int i = 0; i < builders.Length; i++ )
			{
				builders[i] = ParseUrl(mc[i].Groups[0].Value);
			}

			return builders;
		}

		public static bool IsValidUrl(string url)
		{
			return GetUrlData(url) != null;
		}

		private static string GetUrlData(string url)
		{
			if ( string.IsNullOrEmpty(url) ) return null;

			// The pattern is not anchored, so a url with a host or query around it still matches.
			// The lazy group leaves out the optional slash before PostUrl:
			// "…/Images/id_1/width_2/ImageVaultHandler.aspx" gives "id_1/width_2".
			Match match = Regex.Match(url, Regex.Escape(PreUrl) + "(.+?)/?" + Regex.Escape(PostUrl), RegexOptions.IgnoreCase);

			if ( !match.Success ) return null;

			return match.Groups[1].Value;
		}
	}
}
