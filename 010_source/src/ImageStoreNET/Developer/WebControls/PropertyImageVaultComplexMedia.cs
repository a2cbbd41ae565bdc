/*
 * Keeps a reference to one stored file, plus width, height and loop settings, as a single
 * comma-separated string in a CMS string property, and renders it either as an editor or as media
 * markup. The stored string is split once into Values, and the id and the three settings are read
 * from fixed positions in that list and cached in fields. The file record is loaded lazily from
 * DataObjectID, so the id must resolve first. In edit mode, hidden and visible inputs plus
 * per-container client script rebuild the same string in the same order. In view mode, a markup
 * template chosen by the file's extension is filled with the file URL and the three settings.
 */
#region Imports

using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.WebControls;

using ImageStoreNET.CMS;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

using Se.AlteTec;

#endregion

namespace ImageStoreNET.Developer.WebControls
{
	#region PropertyImageVaultComplexMedia

	[Serializable]
	[PageDefinitionTypePlugIn]
	public class PropertyImageVaultComplexMedia : EPiServer.Core.PropertyString, IImageVaultTraceableContent
	{
        /// <summary>
        /// Parsed pieces of the stored string; position 0 is the file id, 1 width, 2 height, 3
        /// loop.
        /// </summary>
        private StringList _Values;
        private DataObject _DataObject;
        /// <summary>
        /// int.MinValue marks "not yet read from Values", so a real id of 0 is still cached after
        /// the first read.
        /// </summary>
        private int _DataObjectID = int.MinValue;
        private string _currentUICultureName;
        private List<string> _usedFileURLList;

        private string _width;
        private string _height;
        private string _loop;

		#region Public Properties

        private StringList Values
        {
            get
            {
                // Built only once per instance. For example, a stored "42,320,240,true" yields
                // ["42","320","240","true"]. A null Value yields four empty strings, so indexes 1
                // to 3 can be read even when nothing is stored.
                if (_Values == null)
                {
                    if (Value != null)
                    {
                        _Values = new StringList();
                        string[] temps = Value.ToString().Split(new char[] { ',' });
                        if (temps != null)
                        {
                            foreach (string temp in temps)
                            {
                                _Values.Add(temp);
                            }
                        }
                    }
                    if (_Values == null)
                    {
                        _Values = new StringList();
                        for (int i = 0; i < 4; i++)
                        {
                            _Values.Add("");
                        }
                    }
                }
                return _Values;
            }
        }

        private DataObject DataObject
        {
            get
            {
                // Looked up only for positive ids. If the lookup leaves the field null, the next
                // access tries again.
                if (_DataObject == null && this.DataObjectID > 0)
                    DataFactory.Instance.GetDataObject(this.DataObjectID, out _DataObject);
                return _DataObject;
            }
        }

        public virtual string CurrentUICultureName
        {
            get
            {
                // Cached per instance and passed to the client dialog as its language in the edit
                // script.
                if (_currentUICultureName == null)
                {
                    _currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage( );
                }
                return _currentUICultureName;
            }
        }

        public List<string> UsedFileURLList
        {
            get
            {
                // The list is only created when the raw string parses as a file URL. Otherwise the
                // getter returns null and parses again on each call.
                if (_usedFileURLList == null && this.String != null)
                {
                    UrlBuilder ub = UrlBuilder.ParseUrl(this.String);
                    if (ub != null)
                    {
                        _usedFileURLList = new List<string>();
                        _usedFileURLList.Add(this.String);
                    }
                }
                return _usedFileURLList;
            }
        }

		public int DataObjectID
		{
			get 
            {
                // Read lazily from the first stored piece through StringUtil.ToInt.
                if (_DataObjectID == int.MinValue)
                {
                    if (this.Values != null && this.Values.Count > 0)
                    {
                        _DataObjectID = StringUtil.ToInt(this.Values[0]);
                    }
                    else
                    {
                        _DataObjectID = 0;
                    }
                }
                return _DataObjectID;
            }
			set 
            {
                // Clearing the cached record makes the next DataObject access load the record for
                // the new id.
                _DataObjectID = value;
                _DataObject = null;
            }
		}

