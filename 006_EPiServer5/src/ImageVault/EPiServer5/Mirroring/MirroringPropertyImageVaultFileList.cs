/*
 * Maps a comma-separated image-list property value to the mirroring interface, tolerating one
 * trailing comma. An entry containing "exp:" is treated as exported, carrying a virtual path after
 * that marker; an entry without it is an image id. Most methods act on the first unmarked entry:
 * it is the image to export, the entry that receives a filename, and the boundary for finding the
 * path or id to replace. Values rebuilt by SetNewId and SetImageFileName always end with a
 * trailing comma.
 */
using System;
using System.Linq;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using ImageStoreNET.Classes.Data;
using Se.AlteTec;
using System.IO;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Handlers;

namespace ImageVault.EPiServer5.Mirroring
{
	class MirroringPropertyImageVaultFileList : IMirroringProperty
	{
		#region IMirroringProperty Members

		/// <summary>
		/// Returns the object for the first unmarked entry, or null when every entry is marked. An
		/// entry that fails TryParse yields 0. Example: "12exp:/m/a.jpg,34," resolves to object 34.
		/// </summary>
		public DataObject GetDataObject(RawProperty rawProperty)
		{
			string propValue = rawProperty.Value;

			//remove last , if there is one
			if (propValue.EndsWith(","))
				propValue = propValue.Substring(0, propValue.Length - 1);

			string[] ids = propValue.Split(',');
			for (int i = 0; i < ids.Length; i++)
				if (!ids[i].Contains("exp:"))
				{
					DataObject dataObject = null;
					int imageVaultId;

					int.TryParse(ids[i], out imageVaultId);

					if (imageVaultId != -1)
						DataFactory.Instance.GetDataObject(imageVaultId, out dataObject);

					return dataObject;
				}

			return null;
		}

		/// <summary>
		/// Picks the same entry as GetDataObject, builds an image URL for its id and resolves that
		/// URL to a file.
		/// </summary>
		public FileInfo GetExportingFile(RawProperty rawProperty)
		{
			string propValue = rawProperty.Value;

			//remove last , if there is one
			if (propValue.EndsWith(","))
				propValue = propValue.Substring(0, propValue.Length - 1);

			string[] ids = propValue.Split(',');
			for (int i = 0; i < ids.Length; i++)
				if (!ids[i].Contains("exp:"))
				{
					FileInfo file = null;
					int imageVaultId;

					int.TryParse(ids[i], out imageVaultId);

					if (imageVaultId != -1)
					{
						UrlBuilder builder = UrlBuilder.Create();
						builder.Id = imageVaultId;
						file = ImageStoreNET.PluginStartup.ParseUrlAndGetImage(builder.ToString());
					}
					return file;
				}

			return null;
		}

		/// <summary>
		/// index ends one before the first unmarked entry, or at the last entry when all are
		/// marked. The text after its last "exp:" is returned. Example: "12exp:/m/a.jpg,34" gives
		/// index 0, so "/m/a.jpg"; a leading unmarked entry gives -1 and null.
		/// </summary>
		public string GetVirtualFilename(RawProperty rawProperty)
		{
			int index = 0;
			string propValue = rawProperty.Value;

			//remove last , if there is one
			if (propValue.EndsWith(","))
				propValue = propValue.Substring(0, propValue.Length - 1);

			string[] ids = propValue.Split(',');
			for (int i = 0; i < ids.Length; i++)
			{
				index = i;
				if (!ids[i].Contains("exp:"))
				{
					index--;
					break;
				}
			}

			if (index < 0)
				return null;

			return ids[index].Substring(ids[index].LastIndexOf("exp:") + 4);
		}

		/// <summary>
		/// Chooses the entry the same way as GetVirtualFilename and replaces the whole entry,
		/// marker included. Example: "12exp:/m/a.jpg,34" with newId "99" becomes "99,34,".
		/// </summary>
		public RawProperty SetNewId(RawProperty rawProperty, string newId)
		{
			int index = 0;
			string propValue = rawProperty.Value;

			//remove last , if there is one
			if (propValue.EndsWith(","))
				propValue = propValue.Substring(0, propValue.Length - 1);

			string[] ids = propValue.Split(',');
			for (int i = 0; i < ids.Length; i++)
			{
				index = i;
				if (!ids[i].Contains("exp:"))
				{
					index--;
					break;
				}
			}

			if (index < 0)
				return rawProperty;

			ids[index] = newId;

			string value = "";

			for (int i = 0; i < ids.Length; i++)
				value += ids[i] + ",";

			rawProperty.Value = value;

			return rawProperty;
		}

		/// <summary>
		/// True only when no entry carries the marker.
		/// </summary>
		public bool IsImported(RawProperty rawProperty)
		{
			string value = rawProperty.Value;

			//remove last , if there is one
			if (value.EndsWith(","))
				value = value.Substring(0, value.Length - 1);


			foreach (string s in value.Split(','))
				if (s.Contains("exp:"))
					return false;

			return true;


		}

		/// <summary>
		/// True only when every entry carries the marker.
		/// </summary>
		public bool IsExported(RawProperty rawProperty)
		{
			string value = rawProperty.Value;

			//remove last , if there is one
			if (value.EndsWith(","))
				value = value.Substring(0, value.Length - 1);

			foreach (string s in value.Split(','))
				if (!s.Contains("exp:"))
					return false;

			return true;
		}

		/// <summary>
		/// Marks only the first unmarked entry. Example: "34,56," with mirroring path "/mirror/"
		/// and filename "a.jpg" becomes "34exp:/mirror/a.jpg,56,".
		/// </summary>
		public RawProperty SetImageFileName(RawProperty rawProperty, string filename)
		{
			string propValue = rawProperty.Value;

			//remove last , if there is one
			if (propValue.EndsWith(","))
				propValue = propValue.Substring(0, propValue.Length - 1);

			string[] ids = propValue.Split(',');
			
			for (int i = 0; i < ids.Length; i++)
			{
				if (!ids[i].Contains("exp:"))
				{
					ids[i] = ids[i] + "exp:" + UriUtil.EnsureSlashAtEnd(DataFactory.Instance.MirroringVirtualPath) + filename;
					break;
				}
			}

			string value = "";

			for (int i = 0; i < ids.Length; i++)
				value += ids[i] + ",";

			rawProperty.Value = value;

			return rawProperty;
		}

		/// <summary>
		/// Imports always use the original image, whatever the property holds.
		/// </summary>
		public ImageStorageTypes GetImportImageStorageTypes(RawProperty rawProperty)
		{
			return ImageStorageTypes.Original;
		}

		public ConversionFormat GetExportConversionFormat(RawProperty rawProperty)
		{
			return null;
		}

		/// <summary>
		/// Returns the property unchanged; the format id is not applied.
		/// </summary>
		public RawProperty SetImportConversionFormat(RawProperty rawProperty, int formatId)
		{
			return rawProperty;
		}

		#endregion

		#region IMirroringProperty Members


		/// <summary>
		/// Returns the source property from the event unchanged.
		/// </summary>
		public RawProperty Initialize(object sender, TransformPropertyEventArgs e)
		{
			return e.PropertySource;
		}

		#endregion

	}
}
