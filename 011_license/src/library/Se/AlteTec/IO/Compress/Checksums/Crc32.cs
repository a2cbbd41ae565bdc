using System;

namespace Se.AlteTec.IO.Compress.Checksums
{
	/// <summary>
	/// The CRC-32 checksum of zip entries (SharpZipLib's).
	/// </summary>
	public class Crc32
	{
		ICSharpCode.SharpZipLib.Checksum.Crc32 _crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

		public long Value
		{
			get { return _crc.Value; }
		}

		public void Reset()
		{
			_crc.Reset();
		}

		public void Update(byte[] buffer)
		{
			_crc.Update(buffer);
		}
	}
}