        public string Width
        {
            get
            {
                // Filled from position 1 only while no value has been set; the setter changes this
                // cached copy but not the stored string.
                if (_width == null)
                    _width = this.Values[1];
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        public string Height
        {
            get
            {
                // Same lazy pattern as Width, reading position 2.
                if (_height == null)
                    _height = this.Values[2];
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        public string Loop
        {
            get
            {
                // Same lazy pattern as Width, reading position 3.
                if (_loop == null)
                    _loop = this.Values[3];
                return _loop;
            }
            set
            {
                _loop = value;
            }
        }

		#endregion

		#region Constructors

		public PropertyImageVaultComplexMedia()
		{
		}

        /// <summary>
        /// Constructor
        /// </summary>
        public PropertyImageVaultComplexMedia(int dataObjectID, string width, string height, string loop)
        {
            // Fills the caches directly, so these values are used without parsing any stored
            // string.
            this._DataObjectID = dataObjectID;
            this._width = width;
            this._height = height;
            this._loop = loop;
        }

        string EPiTranslate(string that, string fallback)
        {
            // Looks up a UI text under this property's translation path and returns the fallback
            // when no translation is found.
            return TranslateClass.Translate("/ImageStoreEPi/Edit/PropertyImageVaultComplexMedia/" + that, fallback);
        }

		#endregion

        #region IImageVaultTraceableContent Members

        public override void CreateChildControls(string renderType, Control container)
        {
            switch (renderType)
            {
                // Edit rendering builds a hidden input carrying the value that is posted back,
                // plus visible controls that client script copies into it.
                case "edit":
                    {
                        HtmlInputText inputDoType = new HtmlInputText("hidden");
                        // Checking the raw Value rather than Values keeps an empty property empty.
                        // Joining the four empty defaults would produce ",,,".
                        if (this.Value != null)
                        {
                            inputDoType.Value = this.Values.ToString(",");
                        }
                        else
                        {
                            inputDoType.Value = "";
                        }
                        // Using the property name as the ID ties the posted hidden value back to
                        // this property.
                        inputDoType.ID = this.Name;
                        container.Controls.Add(inputDoType);
                        container.Controls.Add(this.CreateParseValidator(inputDoType));

                        // For display and selection of IV File
                        container.Controls.Add(new LiteralControl("<table>"));
                        HtmlInputText inputFileSelectionDisplay = new HtmlInputText("text");
                        inputFileSelectionDisplay.Attributes.Add("disabled", "true");
                        inputFileSelectionDisplay.Style.Add("width", "200px");
                        inputFileSelectionDisplay.ID = "inpDisplayValue";
                        // The current id is kept in an attribute because the display box only
                        // shows a caption. The script reads this attribute to preselect the file
                        // in the dialog and to rebuild the hidden value.
                        inputFileSelectionDisplay.Attributes.Add("fileID", this.DataObjectID.ToString());
                        container.Controls.Add(new LiteralControl("<tr><td>" + EPiTranslate("FileCaption", "File") + "</td><td>"));
                        if (this.DataObject != null)
                        {
                            // Caption format is "title (id)(extension)", matching what the dialog
                            // callback writes on the client.
                            inputFileSelectionDisplay.Value = this.DataObject.MetaDataDefaultValue + " (" + this.DataObject.Id + ")(" + this.DataObject.OriginalFileExtension + ")";
                        }
                        container.Controls.Add(inputFileSelectionDisplay);
                        container.Controls.Add(new LiteralControl("</td><td>"));
                        HtmlInputButton buttonSelectFile = new HtmlInputButton("button");
                        buttonSelectFile.Value = "...";
                        // Every client function name is prefixed with the container's client id,
                        // so several of these editors on one page do not overwrite each other's
                        // script.
                        buttonSelectFile.Attributes.Add("onclick", container.ClientID + "selectComplexMediaFile()");
                        container.Controls.Add(buttonSelectFile);

                        container.Controls.Add(new LiteralControl("&nbsp;"));

                        HtmlInputButton btnClear = new HtmlInputButton();
                        btnClear.Value = TranslateClass.Translate("/ImageStoreEPi/Edit/Clear", "Clear");
                        btnClear.Attributes.Add("class", "EPEdit-smallButton");
                        btnClear.Attributes.Add("OnClick", container.ClientID + "Clear( );");
                        container.Controls.Add(btnClear);

                        container.Controls.Add(new LiteralControl("</td></tr>"));

                        HtmlInputText widthInput = new HtmlInputText("text");
                        widthInput.ID = "widthInput";
                        // Leaving any setting box calls the rebuild function, which rewrites the
                        // hidden value as "id,width,height,loop". That is the order Values parses.
                        widthInput.Attributes.Add("onblur", container.ClientID + "complexMediaSetValues()");
                        container.Controls.Add(new LiteralControl("<tr><td>" + EPiTranslate("WidthCaption", "Width") + "</td><td>"));
                        widthInput.Value = this.Width;
                        container.Controls.Add(widthInput);
                        container.Controls.Add(new LiteralControl("</td></tr>"));


                        HtmlInputText heightInput = new HtmlInputText("text");
                        heightInput.ID = "heightInput";
                        heightInput.Value = this.Height;
                        heightInput.Attributes.Add("onblur", container.ClientID + "complexMediaSetValues()");
                        container.Controls.Add(new LiteralControl("<tr><td>" + EPiTranslate("HeightCaption", "Height") + "</td><td>"));
                        container.Controls.Add(heightInput);
                        container.Controls.Add(new LiteralControl("</td></tr>"));

                        HtmlInputText loopInput = new HtmlInputText("text");
                        loopInput.ID = "loopInput";
                        loopInput.Value = this.Loop;
                        loopInput.Attributes.Add("onblur", container.ClientID + "complexMediaSetValues()");
                        container.Controls.Add(new LiteralControl("<tr><td>" + EPiTranslate("LoopCaption", "Loop") + "</td><td>"));
                        container.Controls.Add(loopInput);
                        container.Controls.Add(new LiteralControl("</td></tr>"));

                        container.Controls.Add(new LiteralControl("</table>"));

                        int applicationMode = 158;

                        // The script opens the file dialog and preselects the current file only
                        // when its id is a positive number. The callback takes the first returned
                        // file, updates the caption and the fileID attribute, and then rebuilds
                        // the hidden value. An empty result blanks the caption and id before
                        // rebuilding. Clear empties every box, including the hidden value.
                        container.Controls.Add(new LiteralControl(
@"

<script src='" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>

<script language=JavaScript>
	function " + container.ClientID + @"selectComplexMediaFile(){
		//var hiddenInput = document.getElementById( '" + inputDoType.ClientID + @"' );
		var displayInput = document.getElementById( '" + inputFileSelectionDisplay.ClientID + @"' );
		var fileID = displayInput.getAttribute( 'fileID' );
		if( fileID && parseInt( fileID ) > 0 ){
			fileID = '&imageId=' + fileID;
		}else{
			fileID = '';
		}
		//var url = '" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNET/Edit/?ApplicationMode=" + 261 + @"&timestamp='+(new Date()).getTime() + fileID;
		//var ret = window.showModalDialog( url, '', 'width=830,height=710,resizable=yes,scrollbars=no');

		var url = '" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNET/Edit/Default2.aspx?applicationMode2=" + applicationMode + @"&timestamp='+(new Date()).getTime() + fileID;
		IV.OpenDialog( url, " + container.ClientID + "ComplexMediaCallback, null, 'width=830,height=710,resizable=yes,scrollbars=no', '" + CurrentUICultureName + @"');
	}
	function " + container.ClientID + @"ComplexMediaCallback( ret ){
		var displayInput = document.getElementById( '" + inputFileSelectionDisplay.ClientID + @"' );
		if( ret && ret.length > 0 ){
			displayInput.value = ret[ 0 ].Title + ' (' + ret[ 0 ].ID + ')(' + ret[ 0 ].OriginalFileExtension + ')';
			displayInput.setAttribute( 'fileID', ret[ 0 ].ID );
			" + container.ClientID + @"complexMediaSetValues();
		} else {

			// IV-1269 
			displayInput.value = '';
			displayInput.setAttribute( 'fileID', '' );
			" + container.ClientID + @"complexMediaSetValues();
		}
	}
	function " + container.ClientID + @"complexMediaSetValues(){
		var hiddenInput = document.getElementById( '" + inputDoType.ClientID + @"' );
		var displayInput = document.getElementById( '" + inputFileSelectionDisplay.ClientID + @"' );
		var widthInput = document.getElementById( '" + widthInput.ClientID + @"' );
		var heightInput = document.getElementById( '" + heightInput.ClientID + @"' );
		var loopInput = document.getElementById( '" + loopInput.ClientID + @"' );
		hiddenInput.value = displayInput.getAttribute( 'fileID' ) + ',' + widthInput.value + ',' + heightInput.value + ',' + loopInput.value;
	}

	function " + container.ClientID + @"Clear( ){
		var displayInput = document.getElementById( '" + inputFileSelectionDisplay.ClientID + @"' );
		var hiddenInput = document.getElementById( '" + inputDoType.ClientID + @"' );
		var widthInput = document.getElementById( '" + widthInput.ClientID + @"' );
		var heightInput = document.getElementById( '" + heightInput.ClientID + @"' );
		var loopInput = document.getElementById( '" + loopInput.ClientID + @"' );
	
		displayInput.value = '';
		displayInput.setAttribute( 'fileID', '' );
		hiddenInput.value = '';
		widthInput.value = '';
		heightInput.value = '';
		loopInput.value = '';
	}

</script>"
                        ));
                        break;
                    }
                default:
                    {
                        // View rendering outputs nothing when no file record is found.
                        if (this.DataObject != null)
                        {
                            // The template is chosen by the file's original extension, compared
                            // without regard to case.
                            ComplexMediaDefinition complexMediaDefinition = DataFactory.Instance.ComplexMediaDefinitions.GetByNameIgnoreCase(this.DataObject.OriginalFileExtension);
                            if (complexMediaDefinition != null)
                            {
                                string definition = complexMediaDefinition.MediaDefinition;
                                if (definition != null)
                                {
                                    UrlBuilder ub = UrlBuilder.Create();
                                    ub.Id = this.DataObject.Id;
                                    string fileUrl = ub.ToString();
                                    // The URL is inserted as is, while the three user-entered
                                    // settings are HTML-encoded. Each placeholder is replaced
                                    // everywhere it occurs.
                                    definition = definition.Replace("$URL$", fileUrl);
                                    definition = definition.Replace("$WIDTH$", HttpUtility.HtmlEncode(this.Width));
                                    definition = definition.Replace("$HEIGHT$", HttpUtility.HtmlEncode(this.Height));
                                    definition = definition.Replace("$LOOP$", HttpUtility.HtmlEncode(this.Loop));
                                    container.Controls.Add(new LiteralControl(definition));
                                }
                            }
                            else
                            {
                                // The missing-template message appears only when the container is
                                // a Property control whose DisplayMissingDefinitionMessage
                                // attribute equals "true" in any letter case.
                                Property pp = container as Property;
                                if (pp != null)
                                {
                                    string displayMissingDefinitionMessage = pp.Attributes["DisplayMissingDefinitionMessage"];
                                    if (displayMissingDefinitionMessage != null && displayMissingDefinitionMessage.ToLower().Equals("true"))
                                    {
                                        container.Controls.Add(new LiteralControl("Missing definition for files of type \"" + this.DataObject.OriginalFileExtension + "\""));
                                    }
                                }
                            }
                        }
                        break;
                    }
            }
        }

        public override IPropertyControl CreatePropertyControl()
        {
            // Editing this property is handled by PropertyComplexMediaControl.
            return new PropertyComplexMediaControl();
        }

        public EPiServer.Core.TableRowLayout RowLayout
        {
            get
            {
                // Uses the default table row layout.
                return TableRowLayout.Default;
            }
        }
        #endregion

    }
    #endregion
}
