using System;
using System.IO;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.Enterprise;
using EPiServer.SpecializedProperties;
using ImageStoreNET;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.WebControls;
using Se.AlteTec;

namespace ImageVault.EPiServer5.Mirroring
{
	/// <summary>
	/// Carries the ImageVault files that page properties refer to along with exported pages (copied into the
	/// mirroring folder, MirroringPhysicalPath), and adds them to ImageVault again when the pages are imported.
	/// Each property type has its IMirroringProperty.
	/// </summary>
	public class MirroringHandler
	{
		/// <summary>
		/// Hooks the export and import of pages (once, however often it is called)
		/// </summary>
		public static void Register()
		{
			// Removing first keeps repeated calls from attaching the handlers twice. Removing a
			// handler that was never added has no effect.
			Unregister();
			DataExporter.ExportingProperty += new TransformPropertyEventHandler(OnExportingProperty);
			DataImporter.ImportingProperty += new TransformPropertyEventHandler(OnImportingProperty);
		}

		public static void Unregister()
		{
			DataExporter.ExportingProperty -= new TransformPropertyEventHandler(OnExportingProperty);
			DataImporter.ImportingProperty -= new TransformPropertyEventHandler(OnImportingProperty);
		}

		/// <summary>
		/// The mirroring of a property type (the full name of its class), or null for types without ImageVault files
		/// </summary>
		public static IMirroringProperty GetMirroringProperty(string typeName)
		{
			// Types are matched by their full name string, so a derived property type gets no
			// mirroring.
			if (typeName == typeof(PropertyImageVaultURL).FullName)
			{
				return new MirroringPropertyURL();
			}
			if (typeName == typeof(PropertyImageVaultFile).FullName)
			{
				return new MirroringPropertyImageVaultFile();
			}
			if (typeName == typeof(PropertyImageVaultFileList).FullName)
			{
				return new MirroringPropertyImageVaultFileList();
			}
			if (typeName == typeof(PropertyImageVaultAlbum).FullName)
			{
				return new MirroringPropertyAlbum();
			}
			if (typeName == typeof(PropertyImageVaultComplexMedia).FullName)
			{
				return new MirroringPropertyComplexMedia();
			}
			if (typeName == typeof(ImageType).FullName)
			{
				return new MirroringPropertyImageType();
			}
			if (typeName == typeof(PropertyXhtmlString).FullName)
			{
				return new MirroringPropertyFreeText();
			}
			return null;
		}

		/// <summary>
		/// Copies the file of the property into the mirroring folder and points the property at the copy
		/// </summary>
		private static void OnExportingProperty(object sender, TransformPropertyEventArgs e)
		{
			IMirroringProperty mirroring = GetMirroringProperty(e.PropertySource.TypeName);
			// Nothing is exported when the property is empty or no mirroring folder is configured.
			if (mirroring == null || String.IsNullOrEmpty(e.PropertySource.Value) || String.IsNullOrEmpty(DataFactory.Instance.MirroringPhysicalPath))
			{
				return;
			}
			RawProperty rawProperty = mirroring.Initialize(sender, e);
			// A property that already points at an exported file is left alone, so it is not
			// copied twice.
			if (mirroring.IsExported(rawProperty))
			{
				return;
			}
			DataObject dataObject = mirroring.GetDataObject(rawProperty);
			FileInfo file = mirroring.GetExportingFile(rawProperty);
			string filename = null;
			if (file != null && file.Exists)
			{
				// The data object id is prefixed when there is one, e.g. id 42 and "a.jpg" ->
				// "42_a.jpg". An existing copy is overwritten.
				filename = (dataObject == null ? "" : dataObject.Id + "_") + file.Name;
				DirectoryInfo folder = new DirectoryInfo(DataFactory.Instance.MirroringPhysicalPath);
				if (!folder.Exists)
				{
					folder.Create();
				}
				file.CopyTo(Path.Combine(folder.FullName, filename), true);
				IPageTransferContext context = sender as IPageTransferContext;
				if (context != null)
				{
					context.AddFile(UriUtil.EnsureSlashAtEnd(DataFactory.Instance.MirroringVirtualPath) + filename);
				}
			}
			else if (dataObject != null)
			{
				// When the file is missing but the object exists, the property keeps its value.
				// Without either, the file name is set to null.
				return;
			}
			mirroring.SetImageFileName(rawProperty, filename);
		}

		/// <summary>
		/// Adds the exported file of the property to ImageVault (unless it is to stay a file on disk) and points the
		/// property at it
		/// </summary>
		private static void OnImportingProperty(object sender, TransformPropertyEventArgs e)
		{
			IMirroringProperty mirroring = GetMirroringProperty(e.PropertySource.TypeName);
			if (mirroring == null || String.IsNullOrEmpty(e.PropertySource.Value))
			{
				return;
			}
			RawProperty rawProperty = mirroring.Initialize(sender, e);
			if (!mirroring.IsExported(rawProperty))
			{
				return;
			}
			string virtualFilename = mirroring.GetVirtualFilename(rawProperty);
			// With no file name, or with external storage, the property takes the virtual name
			// (possibly null) as its value and nothing is uploaded.
			if (virtualFilename == null || mirroring.GetImportImageStorageTypes(rawProperty) == ImageStorageTypes.External)
			{
				mirroring.SetNewId(rawProperty, virtualFilename);
				return;
			}
			// Only the part after the last "/" is used to find the file in the mirroring folder.
			string name = virtualFilename.Substring(virtualFilename.LastIndexOf('/') + 1);
			FileInfo exported = new FileInfo(Path.Combine(DataFactory.Instance.MirroringPhysicalPath, name));
			FileInfo upload = DataFactory.Instance.GetTempFile(DataFactory.Instance.ImportUser, name);
			// The file is copied to a temp file of the import user and uploaded from there. The
			// new ImageVault id becomes the property value.
			exported.CopyTo(upload.FullName, true);
			int id = DataFactory.Instance.FinalizeUpload(upload, DataFactory.Instance.ImportUser.Name, name);
			mirroring.SetNewId(rawProperty, id.ToString());
		}
	}
}
