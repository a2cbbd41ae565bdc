/*
 * Defines an EPiServer string property holding a URL, edited through a text box plus a link
 * selection dialog and otherwise rendered as a link. InitializeData reads a PageFolderID value
 * from the page's properties, and CreateChildControls embeds it in the dialog address.
 * Initialization therefore has to run before the controls are built for the folder to reach the
 * dialog.
 */
using System;
using System.Resources;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;

namespace ImageStoreNET.Developer.WebControls{
	[PageDefinitionTypePlugIn]
	public class PropertyImageVaultURL : PropertyString
	{
		/// <summary>
		/// Stays 0 when the page has no PageFolderID or its text does not parse.
		/// </summary>
		private int pageFolderID = 0;
		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyImageVaultURL() : base()
		{
		}
		public override void InitializeData(ApplicationConfiguration config, PropertyDataCollection properties)
		{
			if( properties != null ){
				try{
					// Any exception while reading or parsing is swallowed, which leaves the
					// previous value in place.
					if( properties[ "PageFolderID" ] != null ){
						pageFolderID = int.Parse( properties[ "PageFolderID" ].ToString() );
					}
				}catch{
				
				}
			}
		}
        public override void CreateChildControls( string renderType, Control container )
        {
			// A null render type renders nothing.
			if( renderType == null ){
				return;
			}
			switch (renderType.ToLower())
			{
				case EditMode:
					TextBox urlVal = new TextBox();
					urlVal.Text = String;
					urlVal.ID = this.Name;
					urlVal.MaxLength = 255;
					urlVal.Columns = 50;
					urlVal.CssClass = "EPEdit-inputString";

					this.CopyWebAttributes(container, urlVal);
					container.Controls.Add(this.CreateParseValidator(urlVal));
					container.Controls.Add(urlVal);
					// The button passes the text box's client ID to the script. The script
					// collects anchor names from every rich-text editor on the page, opens the
					// link dialog with the escaped current URL, and then writes back the returned
					// url or clears the box on clearSelection.
					container.Controls.Add(new LiteralControl("&nbsp;<input type=\"button\" value=\"...\" onclick=\"" + container.ClientID + "SelectPropertyImageVaultURLTarget('" + urlVal.ClientID + "')\" />"));
					// The timestamp is taken from server ticks when the page renders, so it is the
					// same for every opening of the dialog from that page.
					container.Controls.Add(new LiteralControl(
						"\r\n" +
						"<script language='JavaScript'>\r\n" +
						"function " + container.ClientID + "SelectPropertyImageVaultURLTarget( inpID ){\r\n" +
						"	var inp = document.getElementById( inpID );\r\n" +
						"	if( inp ){\r\n" + 
						"		var args = new Object();\r\n" + 
						"		args.anchors = false;\r\n" +
						"		if( window.editorList ){\r\n" +
						"			args.anchors = new Array();\r\n" + 
						"			for( var i = 0; i < window.editorList.length; i++ ){\r\n" +
						"				var editorAnchors = window.editorList[i].editor.document.anchors;\r\n" +
						"				if( editorAnchors ){\r\n" +
						"					for( var a = 0; a < editorAnchors.length; a++ ){\r\n" +
						"						args.anchors[ args.anchors.length ] = editorAnchors[ a ].name;\r\n" +
						"					}\r\n" +
						"				}\r\n" +
						"			}\r\n" +
						"		}\r\n" + 
						"		args.hideInformation = true;\r\n" +
						"		var url = escape( inp.value );\r\n" +
						"		var linkEditorURL = '" + EPiServer.Global.EPConfig.EditUrl + "Beldavia/DradeRa/DradeRa.aspx?pageFolderID=" + pageFolderID + "&timestamp=" + DateTime.Now.Ticks + "&url=' + url;\r\n" + 
						"		//alert( linkEditorURL );\r\n" +
						"		var ret = window.showModalDialog( linkEditorURL, args, 'dialogWidth:600px;dialogHeight:320px;edge:raised;resizable:yes;scroll:no;status:no;help:no' );\r\n" + 
						"		if( ret ){\r\n" +
						"			if( ret.clearSelection ){\r\n" +
						"				inp.value = '';\r\n" +
						"			}else{\r\n" +
						"				inp.value = ret.url;\r\n" +
						"			}\r\n" +
						"		}\r\n" +
						"	}\r\n" +
						"}\r\n" +
						"</script>\r\n" 
						));
					break;
				default:
					// Outside edit mode, a non-blank URL becomes a link whose text is the property
					// name, with both values HTML-encoded.
					if( String != null && String.Trim().Length > 0 ){
						container.Controls.Add(new LiteralControl("<a href=\"" + HttpUtility.HtmlAttributeEncode( String ) + "\">" + HttpUtility.HtmlEncode( Name ) + "</a>"));
					}
					break;
			}
        }
	}
}
