using System;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Modes of the frameset around EditImage (parent.getTopApplicationMode()).
	/// </summary>
	[Flags]
	public enum AppModes
	{
		/// <summary>
		/// Zero, so a value with no flag set reads as None.
		/// </summary>
		None = 0,
		ShowingAlbums = 1
	}
}
