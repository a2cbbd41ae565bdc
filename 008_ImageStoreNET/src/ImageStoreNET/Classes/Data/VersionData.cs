/*
 * Holds a version string and an error message as two freely settable properties, with no logic
 * linking them.
 */
using System;

namespace ImageStoreNET.Classes.Data
{
	public class VersionData
	{
		private string _version;
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}
		private string _errorMessage;
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}
	}
}
