/*
 * Exception type with an optional message and no members beyond Exception's.
 */
using System;

namespace ImageStoreNET.Classes.Handlers
{
	public class ForbiddenException :	Exception
	{
		public ForbiddenException() {}
		public ForbiddenException(string message) : base(message) {}
	}
}
