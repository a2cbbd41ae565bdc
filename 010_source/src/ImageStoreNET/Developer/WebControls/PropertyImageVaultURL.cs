/*
 * Page property that stores a URL as a string. In edit mode it renders a validated text box, a
 * browse button and an inline script; the script opens a dialog through IV.OpenDialog and writes
 * the chosen URL back into the box, or clears it. In any other mode it renders a link to the
 * stored URL. The page folder id read in InitializeData and the user's UI culture go into the
 * dialog call.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Drawing.Design;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;


using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.CMS;



namespace ImageStoreNET.Developer.WebControls
{
    [Serializable]
    [PageDefinitionTypePlugIn]
    public class PropertyImageVaultURL : PropertyString, IImageVaultTraceableContent
    {
        /// <summary>
        /// Stays 0 when the settings have no PageFolderID or it fails to parse.
        /// </summary>
        private int pageFolderID;
        private List<string> _usedFileURLList = null;
        public List<string> UsedFileURLList
        {
            get
            {
                // Built once. A value that does not parse leaves the list null, so parsing is
                // tried again on each read and callers get null, not an empty list.
                if (_usedFileURLList == null && this.String != null)
                {
                    UrlBuilder urlBuilder = UrlBuilder.ParseUrl(this.String);
                    if (urlBuilder != null)
                    {
                        _usedFileURLList = new List<string>();
                        _usedFileURLList.Add(this.String);
                    }
                }
                return _usedFileURLList;
            }
        }

        private string _currentUICultureName = null;
        public virtual string CurrentUICultureName
        {
            get
            {
                // A null or empty value triggers a new lookup of the current user's language, so
                // an empty result is fetched again on every read.
                if (string.IsNullOrEmpty(this._currentUICultureName))
                {
                    _currentUICultureName = ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
                }
                return this._currentUICultureName;
            }
        }

        public override void InitializeData(ApplicationConfiguration config, PropertyDataCollection properties)
        {
            if (properties != null)
            {
                // Any failure while reading or parsing the setting is swallowed, and pageFolderID
                // keeps its value.
                try
                {
                    if (properties["PageFolderID"] != null)
                    {
                        this.pageFolderID = int.Parse(properties["PageFolderID"].ToString());
                    }
                }
                catch { }
            }
        }

        public override void CreateChildControls(string renderType, Control container)
        {
            // A null render type adds nothing to the container.
            if (renderType == null)
            {
                return;
            }

            // Only "edit", in any letter case, gets the editor; every other render type falls
            // through to the link output.
            switch (renderType.ToLower())
            {
                case ("edit"):
                    TextBox editBox = new TextBox();
                    editBox.Text = this.String;
                    editBox.ID = this.Name;
                    editBox.MaxLength = 255;
                    editBox.Columns = 50;
                    editBox.CssClass = "EPEdit-inputString";
                    this.CopyWebAttributes(container, editBox);
                    container.Controls.Add(CreateParseValidator(editBox));

                    container.Controls.Add(editBox);
                    // The function name is prefixed with the container's client id, so several of
                    // these properties on one page each define their own function; it is called
                    // with the box's client id.
                    container.Controls.Add(new LiteralControl("&nbsp;<input type=\"button\" value=\"...\" onclick=\"" + container.ClientID + "SelectPropertyImageVaultURLTarget('" + editBox.ClientID + "')\" />"));

                    // The dialog URL carries the page folder id, a tick count taken at render time
                    // and the box's current value, escaped. The callback clears the box when the
                    // result has clearSelection set and otherwise writes ret.url into it.
                    container.Controls.Add(new LiteralControl(@"

<script src='" + ImageStoreNET.Classes.Data.DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>

<script language='JavaScript'>
function " + container.ClientID + @"SelectPropertyImageVaultURLTarget( inpID ){
	var inp = document.getElementById( inpID );
	if( inp ){
		var args = new Object();
		args.anchors = false;
		if( window.editorList ){
			args.anchors = new Array();
			for( var i = 0; i < window.editorList.length; i++ ){
				var editorAnchors = window.editorList[i].editor.document.anchors;
				if( editorAnchors ){
					for( var a = 0; a < editorAnchors.length; a++ ){
						args.anchors[ args.anchors.length ] = editorAnchors[ a ].name;
					}
				}
			}
		}
		args.hideInformation = true;
		var url = escape( inp.value );
		var linkEditorURL = '" + EPiServer.Global.EPConfig.EditUrl + @"Beldavia/DradeRa/DradeRa.aspx?pageFolderID=" + this.pageFolderID + "&timestamp=" + DateTime.Now.Ticks + @"&url=' + url;
		//alert( linkEditorURL );
		//var ret = window.showModalDialog( linkEditorURL, args, 'dialogWidth:600px;dialogHeight:320px;edge:raised;resizable:yes;scroll:no;status:no;help:no' );
		IV.OpenDialog(linkEditorURL, URLCallBack, args, 'width=600, height=320, resizable=yes, scroll=no, status=no, help=no', '" + CurrentUICultureName + @"');
	}

	function URLCallBack( ret ){
		if( ret ){
			var inp = document.getElementById( inpID );
			if( ret.clearSelection ){
				inp.value = '';
			}else{
				inp.value = ret.url;
			}
		}
	}
}
</script>
"));
                    break;
                default:
                    // Null or whitespace-only values render nothing; the URL is attribute-encoded
                    // and the property name, not the URL, is the link text.
                    if (this.String != null && this.String.Trim().Length > 0)
                    {
                        container.Controls.Add(new LiteralControl("<a href=\"" + HttpUtility.HtmlAttributeEncode(this.String) + "\">" + HttpUtility.HtmlEncode(this.Name) + "</a>"));
                    }
                    break;
            }

        }
    }
}
