using System;

namespace Se.AlteTec.IO.Compress.Zip
{
	/// <summary>
	/// An entry of a zip file (SharpZipLib's ZipEntry).
	/// </summary>
	public class ZipEntry : ICSharpCode.SharpZipLib.Zip.ZipEntry
	{
		/// <summary>
		/// An entry named name, a relative path ("\" is written as "/").
		/// </summary>
		public ZipEntry(string name) : base(CleanName(name))
		{}

		internal ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry entry) : base(entry)
		{}
	}
}
