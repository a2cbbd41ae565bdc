/*
 * Holds one configured virtual directory: whether to overwrite or make it an application, its
 * subfolders, and its inherited Name split at the last slash into a parent path and a leaf.
 */
using System;
using System.Xml.Serialization;
using Se.AlteTec.Xml.Serialization;
using Se.AlteTec.Data;

namespace Installation.Configuration
{
	public class VirtualDirectorySettings : ApplicationConfigurationValue
	{
		[XmlIgnore()]
		public string VirtualDirectoryName
		{
			get
			{
				int index = 0;
				index = Name.LastIndexOf('/');

				// For "a/b/c" the leaf is "c" and the parent path "a/b"; with no slash both
				// properties return the whole name.
				if (index != -1)
					return (Name.Substring(index + 1));
				else
					return (Name);
			}
		}
		[XmlIgnore()]
		public string VirtualDirectoryParentPath
		{
			get
			{
				int index = 0;
				index = Name.LastIndexOf('/');

				if (index != -1)
					return (Name.Substring(0, index));
				else
					return (Name);
			}
		}



		public bool Overwrite;

		public bool IsApplication;

		[XmlArray(),
		XmlArrayItem("SubFolder")]
		public string[] SubFolders;
	}
}
