/*
 * EPiServer edit control for a property that holds a file id, built only when rendered in Edit
 * mode. The id is kept in a hidden input that is named after the property. Next to it, a disabled
 * text box shows the chosen file, with a select button and a clear button beside it. The generated
 * script opens a selection dialog, and its callback writes the chosen id into the text box's
 * fileID attribute and then copies it into the hidden input. On save, ApplyEditChanges passes the
 * hidden input's posted value to SetValue.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.Web.PropertyControls;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Developer.WebControls
{
	public class PropertyFileControl : PropertyNumberControl
	{
		HtmlInputText hi_data;

		public PropertyFileControl()
		{
		}

		/// <summary>
		/// int.MinValue means the property value has not been read yet; DataObjectID sets it to 0
		/// when the property value is null.
		/// </summary>
		private int _dataObjectID = int.MinValue;

		private DataObject _dataObject;

		private DataObject DataObject
		{
			get
			{
				// Only positive ids are looked up, and the result is cached until DataObjectID is
				// set again.
				if( _dataObject == null && DataObjectID > 0 )
				{
					DataFactory.Instance.GetDataObject( DataObjectID, out _dataObject );
				}
				return _dataObject;
			}
		}

		public int DataObjectID
		{
			get
			{
				if( _dataObjectID == int.MinValue )
				{
					if( base.PropertyData.Value != null )
					{
						_dataObjectID = Se.AlteTec.StringUtil.ToInt( base.PropertyData.Value.ToString() );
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
				// Clears the cached object so the next DataObject read loads the file for the new
				// id.
				_dataObject = null;
			}
		}

		private string _currentUICultureName;
		public virtual string CurrentUICultureName
		{
			get
			{
				// Read once per control from the current user's language and passed to the dialog
				// script as its culture.
				if( string.IsNullOrEmpty( _currentUICultureName ) )
				{
					_currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
				}
				return _currentUICultureName;
			}
		}

		/// <summary>
		/// The hidden input carries the id that the client script chose, or an empty string after
		/// Clear.
		/// </summary>
		public override void ApplyEditChanges()
		{
			SetValue( hi_data.Value );
		}

		protected override void CreateChildControls()
		{
			RenderType renderType = RenderType;
			// In any mode other than Edit no child controls are created.
			if( renderType != EPiServer.Core.RenderType.Edit )
			{
				return;
			}

			hi_data = new HtmlInputText( "hidden" );
			if( base.PropertyData.Value != null )
			{
				hi_data.Value = base.PropertyData.Value.ToString();
			}
			else
			{
				hi_data.Value = "";
			}

			hi_data.ID = base.PropertyData.Name;
			this.Controls.Add( hi_data );


			this.Controls.Add( new LiteralControl( "<nobr>" ) );

			// Display text box
			TextBox ti_SelectedItemPath = new TextBox();
			ti_SelectedItemPath.Attributes.Add( "disabled", "true" );
			ti_SelectedItemPath.ID = "inpDisplayValue";
			// The fileID attribute gives the script the current id; the dialog URL adds an imageId
			// parameter only when that id parses to a number greater than 0.
			ti_SelectedItemPath.Attributes.Add( "fileID", DataObjectID.ToString() );

			if( DataObject != null )
			{
				// For example, a default metadata value of "Sunset", id 42 and extension "jpg"
				// show as "Sunset (42)(jpg)".
				ti_SelectedItemPath.Text = DataObject.MetaDataDefaultValue + " (" + this.DataObject.Id + ")(" + this.DataObject.OriginalFileExtension + ")";
			}

			this.Controls.Add( ti_SelectedItemPath );

			this.Controls.Add( new LiteralControl( "&nbsp;" ) );

			// Select button
			HtmlInputButton selectButton = new HtmlInputButton( "button" );
			selectButton.Value = "...";
			// Every script function name starts with ClientID, so several of these controls on one
			// page call their own functions.
			selectButton.Attributes.Add( "onclick", this.ClientID + "selectImageVaultFile()" );

			this.Controls.Add( selectButton );

			// Space between buttons
			this.Controls.Add( new LiteralControl( "&nbsp;" ) );
			// Clear button
			HtmlInputButton clearButton = new HtmlInputButton();
			clearButton.Value = ImageStoreNET.Classes.TranslateClass.Translate( "/ImageStoreEPi/Edit/Clear", "Clear" );
			clearButton.Attributes.Add( "class", "EPEdit-smallButton" );
			// Clear passes FileCallback an object with clearImage set and length -1; because -1
			// fails the length > 0 test, the clear branch runs and empties both the displayed text
			// and the hidden value.
			clearButton.Attributes.Add( "OnClick", this.ClientID + "Clear();" );

			this.Controls.Add( clearButton );

			this.Controls.Add( new LiteralControl( "</nobr>" ) );

			// Scripts
			this.Controls.Add(
				new LiteralControl(
					@"
<script src='" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>

<script type=""text/javascript"">
	function " + this.ClientID + @"selectImageVaultFile(){
		//var hiddenInput = document.getElementById( '" + hi_data.ClientID + @"' );
		var displayInput = document.getElementById( '" + ti_SelectedItemPath.ClientID + @"' );
		var fileID = displayInput.getAttribute( 'fileID' );
		if( fileID && parseInt( fileID ) > 0 ){
			fileID = '&imageId=' + fileID;
		}else{
			fileID = '';
		}
		var url = '" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNET/Edit/Default2.aspx?applicationMode2=158&timestamp='+(new Date()).getTime() + fileID;
		IV.OpenDialog( url, " + this.ClientID + @"FileCallback, null, 'width=830,height=710,resizable=yes,scrollbars=no', '" + CurrentUICultureName + @"');
	}
	function " + this.ClientID + @"FileCallback( ret ){

		var displayInput = document.getElementById( '" + ti_SelectedItemPath.ClientID + @"' );
		if( ret && ret.length > 0 ){
			displayInput.value = ret[ 0 ].Title + ' (' + ret[ 0 ].ID + ')(' + ret[ 0 ].OriginalFileExtension + ')';
			displayInput.setAttribute('fileID', ret[ 0 ].ID);
			" + this.ClientID + @"imageVaultFileSetValues();
		}else if( ret && ret.clearImage ){
			displayInput.value = '';
			displayInput.setAttribute('fileID', '');
			" + this.ClientID + @"imageVaultFileSetValues();
		}
	}
	function " + this.ClientID + @"imageVaultFileSetValues(){
		var hiddenInput = document.getElementById( '" + hi_data.ClientID + @"' );
		var displayInput = document.getElementById( '" + ti_SelectedItemPath.ClientID + @"' );
		hiddenInput.value = displayInput.getAttribute( 'fileID' );
	}
	
	function " + this.ClientID + @"Clear( ){
		var ret = { clearImage : true , length : -1 };
		" + this.ClientID + @"FileCallback( ret );
	}

</script>"
				)
			);
		}
	}
}
