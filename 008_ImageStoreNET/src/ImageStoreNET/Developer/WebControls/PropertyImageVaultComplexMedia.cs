/*
 * Stores a media file reference as one string of four comma-separated parts: file id, width,
 * height and loop. Edit mode renders a hidden input holding that string, a disabled display box, a
 * browse button and three text boxes. Inline script rebuilds the hidden string whenever a box
 * loses focus or the browse dialog returns. Any other render type looks up a media definition by
 * the file's extension and fills its placeholders with the file URL and the three settings. Parsed
 * parts are cached in fields, so each getter reads the stored string only once.
 */
using System;
using System.Reflection;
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
using EPiServer.WebControls;

using Se.AlteTec;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Developer.WebControls {
	[PageDefinitionTypePlugIn]
	public class PropertyImageVaultComplexMedia : PropertyString {

		public PropertyImageVaultComplexMedia():base(){}
		/// <summary>
		/// Presets the id and the settings, so their getters return these values instead of parsing
		/// Value.
		/// </summary>
		public PropertyImageVaultComplexMedia(int dataObjectID, string width, string height, string loop):base(){
			_dataObjectID = dataObjectID;
			_width = width;
			_height = height;
			_loop = loop;
		}

		private StringList _values = null;
		/// <summary>
		/// Example: "12,320,240,true" splits into 12, 320, 240 and true. With no Value, four empty
		/// strings stand in, so the settings read as blank.
		/// </summary>
		private StringList Values{
			get{
				if(_values == null){
					if(Value != null){
						_values = new StringList();
						string[] values = Value.ToString().Split( ',' );
						if( values != null ){
							foreach(string value in values){
								_values.Add(value);
							}
						}
					}
					if(_values == null){
						_values = new StringList();
						for(int i=0; i<4; i++){
							_values.Add("");
						}
					}
				}
				return _values;
			}
		}

		DataObject _dataObject = null;
		/// <summary>
		/// Loaded only for an id above 0 and then cached; setting DataObjectID clears the cache.
		/// </summary>
		private DataObject DataObject{
			get{
				if(_dataObject == null && DataObjectID > 0){
					DataFactory.Instance.GetDataObject( DataObjectID, out _dataObject );
				}
				return _dataObject;
			}
		}

		/// <summary>
		/// int.MinValue marks the id as not yet parsed, and the first read converts the first part
		/// with StringUtil.ToInt.
		/// </summary>
		private int _dataObjectID = int.MinValue;
		public int DataObjectID{
			get{
				if( _dataObjectID == int.MinValue ){
					if( Values != null && Values.Count > 0){
						_dataObjectID = StringUtil.ToInt(Values[0]);
					}else{
						_dataObjectID = 0;
					}
				}
				return _dataObjectID;
			}
			set{
				_dataObjectID = value;
				_dataObject = null;
			}
		}

		private string _width;
		/// <summary>
		/// A null field means the stored part is used; width, height and loop are parts 1, 2 and 3
		/// of Values.
		/// </summary>
		public string Width{
			get{
				if(_width == null){
					_width = Values[1];
				}
				return _width;
			}
			set{
				_width = value;
			}
		}
		private string _height;
		public string Height{
			get{
				if(_height == null){
					_height = Values[2];
				}
				return _height;
			}
			set{
				_height = value;
			}
		}
		private string _loop;
		public string Loop{
			get{
				if(_loop==null){
					_loop = Values[3];
				}
				return _loop;
			}
			set{
				_loop = value;
			}
		}

		/// <summary>
		/// Builds the translation key from this property's language path plus that, and passes
		/// fallback along for when no translation is found.
		/// </summary>
		private string EPiTranslate(string that, string fallback){
			return EPiServer.Global.EPLang.TranslateFallback("/ImageStoreEPi/Edit/PropertyImageVaultComplexMedia/"+that, fallback);
		}

		public override void CreateChildControls(string renderType, Control container) {
			switch(renderType){
				case "edit":
					HtmlInputText HiddenInput = new HtmlInputText("hidden");
					if(Value!=null) {
						// The hidden input gets the parsed parts joined again, not any values set
						// through the constructor or the setters.
						HiddenInput.Value=Values.ToString(",");
					}else {
                        // there can be no value
						HiddenInput.Value="";
					}
					HiddenInput.ID=Name;
					container.Controls.Add(HiddenInput);

					container.Controls.Add(CreateParseValidator(HiddenInput));

					container.Controls.Add( new LiteralControl("<table>"));

					HtmlInputText DisplayText = new HtmlInputText("text");
					// Browsers do not post disabled inputs, so this box is for display only; the
					// stored string travels in the hidden input.
					DisplayText.Attributes.Add("disabled", "true");
					DisplayText.Style.Add("width", "200px");
					DisplayText.ID = "inpDisplayValue";
					
                    // The script keeps the chosen id in the fileID attribute, both to preselect it
                    // in the dialog and to rebuild the hidden string.
                    DisplayText.Attributes.Add("fileID", DataObjectID.ToString());

					container.Controls.Add(
						new LiteralControl("<tr><td>"+ EPiTranslate("FileCaption", "File") +"</td><td>")
					);
					// Shown as title, id and extension, for example "Intro (12)(flv)", which
					// matches what the script writes after a selection.
					if(DataObject != null){
                        //IV-1224 Improved display of complex media control in EPI property
                        DisplayText.Value = DataObject.MetaDataDefaultValue + " (" + DataObject.Id + ")(" + DataObject.OriginalFileExtension + ")";
					}
					container.Controls.Add(DisplayText);
					
                    container.Controls.Add(
						new LiteralControl("</td><td>")
					);

					HtmlInputButton SelectButton = new HtmlInputButton("button");
					SelectButton.Value = "...";
					SelectButton.Attributes.Add("onclick", container.ClientID+"selectComplexMediaFile()");
					container.Controls.Add(SelectButton);

					container.Controls.Add(
						new LiteralControl("</td></tr>")
					);
					
					HtmlInputText WidthInput = new HtmlInputText("text");
					WidthInput.ID="widthInput";
					// Each settings box rebuilds the hidden string when it loses focus, so typed
					// values are saved without using the browse button.
					WidthInput.Attributes.Add( "onblur", container.ClientID + "complexMediaSetValues()");
					container.Controls.Add(
						new LiteralControl("<tr><td>"+ EPiTranslate("WidthCaption", "Width") +"</td><td>")
					);
					WidthInput.Value=Width;
					container.Controls.Add(WidthInput);
					container.Controls.Add(
						new LiteralControl("</td></tr>")
					);

					HtmlInputText HeightInput = new HtmlInputText("text");
					HeightInput.ID="heightInput";
					HeightInput.Value=Height;
					HeightInput.Attributes.Add( "onblur", container.ClientID + "complexMediaSetValues()");
					container.Controls.Add(
						new LiteralControl("<tr><td>"+ EPiTranslate("HeightCaption", "Height") +"</td><td>")
					);
					container.Controls.Add(HeightInput);
					container.Controls.Add(
						new LiteralControl("</td></tr>")
					);
					HtmlInputText LoopInput = new HtmlInputText("text");
					LoopInput.ID="loopInput";
					LoopInput.Value=Loop;
					LoopInput.Attributes.Add( "onblur", container.ClientID + "complexMediaSetValues()");
					container.Controls.Add(
						new LiteralControl("<tr><td>"+ EPiTranslate("LoopCaption", "Loop") +"</td><td>")
					);
					container.Controls.Add(LoopInput);
					container.Controls.Add(
						new LiteralControl("</td></tr>")
					);

					container.Controls.Add( new LiteralControl("</table>"));
					// The timestamp makes every dialog URL distinct, and imageId is added only for
					// an id above 0. A selection writes the title, id and extension, while
					// cancelling clears the file. complexMediaSetValues then joins id, width,
					// height and loop; for example, 12, 320, empty and true give "12,320,,true".
					container.Controls.Add( new LiteralControl(@"
<script language=JavaScript>
	function "+container.ClientID+@"selectComplexMediaFile(){
		var hiddenInput = document.getElementById( '" + HiddenInput.ClientID + @"' );
		var displayInput = document.getElementById( '" + DisplayText.ClientID + @"' );
		var fileID = displayInput.getAttribute( 'fileID' );
		if( fileID && parseInt( fileID ) > 0 ){
			fileID = '&imageId=' + fileID;
		}else{
			fileID = '';
		}
		var url = '" + EPiServer.Global.EPConfig.RootDir + @"ImageStoreNET/Edit/?ApplicationMode=" + (int)ApplicationMode.InDialogMode + @"&timestamp='+(new Date()).getTime() + fileID;
		var ret = window.showModalDialog( url, '', 'dialogWidth:750px;dialogHeight:710px;edge:raised;resizable:yes;scroll:yes;status:no;help:no');
		if( ret && ret.length > 0 ){
			displayInput.value = ret[ 0 ].title + ' (' + ret[ 0 ].id + ')(' + ret[ 0 ].originalFileExtension + ')';
			displayInput.setAttribute( 'fileID', ret[ 0 ].id );
			" + container.ClientID+@"complexMediaSetValues();
		} else {
			// IV-1269 
			displayInput.value = '';
			displayInput.setAttribute( 'fileID', '' );
			" + container.ClientID+@"complexMediaSetValues();
		}
	}
	function "+container.ClientID+@"complexMediaSetValues(){
		var hiddenInput = document.getElementById( '" + HiddenInput.ClientID + @"' );
		var displayInput = document.getElementById( '" + DisplayText.ClientID + @"' );
		var widthInput = document.getElementById( '" + WidthInput.ClientID + @"' );
		var heightInput = document.getElementById( '" + HeightInput.ClientID + @"' );
		var loopInput = document.getElementById( '" + LoopInput.ClientID + @"' );
		hiddenInput.value = displayInput.getAttribute( 'fileID' ) + ',' + widthInput.value + ',' + heightInput.value + ',' + loopInput.value;
	}
</script>"
					));
					break;

				// Every render type other than edit ends up here, and it renders nothing unless a
				// file is loaded.
				default:
					if(DataObject != null){
						//Find complexmedia definition
						ComplexMediaDefinition cmd = DataFactory.Instance.ComplexMediaDefinitions.GetByNameIgnoreCase( DataObject.OriginalFileExtension );
						if(cmd != null){
							string definition = cmd.MediaDefinition;
							if(definition != null){
								// The URL carries only the file id. Width, height and loop are
								// HTML-encoded before they replace their placeholders, while the
								// URL is inserted as built.
								UrlBuilder builder = new UrlBuilder();
								builder.Id = DataObject.Id;
								string url = builder.ToString();

								definition = definition.Replace( "$URL$", url );
								definition = definition.Replace( "$WIDTH$", HttpUtility.HtmlEncode( Width ) );
								definition = definition.Replace( "$HEIGHT$", HttpUtility.HtmlEncode( Height ) );
								definition = definition.Replace( "$LOOP$", HttpUtility.HtmlEncode( Loop ) );

								container.Controls.Add( new LiteralControl(definition) );
							}
						}else{ //If no complexmedia definitions we print the mimetype
							// The message appears only when the container is a Property whose
							// DisplayMissingDefinitionMessage attribute is "true" in any letter
							// case. The extension is HTML-encoded.
							Property p = container as Property;
                            if (p != null) {
                                string display = p.Attributes["DisplayMissingDefinitionMessage"];
                                if (display != null && display.ToLower().Equals("true"))
                                {
                                    container.Controls.Add(new LiteralControl("Missing definition for files of type \"" + HttpUtility.HtmlEncode(DataObject.OriginalFileExtension) + "\""));
                                }
                            }
						}
					}
					break;
			}
		}

		/// <summary>
		/// Always reports a horizontal row layout.
		/// </summary>
		public TableRowLayout RowLayout {
			get { return TableRowLayout.Horizontally; }
		}
	}
}
