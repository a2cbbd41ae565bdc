/*
 * Provides the edit-mode UI for an image-list page property and saves it to the image store. The
 * property's Number is the key of the stored list. CreateChildControls reads that list's column
 * count, thumbnail mode, selected metadata fields and images from the image store. It builds the
 * edit markup and starts a client script object that is given every element's client id. On a page
 * save or create, the subscribed handlers parse the comma-separated ids posted in the hidden
 * fields and write the list back. Afterwards they link it to the page's ids. OnUnload must undo
 * the subscriptions made in CreateChildControls.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using Se.AlteTec;
using Se.AlteTec.Web;
using IS = ImageStoreNET.Classes.Data.DataFactory;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes;

using EPiServer.Security;
using EPiServer.Web.PropertyControls;

namespace ImageStoreNET
{
	/// <summary>
	/// Reuses the number-property control so the stored property value is only the image-list
	/// instance id; everything else about the list lives in the image store under that id.
	/// </summary>
	public class PropertyImageListControl : EPiServer.Web.PropertyControls.PropertyNumberControl
	{
		#region Fields
		/// <summary>
		/// Used both as the key that registers ImageList.js once per page and as the name of the
		/// JavaScript constructor called in the emitted script, so it must match the name defined
		/// in that script.
		/// </summary>
		public static string CID = "ImageStoreNet_PropertyImageList";

		private TextBox tb_nrOfCols;
		private TextBox tb_nrOfRows;
		/// <summary>
		/// Rendered with the property's Number and read back by ApplyEditChanges as the property
		/// value.
		/// </summary>
		private HtmlInputHidden hi_propertyId;
		/// <summary>
		/// Starts empty; on save, SavingPage reads it as comma-separated metadata ids.
		/// </summary>
		private HtmlInputHidden hi_selectedMetaData;
		/// <summary>
		/// Starts empty; on save, SavingPage reads it as comma-separated image ids.
		/// </summary>
		private HtmlInputHidden hi_selectedImages;
		/// <summary>
		/// Holds the thumbnail mode 0, 1 or 2, the same values as the three radio buttons;
		/// SavingPage reads this field, not the radios.
		/// </summary>
		private HtmlInputHidden hi_viewThumbnail;

		private string _ePiBasePath;
		private string _currentUICultureName;

		#endregion

		#region Properties
		/// <summary>
		/// Lazily cached root directory, always ending in "/", and "/" when the config returns
		/// null; for example "/cms" becomes "/cms/". Passed to the client script.
		/// </summary>
		private string EPiBasePath
		{
			get
			{
				if (_ePiBasePath == null)
				{
					_ePiBasePath = DataFactory.Instance.IConfig.RootDir();
					if (_ePiBasePath == null)
						_ePiBasePath = "/";
					else if (!_ePiBasePath.EndsWith("/"))
						_ePiBasePath += "/";
				}
				return _ePiBasePath;

			}
		}

		#endregion

		#region Implementation of IEditControl
		/// <summary>
		/// Declared with new rather than override, so it runs only when called through a
		/// PropertyImageListControl reference; it forwards to the base implementation.
		/// </summary>
		new protected void InitializeData(EPiServer.Core.PropertyDataCollection properties)
		{
			base.InitializeData(properties);

			int instanceId = ((EPiServer.Core.PropertyNumber)base.PropertyData).Number;
		}

		/// <summary>
		/// Handles both SavingPage and CreatingPage. Each setting keeps its default (3 columns, 0
		/// rows, thumbnail 1) whenever reading or parsing its field throws; for example a columns
		/// box holding "abc" saves 3.
		/// </summary>
		void SavingPage(object sender, EPiServer.PageEventArgs e)
		{
			int cols = 3, rows = 0, thumbnail = 1;
			EPiServer.Core.PageData page = e.Page;
			// With no page in the event, one is built from PageLink so its id can still be read.
			if (page == null)
				page = new EPiServer.Core.PageData(e.PageLink);
			if (page == null)
				return;
			try
			{
				cols = int.Parse(tb_nrOfCols.Text);
			}
			catch (Exception)
			{
			}
			try
			{
				rows = int.Parse(tb_nrOfRows.Text);
			}
			catch (Exception)
			{
			}
			try
			{
				thumbnail = int.Parse(hi_viewThumbnail.Value);
			}
			catch (Exception)
			{
			}

			try
			{
				// The ref argument lets UpdateImageList return a different instance id; the value
				// after the call is written back into the property, and the selections below are
				// stored under it.
				int instanceId = ((EPiServer.Core.PropertyNumber)base.PropertyData).Number;

				if (IS.Instance.UpdateImageList(page.PageLink.ID, -1, base.PropertyData.PageDefinitionID, ref instanceId, cols, rows, thumbnail))
				{
					((EPiServer.Core.PropertyNumber)base.PropertyData).Number = instanceId;
					// Each comma-separated entry maps to one slot, and empty or unparsable entries
					// become -1. For example "4,,x,7" gives [4,-1,-1,7], and an empty field gives
					// [-1].
					string[] metaDataIds = hi_selectedMetaData.Value.Split(',');
					int[] ids = new int[metaDataIds.Length];
					for (int i = 0; i < metaDataIds.Length; i++)
					{
						ids[i] = -1;
						if (metaDataIds[i] != null && metaDataIds[i].Length > 0)
						{
							try
							{
								ids[i] = int.Parse(metaDataIds[i]);
							}
							catch (Exception)
							{
							}
						}
					}
					// The array is passed as built, including any -1 slots.
					IS.Instance.SetSelectedMetaData(instanceId, ids);

					string[] imageIds = hi_selectedImages.Value.Split(',');
					int[] ids2 = new int[imageIds.Length];
					for (int i = 0; i < imageIds.Length; i++)
					{
						ids2[i] = -1;
						if (imageIds[i] != null && imageIds[i].Length > 0)
						{
							try
							{
								ids2[i] = int.Parse(imageIds[i]);
							}
							catch (Exception)
							{
							}
						}
					}
					IS.Instance.SetSelectedImages(instanceId, ids2);
				}

			}
			catch (Exception ex)
			{
				// Any failure in storing the list, including from the store calls, surfaces as an
				// EPiServerException carrying the inner message.
				throw new EPiServer.Core.EPiServerException("Failed to store image list: " + ex.Message, ex);
			}

		}

		/// <summary>
		/// Handles both SavedPage and CreatedPage, linking the list instance stored in the property
		/// to the page id and its WorkPageID.
		/// </summary>
		void SavedPage(object sender, EPiServer.PageEventArgs e)
		{

			// when creating a new page the page id is not know when adding property so the page id is first set
			// when saving the page
			EPiServer.Core.PageData page = e.Page;
			if (page == null)
				page = new EPiServer.Core.PageData(e.PageLink);
			if (page == null)
				return;
			IS.Instance.SetImageListPageIDs(((EPiServer.Core.PropertyNumber)base.PropertyData).Number, page.PageLink.ID, page.WorkPageID);
		}

		#endregion


		#region Properties

		/// <summary>
		/// Fetched from the security layer on first use and again whenever the cached value is null
		/// or empty; passed to the client script as its last argument.
		/// </summary>
		public virtual string CurrentUICultureName
		{
			get
			{
				if (string.IsNullOrEmpty(_currentUICultureName))
				{
					_currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
				}
				return _currentUICultureName;
			}
		}

		#endregion

		#region Overrides of BaseEditControl
		public override void ApplyEditChanges()
		{
			// The property value becomes whatever the hidden field posts back, which was
			// initialised to the Number when the controls were built.
			base.SetValue(hi_propertyId.Value);
		}

		/// <summary>
		/// Only edit rendering builds controls and subscribes to save events, so view rendering
		/// never stores anything. The handlers are attached to the global DataFactory instance and
		/// stay attached until OnUnload.
		/// </summary>
		protected override void CreateChildControls()
		{
			if (this.RenderType != EPiServer.Core.RenderType.Edit)
				return;

			EPiServer.DataFactory.Instance.SavingPage += new EPiServer.PageEventHandler(this.SavingPage);
			EPiServer.DataFactory.Instance.SavedPage += new EPiServer.PageEventHandler(this.SavedPage);

			EPiServer.DataFactory.Instance.CreatingPage += new EPiServer.PageEventHandler(this.SavingPage);
			EPiServer.DataFactory.Instance.CreatedPage += new EPiServer.PageEventHandler(this.SavedPage);

			// Used only as the page for the Embed.aspx script include.
			EPiServer.PageBase page = (EPiServer.PageBase)this.Parent.Page;

			int instanceId = ((EPiServer.Core.PropertyNumber)base.PropertyData).Number;


			int cols, rows;
			byte thumbnail;
			IS.Instance.GetImageList(instanceId, out cols, out rows, out thumbnail);

			// The available list starts from the store's MetaData.Clone and has every selected
			// entry removed, so a field shows in only one of the two lists.
			MetaDataList avail = (IS.Instance.MetaData).Clone;
			MetaDataList sel = new MetaDataList();
			IS.Instance.GetSelectedMetaData(instanceId, sel);

			foreach (MetaData md in sel)
				avail.Remove(md);

			DataObjectList sel2 = new DataObjectList();
			IS.Instance.GetImageListImages(instanceId, sel2);

			hi_propertyId = new HtmlInputHidden();
			// Naming the hidden field after the property ties the posted value to this property.
			hi_propertyId.ID = base.PropertyData.Name;
			hi_propertyId.Value = ((EPiServer.Core.PropertyNumber)base.PropertyData).Number + "";
			this.Controls.Add(hi_propertyId);


			hi_selectedMetaData = new HtmlInputHidden();
			hi_selectedMetaData.ID = "hi_selectedMetaData";
			hi_selectedMetaData.Value = "";
			this.Controls.Add(hi_selectedMetaData);

			hi_selectedImages = new HtmlInputHidden();
			hi_selectedImages.ID = "hi_selectedImages";
			hi_selectedImages.Value = "";
			this.Controls.Add(hi_selectedImages);

			hi_viewThumbnail = new HtmlInputHidden();
			hi_viewThumbnail.ID = "hi_viewThumbnail";
			hi_viewThumbnail.Value = thumbnail + "";
			this.Controls.Add(hi_viewThumbnail);
			// A value of zero or less means no list is stored yet, so selections posted by the
			// previous request are merged in. Each posted image id not already in sel2 is fetched
			// and appended; an entry that throws is skipped alone.
			if (instanceId <= 0)
			{
				// From add new - use property dialog to set first variables.
				if (this.Page.Request[hi_selectedImages.Name] != null)
				{
					string[] items = this.Page.Request[hi_selectedImages.Name].Split(',');
					foreach (string item in items)
					{
						try
						{
							int oId = Int32.Parse(item);
							DataObject dO = sel2.GetDataObjectById(oId);
							if (dO == null)
							{
								IS.Instance.GetDataObject(oId, out dO);
								if (dO != null)
								{
									sel2.Add(dO);
								}
							}
						}
						catch
						{
						}
					}
				}

				// A posted metadata id moves from avail to sel only if it is found in avail with a
				// non-null name; sel then receives the entry from the store's own MetaData list.
				// Any exception skips just that id.
				if (this.Page.Request[hi_selectedMetaData.Name] != null)
				{
					string[] items = this.Page.Request[hi_selectedMetaData.Name].Split(',');
					foreach (string item in items)
					{
						try
						{
							int meta_Id = Int32.Parse(item);
							MetaData m = avail.GetMetaDataByMetaDataId(meta_Id);
							string s = m.Name;
							if (s != null)
							{
								avail.Remove(m);
								m = IS.Instance.MetaData.GetMetaDataByMetaDataId(meta_Id);
								if (m != null)
								{
									sel.Add(m);
								}

							}
						}
						catch
						{
						}
					}
				}
			}

			// Closes the cell and row opened by the surrounding edit form and opens a 500px layout
			// table; every following Controls.Add appends in document order, so the order of these
			// calls defines the markup.
			this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\"><table border=\"0\" width=\"500\">" +
				"<tr><td colspan=\"4\"><hr></td></tr>" +
				"<tr><td valign=\"top\"><table><tr><td class=\"EP-tableCaptionCell\"><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/NumOfColumnsCaption") + "\" style=\"cursor: default;\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/NumOfColumns") + "</span></td>" +
				"<td colspan=\"2\">"));
			tb_nrOfCols = new TextBox();

			tb_nrOfCols.ID = "tb_nrOfCols";

			tb_nrOfCols.Style.Add("width", "140");
			tb_nrOfCols.Text = "" + cols;
			// Also written as a value attribute, in addition to Text.
			tb_nrOfCols.Attributes.Add("value", "" + cols);
			tb_nrOfCols.CssClass = "EPEdit-inputNumber";
			this.Controls.Add(tb_nrOfCols);

			// Validates the columns box so non-numeric input is reported before saving.
			EPiServer.Web.WebControls.ParseValidator val1 = new EPiServer.Web.WebControls.ParseValidator();
			val1.ControlToValidate = tb_nrOfCols.ID;
			this.Controls.Add(val1);

			this.Controls.Add(new LiteralControl("</td>" +
				"</tr>"));

			this.Controls.Add(new LiteralControl("<tr><td class=\"EP-tableCaptionCell\"><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailCaption") + "\" style=\"cursor: default;\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNail") + "</span></td>" +
				"<td colspan=\"2\" class=\"EP-tableCaptionCell\">"));

			// The three radios share the name ClientID + "_thumbnail", making them one group; the
			// one whose value matches the stored thumbnail mode starts checked.
			HtmlInputRadioButton rb_small = new HtmlInputRadioButton();
			rb_small.ID = "rb_small";
			rb_small.Name = this.ClientID + "_thumbnail";
			rb_small.Value = "1";
			rb_small.Checked = thumbnail == 1;
			this.Controls.Add(rb_small);
			this.Controls.Add(new LiteralControl("<span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailSmallCaption") + "\" style=\"cursor: default;\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailSmall") + "</span> "));

			HtmlInputRadioButton rb_large = new HtmlInputRadioButton();
			rb_large.ID = "rb_large";
			rb_large.Name = this.ClientID + "_thumbnail";
			rb_large.Value = "2";
			rb_large.Checked = thumbnail == 2;
			this.Controls.Add(rb_large);
			this.Controls.Add(new LiteralControl("<span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailLargeCaption") + "\" style=\"cursor: default;\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailLarge") + "</span> "));

			HtmlInputRadioButton rb_none = new HtmlInputRadioButton();
			rb_none.ID = "rb_none";
			rb_none.Name = this.ClientID + "_thumbnail";
			rb_none.Value = "0";
			rb_none.Checked = thumbnail == 0;
			this.Controls.Add(rb_none);
			this.Controls.Add(new LiteralControl("<span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailNoneCaption") + "\" style=\"cursor: default;\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailNone") + "</span> "));

			this.Controls.Add(new LiteralControl("</td>" +
				"</tr>"));

			this.Controls.Add(new LiteralControl("<tr><td class=\"EP-tableCaptionCell\"><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAvailableCaption") + "\" style=\"cursor: default;\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAvailable") + "</span></td>" +
				"<td></td>" +
				"<td class=\"EP-tableCaptionCell\"><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataSelectedCaption") + "\" style=\"cursor: default;\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataSelected") + "</span></td>" +
				"</tr>"));

			//Lefthand - Available
			this.Controls.Add(new LiteralControl("<tr><td class=\"EP-tableCaptionCell\">"));

			// Listed by Name with the metadata id as value, while the selected list uses
			// TranslatedName.
			ListBox li_avaliableMetaData = new ListBox();
			li_avaliableMetaData.ID = "li_avaliableMetaData";
			li_avaliableMetaData.SelectionMode = ListSelectionMode.Multiple;
			li_avaliableMetaData.Rows = 5;
			li_avaliableMetaData.Style.Add("width", "120px");
			foreach (MetaData meta in avail)
				li_avaliableMetaData.Items.Add(new ListItem(meta.Name, meta.MetaDataId.ToString()));
			this.Controls.Add(li_avaliableMetaData);

			this.Controls.Add(new LiteralControl("</td>" +
				"<td class=\"EP-tableCaptionCell\">"));

			// Plain HTML buttons with no server-side handler; their client ids are handed to the
			// script object.
			HtmlInputButton bu_add = new HtmlInputButton();
			bu_add.ID = "bu_add";
			bu_add.Value = ">";
			bu_add.Attributes.Add("title", TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAdd"));
			this.Controls.Add(bu_add);
			this.Controls.Add(new LiteralControl("<br>"));

			HtmlInputButton bu_remove = new HtmlInputButton();
			bu_remove.Value = "<";
			bu_remove.Attributes.Add("title", TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataRemove"));
			bu_remove.ID = "bu_remove";
			this.Controls.Add(bu_remove);

			this.Controls.Add(new LiteralControl("</td>" +
				"<td class=\"EP-tableCaptionCell\">"));

			//Righthand - SELECTED METAFIELDS
			HtmlSelect hs_selectedMetaData = new HtmlSelect();
			hs_selectedMetaData.ID = "hs_selectedMetaData";
			hs_selectedMetaData.Multiple = true;
			hs_selectedMetaData.Size = 5;
			hs_selectedMetaData.Style.Add("width", "120px");

			foreach (MetaData meta in sel)
				hs_selectedMetaData.Items.Add(new ListItem(meta.TranslatedName, meta.MetaDataId + ""));
			this.Controls.Add(hs_selectedMetaData);

			//Selected Images section, then lefthand
			this.Controls.Add(new LiteralControl("</td>" +
				"</tr>" +
				"<tr><td colspan=\"3\" class=\"EP-tableCaptionCell\"><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImagesSelectedCaption") + "\" style=\"cursor: default;\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImagesSelected") + "</span></td>" +
				"</tr>" +
				"<tr><td colspan=\"3\" class=\"EP-tableCaptionCell\">"));

			HtmlSelect hs_images = new HtmlSelect();
			hs_images.ID = "hs_images";
			hs_images.Size = 9;
			hs_images.Multiple = true;
			hs_images.Style.Add("width", "265px");
			this.Controls.Add(hs_images);

			this.Controls.Add(new LiteralControl("<br>"));

			// Each image shows as "album/default metadata value", with the object id as value; for
			// example album "Travel", value "Beach" and id 42 give text "Travel/Beach", value
			// "42".
			hs_images.Items.Clear();
			for (int i = 0; sel2 != null && i < sel2.Count; i++)
			{
				string v = sel2[i].TranslatedAlbumName + "/" + sel2[i].MetaDataDefaultValue;
				string s = sel2[i].Id + "";
				hs_images.Items.Add(new ListItem(v, s));
			}

			HtmlInputButton bu_addImage = new HtmlInputButton();
			bu_addImage.ID = "bu_addImage";
			bu_addImage.Value = TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageAdd");
			bu_addImage.Attributes.Add("title", TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageAddCaption"));
			this.Controls.Add(bu_addImage);

			HtmlInputButton bu_removeImage = new HtmlInputButton();
			bu_removeImage.ID = "bu_removeImage";
			bu_removeImage.Value = TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageRemove");
			bu_removeImage.Attributes.Add("title", TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageRemoveCaption"));
			this.Controls.Add(bu_removeImage);

			this.Controls.Add(new LiteralControl("</td></tr>"));
			this.Controls.Add(new LiteralControl("</table></td><td style=\"width:100%\" valign=\"top\">"));

			// Hidden, with no source, when the page renders; its client id goes to the script.
			HtmlImage img_preview = new HtmlImage();
			img_preview.ID = "img_preview";
			img_preview.Style.Add("display", "none");
			img_preview.Src = "";
			this.Controls.Add(img_preview);
			// Closes the layout table and reopens a row and cell so the surrounding form's markup
			// stays balanced.
			this.Controls.Add(new LiteralControl("</td></tr><tr><td></td></tr></table></td></tr><tr><td>"));

			JScriptUtil.RegisterClientScriptIncludeBlock(typeof(Se.AlteTec.Web.JScript.Functions), DataFactory.Instance.IConfig.HostUrl() + "Embed.aspx", page);

			// Registered once per page under CID, so several image-list properties on one edit
			// page share a single ImageList.js include. The DialogManager.js tag below is emitted
			// by every control.
			if (!this.Page.ClientScript.IsClientScriptBlockRegistered(CID))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(PropertyImageListControl), CID, "<script type=\"text/javascript\" src='" + DataFactory.Instance.IConfig.RootDir() + "ImageStoreNet/Scripts/ImageList.js'></script>");
			}

			string scr = "<script src='" + DataFactory.Instance.IConfig.RootDir() + "ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>";

			// The argument order is positional and must match the constructor's parameters; each
			// id is passed through GetStringParameterAsJScript.
			scr += "<script type=\"text/javascript\">new " + CID + "(" +
					JScriptUtil.GetStringParameterAsJScript(this.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(li_avaliableMetaData.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(hs_selectedMetaData.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(hi_selectedMetaData.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(hi_selectedImages.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(hs_images.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(bu_addImage.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(bu_removeImage.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(bu_add.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(bu_remove.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(img_preview.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(hi_viewThumbnail.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(rb_small.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(rb_large.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(rb_none.ClientID) + "," +
					JScriptUtil.GetStringParameterAsJScript(this.EPiBasePath) + "," +
					JScriptUtil.GetStringParameterAsJScript(this.CurrentUICultureName) +
					");</Script>";


			this.Controls.Add(new LiteralControl(scr));


			// For a list not yet stored, the posted thumbnail mode and column count replace the
			// stored values shown; this runs after the controls exist so their names and UniqueIDs
			// are set.
			if (instanceId <= 0)
			{
				if (this.Page.Request[hi_viewThumbnail.Name] != null)
					hi_viewThumbnail.Value = this.Page.Request[hi_viewThumbnail.Name];
				if (this.Page.Request[tb_nrOfCols.UniqueID] != null)
					tb_nrOfCols.Text = this.Page.Request[tb_nrOfCols.UniqueID];
			}
		}

		protected override void OnUnload(EventArgs e)
		{
			// Removing with a new delegate works because delegates with the same target and method
			// compare equal. Without these removals, the global DataFactory would keep calling
			// this control's handlers on later saves.
			EPiServer.DataFactory.Instance.SavingPage -= new EPiServer.PageEventHandler(this.SavingPage);
			EPiServer.DataFactory.Instance.SavedPage -= new EPiServer.PageEventHandler(this.SavedPage);

			EPiServer.DataFactory.Instance.CreatingPage -= new EPiServer.PageEventHandler(this.SavingPage);
			EPiServer.DataFactory.Instance.CreatedPage -= new EPiServer.PageEventHandler(this.SavedPage);

			base.OnUnload(e);
		}

		#endregion
	}
}
