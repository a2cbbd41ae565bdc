/*
 * Maps ImageVault handler URLs stored in page properties to data objects and files during
 * mirroring, and rewrites those URLs. A value counts as a handler URL only if it contains
 * "ImageVaultHandler.aspx". Exporting appends "~exp:" plus a virtual file path, and IsExported and
 * IsImported decide the state from that marker alone. Methods that rebuild the URL with UrlBuilder
 * first cut off that suffix. Each setter changes the given RawProperty in place and returns that
 * same object.
 */
using System;
using System.IO;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec;

namespace ImageVault.EPiServer5.Mirroring
{
	internal class MirroringPropertyURL : IMirroringProperty
	{
		public MirroringPropertyURL()
		{
		}

		#region IMirroringProperty Members

		/// <summary>
		/// Returns null for empty values and for non-handler URLs. Otherwise the Id parsed from the
		/// URL is looked up, and whatever the lookup leaves in the out parameter is returned.
		/// </summary>
		public DataObject GetDataObject(RawProperty rawProperty)
		{
		
			string url = rawProperty.Value;

			if(string.IsNullOrEmpty(url) || !url.Contains("ImageVaultHandler.aspx")) {
				return null;
			}
			else {
				UrlBuilder builder = UrlBuilder.ParseUrl(rawProperty.Value);
				DataObject dataObject; 
				DataFactory.Instance.GetDataObject(builder.Id, out dataObject);
				return dataObject;
			}
		}

		public FileInfo GetExportingFile(RawProperty rawProperty) {
			string url = rawProperty.Value;
			if(!url.Contains("ImageVaultHandler.aspx")) {
				return null;
			}
			else {
				return ImageStoreNET.PluginStartup.ParseUrlAndGetImage(rawProperty.Value);
			}
		}

		/// <summary>
		/// Returns everything after the last "exp:", so "...~exp:/mirror/a.jpg" gives
		/// "/mirror/a.jpg". Returns null when the marker is absent.
		/// </summary>
		public string GetVirtualFilename(RawProperty rawProperty) {
			if(IsExported(rawProperty)) {
				string url = rawProperty.Value;
				return url.Substring(url.LastIndexOf("exp:")+4);
			}
			else {
				return null;
			}
		}

		public RawProperty SetNewId(RawProperty rawProperty, string newId) {
			string url = rawProperty.Value;
			if(!url.Contains("ImageVaultHandler.aspx")) {
				return rawProperty;
			}
			else {
				int newIdValue;
				// A newId that is not an integer leaves newIdValue at 0, and only the library
				// branch below uses it.
				int.TryParse(newId, out newIdValue);
				
				if(url.Contains("exp:")) {
					// Subtracting one also cuts the "~" that SetImageFileName puts before "exp:",
					// so "h.aspx?id=3~exp:/m/a.jpg" becomes "h.aspx?id=3".
					url = url.Substring(0, url.IndexOf("exp:")-1);
				}
				UrlBuilder builder = UrlBuilder.ParseUrl(url);
            
				// External documents are addressed by file name, so the new id goes into Filename
				// and Id becomes -1. Library documents get the numeric id and an empty file name.
				if(builder.StorageType == ImageStorageTypes.External) {
					// This is an exported document, needs to update the ID to the
					// new one in the new IV project
					builder.Filename = newId;
					builder.Id = -1;
				} else {
					builder.Filename = "";
					builder.Id = newIdValue;
				}
            
				// And update the property
				rawProperty.Value = builder.ToString();
				return rawProperty;
			}
		}

		public bool IsImported(RawProperty rawProperty) {
			return !rawProperty.Value.Contains("exp:");
		}

		public bool IsExported(RawProperty rawProperty) {
			return rawProperty.Value.Contains("exp:");
		}


		public RawProperty SetImageFileName(RawProperty rawProperty, string filename) {
			if(!string.IsNullOrEmpty(rawProperty.Value)	&& rawProperty.Value.Contains("ImageVaultHandler.aspx")) {
				if(rawProperty.Value.Contains("exp:")) {
					// Drops an earlier export suffix so a second export replaces the path instead
					// of appending another one.
					rawProperty.Value = rawProperty.Value.Substring(0, rawProperty.Value.IndexOf("exp:")-1);
				}
				// Export the url
				rawProperty.Value = rawProperty.Value + "~exp:" 
					+ UriUtil.EnsureSlashAtEnd(DataFactory.Instance.MirroringVirtualPath) + filename;
			}
			return rawProperty;
		}



		public ImageStorageTypes GetImportImageStorageTypes(RawProperty rawProperty) {
			if(!string.IsNullOrEmpty(rawProperty.Value)	&& rawProperty.Value.Contains("ImageVaultHandler.aspx")) {
				string url = rawProperty.Value;
				UrlBuilder builder = UrlBuilder.ParseUrl(url);
				if(builder.StorageType == ImageStorageTypes.External) {
					return ImageStorageTypes.External;
				}
			}
			return ImageStorageTypes.Original; // Default ImageVault "library document"
		}

		public ConversionFormat GetExportConversionFormat(RawProperty rawProperty) {
			if(!string.IsNullOrEmpty(rawProperty.Value)	&& rawProperty.Value.Contains("ImageVaultHandler.aspx")) {
				string url = rawProperty.Value;
				UrlBuilder builder = UrlBuilder.ParseUrl(url);
				// A format id of zero or less means no conversion, so null is returned without a
				// lookup. Otherwise the first format in the document's album with a matching id is
				// returned, or null if none matches.
				if(builder.ConversionFormatId > 0) {
					// Find the conversion format in the album of the document
					DataObject dataObject;
					DataFactory.Instance.GetDataObject(builder.Id, out dataObject);
          
					foreach (ConversionFormat f in dataObject.Album.ConversionFormats) {
						if(f.ConversionFormatId == builder.ConversionFormatId) {
							return f;
						}                     
					}
				}
			}
			return null;
		}

		public RawProperty SetImportConversionFormat(RawProperty rawProperty, int formatId) {
			// Format ids of zero or less leave the property untouched. A positive id also removes
			// any export suffix, because the URL is rebuilt from the stripped string.
			if(formatId > 0) {
				string url = rawProperty.Value;
				if(url.Contains("exp:")) {
					url = url.Substring(0, url.IndexOf("exp:")-1);
				}
				UrlBuilder builder = UrlBuilder.ParseUrl(url);
				builder.ConversionFormatId = formatId;
				rawProperty.Value = builder.ToString();
			}
			return rawProperty;
		}

		/// <summary>
		/// Returns the source property unchanged.
		/// </summary>
		public RawProperty Initialize(object sender, TransformPropertyEventArgs e) {
			return e.PropertySource;
		}
		#endregion
	}
}
