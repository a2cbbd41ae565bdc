namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// ImageTypes
	/// </summary>
	public enum ImageTypes
	{
		/// <summary>
		/// Unknown type
		/// </summary>
		Unknown = 9999,
		/// <summary>
		/// Jpeg type
		/// </summary>
		Jpeg = 1,
		/// <summary>
		/// Gif type
		/// </summary>
		Gif = 2,
		/// <summary>
		/// Png type
		/// </summary>
		Png = 3,
		/// <summary>
		/// Tiff type
		/// </summary>
		Tiff = 4,
		/// <summary>
		/// Eps type
		/// </summary>
		Eps  = 5
	}
}
