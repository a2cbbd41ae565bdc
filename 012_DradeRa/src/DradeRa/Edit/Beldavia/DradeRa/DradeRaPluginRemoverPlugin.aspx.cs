/*
 * Server-only editor plugin that vetoes creation of the DradeRa link tool when the edited page has
 * a property named by the editor ID plus HideBeldaviaLinkEditor; every other tool, and every page
 * without that property, is allowed.
 */
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EPiServer.Editor;
using EPiServer.Editor.Tools;


namespace DradeRa.Edit.Beldavia.DradeRa
{
	[EPiServer.Editor.EditorPlugIn(ServerOnly=true)]
	public class DradeRaPluginRemoverPlugin : ToolBase, IToolValidator
	{
		#region IToolValidator Members

		bool IToolValidator.ValidateToolCreation(HtmlEditor editor, ToolBase tool) 
		{
			if( editor.CurrentPage != null && editor.CurrentPage.Property[editor.ID + "HideBeldaviaLinkEditor"] != null && (tool as DradeRaPlugin) != null)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		#endregion
	}
}
