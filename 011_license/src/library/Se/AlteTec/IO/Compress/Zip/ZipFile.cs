using System;
using System.IO;

namespace Se.AlteTec.IO.Compress.Zip
{
	/// <summary>
	/// Reads the entries of a zip file (with SharpZipLib). The file stays open while a stream of an entry is read,
	/// until Close.
	/// </summary>
	public class ZipFile
	{
		string _name;
		ICSharpCode.SharpZipLib.Zip.ZipFile _zipFile;
		FileStream _file;

		public ZipFile(string name)
		{
			_name = name;
			_file = File.OpenRead(name);
			_zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(_file);
			// The entry streams read the file stream: it must not be closed with this object.
			_zipFile.IsStreamOwner = false;
		}

		/// <summary>
		/// The path of the zip file.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// The entry named name, or null.
		/// </summary>
		public ZipEntry GetEntry(string name)
		{
			ICSharpCode.SharpZipLib.Zip.ZipEntry entry = _zipFile.GetEntry(name);
			return entry == null ? null : new ZipEntry(entry);
		}

		/// <summary>
		/// The uncompressed content of entry.
		/// </summary>
		public Stream GetInputStream(ZipEntry entry)
		{
			// ZipFileIndex locates the entry within this archive, so entry must come from this
			// object's GetEntry.
			return _zipFile.GetInputStream(entry.ZipFileIndex);
		}

		/// <summary>
		/// Closes the zip file; the streams of its entries can't be read after.
		/// </summary>
		public void Close()
		{
			// The library does not own _file, so the file stream is closed separately, after it.
			_zipFile.Close();
			_file.Close();
		}
	}
}
