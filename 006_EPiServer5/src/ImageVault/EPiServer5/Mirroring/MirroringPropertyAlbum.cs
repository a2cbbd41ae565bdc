/*
 * Converts an album property for page mirroring between a numeric album id and an exported form,
 * "exp:" followed by the slash-separated album names from the top down. SetImageFileName produces
 * the exported form, and SetNewId resolves it back to an id, creating any albums that are missing.
 * The "exp:" marker alone decides IsExported and IsImported, and the remaining members return null
 * or pass their input through.
 */
using System;
using System.IO;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using ImageStoreNET.Classes.Data;

namespace ImageVault.EPiServer5.Mirroring
{
	internal class MirroringPropertyAlbum : IMirroringProperty
	{
		public DataObject GetDataObject(RawProperty rawProperty)
		{
			return null;
		}

		public FileInfo GetExportingFile(RawProperty rawProperty)
		{
			return null;
		}

		public string GetVirtualFilename(RawProperty rawProperty)
		{
			return null;
		}

		public RawProperty SetNewId(RawProperty rawProperty, string newId)
		{
			Album album = DataFactory.Instance.RootAlbum;
			// For "exp:Root/Photos/Summer" the parts are Root, Photos and Summer; the first part
			// is skipped when it equals the root album's name ignoring case.
			string[] paths = rawProperty.Value.Replace("exp:", "").Split(new char[] { '/' });
			int i = 0;
			if (paths[0].ToLower() == DataFactory.Instance.RootAlbum.Name.ToLower())
			{
				i = 1;
			}
			while (i < paths.Length)
			{
				bool found = false;
				foreach (Album a in album.ChildAlbums)
				{
					if (a.Name.ToLower() == paths[i].ToLower())
					{
						album = a;
						found = true;
						break;
					}
				}
				// A missing level is created under the album reached so far and saved, and the
				// walk continues from the new album.
				if (!found)
				{
					int parentAlbumId = album.Id;
					album = new Album(paths[i], 0);
					album.ParentAlbumId = parentAlbumId;
					DataFactory.Instance.UpdateAlbum(album);
				}
				i++;
			}
			rawProperty.Value = album.Id.ToString();
			return rawProperty;
		}		
		
		public bool IsImported(RawProperty rawProperty)
		{
			return !rawProperty.Value.Contains("exp:");
		}
		public bool IsExported(RawProperty rawProperty)
		{
			return rawProperty.Value.Contains("exp:");
		}

		public RawProperty SetImageFileName(RawProperty rawProperty, string filename)
		{
			// An empty value is exported unchanged; any other value must parse as an int.
			if (string.IsNullOrEmpty(rawProperty.Value))
			{
				return rawProperty;
			}
			int albumId = int.Parse(rawProperty.Value);
			Album a = DataFactory.Instance.GetAlbum(albumId, DataFactory.Instance.SystemUser, EffectiveAlbumRights.None, false);
			string n = a.Name;
			// Walks up through the parents so the path starts at the topmost album; Summer under
			// Photos under Root gives Root/Photos/Summer.
			while (a.ParentAlbum != null)
			{
				a = a.ParentAlbum;
				n = a.Name + "/" + n;
			}
			rawProperty.Value = "exp:" + n;
			return rawProperty;    
		}
		public ImageStorageTypes GetImportImageStorageTypes(RawProperty rawProperty)
		{
			return ImageStorageTypes.Original;
		}

		public ConversionFormat GetExportConversionFormat(RawProperty rawProperty)
		{
			return null;
		}

		public RawProperty SetImportConversionFormat(RawProperty rawProperty, int formatId)
		{
			return rawProperty;
		}

		public RawProperty Initialize(object sender, TransformPropertyEventArgs e)
		{
			return e.PropertySource;
		}
	}
}
