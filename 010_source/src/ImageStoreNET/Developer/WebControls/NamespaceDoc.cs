/*
 * Holds no logic; only an empty internal class in this namespace.
 */
#region Imports

using System.Xml.Serialization;

#endregion

namespace ImageStoreNET.Developer.WebControls
{
	#region NamespaceDoc

	internal class NamespaceDoc
	{
		public NamespaceDoc() 
		{
		}
	}
	#endregion
}
