/*
 * Exception for an album that cannot be found; the parameterless form supplies a default message,
 * and the others pass the message and inner exception straight through.
 */
using System;


namespace ImageStoreNET.Developer.Core
{
	public class IVAlbumNotFoundException : ApplicationException
	{
		public IVAlbumNotFoundException():
			base("IVAlbumData object not found")
		{
		}

		public IVAlbumNotFoundException(string message):
			base(message)
		{
		}

		public IVAlbumNotFoundException(string message, Exception innerException):
			base(message, innerException)
		{
		}
	}
}
