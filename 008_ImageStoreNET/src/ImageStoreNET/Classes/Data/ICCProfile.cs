/*
 * Holds an ICC profile's file name and a display name, which is the file name without its last
 * extension.
 */
using System;
using System.IO;

namespace ImageStoreNET.Classes.Data
{
	public class ICCProfile
	{
		private String _displayName;
		private String _filename;
		public String DisplayName
		{ 
			get { return _displayName; } 
		}
		public String Filename 
		{ 
			get { return _filename; } 
		}

		public ICCProfile(FileInfo fi)
			: this(fi.Name)
		{
		}

		public ICCProfile(String name)
		{
			if (name != null)
			{
				String fn = name;
				_filename = fn;
				// "a.b.icc" gives "a.b". A name without a dot is used whole, and a null name
				// leaves both properties null.
				if (fn.IndexOf(".") > -1)
					_displayName = fn.Substring(0, fn.LastIndexOf("."));
				else
					_displayName = fn;
			}
		}
	}
}
