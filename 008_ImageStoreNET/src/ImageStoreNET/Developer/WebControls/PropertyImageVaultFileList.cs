/*
 * Defines an EPiServer long-string property that stores a comma-separated list of file IDs and, in
 * edit mode, renders a list box, a preview image and add and remove buttons to edit that list.
 * FileIds parses the stored string, Files loads the matching file objects once, and GetEnumerator
 * exposes them so the property can be enumerated. In the browser, the generated script keeps the
 * hidden input in step with the list box: every add or remove rewrites the hidden value. That
 * value is what gets posted and later parsed again by FileIds.
 */
using System;
using System.Collections;
using System.IO;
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
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
	/// <summary>
	/// Custom property for selecting image from Image Vault .NET.
	/// </summary>
	[PageDefinitionTypePlugIn]
	public class PropertyImageVaultFileList : PropertyLongString, IEnumerable
	{
		#region Variables

		/// <summary>
		/// Parsed IDs and loaded files; each is built on first use and then kept for the life of
		/// the instance.
		/// </summary>
		int[] _fileIds = null;
		IVFileDataCollection _files = null;
		
		#endregion
		#region Properties
		private int[] FileIds
		{
			get
			{
				// The stored string is split on commas. For example, "12,40," as written by the
				// client script gives three entries, the last one empty, and the later loops use
				// only IDs above zero.
				if (_fileIds == null && Value != null)
				{
					string vals = Value.ToString();
					string[] valsArray = vals.Split(',');
					_fileIds = new int[valsArray.Length];
					for (int t = 0; t < valsArray.Length; t++)
					{
						_fileIds[t] = Se.AlteTec.StringUtil.ToInt(valsArray[t]);
					}
				}
				else if (Value == null)
				{
					// With no value, a new empty array is returned on each read, so callers can
					// loop without a null check.
					_fileIds = new int[0];
				}
				return _fileIds;
			}
		}
		private IVFileDataCollection Files
		{
			get
			{
				// Built once. IDs of zero or less are skipped, and a file whose lookup throws or
				// returns null is left out while the remaining files still load.
				if (_files == null)
				{
					_files = new IVFileDataCollection();
					if (FileIds != null)
					{
						for (int t = 0; t < FileIds.Length; t++)
						{
							if (FileIds[t] > 0)
							{
								try
								{
									IVFileData file = IVDataFactory.GetFile(FileIds[t]);
									if (file != null)
									{
										_files.Add(file);
									}
								}
								catch{}
							}
						}
					}
				}
				return _files;
			}
		}
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyImageVaultFileList() : base()
		{
			
		}
		/// <summary>
		/// Creates the controls needed for the Edit and OnPageEdit mode.
		/// Textfield for the file id's hidden and a view listbox and preview image with buttons for select and remove files.
		/// </summary>
		/// <param name="renderType">Editmode</param>
		/// <param name="container">PlaceHolder containing controls</param>
		public override void CreateChildControls(string renderType, Control container)
		{
			switch (renderType)
			{
				case EditMode:
					// The hidden input named after the property is the only posted field. It
					// starts with the stored list, and the script rewrites it after each add or
					// remove.
					HtmlInputText inpFileID = new HtmlInputText("hidden");
					
					if (Value != null)
					{
						inpFileID.Value = Value.ToString();
					}
					else
					{
						inpFileID.Value = "";
					}
						
					inpFileID.ID = this.Name;
					container.Controls.Add(inpFileID);
					container.Controls.Add(this.CreateParseValidator(inpFileID));
					container.Controls.Add( new LiteralControl(
					"\r\n" +
					"<table width='500' border='0' cellpadding='0' cellspacing='3'>\r\n" +
					"	<tr>\r\n" +
					"		<td width='300' valign='top'>"
					));

					// Multi-select list of the current files; changing the selection refreshes the
					// preview.
					HtmlSelect lbFiles = new HtmlSelect();
					lbFiles.ID = "hs_images";
					lbFiles.Size = 9;
					lbFiles.Multiple = true;
					lbFiles.Style.Add("width", "300");
					lbFiles.Attributes.Add("OnChange", container.ClientID + "UpdatePreviewFile(this.form);");
					container.Controls.Add(lbFiles);
					
					lbFiles.Items.Clear();
					// Options are filled from FileIds, not Files, with a lookup that ignores
					// access, so files the editor cannot view still appear; IDs whose lookup fails
					// or returns null are dropped without notice.
					for (int t = 0; t < FileIds.Length; t++)
					{
						if (FileIds[t] > 0)
						{
							try
							{
								IVFileData file = IVDataFactory.GetFile(FileIds[t], ImageStoreNET.Developer.Security.IVAccessLevel.IgnoreAccess);
								if (file != null)
								{
									string text = file.AlbumName + "/" + file.Title + " (" + file.FileName + ")";

									ListItem item = new ListItem(text,file.Id.ToString());
										
									// The info attribute holds the tooltip text that the preview
									// script uses as the image's alt text.
									item.Attributes.Add("info",GetFileToolTip(file));
									// The access attribute is set only when the current user's
									// album rights are above zero; the preview script shows a
									// thumbnail only for such items and shows an alert otherwise.
									if (ImageStoreNET.Classes.Data.DataFactory.Instance.GetAlbumRightsForUser(IVDataFactory.CurrentUser, file.AlbumId) > 0)
									{
										item.Attributes.Add("access","yes");
									}
									lbFiles.Items.Add(item);
								}
							}
							catch{}
						}
					}
						

					
					container.Controls.Add( new LiteralControl(
					"\r\n" +
					"		</td>\r\n" +
					"		<td valign='top' align='left'>"
					));
						
					// Placeholder image, shown until an item with access is selected.
					HtmlImage image = new HtmlImage();
					image.ID = "img_preview";
					image.Src = EPiServer.Global.EPConfig.RootDir + "imagestorenet/images/previewimage.gif";
					container.Controls.Add(image);
					
					container.Controls.Add( new LiteralControl(
					"\r\n" +
					"		</td>\r\n" +
					"	</tr>\r\n" +
					"	<tr>\r\n" +
					"		<td>"));
					
					HtmlInputButton buAdd = new HtmlInputButton();
					buAdd.ID = "bu_addFile";
					buAdd.Value = EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/Edit/FileList/FileAdd" );
					buAdd.Attributes.Add("class","EPEdit-smallButton");
					buAdd.Attributes.Add("OnClick",container.ClientID + "OnAddFile(this.form);");
					buAdd.Attributes.Add("title",EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/Edit/FileList/FileAddCaption" ) );
					container.Controls.Add(buAdd);
					
					HtmlInputButton buRemove = new HtmlInputButton();
					buRemove.ID = "bu_removeImage";
					buRemove.Value = EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/Edit/FileList/FileRemove" );
					buRemove.Attributes.Add("class","EPEdit-smallButton");
					buRemove.Attributes.Add("OnClick",container.ClientID + "OnRemoveFile(this.form);");
					buRemove.Attributes.Add("title",EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/Edit/FileList/FileRemoveCaption" ) );
					container.Controls.Add(buRemove);
					
					container.Controls.Add( new LiteralControl(
					"\r\n" +
					"		</td>\r\n" +
					"		<td>&nbsp;</td>\r\n" +
					"	</tr>\r\n" +
					"</table>")
					);
					// Function names are prefixed with the container's client ID so several list
					// properties on one page do not clash. OnRemoveFile walks the options
					// backwards so that each removal does not shift options still to be checked.
					// OnAddFile appends every item the dialog returns and marks it accessible.
					// UpdateSelectedFiles joins all option values, each followed by a comma.
					// UpdatePreviewFile uses the first selected option.
					string scrStr = "\r\n" +
					"<script type='text/javascript'>\r\n" +
					"<!--\r\n" +
					"function " + container.ClientID + "OnRemoveFile(thisform) {\r\n" +
					"	var hs_files = thisform.elements['" + lbFiles.ClientID + "'];\r\n" +
					"	for(i = hs_files.options.length-1;i >= 0;i--) {\r\n" +
					"		var op = hs_files.options[i];\r\n" +
					"		if(op.selected) {\r\n" +
					"			hs_files.options.remove(i);\r\n" +
					"		}\r\n" +
					"	}\r\n" +
					"	" + container.ClientID + "UpdateSelectedFiles(thisform);\r\n" +
					"	" + container.ClientID + "UpdatePreviewFile(thisform);\r\n" +
					"}\r\n" +
					"function " + container.ClientID + "OnAddFile(thisform) {\r\n" +
					"	var hs_files = thisform.elements['" + lbFiles.ClientID + "'];	\r\n" +
					"	var ret = window.showModalDialog('" + EPiServer.Global.EPConfig.RootDir + "ImageStoreNET/Edit/default.aspx?ApplicationMode=" + 261 + "&imageMaskScope=ImageList&timestamp='+(new Date()).getTime(), '', 'dialogWidth:750px;dialogHeight:710px;edge:raised;resizable:yes;scroll:yes;status:no;help:no');\r\n" +
					"	if( ret && ret.length > 0 ) {\r\n" +
					"		for( var i = 0; i < ret.length; i++ ){\r\n" +
					"			var id = ret[ i ].id;\r\n" +
					"			var title = ret[ i ].title;\r\n" +
					"			var album = ret[ i ].albumName;\r\n" +
					"			var filename = ret[ i ].originalFilename;\r\n" +
					"			var op = document.createElement('option');\r\n" +
					"			hs_files.options.add(op);\r\n" +
					"			op.value = id;\r\n" +
					"			op.innerText = album + '/'+ title + ' (' + filename + ')';\r\n" +
					"			op.setAttribute( 'access', 'yes' );\r\n" +
					"		}\r\n" +
					"	}\r\n" +
					"	" + container.ClientID + "UpdateSelectedFiles(thisform);\r\n" +
					"}\r\n" +
					"function " + container.ClientID + "UpdateSelectedFiles(thisform){\r\n" +
					"	var data = '';\r\n" +
					"	var hs_files = thisform.elements['" + lbFiles.ClientID + "'];\r\n" +
					"	var hi_data = thisform.elements['" + inpFileID.ClientID + "'];	\r\n" +
					"	for(i=0;i < hs_files.options.length;i++) {\r\n" +
					"		data += hs_files.options[i].value + ',';\r\n" +
					"	}\r\n" +
					"hi_data.value = data;\r\n" +
					"}\r\n" +
					"function " + container.ClientID + "UpdatePreviewFile(thisform){\r\n" +
					"	var hs_files = thisform.elements['" + lbFiles.ClientID + "'];\r\n" +
					"	var im_preview = thisform.elements['" + image.ClientID + "'];\r\n" +
					"	if(hs_files.selectedIndex >-1) {\r\n" +
					"		var id = hs_files.options[hs_files.selectedIndex].value;\r\n" +
					"		var info = hs_files.options[hs_files.selectedIndex].getAttribute('info');\r\n" +
					"		var access = hs_files.options[hs_files.selectedIndex].getAttribute('access');\r\n" +
					"		if(access){\r\n" +
					"			im_preview.src = '" + EPiServer.Global.EPConfig.RootDir + "ImageVault/Images/id_' + id + '/scope_smallThumbnail/ImageVaultHandler.aspx';\r\n" +
					"		\r\n" +
					"			if(info){\r\n" +
					"				im_preview.alt = info;\r\n" +
					"			}else{\r\n" +
					"				im_preview.alt = '" + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/Edit/FileList/PreviewFile" ) + "';\r\n" +
					"			}\r\n" +
					"			im_preview.style.display = '';\r\n" +
					"		}\r\n" +
					"		else{\r\n" +
					"			im_preview.src = '" + EPiServer.Global.EPConfig.RootDir + "imagestorenet/images/previewimage.gif';\r\n" +
					"			alert('" + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/Edit/FileList/NoAccess" ) + "');\r\n" +
					"		}\r\n" +
					"	}else{\r\n" +
					"		im_preview.src = '" + EPiServer.Global.EPConfig.RootDir + "imagestorenet/images/previewimage.gif';\r\n" +
					"	}	\r\n" +
				
					"}\r\n" +
					"// -->\r\n" +
					"</script>\r\n" ;
					container.Controls.Add( new LiteralControl( scrStr ) );
					break;
				default:					
					break;
			}
		}


		/// <summary>
		/// Builds tab-aligned label and value lines: the album path only when the album is set, and
		/// the width, height, resolution and depth only for images. Trim removes the last newline,
		/// and a null file gives an empty string.
		/// </summary>
		private string GetFileToolTip(Core.IVFileData file)
		{
			string info = "";
			if (file != null)
			{
				info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageTitle" ) + ":\t\t" + file.Title +"\n";
				if (file.Album != null)
				{
					info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbum" ) + "\t\t" + file.Album.Path + "\n";
				}
				info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/ImageFormat/Format" )+ "\t\t" + file.Extension.ToUpper() + "\n";
				
				if (file.IsImage)
				{
					info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/ImageFormat/Width" )+ "\t\t" + file.Width + "px\n";
					info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/ImageFormat/Height" )+ "\t\t" + file.Height + "px\n";
					info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/ImageFormat/Resolution" )+ "\t" + file.Resolution + "\n";
					info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/ImageFormat/Depth" )+ "\t" + file.ColorDepth + "\n";
				}
				info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/ImageFormat/OriginalName" )+ "\t" + file.FileName + "\n";
				info = info + EPiServer.Core.PropertyData.Translate( "/ImageStoreEPi/ImageFormat/Filesize" )+ "\t" + ImageStoreNET.Classes.Data.DataFactory.ConvertFileSize( file.Length) + "\n"; 
			}
			return info.Trim();
		}

		#region IEnumerable Members

		/// <summary>
		/// Enumerates the loaded file objects, so a foreach over the property yields only files
		/// whose IDs resolved.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return Files.GetEnumerator();
		}
		#endregion
	}
}
