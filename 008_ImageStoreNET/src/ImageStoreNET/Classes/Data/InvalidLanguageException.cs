using System;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// This exception is thrown whenever a user enters an illegal language literal. (e.g. whn trying to add an empty langauge)
	/// </summary>
	public class InvalidLanguageException : Exception
	{
		/// <summary>
		/// Only a message can be given; there is no inner-exception constructor.
		/// </summary>
		public InvalidLanguageException(string message) : base(message)
		{
		}
	}
}
