using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Runtime.CompilerServices;

namespace ImageStoreNET.Developer
{
	/// <summary>
	/// Summary description for NamespaceDoc.
	/// </summary>
	class NamespaceDoc
	{
		/// <summary>
		/// Has no members or behaviour; the constructor does nothing.
		/// </summary>
		public NamespaceDoc()
		{
		
		}
	
	}
}
