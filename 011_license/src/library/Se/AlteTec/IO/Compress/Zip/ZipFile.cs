using System;
using System.IO;

namespace Se.AlteTec.IO.Compress.Zip
{
	/// <summary>
	/// Reads the entries of a zip file (with SharpZipLib). The file stays open while a stream of an entry is read,
	/// and is closed when neither is used any more.
	/// </summary>
	public class ZipFile
	{
		string _name;
		ICSharpCode.SharpZipLib.Zip.ZipFile _zipFile;

		public ZipFile(string name)
		{
			_name = name;
			_zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(File.OpenRead(name));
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
			return _zipFile.GetInputStream(entry.ZipFileIndex);
		}
	}
}
