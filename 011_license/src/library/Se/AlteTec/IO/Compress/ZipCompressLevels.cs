namespace Se.AlteTec.IO.Compress
{
	/// <summary>
	/// Deflate compression levels.
	/// </summary>
	public enum ZipCompressLevels
	{
		NoCompression = 0,
		BestSpeed = 1,
		Default = 6,
		BestCompression = 9
	}
}
