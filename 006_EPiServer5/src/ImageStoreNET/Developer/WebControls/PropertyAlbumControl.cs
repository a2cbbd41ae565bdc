/*
 * Renders the edit-mode UI for a numeric property that holds an album id. A hidden input keeps the
 * id, and a disabled text box shows the album's translated name with its id. Two buttons either
 * open an album browser dialog or clear the choice. Client script emitted with the controls writes
 * the dialog result into the hidden input and text box, and ApplyEditChanges later stores the
 * hidden input's value back on the property. Outside edit mode no child controls are created.
 */
namespace ImageStoreNET.Developer.WebControls
{
    using ImageStoreNET;
    using ImageStoreNET.Classes.Data;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class PropertyAlbumControl : EPiServer.Web.PropertyControls.PropertyNumberControl
    {
        private HtmlInputButton htmlClearButton;
        private HtmlInputButton htmlInputButton;
        private HtmlInputText hi_albumid;

        private string _currentUICultureName;
        private Album selectedAlbum;
        private TextBox tb_albumname;

        /// <summary>
        /// Asks the security layer for the user's language once and caches it; a null or empty
        /// answer is fetched again on the next read. The value is passed to the dialog script as
        /// its culture.
        /// </summary>
        public virtual string CurrentUICultureName {
            get {
                if (string.IsNullOrEmpty(_currentUICultureName))
                {
                    _currentUICultureName = Classes.Data.DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
                }

                return _currentUICultureName;
            }
        }

        public override void ApplyEditChanges()
        {
            // The hidden input is read, not the name box, because the name box is rendered
            // disabled and browsers do not post disabled fields.
            base.SetValue(hi_albumid.Value);
        }

        protected override void CreateChildControls()
        {
            if (RenderType != EPiServer.Core.RenderType.Edit)
                return;

            hi_albumid = new HtmlInputText("hidden");
            int albumid = 0;

            // A value that is not a boxed int falls into the empty catch and leaves albumid at 0.
            // A null value leaves the hidden input empty, while the album lookup below still runs
            // with 0.
            if (PropertyData.Value != null)
            {
                try
                {
                    albumid = (int)PropertyData.Value;
                }
                catch { }

                hi_albumid.Value = albumid.ToString();
            }

            hi_albumid.ID = PropertyData.Name;
            Controls.Add(hi_albumid);

            tb_albumname = new TextBox();
            tb_albumname.Columns = 30;
            tb_albumname.ID = "tb_albumname";

            selectedAlbum = Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumid);

            // The lookup may return null, for example for an id with no album; the name box then
            // stays empty.
            if(selectedAlbum != null)
                tb_albumname.Text = selectedAlbum.TranslatedName + "[" + selectedAlbum.Id + "]";

            tb_albumname.Attributes.Add("disabled", "true");
            tb_albumname.CssClass = "EPEdit-inputPageLink";

            CopyWebAttributes(this);

            Controls.Add(tb_albumname);
            Controls.Add(new LiteralControl("&nbsp;"));

            htmlInputButton = new HtmlInputButton();
            htmlInputButton.Value = "...";
            htmlInputButton.Attributes.Add("class", "EPEdit-smallButton");
            // Script function names are prefixed with ClientID so several of these controls on one
            // page each call their own functions.
            htmlInputButton.Attributes.Add("OnClick", this.ClientID + "onAlbumBrowser(this.form);");

            Controls.Add(htmlInputButton);

            Controls.Add(new LiteralControl("&nbsp;"));

            htmlClearButton = new HtmlInputButton();
            htmlClearButton.Value = Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/Clear", "Clear");
            htmlClearButton.Attributes.Add("class", "EPEdit-smallButton");
            htmlClearButton.Attributes.Add("OnClick", this.ClientID + "Clear();");

            Controls.Add(htmlClearButton);

            // The callback fills both fields when the dialog returns an ID above 0, empties both
            // for ID 0, and ignores a missing result. Clear reuses it with ID 0, so both buttons
            // end in the same code path.
            string javacode = @"

<script src='" + Classes.Data.DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>

<script type='text/javascript'>
<!--
function " + ClientID + @"onAlbumBrowser(thisform){
	var url = '" + Classes.Data.DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNet/Util/AlbumBrowserDialog.aspx?showclearbutton=true&AlbumRights=" + 1 + @"&ApplicationMode2=" + 128 + @"&preSelectedAlbumId='+document.getElementById('" + hi_albumid.ClientID + @"').value;
	IV.OpenDialog(url, " + this.ClientID + @"CallBack, null, 'width=320,height=464,resizable=no,scrollbars=no', '" + CurrentUICultureName + @"');
}
function " + this.ClientID + @"CallBack( ret ){
	if( ret && ret.ID > 0){
		document.getElementById('" + hi_albumid.ClientID + @"').value = ret.ID;
		document.getElementById('" + tb_albumname.ClientID + @"').value = ret.Name + '[' + ret.ID + ']';
	}else if(ret && ret.ID == 0){
		document.getElementById('" + hi_albumid.ClientID + @"').value = '';
		document.getElementById('" + tb_albumname.ClientID + @"').value = '';
	}
}
function " + this.ClientID + @"Clear( ){
	var ret = { ID : 0 };
	" + this.ClientID + @"CallBack( ret );
}

// -->
</script>
";
            this.Controls.Add(new LiteralControl(javacode));
        }
    }
}
