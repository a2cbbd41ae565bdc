/*
 * Holds installer classes named in XML by type name and creates each one as an
 * InstallationBaseClass; OnValidate makes the list refuse any value that is not an InstallerClass.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// An installation class named in an installer's configuration: the type, derived from InstallationBaseClass.
	/// </summary>
	public class InstallerClass
	{
		[XmlAttribute("type")]
		public string TypeName;

		public InstallationBaseClass CreateInstance()
		{
			// Passing true makes Type.GetType throw when the name can't be resolved, and the cast
			// throws if the type isn't an InstallationBaseClass.
			return (InstallationBaseClass)Activator.CreateInstance(Type.GetType(TypeName, true));
		}
	}

	public class InstallerClassList : CollectionBase
	{
		public InstallerClass this[int i]
		{
			get { return (InstallerClass)List[i]; }
			set { List[i] = value; }
		}

		public int Add(InstallerClass installerClass)
		{
			return List.Add(installerClass);
		}

		public void Remove(InstallerClass installerClass)
		{
			List.Remove(installerClass);
		}

		protected override void OnValidate(Object value)
		{
			if (!(value is InstallerClass))
				throw new ArgumentException("value must be of type InstallerClass.");
		}
	}
}
