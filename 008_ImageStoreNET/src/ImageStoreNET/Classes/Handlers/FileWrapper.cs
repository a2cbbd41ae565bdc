/*
 * Holds one file to be delivered, given either as a FileInfo or as an open stream. It also carries
 * a display name, a download flag, order and storage details, and a list of full file paths the
 * file depends on.
 */
using System.IO;
using System.Collections;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes.Handlers
{
	public class FileWrapper
	{
		/// <summary>
		/// The file to download.
		/// </summary>
		public FileInfo File;
		public Stream Stream;

		public string Name;
		public bool Download;
		public bool IsOrder;
		public DataObjectBase DataObject;
		public ImageStorageTypes StorageType;
		public ArrayList FileDependencies = new ArrayList();

		public FileWrapper(FileInfo file, string name, bool download)
		{
			this.File = file;
			this.Name = name;
			this.Download = download;
			// The wrapped file's own path is always the first dependency.
			FileDependencies.Add(file.FullName);
		}

		public FileWrapper(Stream stream, string name, bool download, FileInfo fileDependency)
		{
			this.Stream = stream;
			this.Name = name;
			this.Download = download;
			// A stream wrapper has a dependency only when one is passed.
			if(fileDependency != null)
			{
				FileDependencies.Add(fileDependency.FullName);
			}
		}
	}
}
