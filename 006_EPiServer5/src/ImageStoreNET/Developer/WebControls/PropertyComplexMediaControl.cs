/*
 * Edits and renders a media property whose value is a comma-separated string of file id, width,
 * height and loop. Values splits that string lazily; DataObjectID, Width, Height and Loop read
 * positions 0 to 3 from it, and DataObject is fetched by the id. In edit mode CreateChildControls
 * builds a hidden input holding the serialized value, display and input boxes, and client script
 * that rewrites the hidden input; ApplyEditChanges then saves the hidden input. In other modes the
 * file's extension selects a media definition template, and its placeholders are filled from these
 * values.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using Se.AlteTec;
using PropertyControl = EPiServer.Web.PropertyControls.PropertyStringControl;
using EPiServer.Core;
using EPiServer.Web.PropertyControls;

namespace ImageStoreNET.Developer.WebControls
{
  /// <summary>
  /// This user control editor property is using in main UI for EPi.
  /// "Value" is delimited string containing ImageID,Width,Height,Loop
  /// </summary>
  public class PropertyComplexMediaControl : PropertyControl
  {
    /// <summary>
    /// Int32.MinValue marks the id as not yet parsed from Values; the getter replaces it with the
    /// parsed value and caches it.
    /// </summary>
    private int _dataObjectID = int.MinValue;
    private StringList _values;
    /// <summary>
    /// Cached file lookup; setting DataObjectID clears it so the next read fetches the new id.
    /// </summary>
    private DataObject _dataObject;
    private string _width;
    private string _height;
    private string _currentUICultureName;
    private string _loop;
    private HtmlInputText hi_data;

    public int DataObjectID
    {
      get
      {
        if (_dataObjectID == Int32.MinValue)
        {
          if ( Values != null && Values.Count > 0 )
          {
            // Position 0 of the value string is the file id, so "42,320,240,true" gives 42.
            _dataObjectID = StringUtil.ToInt( Values[ 0 ] );
          }
          else
          {
            _dataObjectID = 0;
          }
        }
        return _dataObjectID;
      }
      set
      {
        _dataObjectID = value;
        _dataObject = null;
      }
    }

    public string Width
    {
      get
      {
        if ( _width == null )
        {
          // Position 1 is the width; it is read once and cached, and the setter overrides it.
          _width = Values[ 1 ];
        }
        return _width;
      }
      set { _width = value; }
    }

    public string Height
    {
      get
      {
        if ( _height == null )
        {
          // Position 2 is the height, cached like the width.
          _height = Values[ 2 ];
        }
        return _height;
      }
      set { _height = value; }
    }

    public virtual string CurrentUICultureName
    {
      get
      {
        if ( String.IsNullOrEmpty( _currentUICultureName ) )
        {
          // Looked up once per instance and passed to the file dialog as its language.
          _currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
        }
        return _currentUICultureName;
      }
    }

    public string Loop
    {
      get
      {
        if ( _loop == null )
        {
          // Position 3 is the loop setting, cached like the width.
          _loop = Values[ 3 ];
        }
        return _loop;
      }
      set { _loop = value; }
    }

    private StringList Values
    {
      get
      {
        if ( _values == null )
        {
          if ( PropertyData.Value != null )
          {
            _values = new StringList();
            // The split has no count limit, so a stored value with extra commas yields more than
            // four entries.
            string[] values = PropertyData.Value.ToString().Split( ',' );
            if ( values != null )
            {
              foreach ( string v in values )
              {
                _values.Add( v );
              }
            }
          }
          // With no stored value, four empty entries are created so positions 0 to 3 each read as
          // an empty string.
          if ( _values == null )
          {
            _values = new StringList();
            for ( int i = 0; i < 4; i++ )
            {
              _values.Add( "" );
            }
          }
        }
        return _values;
      }
    }

    private DataObject DataObject
    {
      get
      {
        // Only positive ids are looked up, and the result is kept in _dataObject for later reads.
        if ( _dataObject == null && DataObjectID > 0 )
        {
          DataFactory.Instance.GetDataObject( DataObjectID, out _dataObject );
        }
        return _dataObject;
      }
    }

    private static string EPiTranslate( string that, string fallback )
    {
      // The key is resolved under the complex-media edit path, with the given fallback text.
      return TranslateClass.Translate( "/ImageStoreEPi/Edit/PropertyImageVaultComplexMedia/" + that, fallback );
    }

    public override void ApplyEditChanges()
    {
      // hi_data exists only after CreateChildControls has run in edit mode; its posted value is
      // the whole comma-separated string written by the client script.
      base.SetValue( hi_data.Value );
    }

    protected override void CreateChildControls()
    {
      EPiServer.Core.RenderType rt = RenderType;
      if ( rt == EPiServer.Core.RenderType.Edit )
      {
        // The hidden input carries the serialized value and takes the property's name as its ID;
        // the visible boxes only feed it through script.
        hi_data = new HtmlInputText( "hidden" );
        if ( PropertyData.Value != null )
        {
          // Re-joining Values with commas writes the parsed entries back as the initial value.
          hi_data.Value = Values.ToString( "," );
        }
        else
        {
          hi_data.Value = "";
        }
        hi_data.ID = PropertyData.Name;
        this.Controls.Add( hi_data );
        this.Controls.Add( new LiteralControl( "<table>" ) );

        TextBox ti_displayValue = new TextBox();
        // The display box is disabled and keeps the selected file id in a fileID attribute, which
        // the script reads. Disabled inputs are not posted, so only the hidden input carries the
        // value back.
        ti_displayValue.Attributes.Add( "disabled", "true" );
        ti_displayValue.Style.Add( "width", "200px" );
        ti_displayValue.ID = "inpDisplayValue";
        ti_displayValue.Attributes.Add( "fileID", DataObjectID.ToString() );
        this.Controls.Add( new LiteralControl( "<tr><td>" + EPiTranslate( "FileCaption", "File" ) + "</td><td>" ) );

        if ( DataObject != null )
          ti_displayValue.Text = DataObject.MetaDataDefaultValue + " (" + DataObject.Id + ")(" + DataObject.OriginalFileExtension + ")";
        this.Controls.Add( ti_displayValue );

        HtmlInputButton btnSelect = new HtmlInputButton( "button" );
        btnSelect.Value = "...";
        // Script function names are prefixed with ClientID so that several of these editors on one
        // page each call their own functions.
        btnSelect.Attributes.Add( "onclick", this.ClientID + "selectComplexMediaFile();" );
        Controls.Add( btnSelect );
        this.Controls.Add( new LiteralControl( "&nbsp;" ) );

        HtmlInputButton btnClear = new HtmlInputButton();
        btnClear.Value = TranslateClass.Translate( "/ImageStoreEPi/Edit/Clear", "Clear" );
        btnClear.Attributes.Add( "class", "EPEdit-smallButton" );
        btnClear.Attributes.Add( "OnClick", this.ClientID + "Clear( );" );
        this.Controls.Add( btnClear );
        this.Controls.Add( new LiteralControl( "</td></tr>" ) );

        TextBox ti_widthInput = new TextBox();
        ti_widthInput.Style.Add( "width", "200px" );
        ti_widthInput.ID = "widthInput";
        // Leaving any of the width, height or loop boxes rebuilds the hidden value from all four
        // fields.
        ti_widthInput.Attributes.Add( "onblur", this.ClientID + "complexMediaSetValues();" );
        this.Controls.Add( new LiteralControl( "<tr><td>" + EPiTranslate( "WidthCaption", "Width" ) + "</td><td>" ) );
        ti_widthInput.Text = Width;
        this.Controls.Add( ti_widthInput );
        this.Controls.Add( new LiteralControl( "</td></tr>" ) );

        TextBox ti_heightInput = new TextBox();
        ti_heightInput.Style.Add( "width", "200px" );
        ti_heightInput.ID = "heightInput";
        ti_heightInput.Text = Height;
        ti_heightInput.Attributes.Add( "onblur", this.ClientID + "complexMediaSetValues();" );
        this.Controls.Add( new LiteralControl( "<tr><td>" + EPiTranslate( "HeightCaption", "Height" ) + "</td><td>" ) );
        this.Controls.Add( ti_heightInput );
        this.Controls.Add( new LiteralControl( "</td></tr>" ) );

        TextBox ti_loopInput = new TextBox();
        ti_loopInput.Style.Add( "width", "200px" );
        ti_loopInput.ID = "loopInput";
        ti_loopInput.Text = Loop;
        ti_loopInput.Attributes.Add( "onblur", this.ClientID + "complexMediaSetValues();" );
        this.Controls.Add( new LiteralControl( "<tr><td>" + EPiTranslate( "LoopCaption", "Loop" ) + "</td><td>" ) );
        this.Controls.Add( ti_loopInput );
        this.Controls.Add( new LiteralControl( "</td></tr>" ) );
        this.Controls.Add( new LiteralControl( "</table>" ) );

        // Passed unchanged as the applicationMode2 query parameter of the file dialog URL.
        int iFileChooseControlLoaded = 158;
        // The select function opens the dialog, adding imageId only for a positive current id and
        // a timestamp so each URL differs. The callback shows the chosen file's title, id and
        // extension, stores its id and rebuilds the hidden value, or clears both when nothing is
        // returned. The set-values function writes id,width,height,loop, and Clear empties every
        // box including the hidden one.
        this.Controls.Add( new LiteralControl( @"

<script src='" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>

<script type=""text/javascript"">
	function " + this.ClientID + @"selectComplexMediaFile(){
		//var hiddenInput = document.getElementById( '" + hi_data.ClientID + @"' );
		var displayInput = document.getElementById( '" + ti_displayValue.ClientID + @"' );
		var fileID = displayInput.getAttribute( 'fileID' );
		if( fileID && parseInt( fileID ) > 0 ){
			fileID = '&imageId=' + fileID;
		}else{
			fileID = '';
		}
		var url = '" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNET/Edit/Default2.aspx?applicationMode2=" + iFileChooseControlLoaded + @"&timestamp='+(new Date()).getTime() + fileID;
		IV.OpenDialog( url, " + this.ClientID + @"ComplexMediaCallback, null, 'width=830,height=710,resizable=yes,scrollbars=no','" + this.CurrentUICultureName + @"');	
	}
	function " + this.ClientID + @"ComplexMediaCallback( ret ){
		var displayInput = document.getElementById( '" + ti_displayValue.ClientID + @"' );
		if( ret && ret.length > 0 ){
			displayInput.value = ret[ 0 ].Title + ' (' + ret[ 0 ].ID + ')(' + ret[ 0 ].OriginalFileExtension + ')';
			displayInput.setAttribute('fileID',ret[ 0 ].ID);
			" + this.ClientID + @"complexMediaSetValues();
		} else {

			// IV-1269 
			displayInput.value = '';
			displayInput.setAttribute('fileID', '');
			" + this.ClientID + @"complexMediaSetValues();
		}
	}
	function " + this.ClientID + @"complexMediaSetValues(){
		var hiddenInput = document.getElementById( '" + hi_data.ClientID + @"' );
		var displayInput = document.getElementById( '" + ti_displayValue.ClientID + @"' );
		var widthInput = document.getElementById( '" + ti_widthInput.ClientID + @"' );
		var heightInput = document.getElementById( '" + ti_heightInput.ClientID + @"' );
		var loopInput = document.getElementById( '" + ti_loopInput.ClientID + @"' );
		hiddenInput.value = displayInput.getAttribute( 'fileID' ) + ',' + widthInput.value + ',' + heightInput.value + ',' + loopInput.value;
	}

	function " + this.ClientID + @"Clear( ){
		var displayInput = document.getElementById( '" + ti_displayValue.ClientID + @"' );
		var hiddenInput = document.getElementById( '" + hi_data.ClientID + @"' );
		var widthInput = document.getElementById( '" + ti_widthInput.ClientID + @"' );
		var heightInput = document.getElementById( '" + ti_heightInput.ClientID + @"' );
		var loopInput = document.getElementById( '" + ti_loopInput.ClientID + @"' );
	
		displayInput.value = '';
		displayInput.setAttribute('fileID','');
		hiddenInput.value = '';
		widthInput.value = '';
		heightInput.value = '';
		loopInput.value = '';
	}

</script>" ) );
        return;
      }
      else
      {
        ComplexMediaDefinition d;
        // Outside edit mode a definition is chosen by the file's original extension, compared
        // ignoring case; with no file, or no matching definition, no media markup is rendered.
        if ( DataObject != null && (d = DataFactory.Instance.ComplexMediaDefinitions.GetByNameIgnoreCase( DataObject.OriginalFileExtension )) != null )
        {
          string content = d.MediaDefinition;
          if ( content != null )
          {
            // Each placeholder is replaced as plain text; for "42,320,240,true", $WIDTH$ becomes
            // 320, $HEIGHT$ 240, $LOOP$ true, and $URL$ the URL built for file 42.
            UrlBuilder url = UrlBuilder.Create();
            url.Id = DataObject.Id;
            string strUrl = url.ToString();

            content = content.Replace( "$URL$", strUrl );
            content = content.Replace( "$WIDTH$", Width );
            content = content.Replace( "$HEIGHT$", Height );
            content = content.Replace( "$LOOP$", Loop );

            this.Controls.Add( new LiteralControl( content ) );
          }
        }
        else if ( DataObject != null && PropertyData != null )
        {
          // The missing-definition text appears only when the DisplayMissingDefinitionMessage
          // attribute equals "true" ignoring case; otherwise nothing is rendered.
          string displayControls = Attributes[ "DisplayMissingDefinitionMessage" ];
          if ( displayControls != null && displayControls.ToLower().Equals( "true" ) )
          {
            this.Controls.Add( new LiteralControl( "Missing definition for files of type \""
              + DataObject.OriginalFileExtension + "\"" ) );
          }
        }
      }
    }


  }
}
