/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace ImageStoreNET.Developer.Security
{
	class NamespaceDoc
	{
		public NamespaceDoc()
		{
		}
	}
}
