/*
 * Describes a file to send: either a FileInfo or an open Stream, with the name to use, a download
 * flag, an order flag, and a list of full paths it depends on.
 */
using System.Collections;
using System.IO;

namespace ImageStoreNET.Classes.Handlers
{
    public class FileWrapper
    {
        public bool Download = false;
        public FileInfo File = null;
        public Stream Stream = null;
        public string Name = null;
        public ArrayList FileDependencies = new ArrayList();
        public bool IsOrder = false;

        /// <summary>
        /// Reads file.FullName, so a null file throws here. The file's own path is recorded as its
        /// dependency.
        /// </summary>
        public FileWrapper(FileInfo file, string name, bool download)
		{
			this.File = file;
			this.Name = name;
			this.Download = download;
			this.FileDependencies.Add(file.FullName);
		}

		/// <summary>
		/// A dependency path is recorded only when a file is given, so a stream with no backing
		/// file has an empty list.
		/// </summary>
		public FileWrapper(Stream stream, string name, bool download, FileInfo fileDependency)
		{
			this.Stream = stream;
			this.Name = name;
			this.Download = download;
			if ( fileDependency != null ) this.FileDependencies.Add(fileDependency.FullName);
		}

    }
}
