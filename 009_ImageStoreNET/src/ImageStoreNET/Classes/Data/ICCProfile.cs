/*
 * Describes an ICC profile file by its file name, with a display name made by removing the last
 * extension. Example: "a.b.icc" is shown as "a.b"; a name without a dot is shown unchanged. A null
 * name leaves both fields null.
 */
using System;
using System.IO;

namespace ImageStoreNET.Classes.Data
{
	public class ICCProfile
	{
		private string _displayName;
		private string _filename;

		public string DisplayName
		{
			get{ return _displayName; }
		}

		public string Filename
		{
			get{ return _filename; }
		}

		public ICCProfile(FileInfo fi) : this(fi.Name)
		{
		}

		public ICCProfile(string name)
		{
			if(name != null)
			{
				string fieldFilename = name;
				this._filename = fieldFilename;

				if(fieldFilename.IndexOf(".") > -1)
				{
					this._displayName = fieldFilename.Substring(0, fieldFilename.LastIndexOf("."));
				}
				else
				{
					this._displayName = fieldFilename;
				}
			}
		}
	}
}
