/*
 * Registers a toolbar and menu button in the page editor that opens the link dialog through the
 * OpenDradeRa client function. When the editor initializes the tool, Initialize records the user's
 * UI culture as the dialog language. It then gathers the edited page's folder id, page id and
 * parent id, and sets the script include, label and icons. Finally, it builds the click handler
 * from those values.
 */
using System.Configuration;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using EPiServer;
using EPiServer.Editor.Tools;
using EPiServer.Editor;
using EPiServer.Core;
using DradeRa.Edit.Beldavia.DradeRa.Legacy;
using DradeRa.Edit.Beldavia.DradeRa.Tools;

namespace DradeRa.Edit.Beldavia.DradeRa 
{
	[ToolboxData("<{0}:Tools.BeldaviaLinkEditor runat=server></{0}:Tools.BeldaviaLinkEditor>")]
	[EPiServer.Editor.EditorPlugIn(DisplayName = "Insert/edit links with BeldaviaLinkEditor", Usage = ToolUsage.Link, MenuIndex = 13000, MenuGroup = "Insert", ToolbarIndex = 13002)]
	internal class DradeRaPlugin : ToolBase, IInitializableTool
	{		
		/// <summary>
		/// Window features string passed to OpenDradeRa to set the modal dialog's size and chrome.
		/// </summary>
		const string MODAL_LINKEDITOR_PARAMETERS =  @"dialogWidth:450px;dialogHeight:410px;" +
			@"edge:raised;resizable:yes;scroll:yes;status:no;help:no";

		#region Icon folder

		private string _iconFolderPath;
		private string IconFolderPath
		{
			get
			{
				if( _iconFolderPath == null )
				{
					// Same app setting as the dialog's VirtualIconPath, but used untrimmed; null
					// when absent, and the click handler then passes false instead of a quoted
					// path.
					_iconFolderPath = ConfigurationSettings.AppSettings["DradeRaLinkIconPath"];
				}
				return _iconFolderPath;
			}
		}
		
		#endregion

		#region IInitializableTool Members

		void IInitializableTool.Initialize(HtmlEditor editor)
		{ 

			LEConfig.CurrentUserLanguage = CultureInfo.CurrentUICulture.Name;
			

			int pageFolderID = 0;
			if (editor != null && editor.CurrentPage != null && editor.CurrentPage.Property != null)
			{
				PropertyNumber propPageFolder = editor.CurrentPage.Property["PageFolderID"] as PropertyNumber;
				if (propPageFolder != null && propPageFolder.Value != null)
					pageFolderID = StringTool.ToInt(propPageFolder.Value.ToString());
			}

			int pageID = 0;
			if (editor != null && editor.CurrentPage != null)
			{
				PageReference pageRef = editor.CurrentPage.PageLink;
				pageID = pageRef.ID;
			}

			int parrentID = 0;
			if (editor != null && editor.CurrentPage != null)
			{
				PageReference parrentRef = editor.CurrentPage.ParentLink;
				parrentID = parrentRef.ID;
			}

			this.ClientScriptKey = LEConfig.EditUrl + "Beldavia/DradeRa/Scripts/DradeRa.js";;
			this.ClientScriptBlock = editor.GetScriptTag(ClientScriptKey, true) ;
			this.Label = Context.Server.HtmlEncode(EPiServer.Global.EPLang.TranslateFallback("/BeldaviaLinkEditor/ButtonToolTip", "Insert/edit links with BeldaviaLinkEditor"));
			this.IconBase = "DradeRa";
			this.IconType = "gif";
			this.MenuLabel = "BeldaviaLinks";

			string hideLinkImages = "false";
			string hideLInkText = "false";

			// A HideImageLinks or HideTextLinks property prefixed by the editor's ID hides the
			// matching link kind whenever it exists on the page, whatever its value.
			if (editor.CurrentPage != null && editor.CurrentPage.Property[editor.ID + "HideImageLinks"] != null)
				hideLinkImages = "true";

			if (editor.CurrentPage != null && editor.CurrentPage.Property[editor.ID + "HideTextLinks"] != null)
				hideLInkText = "true";

			// Produces a call such as OpenDradeRa('ed1','/edit/','dialogWidth:...',0,false ,
			// 'false', 'false', '12', '3'); where {0} becomes the editor's client id. The folder
			// id is unquoted, while the page and parent ids are passed as quoted strings.
			ClientSideOnClick = string.Format(
				"OpenDradeRa('{0}'," + 
				"'" + LEConfig.EditUrl + "'," + 
				"'" + MODAL_LINKEDITOR_PARAMETERS + "'," +
				pageFolderID + "," +
				(IconFolderPath == null ? "false" : "'" + IconFolderPath + "'") + " ," +
				" '"  +
				hideLinkImages +
				"', '" +
				hideLInkText + 
				"', '" + pageID + 
				"', '" + parrentID + 
				"');" , editor.ClientID);
		}

		#endregion

	}
}
