/*
 * Backs an integer page property that holds the id of a stored image list, and builds the editor
 * for that list. In edit mode, CreateChildControls loads the list's settings, selected metadata
 * and images from DataFactory. It renders them as text boxes, radio buttons, list boxes and hidden
 * fields, then passes all their client ids to a client-side script object. It also hooks
 * SavingPage and SavedPage to the global page events and unhooks them when the request's page
 * unloads. SavingPage parses the posted fields, writes the list and stores its id in Number, and
 * SavedPage then ties that id to the saved page. The control fields the save handlers read are
 * assigned only in CreateChildControls, so it must run earlier in the same request.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EPiServer.Core;
using EPiServer.PlugIn;
using ImageStoreNET.Classes.Data;
using Se.AlteTec.Web;
using ImageStoreNET.Classes;

namespace ImageStoreNET
{
    /// <summary>
    /// Registered as a page definition type plug-in; the inherited integer Number holds the image
    /// list id, and a value of zero or less means no list has been stored yet.
    /// </summary>
    [PageDefinitionTypePlugIn(DisplayName="ImageVaultImageList")]
    public class PropertyImageList : PropertyNumber
    {
        /// <summary>
        /// Serves as the key for registering the script include once per page, and as the name the
        /// generated script calls with new, so both uses must stay in step.
        /// </summary>
        public static string CID = "ImageStoreNet_PropertyImageList";
        /// <summary>
        /// Assigned in CreateChildControls and read back in SavingPage when the page is saved.
        /// </summary>
        private TextBox tb_nrOfCols, tb_nrOfRows=null;
        /// <summary>
        /// hi_selectedMetaData and hi_selectedImages are rendered empty, and their ids are handed
        /// to the client script; SavingPage parses the comma-separated ids they post.
        /// hi_viewThumbnail starts with the stored thumbnail mode.
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlInputHidden hi_propertyId, hi_selectedMetaData, hi_selectedImages, hi_viewThumbnail;
        private string _ePiBasePath;

        /// <summary>
        /// Resolved once and cached; a null root becomes "/", and a root such as "/cms" becomes
        /// "/cms/", so that the client script always gets a path ending in a slash.
        /// </summary>
        private string EPiBasePath
        {
            get
            {
                if (_ePiBasePath == null)
                {
                    _ePiBasePath = EPiServer.Global.EPConfig.RootDir;
                    if (_ePiBasePath == null) { _ePiBasePath = "/"; }
                    else if (!_ePiBasePath.EndsWith("/")) { _ePiBasePath += "/"; }
                }
                return _ePiBasePath;
            }
        }

        #region -- Events/Overrides --
        public override IPropertyControl CreatePropertyControl()
        {
            return new PropertyImageListControl();
        }

        /// <summary>
        /// Base initialization runs first, then Number is read only so that the stored value gets
        /// loaded; the local is not used.
        /// </summary>
        public override void InitializeData(EPiServer.ApplicationConfiguration config, EPiServer.Core.PropertyDataCollection properties)
        {
            base.InitializeData(config, properties);
            int num = base.Number; // Loads the actual value....
        }

        /// <summary>
        /// Handles both the saving and the creating events. Each setting starts from a default and
        /// is overwritten only if its posted text parses: 3 columns, 0 rows and thumbnail mode 1.
        /// </summary>
        void SavingPage(object sender, EPiServer.PageEventArgs e)
        {
            // Used as the placeholder for empty or unparsable entries in both the metadata array
            // and the image id array. For example, "4,,x,7" becomes [4, -1, -1, 7], and an empty
            // field splits into one empty string, giving [-1].
            const int cThumbNailNone = -1;
            int nrOfCols = 3 /*default*/, nrOfRows = 0 /*no limit*/, viewThumbnail = 1 /*default*/;
            EPiServer.Core.PageData pageData = e.Page;
            // e.Page can be null for a page created in this session; in that case a PageData is
            // built from the page link so that its id can still be read.
            if (pageData == null)
                pageData = new EPiServer.Core.PageData(e.PageLink); // this handles pages created in this session

            if (pageData == null)
            {
                return;
            }

            // int.Parse throws on empty, non-numeric or out-of-range text, and the empty catch
            // then keeps the default. So a blank column box saves 3.
            try
            {
                nrOfCols = int.Parse(tb_nrOfCols.Text);
            }
            catch (Exception) {; }
            try
            {
                nrOfRows = int.Parse(tb_nrOfRows.Text);
            }
            catch (Exception) {; }
            try
            {
                // The value posted in the hidden field is the one saved; the thumbnail radio
                // buttons are not read on the server.
                viewThumbnail = int.Parse(((System.Web.UI.HtmlControls.HtmlInputControl)hi_viewThumbnail).Value);
            }
            catch (Exception) {; }

            try
            {
                // Passed by ref because UpdateImageList may assign an id; for a property with no
                // stored list yet, the id it returns is written back to Number.
                int propId = base.Number;
                // The metadata and image selections are written only when the list update reports
                // success, and they are keyed by the possibly new propId.
                if (DataFactory.Instance.UpdateImageList(pageData.PageLink.ID, -1, this.PageDefinitionID, ref propId, nrOfCols, nrOfRows, viewThumbnail))
                {
                    base.Number = propId;
                    // The metadata ids keep their posted order, so the array order is the order in
                    // which they are stored.
                    string[] strMetaIds = ((System.Web.UI.HtmlControls.HtmlInputControl)hi_selectedMetaData).Value.Split(new char[] { ',' });
                    int[] metaIds = new int[strMetaIds.Length];
                    for (int i = 0; i < strMetaIds.Length; i++)
                    {
                        metaIds[i] = cThumbNailNone;
                        if (strMetaIds[i] != null && strMetaIds[i].Length > 0)
                        {
                            try
                            {
                                metaIds[i] = int.Parse(strMetaIds[i]);
                            }
                            catch (Exception) {; }
                        }
                    }
                    // SavingPage calls SetSelectedMetaData once per save, with the whole parsed
                    // array.
                    ImageStoreNET.Classes.Data.DataFactory.Instance.SetSelectedMetaData(propId, metaIds);

                    // The same parse rule as for metadata applies here: each empty or unparsable
                    // id becomes -1.
                    string[] strImageIds = ((System.Web.UI.HtmlControls.HtmlInputControl)hi_selectedImages).Value.Split(new char[] { ',' });
                    int[] imageIds = new int[strImageIds.Length];
                    for (int i = 0; i < strImageIds.Length; i++)
                    {
                        imageIds[i] = cThumbNailNone;
                        if (strImageIds[i] != null && strImageIds[i].Length > 0)
                        {
                            try
                            {
                                imageIds[i] = int.Parse(strImageIds[i]);
                            }
                            catch (Exception) {; }
                        }
                    }
                    ImageStoreNET.Classes.Data.DataFactory.Instance.SetSelectedImages(propId, imageIds);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the storage calls is rethrown as an EPiServerException, with a
                // message prefix and the original as the inner exception. The save is therefore
                // aborted rather than silently skipped.
                throw new EPiServer.Core.EPiServerException("Failed to store image list: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Hooked to the request page's Unload event. The data factory events are reached through a
        /// static member, so without removal each edit request would leave handlers behind that
        /// keep this instance alive and fire on later saves. Removing a newly constructed delegate
        /// works because delegates compare equal by target and method.
        /// </summary>
        private void DetachPageEvents(object sender, EventArgs e)
        {
            EPiServer.Global.EPDataFactory.SavingPage -= new EPiServer.PageEventHandler(SavingPage);
            EPiServer.Global.EPDataFactory.CreatingPage -= new EPiServer.PageEventHandler(SavingPage);
            EPiServer.Global.EPDataFactory.SavedPage -= new EPiServer.PageEventHandler(SavedPage);
            EPiServer.Global.EPDataFactory.CreatedPage -= new EPiServer.PageEventHandler(SavedPage);
        }

        /// <summary>
        /// Handles both the saved and the created events, which run after SavingPage. By then
        /// Number holds the id that SavingPage wrote, and this call records which page and work
        /// page that list belongs to.
        /// </summary>
        void SavedPage(object sender, EPiServer.PageEventArgs e)
        {
            EPiServer.Core.PageData pageData = e.Page;
            if (pageData == null)
                pageData = new EPiServer.Core.PageData(e.PageLink); // this handles pages created in this session

            if (pageData == null)
            {
                return;
            }

            ImageStoreNET.Classes.Data.DataFactory.Instance.SetImageListPageIDs(base.Number, pageData.PageLink.ID, pageData.WorkPageID);
        }

        #endregion

        /// <summary>
        /// Only the "edit" render type builds anything; every other render type adds no child
        /// controls.
        /// </summary>
        public override void CreateChildControls(string renderType, System.Web.UI.Control container)
        {
            switch (renderType)
            {
                case "edit":
                    {
                        // Subscribed per request, and undone by DetachPageEvents on page unload.
                        EPiServer.Global.EPDataFactory.SavingPage += new EPiServer.PageEventHandler(SavingPage);
                        EPiServer.Global.EPDataFactory.CreatingPage += new EPiServer.PageEventHandler(SavingPage);
                        EPiServer.Global.EPDataFactory.SavedPage += new EPiServer.PageEventHandler(SavedPage);
                        EPiServer.Global.EPDataFactory.CreatedPage += new EPiServer.PageEventHandler(SavedPage);

                        // The container's page must be an EPiServer PageBase; any other page type
                        // makes this cast throw.
                        EPiServer.PageBase page = (EPiServer.PageBase)container.Parent.Page;
                        page.Unload += new EventHandler(DetachPageEvents);
                        EPiServer.Core.PageData pageData = page.CurrentPage;

                        int propId = Number, nrOfCols, nrOfRows;
                        byte viewThumbnail;
                        // The stored column count, row count and thumbnail mode arrive through out
                        // parameters and become the initial control values.
                        ImageStoreNET.Classes.Data.DataFactory.Instance.GetImageList(propId, out nrOfCols, out nrOfRows, out viewThumbnail);
                        // Starts from the full metadata list and removes every entry already
                        // selected, so the "available" box shows only unselected metadata.
                        ImageStoreNET.Classes.Data.MetaDataList all_metaData = ImageStoreNET.Classes.Data.DataFactory.Instance.MetaData.Clone;
                        ImageStoreNET.Classes.Data.MetaDataList used_metaData = new ImageStoreNET.Classes.Data.MetaDataList();
                        ImageStoreNET.Classes.Data.DataFactory.Instance.GetSelectedMetaData(propId, used_metaData);
                        foreach(ImageStoreNET.Classes.Data.MetaData md in used_metaData)
                        {
                            all_metaData.Remove(md);
                        }

                        ImageStoreNET.Classes.Data.DataObjectList img_list = new ImageStoreNET.Classes.Data.DataObjectList();
                        ImageStoreNET.Classes.Data.DataFactory.Instance.GetImageListImages(propId, img_list);

                        #region -- Hidden Id/stringvalue for this element --
                        // Gets the property's Name as its id and the current Number as its value,
                        // so that the property id is posted with the form.
                        hi_propertyId = new HtmlInputHidden();
                        hi_propertyId.ID = Name;
                        hi_propertyId.Value = "" + Number;
                        container.Controls.Add(hi_propertyId);
                        
                        hi_selectedMetaData = new HtmlInputHidden();
                        hi_selectedMetaData.ID = "hi_selectedMetaData";
                        hi_selectedMetaData.Value = "";
                        container.Controls.Add(hi_selectedMetaData);

                        hi_selectedImages = new HtmlInputHidden();
                        hi_selectedImages.ID = "hi_selectedImages";
                        hi_selectedImages.Value = "";
                        container.Controls.Add(hi_selectedImages);

                        hi_viewThumbnail = new HtmlInputHidden();
                        hi_viewThumbnail.ID = "hi_viewThumbnail";
                        hi_viewThumbnail.Value = "" + viewThumbnail;
                        container.Controls.Add(hi_viewThumbnail);
                        #endregion
                        
                        // No list is stored yet, typically for a new page after a postback. The
                        // selections are rebuilt from the posted hidden fields so that they
                        // survive until the first save. With images "12,15", each id not already
                        // in img_list is fetched and added if found. Any entry that throws while
                        // being parsed or looked up is skipped.
                        if (propId <= 0)
                        {
                            if (container.Page.Request[hi_selectedImages.Name]  != null)
                            {
                                foreach(string imgid in container.Page.Request[hi_selectedImages.Name].Split(new char[] {','}))
                                {
                                    try
                                    {
                                        int iid = int.Parse(imgid);
                                        DataObject dob = img_list.GetDataObjectById(iid);
                                        if (dob == null)
                                        {
                                            ImageStoreNET.Classes.Data.DataFactory.Instance.GetDataObject(iid , out dob);
                                            if (dob != null) {
                                                img_list.Add(dob);
                                            }
                                        }
                                    } catch {;}
                                }
                            }
                            // Each posted metadata id is looked up in the available list. When
                            // found with a name, it moves out of that list, and the factory's own
                            // MetaData entry is added to the used list.
                            if (container.Page.Request[hi_selectedMetaData.Name] != null)
                            {
                                foreach (string mdid in container.Page.Request[hi_selectedMetaData.Name].Split(new char[] { ',' }))
                                {
                                    try
                                    {
                                        int iid = int.Parse(mdid);
                                        MetaData md = all_metaData.GetMetaDataByMetaDataId(iid);
                                        string name = md.Name;
                                        if (name != null)
                                        {
                                            all_metaData.Remove(md);
                                            md = ImageStoreNET.Classes.Data.DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(iid);
                                            if (md != null)
                                            {
                                                used_metaData.Add(md);
                                            }
                                        }
                                    }
                                    catch { ;}
                                }
                            }
                        }
                        // The literal closes the cell that holds the container, then opens a
                        // 500-wide table. Its left cell holds a settings table with rows for the
                        // column count, thumbnail mode, metadata and images; its right cell later
                        // holds the preview image.
                        container.Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td colspan=2><table border=0 width=500>"+
                            "<tr><td colspan=4><hr></td></tr>"+
                            "<tr><td valign='top'>" +
                            "<table>" +
                            "<tr>"+
                            "<td class='EP-tableCaptionCell'><span title=\""+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/NumOfColumnsCaption")+"\" style='cursor: default;'>"+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/NumOfColumns")+"</span></td>"+
                            "<td colspan=2>"));

                        #region -- Column Size --
                        {
                            tb_nrOfCols = new TextBox();
                            tb_nrOfCols.ID = "tb_nrOfCols";
                            tb_nrOfCols.Style.Add("width", "140");
                            // The stored column count is set both as Text and as an explicit value
                            // attribute.
                            tb_nrOfCols.Text = "" + nrOfCols;
                            tb_nrOfCols.Attributes.Add("value", "" + nrOfCols);
                            tb_nrOfCols.CssClass = "EPEdit-inputNumber";
                            CopyWebAttributes(container, tb_nrOfCols);
                            container.Controls.Add(tb_nrOfCols);
                            container.Controls.Add(CreateParseValidator(tb_nrOfCols));
                        }
                        container.Controls.Add(new System.Web.UI.LiteralControl("</td></tr>"));
                        #endregion

                        container.Controls.Add(new System.Web.UI.LiteralControl("<tr><td class='EP-tableCaptionCell'><span title=\"" + ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailCaption") + "\" style='cursor: default;'>" + ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNail") + "</span></td><td colspan=2 class='EP-tableCaptionCell'>"));
                        #region -- Thumbnail checkboxes --
                        // All three radios share the name container.ClientID + "_thumbnail", so
                        // the browser treats them as one group. Their values are 1 for small, 2
                        // for large and 0 for none, and a stored mode outside these leaves none of
                        // them checked.
                        System.Web.UI.HtmlControls.HtmlInputRadioButton rb_small = new HtmlInputRadioButton();
                        rb_small.ID = "rb_small";
                        rb_small.Name = container.ClientID + "_thumbnail";
                        rb_small.Value = "1";
                        rb_small.Checked = viewThumbnail == 1;
                        container.Controls.Add(rb_small);
                        container.Controls.Add(new System.Web.UI.LiteralControl("<span title=\""+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailSmallCaption")+"\" style='cursor: default;'>"+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailSmall")+"</span> "));
                        System.Web.UI.HtmlControls.HtmlInputRadioButton rb_large = new HtmlInputRadioButton();
                        rb_large.ID = "rb_large";
                        rb_large.Name = container.ClientID + "_thumbnail";
                        rb_large.Value = "2";
                        rb_large.Checked = viewThumbnail == 2;
                        container.Controls.Add(rb_large);
                        container.Controls.Add(new System.Web.UI.LiteralControl("<span title=\""+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailLargeCaption")+"\" style='cursor: default;'>"+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailLarge")+"</span> "));
                        System.Web.UI.HtmlControls.HtmlInputRadioButton rb_none = new HtmlInputRadioButton();
                        rb_none.ID = "rb_none";
                        rb_none.Name = container.ClientID + "_thumbnail";
                        rb_none.Value = "0";
                        rb_none.Checked = viewThumbnail == 0;
                        container.Controls.Add(rb_none);
                        container.Controls.Add(new System.Web.UI.LiteralControl("<span title=\""+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailNoneCaption")+"\" style='cursor: default;'>"+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailNone")+"</span> "));

                        container.Controls.Add(new System.Web.UI.LiteralControl("</td></tr>"));
                        #endregion

                        #region -- MetaData lists --
                        container.Controls.Add(new System.Web.UI.LiteralControl("<tr><td class='EP-tableCaptionCell'><span title=\""+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAvailableCaption")+"\" style='cursor: default;'>"+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAvailable")+"</span></td><td></td><td class='EP-tableCaptionCell'><span title=\""+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataSelectedCaption")+"\" style='cursor: default;'>"+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataSelected")+"</span></td></tr>"));
                        container.Controls.Add(new System.Web.UI.LiteralControl("<tr><td class='EP-tableCaptionCell'>"));
                        
                        // Available items show the raw Name and use MetaDataId as the value, while
                        // the selected list further down shows TranslatedName with the same id
                        // values.
                        System.Web.UI.WebControls.ListBox li_all_metaData = new System.Web.UI.WebControls.ListBox();
                        li_all_metaData.ID = "li_avaliableMetaData";
                        li_all_metaData.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Multiple;
                        li_all_metaData.Rows = 5;
                        li_all_metaData.Width = new System.Web.UI.WebControls.Unit(120);
                        foreach (ImageStoreNET.Classes.Data.MetaData md in all_metaData)
                        {
                            li_all_metaData.Items.Add(new ListItem(md.Name, md.MetaDataId.ToString()));
                        }
                        CopyWebAttributes(container, li_all_metaData);
                        container.Controls.Add(li_all_metaData);

                        container.Controls.Add(new System.Web.UI.LiteralControl("</td><td class='EP-tableCaptionCell'>"));
                        // These buttons have no server handlers; their ids go to the client
                        // script, which is expected to move items between the two lists and fill
                        // hi_selectedMetaData.
                        System.Web.UI.HtmlControls.HtmlButton bu_add = new System.Web.UI.HtmlControls.HtmlButton();
                        bu_add.ID = "bu_add";
                        bu_add.InnerHtml = "<b>&gt;</b>";
                        bu_add.Attributes.Add("title", ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAdd"));
                        System.Web.UI.HtmlControls.HtmlButton bu_remove = new System.Web.UI.HtmlControls.HtmlButton();
                        bu_remove.InnerHtml = "<b>&lt;</b>";
                        bu_remove.Attributes.Add("title", ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataRemove"));
                        bu_remove.ID = "bu_remove";
                        container.Controls.Add(bu_add);
                        container.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
                        container.Controls.Add(bu_remove);


                        container.Controls.Add(new System.Web.UI.LiteralControl("</td><td class='EP-tableCaptionCell'>"));
                        System.Web.UI.HtmlControls.HtmlSelect hs_selectedMetaData = new System.Web.UI.HtmlControls.HtmlSelect();
                        hs_selectedMetaData.ID = "hs_selectedMetaData";
                        hs_selectedMetaData.Multiple = true;
                        hs_selectedMetaData.Size = 5;
                        hs_selectedMetaData.Style.Add("width", "120");
                        CopyWebAttributes(container, hs_selectedMetaData);
                        foreach (ImageStoreNET.Classes.Data.MetaData md in used_metaData)
                        {
                            hs_selectedMetaData.Items.Add(new ListItem(md.TranslatedName, "" + md.MetaDataId));
                        }
                        container.Controls.Add(hs_selectedMetaData); 
                        #endregion

                        #region -- Image list --
                        container.Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td colspan=3 class='EP-tableCaptionCell'><span title=\"" + ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImagesSelectedCaption") + "\" style='cursor: default;'>" + ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImagesSelected") + "</span></td></tr><tr><td colspan=3 class='EP-tableCaptionCell'>"));
                        // Each image appears as "album/default metadata value" with its id as the
                        // value; the null check guards the loop only.
                        System.Web.UI.HtmlControls.HtmlSelect hs_images = new System.Web.UI.HtmlControls.HtmlSelect();
                        hs_images.ID = "hs_images";
                        hs_images.Size = 9;
                        hs_images.Multiple = true;
                        hs_images.Style.Add("width", "265");
                        container.Controls.Add(hs_images);
                        container.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
                        hs_images.Items.Clear();
                        for (int i = 0; img_list != null && i < img_list.Count; i++)
                        {
                            string txt = img_list[i].TranslatedAlbumName + "/" + img_list[i].MetaDataDefaultValue;
                            string val = "" + img_list[i].Id;
                            hs_images.Items.Add(new ListItem(txt, val));
                        }
                        // Like the metadata buttons, the add and remove image buttons act only
                        // through the client script, which receives their ids.
                        System.Web.UI.HtmlControls.HtmlButton bu_addImage = new System.Web.UI.HtmlControls.HtmlButton();
                        bu_addImage.ID = "bu_addImage";
                        bu_addImage.InnerHtml = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageAdd");
                        bu_addImage.Attributes.Add("title", ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageAddCaption"));
                        bu_addImage.Style.Add("font", "normal 11px tahoma");
                        container.Controls.Add(bu_addImage);
                        System.Web.UI.HtmlControls.HtmlButton bu_removeImage = new System.Web.UI.HtmlControls.HtmlButton();
                        bu_removeImage.ID = "bu_removeImage";
                        bu_removeImage.InnerHtml = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageRemove");
                        bu_removeImage.Attributes.Add("title", ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageRemoveCaption"));
                        bu_removeImage.Style.Add("font", "normal 11px tahoma");
                        container.Controls.Add(bu_removeImage);
                        #endregion

                        container.Controls.Add(new System.Web.UI.LiteralControl("</td></tr>"));
                        container.Controls.Add(new System.Web.UI.LiteralControl("</table></td><td style='width:100%' valign='top'>"));

                        // The preview image is hidden with an empty source; its id is passed to
                        // the script, which is the only thing that can show it.
                        System.Web.UI.HtmlControls.HtmlImage img_preview = new HtmlImage();
                        img_preview.ID = "img_preview";
                        img_preview.Style.Add("display", "none");
                        img_preview.Src = "";
                        container.Controls.Add(img_preview);

                        String inStr;
                        container.Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td></td></tr></table></td></tr><tr><td>"));
                        // The shared script functions are included before the script that uses
                        // them.
                        JScriptUtil.RegisterClientScriptIncludeBlock(typeof(Se.AlteTec.Web.JScript.Functions), page);

                        // Registration is keyed by CID, so several image list properties on one
                        // edit page load ImageList.js once. Each property still emits its own
                        // constructor call below.
                        if (!page.IsClientScriptBlockRegistered(PropertyImageList.CID))
                            page.RegisterClientScriptBlock(PropertyImageList.CID, "<Script language='JScript' src='" + EPiServer.Global.EPConfig.RootDir + "ImageStoreNet/Scripts/ImageList.js'></Script>");

                        // The arguments are positional: container, available list, selected list,
                        // metadata hidden field, image hidden field, image select, image add and
                        // remove buttons, metadata add and remove buttons, preview, thumbnail
                        // hidden field, the three radios, and the base path. Reordering them here
                        // changes what the script receives.
                        inStr = "<Script language='JScript'>new " + CID + "(" +
                                    JScriptUtil.GetStringParameterAsJScript(container.ClientID) + "," +
                                    JScriptUtil.GetStringParameterAsJScript(li_all_metaData.ClientID) + "," +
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
                                    JScriptUtil.GetStringParameterAsJScript(EPiBasePath) +
                                ");</Script>";
                        container.Controls.Add(new System.Web.UI.LiteralControl(inStr));

                        // For a list not yet stored, the posted thumbnail mode and column text
                        // override the defaults the controls were built with. The column box is
                        // read by UniqueID, the key under which a TextBox posts its value.
                        if(propId <= 0)
                        {
                            if (container.Page.Request[hi_viewThumbnail.Name] != null) {
                                hi_viewThumbnail.Value = container.Page.Request[hi_viewThumbnail.Name];
                            }
                            if (container.Page.Request[tb_nrOfCols.UniqueID] != null)
                            {
                                tb_nrOfCols.Text = container.Page.Request[tb_nrOfCols.UniqueID];
                            }
                        }
                        
                        break;
                    }

            }
        }
    }
}
