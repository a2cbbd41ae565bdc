/*
 * Stores a list of file ids as a comma-separated long-string page property, renders its edit UI
 * and lets code enumerate the referenced files. FileIds splits Value into integers, and Files
 * turns the positive ids into file objects for GetEnumerator to walk. In edit mode the server
 * fills a multi-select list from the ids and marks entries the current user has direct rights on.
 * It also emits script that adds entries from a picker dialog, removes selected ones, previews the
 * selected file, and rewrites the hidden input from the list after every add or remove. Script
 * function names carry the container's client id so several instances can share a page.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.PlugIn;
using ImageStoreNET;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Security;
using Se.AlteTec;

namespace ImageStoreNET.Developer.WebControls {
    [Serializable]
    [PageDefinitionTypePlugIn]
    public class PropertyImageVaultFileList : PropertyLongString, IEnumerable {		
		private int[] _fileIds;
		private IVFileDataCollection _files;
		private string _currentUICultureName;

		/// <summary>
		/// Parsed once while Value is set; when Value is null an empty array is returned. A Value
		/// of "12,34,", as the edit script writes it, splits into three pieces, the last one empty.
		/// </summary>
		private int[] FileIds {
			get {
				if(_fileIds == null && Value != null) {
					string[] idStrings = Value.ToString().Split(',');
					_fileIds = new int[idStrings.Length];

					for(int i = 0 ; i < idStrings.Length ; i++) {
						_fileIds[i] = StringUtil.ToInt(idStrings[i]);
					}

					if(_fileIds == null) {
						_fileIds = new int[0];
					}
				} else if(Value == null) {
					_fileIds = new int[0];
				}

				return _fileIds;
			}
		}

		/// <summary>
		/// Built once per instance. Ids of 0 or less are skipped, and ids whose lookup returns null
		/// or throws are left out without notice, so the collection can be shorter than FileIds.
		/// </summary>
		private IVFileDataCollection Files {
			get {
				if(_files == null) {
					_files = new IVFileDataCollection();

					if(FileIds != null) {
						for(int i = 0 ; i < FileIds.Length ; i++) {
							if(FileIds[i] > 0) {
								try {
									// Uses the default access check here, unlike the edit list,
									// which passes IVAccessLevel.IgnoreAccess.
									IVFileData file = IVDataFactory.GetFile(FileIds[i]);
									if(file != null) {
										_files.Add(file);
									}
								} catch {
								}
							}
						}
					}
				}
				return _files;
			}
		}

		public virtual string CurrentUICultureName {
			get {
				if( String.IsNullOrEmpty( _currentUICultureName ) ) {
					_currentUICultureName = ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
				}

				return _currentUICultureName;
			}
		}


		public PropertyImageVaultFileList() {
		}

		public override void CreateChildControls(string renderType, Control container) {
			switch( renderType ) {
				case RenderType.EDIT:
					HtmlInputText hidden = new HtmlInputText("hidden");
					if(Value != null) {
						hidden.Value = Value.ToString();
					} else {
						hidden.Value = "";
					}
					// Named after the property; the script's UpdateSelectedFiles writes the id
					// list here.
					hidden.ID = Name;
					container.Controls.Add(hidden);
					// The parse validator is given the hidden input, the field that carries the
					// posted id list.
					container.Controls.Add(this.CreateParseValidator(hidden));
                    container.Controls.Add(new LiteralControl("\r\n<table width='500' border='0' cellpadding='0' cellspacing='3'>\r\n\t<tr>\r\n\t\t<td width='300' valign='top'>"));

					HtmlSelect hs_images = new HtmlSelect();
					hs_images.ID = "hs_images";
					hs_images.Size = 9;
					hs_images.Multiple = true;

                    hs_images.Style.Add("width", "300");

					// Selecting an entry refreshes the preview image.
					hs_images.Attributes.Add( "OnChange", container.ClientID + "UpdatePreviewFile(this.form);" );

					container.Controls.Add(hs_images);
					hs_images.Items.Clear();

					for(int i = 0 ; i < FileIds.Length ; i++) {
						if(FileIds[i] > 0) {
							try {
								// Access is ignored so files are listed regardless of the editor's
								// rights; the access attribute below then decides whether a
								// preview is shown.
								IVFileData file = IVDataFactory.GetFile(FileIds[i], IVAccessLevel.IgnoreAccess);
								if(file != null) {
									// Example: album Summer, title Beach and file name beach.jpg
									// give the text Summer/Beach (beach.jpg); the option value is
									// the id.
									string index = file.AlbumName + "/" + file.Title + " (" + file.FileName + ")";
									ListItem img = new ListItem(index, file.Id.ToString());
									img.Attributes.Add("info", GetFileToolTip( file ));
									// Only a positive direct-rights result on the file's album
									// sets access=yes; without it the preview script shows the
									// placeholder and an alert.
									if(DataFactory.Instance.GetDirectUserRights(file.AlbumId, DataFactory.Instance.ISecurity.CurrentUser()) > 0) {
										img.Attributes.Add("access", "yes");
									}
									hs_images.Items.Add(img);
								}
							} catch {
							}
						}
					}

					container.Controls.Add(new LiteralControl("\r\n\t\t</td>\r\n\t\t<td valign='top' align='left'>"));
					HtmlImage im_preview = new HtmlImage();
					im_preview.ID = "img_preview";
					// Placeholder shown until an entry with access is selected.
					im_preview.Src = DataFactory.Instance.IConfig.RootDir() + "imagestorenet/images/previewimage.gif";
					container.Controls.Add(im_preview);
					container.Controls.Add(new LiteralControl("\r\n\t\t</td>\r\n\t</tr>\r\n\t<tr>\r\n\t\t<td>"));


					HtmlInputButton bu_addImage = new HtmlInputButton();
					bu_addImage.ID = "bu_addFile";
					bu_addImage.Value = Translate("/ImageStoreEPi/Edit/FileList/FileAdd");
					bu_addImage.Attributes.Add("class", "EPEdit-smallButton");
					bu_addImage.Attributes.Add("OnClick", container.ClientID + "OnAddFile(this.form);");
					bu_addImage.Attributes.Add("title", Translate("/ImageStoreEPi/Edit/FileList/FileAddCaption"));
					container.Controls.Add(bu_addImage);


					HtmlInputButton bu_removeImage = new HtmlInputButton();
					bu_removeImage.ID = "bu_removeImage";
					bu_removeImage.Value = Translate("/ImageStoreEPi/Edit/FileList/FileRemove");
					bu_removeImage.Attributes.Add("class", "EPEdit-smallButton");
					bu_removeImage.Attributes.Add("OnClick", container.ClientID + "OnRemoveFile(this.form);");
					bu_removeImage.Attributes.Add("title", Translate("/ImageStoreEPi/Edit/FileList/FileRemoveCaption"));
					container.Controls.Add(bu_removeImage);

                    container.Controls.Add(new LiteralControl("\r\n\t\t</td>\r\n\t\t<td>&nbsp;</td>\r\n\t</tr>\r\n</table>\r\n\r\n<script src='" + DataFactory.Instance.IConfig.RootDir() + "ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>\r\n"));

					#region JS code:

					// OnRemoveFile walks the options from last to first so that removing one does
					// not shift the index of those not yet visited. Entries added from the dialog
					// get access=yes without a server check. UpdateSelectedFiles writes each
					// option value followed by a comma, so options 12 and 34 give "12,34,".
					// Translated texts go through JsEscape because they sit inside single-quoted
					// script strings.
					string jsCode = @"
<script type='text/javascript'>
<!--
function " + container.ClientID + @"OnRemoveFile(thisform) {
	var hs_files = thisform.elements['" + hs_images.ClientID + @"'];
	for(i = hs_files.options.length-1;i >= 0;i--) {
		var op = hs_files.options[i];
		if(op.selected) {
			hs_files.remove(i);
		}
	}
	" + container.ClientID + @"UpdateSelectedFiles(thisform);
	" + container.ClientID + @"UpdatePreviewFile(thisform);
}
function " + container.ClientID + @"OnAddFile(thisform) {
	//var hs_files = thisform.elements['" + hs_images.ClientID + @"'];	
	//var ret = window.showModalDialog('" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNET/Edit/default.aspx?ApplicationMode=" + 261 + @"&imageMaskScope=ImageList&timestamp='+(new Date()).getTime(), '', 'width=830,height=710,resizable=yes,scrollbars=no');

	var url = '" + DataFactory.Instance.IConfig.RootDir() + @"ImageStoreNET/Edit/default2.aspx?ApplicationMode2=150&imageMaskScope=ImageList&timestamp='+(new Date()).getTime();
	IV.OpenDialog(url, " + container.ClientID + @"FileListCallBack, null,'width=830,height=710,resizable=yes,scrollbars=no', '" + CurrentUICultureName + @"');

	function " + container.ClientID + @"FileListCallBack( ret ){
		var hs_files = thisform.elements['" + hs_images.ClientID + @"'];	
		if( ret && ret.length > 0 ) {
			for( var i = 0; i < ret.length; i++ ){
				var id = ret[ i ].ID;
				var title = ret[ i ].Title;
				var album = ret[ i ].AlbumName;
				var filename = ret[ i ].OriginalFilename;
				var op = document.createElement('option');
				hs_files.options.add(op);
				op.value = id;
				op.text = album + '/'+ title + ' (' + filename + ')';
				op.setAttribute( 'access', 'yes' );
			}
		}
		" + container.ClientID + @"UpdateSelectedFiles(thisform);
	}
}
function " + container.ClientID + @"UpdateSelectedFiles(thisform){
	var data = '';
	var hs_files = thisform.elements['" + hs_images.ClientID + @"'];
	var hi_data = thisform.elements['" + hidden.ClientID + @"'];	
	for(i=0;i < hs_files.options.length;i++) {
		data += hs_files.options[i].value + ',';
	}
hi_data.value = data;
}
function " + container.ClientID + @"UpdatePreviewFile(thisform){
	var hs_files = thisform.elements['" + hs_images.ClientID + @"'];
	var im_preview = document.getElementById('" + im_preview.ClientID + @"');
	if(hs_files.selectedIndex >-1) {
		var id = hs_files.options[hs_files.selectedIndex].value;
		var info = hs_files.options[hs_files.selectedIndex].getAttribute('info');
		var access = hs_files.options[hs_files.selectedIndex].getAttribute('access');
		if(access){
			im_preview.src = '" + DataFactory.Instance.IConfig.RootDir() + @"ImageVault/Images/id_' + id + '/scope_smallThumbnail/ImageVaultHandler.aspx';
		
			if(info){
				im_preview.alt = info;
			}else{
				im_preview.alt = '" + JsEscape(Translate("/ImageStoreEPi/Edit/FileList/PreviewFile")) + @"';
			}
			im_preview.style.display = '';
		}
		else{
			im_preview.src = '" + DataFactory.Instance.IConfig.RootDir() + @"imagestorenet/images/previewimage.gif';
			alert('" + JsEscape(Translate("/ImageStoreEPi/Edit/FileList/NoAccess")) + @"');
		}
	}else{
		im_preview.src = '" + DataFactory.Instance.IConfig.RootDir() + @"imagestorenet/images/previewimage.gif';
	}	
}
// -->
</script>
";
					#endregion

					container.Controls.Add(new LiteralControl(jsCode));
					break;
			}
		}

		/// <summary>
		/// Builds one line per fact with tab separators; the album line appears only when Album is
		/// set, and the width, height, resolution and depth lines appear only for images. Trim
		/// removes the final newline; a null file gives an empty string.
		/// </summary>
		private string GetFileToolTip( IVFileData file ) {
			string tip = "";
			if( file != null ) {
				//name
				tip = tip + Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageTitle") + ":\t\t" 
					+ file.Title + "\n";
				//album 
				if( file.Album != null ) {
					tip = tip + Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbum") + "\t\t" 
						+ file.Album.Path + "\n"; 
				}
				//format
				tip = tip  + Translate("/ImageStoreEPi/ImageFormat/Format") + "\t\t" + file.Extension.ToUpper() 
					+ "\n";
				if( file.IsImage ) {
					//width
					tip = tip + Translate("/ImageStoreEPi/ImageFormat/Width") + "\t\t" + file.Width + "px\n";
					//Height
					tip = tip + Translate("/ImageStoreEPi/ImageFormat/Height") + "\t\t" + file.Height  + "px\n";
					//Resolution
					tip = tip + Translate("/ImageStoreEPi/ImageFormat/Resolution") + "\t" + file.Resolution 
						+ "\n";
					tip = tip + Translate("/ImageStoreEPi/ImageFormat/Depth") + "\t" + file.ColorDepth  + "\n";
				}
				//OriginalName
				tip = tip + Translate("/ImageStoreEPi/ImageFormat/OriginalName") + "\t" + file.FileName 
					+ "\n";
				//filesize
				tip = tip + Translate("/ImageStoreEPi/ImageFormat/Filesize") + "\t" 
					+ DataFactory.ConvertFileSize(file.Length) + "\n";
			}
			return tip.Trim();
		}

		private static string JsEscape( string s ) {
			if( s == null ) {
				return "";
			}
			// Backslashes are doubled first so that the backslashes added for quotes and line
			// breaks are not doubled again; it's becomes it\'s. A null input gives an empty
			// string.
			return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		/// <summary>
		/// Enumerates Files, so only files that resolved without error appear.
		/// </summary>
		public IEnumerator GetEnumerator() {
			return Files.GetEnumerator();
		}
	}
}
