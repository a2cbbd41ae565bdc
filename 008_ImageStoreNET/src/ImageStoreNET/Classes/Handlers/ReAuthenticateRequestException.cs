using System;

namespace ImageStoreNET.Classes.Handlers
{
	/// <summary>
	/// Thrown when the request lacks rights that a logged in user might have: the client is asked to authenticate.
	/// </summary>
	public class ReAuthenticateRequestException :	Exception
	{
		/// <summary>
		/// Both constructors only pass through to Exception; a given message becomes Message.
		/// </summary>
		public ReAuthenticateRequestException() {}
		public ReAuthenticateRequestException(string message) : base(message) {}
	}
}
