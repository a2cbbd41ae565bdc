using System;

namespace ImageStoreNET.Classes.Handlers
{
	/// <summary>
	/// Thrown when the user may not do what was asked (not logged in, no rights, outside caller).
	/// </summary>
	public class AccessDeniedException :	Exception
	{
		/// <summary>
		/// Thrown by permission checks; ImageHandler answers it with status 403.
		/// </summary>
		public AccessDeniedException() {}
		public AccessDeniedException(string message) : base(message) {}
	}
}
