/*
 * Defines an EPiServer page property that stores one image store object ID as a number and, in
 * edit mode, renders a picker for it. DataObjectID parses the stored Value on first use, and
 * DataObject loads the object for that ID on first use. CreateChildControls reads both to fill a
 * read-only label. The chosen ID goes back to the server through a hidden input named after the
 * property, which client script fills after a modal selection dialog returns.
 */
using System.ComponentModel;
using System.Resources;
using System.Drawing;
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
	/// <summary>
	/// Custom property for selecting image from Image Store .NET.
	/// Extends the EPiServer property number and uses the Image Store .NET logic for 
	/// selecting and filtering images.
	/// </summary>
	[PageDefinitionTypePlugIn]
	public class PropertyImageVaultFile : PropertyNumber
	{
		/// <summary>
		/// int.MinValue marks the ID as not yet derived from Value, because 0 is a real result
		/// meaning that no value is stored.
		/// </summary>
		int _dataObjectID = int.MinValue;
		/// <summary>
		/// Cached object for DataObjectID; the DataObjectID setter clears it whenever a new ID is
		/// assigned.
		/// </summary>
		ImageStoreNET.Classes.Data.DataObject _dataObject = null;

		/// <summary>
		/// Loads the object only when nothing is cached and the ID is positive; if the lookup
		/// leaves it null, the next read tries again.
		/// </summary>
		ImageStoreNET.Classes.Data.DataObject DataObject{
			get{
				if( _dataObject == null && DataObjectID > 0  ){
					ImageStoreNET.Classes.Data.DataFactory.Instance.GetDataObject( DataObjectID, out _dataObject );
				}
				return _dataObject;
			}
		}
		
		public int DataObjectID{
			get{
				// Parsing happens only once, so later reads return the cached number even if Value
				// changes, unless the setter is used.
				if( _dataObjectID == int.MinValue ){	
					if( Value != null ){
						_dataObjectID = Se.AlteTec.StringUtil.ToInt( Value.ToString() );
					}else{
						_dataObjectID = 0;
					}
				}
				return _dataObjectID;
			}
			// Assigning an ID drops the cached object so that DataObject reloads for the new ID.
			set{
				_dataObjectID = value;
				_dataObject = null;
			}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyImageVaultFile() : base()
		{
			
		}
        /// <summary>
        /// Creates the controls needed for the Edit and OnPageEdit mode.
        /// Textfield for the file id hidden and a view field for the name with a button for selecting file.
        /// </summary>
        /// <param name="renderType">Editmode</param>
        /// <param name="container">PlaceHolder containing 3 controls</param>
		public override void CreateChildControls(string renderType, Control container)
		{
			switch( renderType ){
                case EditMode:
                    // Only this hidden input, whose ID is the property name, carries the selected
                    // ID back on postback, and the parse validator checks its text.
                    HtmlInputText inpFileID = new HtmlInputText( "hidden" );
                    if (Value != null)
                    {
                        inpFileID.Value = Value.ToString();
                    }
                    else
                    {
                        inpFileID.Value = "";
                    }
                    inpFileID.ID = this.Name;
                    container.Controls.Add( inpFileID );
                    container.Controls.Add( this.CreateParseValidator( inpFileID ) );
                    container.Controls.Add( new LiteralControl( "<nobr>" ) );

                    HtmlInputText inpDisplayValue = new HtmlInputText( "text" );
                    // The display box is disabled, so browsers do not submit it; it only shows the
                    // label.
                    inpDisplayValue.Attributes.Add( "disabled", "true" );
                    inpDisplayValue.Style.Add("width", "200px");
                    inpDisplayValue.ID = "inpDisplayValue";
                    // The fileID attribute passes the current ID to the script, which appends it
                    // as imageId to the dialog URL only when it parses above zero.
                    inpDisplayValue.Attributes.Add( "fileID", DataObjectID.ToString() );
                    if( DataObject != null ){
                        // The label is default metadata, ID and extension, e.g. "Sunset
                        // (42)(jpg)", the same form the script writes after a selection.
                        inpDisplayValue.Value = DataObject.MetaDataDefaultValue + " (" + DataObject.Id + ")(" + DataObject.OriginalFileExtension + ")";
                    }
                    container.Controls.Add( inpDisplayValue );

                    HtmlInputButton buSelectImage = new HtmlInputButton( "button" );
                    buSelectImage.Value = "...";
                    // Script function names are prefixed with the container's client ID, so
                    // several of these properties on one page each get their own functions.
                    buSelectImage.Attributes.Add( "onclick", container.ClientID + "selectImageVaultFile()" );
                    container.Controls.Add( buSelectImage );
                    container.Controls.Add( new LiteralControl( "</nobr>" ) );

                    // The script takes only the first item the dialog returns, or clears the label
                    // when the result has clearImage, and then copies fileID into the hidden
                    // input; the client timestamp gives each opening a distinct URL.
                    container.Controls.Add( new LiteralControl(
                            "\r\n<script language=JavaScript>\r\n" +
                            "	function " + container.ClientID + "selectImageVaultFile(){\r\n" +
                            "		var hiddenInput = document.getElementById( '" + inpFileID.ClientID + "' );\r\n" +
                            "		var displayInput = document.getElementById( '" + inpDisplayValue.ClientID + "' );\r\n" +
                            "		var fileID = displayInput.getAttribute( 'fileID' );\r\n" +
                            "		if( fileID && parseInt( fileID ) > 0 ){\r\n" +
                            "			fileID = '&imageId=' + fileID;\r\n" +
                            "		}else{\r\n" +
                            "			fileID = '';\r\n" +
                            "		}\r\n" +
                            "		var url = '" + EPiServer.Global.EPConfig.RootDir + "ImageStoreNET/Edit/?ApplicationMode=" + 261 + "&timestamp='+(new Date()).getTime() + fileID;\r\n" +
                            "		var ret = window.showModalDialog( url, '', 'dialogWidth:750px;dialogHeight:710px;edge:raised;resizable:yes;scroll:yes;status:no;help:no');\r\n" +
                            "		if( ret && ret.length > 0 ){\r\n" +
                            "			displayInput.value = ret[ 0 ].title + ' (' + ret[ 0 ].id + ')(' + ret[ 0 ].originalFileExtension + ')';\r\n" +
                            "			displayInput.fileID = ret[ 0 ].id;\r\n" +
                            "			" + container.ClientID + "imageVaultFileSetValues();\r\n" +
                            "		}else if( ret && ret.clearImage ){\r\n" +
                            "			displayInput.value = '';\r\n" +
                            "			displayInput.fileID = '';\r\n" +
                            "			" + container.ClientID + "imageVaultFileSetValues();\r\n" +
                            "		}\r\n" +
                            "	}\r\n" +
                            "	function " + container.ClientID + "imageVaultFileSetValues(){\r\n" +
                            "		var hiddenInput = document.getElementById( '" + inpFileID.ClientID + "' );\r\n" +
                            "		var displayInput = document.getElementById( '" + inpDisplayValue.ClientID + "' );\r\n" +
                            "		hiddenInput.value = displayInput.getAttribute( 'fileID' );\r\n" +
                            "	}\r\n" +
                            "</script>" 
                            ) );
                    break;
                default:
                    break;
            }
		}

		/// <summary>
		/// Always reports the default row layout.
		/// </summary>
		public TableRowLayout RowLayout
		{
			get
			{
				return TableRowLayout.Default;
			}
		}
	}
}
