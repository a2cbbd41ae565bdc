/*
 * EPiServer page property that stores an album id as a number. In edit mode it renders a hidden
 * input that holds the id, a disabled text box that shows the album's name and id, and browse and
 * clear buttons that run page script to open the album browser dialog or empty both fields. The
 * "dope" render type outputs nothing, and editing through a property control is handed to
 * PropertyAlbumControl.
 */
using EPiServer.Core;
using EPiServer.PlugIn;
using ImageStoreNET.Classes.Data;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ImageStoreNET.Developer.WebControls
{



	[Serializable(), PageDefinitionTypePlugInAttribute(DisplayName = "ImageVaultAlbum")]
	public class PropertyImageVaultAlbum : PropertyNumber
	{

        /// <summary>
        /// Looked up again whenever the cached value is null or empty, and then cached for this
        /// instance.
        /// </summary>
        private string _currentUICultureName = null;
        public virtual string CurrentUICultureName
        {
            get
            {
                if (string.IsNullOrEmpty(_currentUICultureName))
                    _currentUICultureName = ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
                return _currentUICultureName;
            }
        }



        public PropertyImageVaultAlbum()
        {
        }
        
        public override void CreateChildControls(string renderType, System.Web.UI.Control container)
        {
			switch (renderType) 
			{
				case "edit":
                    HtmlInputText imp = new HtmlInputText("hidden");
                    // A Value that is not a boxed int leaves albumId at 0, which is then written
                    // to the hidden input. A null Value leaves the input with no value.
                    int albumId = 0;

                    // retrieves and shows the name of the Album
                    if( this.Value != null)
                    {
                        try
                        {
                            albumId = (int) this.Value;
                        }
                        catch
                        {
                        }
                        imp.Value = albumId.ToString();
                    }
                    // The hidden input takes the property name as its ID, so it is the field whose
                    // posted value the property reads back.
                    imp.ID = this.Name;
                    container.Controls.Add(imp);

                    TextBox p_imp = new TextBox();
                    p_imp.Columns = 30;
                    
                    p_imp.ID = "tb_albumname";
                    Album album = ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
                    if (album != null)
                    {
                        // Displays the name followed by the id, for example "Summer[42]", which
                        // matches the format the script callback writes.
                        p_imp.Text = album.TranslatedName + "[" + album.Id + "]";
                    }

                    p_imp.Attributes.Add("disabled", "true");
                    p_imp.CssClass = "EPEdit-inputPageLink";
					this.CopyWebAttributes(container, p_imp); 
					container.Controls.Add(p_imp);
                    container.Controls.Add(new LiteralControl("&nbsp;"));


                    // creates the browse button
                    HtmlInputButton impb = new HtmlInputButton();
                    impb.Value = "...";
                    impb.Attributes.Add("class", "EPEdit-smallButton");
                    // Script function names are prefixed with the container's ClientID so several
                    // album properties on one page do not clash.
                    impb.Attributes.Add("OnClick", container.ClientID + "onAlbumBrowser(this.form);");
                    container.Controls.Add(impb); 
                    container.Controls.Add( new LiteralControl("&nbsp;"));



                    // creates the clear button
                    HtmlInputButton imbutton = new HtmlInputButton();
                    imbutton.Value = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/Clear", "Clear");
                    imbutton.Attributes.Add("class", "EPEdit-smallButton");
                    imbutton.Attributes.Add("OnClick",container.ClientID + "Clear();");
                    container.Controls.Add(imbutton); 


					// The parse validator checks the hidden input, which holds the number that is
					// actually saved.
					container.Controls.Add(this.CreateParseValidator(imp));

                    // onAlbumBrowser opens the dialog with Use rights and the current hidden value
                    // preselected. The callback writes the returned ID and the "Name[ID]" text
                    // when ID is above 0, and clears both fields when ID is 0. Clear calls the
                    // callback with ID 0.
                    string script = 
                        "\r\n\r\n" +
  						"\t\t\t\t\t<script src='" + ImageStoreNET.Classes.Data.DataFactory.Instance.IConfig.RootDir() + "ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>" +
                        "\r\n\r\n" + 
                        "\t\t\t\t\t<script type='text/javascript'>\r\n" +
                        "\t\t\t\t\t<!--\r\n" +
					    "\t\t\t\t\tfunction " + container.ClientID + "onAlbumBrowser(thisform){\r\n" +
					    "\t\t\t\t\t\tvar url = '" + ImageStoreNET.Classes.Data.DataFactory.Instance.IConfig.RootDir() + 
						"ImageStoreNet/Util/AlbumBrowserDialog.aspx?showclearbutton=true&AlbumRights=" + 
						((int) EffectiveAlbumRights.Use) + "&ApplicationMode2=" + 
						((int) ImageStoreNET.Classes.Data.ApplicationModes2.DisableInsertImageSizeCheck) + "&preSelectedAlbumId='+document.getElementById('" + imp.ClientID + "').value;\r\n" +
						"\t\t\t\t\t\tIV.OpenDialog(url, " + container.ClientID + "CallBack, null, 'width=320,height=464,resizable=no,scrollbars=no', '" + this.CurrentUICultureName + "');\r\n\t\t\t\t\t}\r\n" +
						"\t\t\t\t\tfunction " + container.ClientID + "CallBack( ret ){\r\n" +
						"\t\t\t\t\t\tif( ret && ret.ID > 0){\r\n" +
						"\t\t\t\t\t\t\tdocument.getElementById('" + imp.ClientID + "').value = ret.ID;\r\n" +
						"\t\t\t\t\t\t\tdocument.getElementById('" + p_imp.ClientID + "').value = ret.Name + '[' + ret.ID + ']';\r\n" +
						"\t\t\t\t\t\t}else if(ret && ret.ID == 0){\r\n" +
						"\t\t\t\t\t\t\tdocument.getElementById('" + imp.ClientID + "').value = '';\r\n" +
						"\t\t\t\t\t\t\tdocument.getElementById('" + p_imp.ClientID + "').value = '';\r\n" +
						"\t\t\t\t\t\t}\r\n\t\t\t\t\t}\r\n\r\n" +
						"\t\t\t\t\tfunction " + container.ClientID + "Clear( ){\r\n\t\t\t\t\t\t" +
						"var ret = { ID : 0 };\r\n\t\t\t\t\t\t" + container.ClientID + "CallBack( ret );\r\n" +
						"\t\t\t\t\t}\r\n\r\n" +
						"\t\t\t\t\t// -->\r\n\t\t\t\t\t</script>" +
						"\r\n\t\t\t\t\t";

					container.Controls.Add(new LiteralControl(script));
					break;
				// No controls are created for this render type.
				case "dope":
					break;
			}
		}

		public override IPropertyControl CreatePropertyControl()
		{
			return new PropertyAlbumControl();
		}
	}
}
