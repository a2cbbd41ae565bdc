/*
 * Adds a page property that stores an album id as a number. In edit mode it renders a hidden input
 * holding the id, a read-only box showing the album name and id, a browse button, and a parse
 * validator on the hidden input. The button opens an album browser dialog, and inline script
 * writes the dialog's choice back into both inputs.
 */
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using EPiServer;
using EPiServer.Core;
using EPiServer.Web;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.Util;
using EPiServer.Editor;

using Se.AlteTec;

namespace ImageStoreNET.Developer.WebControls {
	[PageDefinitionTypePlugIn]
	public class PropertyImageVaultAlbum : PropertyNumber {

		public PropertyImageVaultAlbum(){}

		public override void CreateChildControls(string renderType, Control container){
			switch(renderType){
				case "edit":
					var HiddenInput = new HtmlInputText("hidden");
					// A Value that cannot be cast to int is ignored and leaves 0. The hidden input
					// is filled only when Value is set; for example, 17 gives "17".
					int InitAlbumID = 0;
					if (Value != null) {
						try {
							InitAlbumID = (int) Value; 
						}
						catch{}
						HiddenInput.Value = InitAlbumID.ToString();
					}
					HiddenInput.ID = this.Name;
					container.Controls.Add(HiddenInput);


					var DisplayTextBox = new TextBox();
					DisplayTextBox.Columns = 30;
					DisplayTextBox.ID = "tb_albumname";

					var album = ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum( InitAlbumID );
					if(album != null){
						DisplayTextBox.Text = album.TranslatedName + "[" + album.Id + "]";
					}

					DisplayTextBox.ReadOnly = true;
					DisplayTextBox.CssClass = "EPEdit-inputPageLink";
					this.CopyWebAttributes(container, DisplayTextBox);
					container.Controls.Add(DisplayTextBox);

					var SelectButton = new HtmlInputButton();
					SelectButton.Value = "...";
					SelectButton.Attributes.Add("class", "EPEdit-smallButton");
					// Prefixing the function name with the container's client id keeps several
					// such properties on one page from overwriting each other's function.
					SelectButton.Attributes.Add("OnClick", container.ClientID+"onAlbumBrowser(this.form);");
					container.Controls.Add(SelectButton);

					container.Controls.Add(CreateParseValidator(HiddenInput));					

					// A returned ID above 0 is stored and 0 clears both inputs, while no result
					// leaves them unchanged. The dialog URL passes the UploadFile right value and
					// asks for a clear button.
					string JS = @"
<script type='text/javascript'>
<!--
function "+container.ClientID+@"onAlbumBrowser(thisform){
	var ret = window.showModalDialog('"+ EPiServer.Global.EPConfig.RootDir + @"ImageStoreNet/Util/AlbumBrowserDialog.aspx?showclearbutton=true&AlbumRights="+(int)ImageStoreNET.Classes.Data.VaultRights.UploadFile + @"',false,'dialogWidth:300px');
	if( ret && ret.ID > 0){
		thisform.elements['"+ HiddenInput.ClientID + @"'].value = ret.ID;
		thisform.elements['"+ DisplayTextBox.ClientID + @"'].value = ret.Name + '[' + ret.ID + ']';
	}else if(ret && ret.ID == 0){
		thisform.elements['"+ HiddenInput.ClientID + @"'].value = '';
		thisform.elements['"+ DisplayTextBox.ClientID + @"'].value = '';
	}
}
// -->
</script>
";
					container.Controls.Add( new LiteralControl(JS) );

				break;
				// The dope render type, like every type other than edit, adds no controls.
				case "dope":
				break;
			}
		}
	}

}
