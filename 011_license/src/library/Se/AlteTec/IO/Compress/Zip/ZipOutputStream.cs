using System;
using System.IO;

namespace Se.AlteTec.IO.Compress.Zip
{
	/// <summary>
	/// Writes a zip file to a stream (SharpZipLib's ZipOutputStream): PutNextEntry, Write, ..., Finish, Close.
	/// </summary>
	public class ZipOutputStream : ICSharpCode.SharpZipLib.Zip.ZipOutputStream
	{
		public ZipOutputStream(Stream stream) : base(stream)
		{}

		public void SetLevel(ZipCompressLevels level)
		{
			SetLevel((int)level);
		}
	}
}
