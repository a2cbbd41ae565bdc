/*
 * Stores a single file id as a numeric page property and renders its edit UI. In edit mode it
 * emits a hidden input that carries the posted value, a disabled text box describing the current
 * file, a browse button and a clear button. The browse button opens a picker dialog through
 * IV.OpenDialog from DialogManager.js. The emitted script prefixes its function names with the
 * container's client id so several such properties can share a page. The dialog callback and the
 * clear button both update a fileID attribute on the text box and then copy it into the hidden
 * input. On the server the id is parsed lazily from Value and the file record is fetched from it
 * on demand.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.PlugIn;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.Core;
using Se.AlteTec;

namespace ImageStoreNET.Developer.WebControls {
    [Serializable]
    [PageDefinitionTypePlugIn]
    public class PropertyImageVaultFile : PropertyNumber {
        /// <summary>
        /// Int32.MinValue marks the id as not yet parsed from Value.
        /// </summary>
        private int _dataObjectID = Int32.MinValue;
        private DataObject _dataObject;
        private string _currentUICultureName;

        #region properties:
        private DataObject DataObject {
            get {
                // Ids of 0 or less never trigger a lookup, so DataObject stays null for an empty
                // property.
                if( _dataObject == null && DataObjectID > 0 ) {
					DataFactory.Instance.GetDataObject( DataObjectID, out _dataObject );
                }
                return _dataObject;
            }
        }

        public int DataObjectID {
            get {
                // The converted Value is kept for later reads; a null Value gives 0.
                if( _dataObjectID == int.MinValue ) {
                    if( Value != null ) {
                        _dataObjectID = StringUtil.ToInt( Value.ToString() );
                    } else {
                        _dataObjectID = 0;
                    }
                }
                return _dataObjectID;
            }
            set {
                _dataObjectID = value;
                // Drops the cached record so the next DataObject read fetches the one for the new
                // id.
                _dataObject = null;
            }
        }

        public virtual string CurrentUICultureName {
            get {
                // An empty language string counts as unset and is fetched again on the next read.
                if( String.IsNullOrEmpty( _currentUICultureName ) ) {
                    _currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
                }

                return _currentUICultureName;
            }
        }



        #endregion

        #region initialization:
        public PropertyImageVaultFile() {
        }
        #endregion

        public override void CreateChildControls(string renderType, Control container) {
            switch (renderType) {
                case RenderType.EDIT:
                    HtmlInputText hidden = new HtmlInputText("hidden");
                    if (Value != null) {
                        hidden.Value = Value.ToString();
                    } else {
                        hidden.Value = "";
                    }
                    // Named after the property; the client script writes the chosen id here, and
                    // the parse validator is attached to this input.
                    hidden.ID = Name;
                    container.Controls.Add(hidden);
                    container.Controls.Add(this.CreateParseValidator(hidden));
                    container.Controls.Add(new LiteralControl("<nobr>"));
                    HtmlInputText displayInput = new HtmlInputText("text");
                    displayInput.Attributes.Add("disabled", "true");
                    displayInput.Style.Add("width", "200px");
                    displayInput.ID = "inpDisplayValue";
					// The script reads this attribute, not the displayed text, to know the current
					// id; for DataObjectID 42 the dialog URL gets &imageId=42, and for 0 nothing
					// is appended.
					displayInput.Attributes.Add( "fileID", DataObjectID.ToString() );
                    if (DataObject != null) {
                        displayInput.Value = DataObject.MetaDataDefaultValue + " (" + DataObject.Id + ")(" + DataObject.OriginalFileExtension + ")";
                    }
                    container.Controls.Add(new LiteralControl("&nbsp;"));
                    container.Controls.Add(displayInput);

                    HtmlInputButton button = new HtmlInputButton("button");
                    button.Value = "...";
                    // Calls the container-prefixed function defined in the script block below.
                    button.Attributes.Add("onclick", container.ClientID + "selectImageVaultFile()");

                    container.Controls.Add(button);
                    container.Controls.Add(new LiteralControl("&nbsp;"));

                    HtmlInputButton ClearButton = new HtmlInputButton();
                    ClearButton.Value = TranslateClass.Translate("/ImageStoreEPi/Edit/Clear", "Clear");
                    ClearButton.Attributes.Add("class", "EPEdit-smallButton");
                    ClearButton.Attributes.Add("OnClick", container.ClientID + "Clear();");
                    container.Controls.Add(ClearButton);
                    container.Controls.Add(new LiteralControl("</nobr>"));

					container.Controls.Add(new LiteralControl("\r\n\r\n<script src='" + DataFactory.Instance.IConfig.RootDir() + "ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>\r\n"));

                    #region JS Code:

					// The clear button calls the callback with {clearImage: true, length: -1};
					// length -1 fails the ret.length > 0 test, so the clear branch empties both
					// the text and the fileID attribute, and the hidden input then becomes empty.
					// Only the first entry of a non-empty dialog result is used. The timestamp
					// gives each dialog URL a distinct query so a cached page is not reused.
					container.Controls.Add(new LiteralControl(@"
<script language=JavaScript>
	function " + container.ClientID + @"selectImageVaultFile(){
		//var hiddenInput = document.getElementById( '" + hidden.ClientID + @"' );
		var displayInput = document.getElementById( '" + displayInput.ClientID + @"' );
		var fileID = displayInput.getAttribute( 'fileID' );
		if( fileID && parseInt( fileID ) > 0 ){
			fileID = '&imageId=' + fileID;
		}else{
			fileID = '';
		}
		//var url = '" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNET/Edit/?ApplicationMode=" + 261 + @"&timestamp='+(new Date()).getTime() + fileID;
		var url = '" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNET/Edit/Default2.aspx?applicationMode2=156&timestamp='+(new Date()).getTime() + fileID;
		//var ret = window.showModalDialog( url, '', 'width=830,height=710,resizable=yes,scrollbars=no');
		IV.OpenDialog( url, " + container.ClientID + @"FileCallback, null, 'width=830,height=710,resizable=yes,scrollbars=no', '" + CurrentUICultureName + @"');		
	}
	function " + container.ClientID + @"FileCallback( ret ){
		var displayInput = document.getElementById( '" + displayInput.ClientID + @"' );
		if( ret && ret.length > 0 ){
			displayInput.value = ret[ 0 ].Title + ' (' + ret[ 0 ].ID + ')(' + ret[ 0 ].OriginalFileExtension + ')';
			displayInput.setAttribute( 'fileID', ret[ 0 ].ID );
			" + container.ClientID + @"imageVaultFileSetValues();
		}else if( ret && ret.clearImage ){
			displayInput.value = '';
			displayInput.setAttribute( 'fileID', '' );
			" + container.ClientID + @"imageVaultFileSetValues();
		}
	}
	function " + container.ClientID + @"imageVaultFileSetValues(){
		var hiddenInput = document.getElementById( '" + hidden.ClientID + @"' );
		var displayInput = document.getElementById( '" + displayInput.ClientID + @"' );
		hiddenInput.value = displayInput.getAttribute( 'fileID' );
	}
	function " + container.ClientID + @"Clear( ){
		var ret = { clearImage : true , length : -1 };
		" + container.ClientID + @"FileCallback( ret );
	}
</script>"));
                    #endregion

                    break;
            }
        }

        public override IPropertyControl CreatePropertyControl() {
            return new PropertyFileControl();
        }

        public TableRowLayout RowLayout {
            get {
                return TableRowLayout.Default;
            }
        }
    }
}
