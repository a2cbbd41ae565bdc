//the namespace must be declared for ndoc to document it

namespace ImageStoreNET.Developer.WebControls {
	/// <summary>
	/// Internal with no members, so it adds nothing to the public API.
	/// </summary>
	class NamespaceDoc	{
		public NamespaceDoc() {
		}
	}
}
