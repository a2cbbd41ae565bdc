/*
 * An EPiServer property type that stores the id of an image-list record in its numeric value and
 * edits that record's columns, rows, thumbnail mode, chosen metadata fields and chosen images. In
 * edit mode CreateChildControls loads the record through DataFactory.Instance, builds an HTML
 * table of inputs and hidden fields, and emits a script call that receives the client ids of those
 * controls. The same call hooks the saving, creating, saved and created page events of the global
 * data factory. On save, SavingPage parses the posted hidden fields and text boxes, updates the
 * record and writes its id back into Number. SavedPage then links that id to the page and its work
 * version, and the page's Unload event removes all four handlers.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;

using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Global;
using ImageStoreNET.Classes.Util;
using ImageStoreNET;

using Se.AlteTec.Web;

namespace ImageStoreNET
{
    /// <summary>
    /// PlugIn for E-Pi Server, PageType ImageList
    /// </summary>
    [PageDefinitionTypePlugIn(DisplayName="ImageVaultImageList")]
    public class PropertyImageList : PropertyNumber, ImageStoreNET.CMS.IImageVaultTraceableContent
    {
        /// <summary>
        /// Used twice in CreateChildControls: as the key that registers the ImageList.js include
        /// once per page, and as the JavaScript constructor name in the emitted call.
        /// </summary>
        public static string CID = "ImageStoreNet_PropertyImageList";
        /// <summary>
        /// These controls are created only in the edit branch of CreateChildControls, the same
        /// branch that attaches SavingPage. SavingPage reads their posted values from them.
        /// </summary>
        private TextBox tb_nrOfCols;
        private TextBox tb_nrOfRows;
        private HtmlInputHidden hi_propertyId;
        private HtmlInputHidden hi_selectedMetaData;
        private HtmlInputHidden hi_selectedImages;
        private HtmlInputHidden hi_viewThumbnail;

        /// <summary>
        /// Base Directory of the E-Pi Server
        /// </summary>
        private string _ePiBasePath;
        /// <summary>
        /// The first read caches RootDir so that it ends with "/", for example "/cms" becomes
        /// "/cms/", and a null RootDir becomes "/". The result is passed to the client script as
        /// its base path.
        /// </summary>
        private string EPiBasePath
        {
            get
            {
                if (_ePiBasePath == null)
                {
                    _ePiBasePath = EPiServer.Global.EPConfig.RootDir;
                    if (_ePiBasePath == null)
                        _ePiBasePath = "/";
                    else if (!_ePiBasePath.EndsWith("/"))
                        _ePiBasePath += "/";
                }

                return _ePiBasePath;
            }
        }

        private List<string> _usedFileURLList;
        public List<string> UsedFileURLList
        {
            get
            {
                // The list is loaded only when Number holds a positive list id. If that is not the
                // case, or the list has no images, the getter returns null and the field stays
                // null, so every later read queries the database again.
                if (_usedFileURLList == null && this.Number > 0) { 
                    //get this images from DB
                    ImageStoreNET.Classes.Data.DataObjectList imageList = new ImageStoreNET.Classes.Data.DataObjectList();
                    // This overload passes true as a third argument. CreateChildControls calls the
                    // two-argument form, so the image sets the two calls return may differ.
                    ImageStoreNET.Classes.Data.DataFactory.Instance.GetImageListImages(this.Number, imageList, true);

                    if (imageList.Count > 0)
                    {
                        _usedFileURLList = new List<string>();

                        foreach (ImageStoreNET.Classes.Data.DataObject image in imageList)
                        {
                            // Each image is reduced to the URL that UrlFactory builds from its id.
                            // The list keeps the order of imageList.
                            _usedFileURLList.Add(ImageStoreNET.Classes.Util.UrlFactory.GetUrl(image.Id));
                        }
                    }
                }
                return _usedFileURLList;
            }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PropertyImageList() : base()
        {
        }

        public override void InitializeData(ApplicationConfiguration config, PropertyDataCollection properties)
        {
            // Adds no behaviour and only forwards to PropertyNumber.
            base.InitializeData(config, properties);
        }

        /// <summary>
        /// Eventhandler for onSavePage.
        /// Saves the PlugIn detailes.
        /// </summary>
        /// <param name="sender"></param> 
        private void SavingPage(object sender, PageEventArgs e)
        {
            // These fallbacks are used when a posted value does not parse. For example, a column
            // box containing "abc" saves 3 columns. A viewThumbnail of 1 is the value of the
            // rb_small radio button.
            int nrOfCols = 3;
            int nrOfRows = 0;
            int viewThumbnail = 1;

            PageData pd = e.Page;
            // When the event carries no page object, one is built from e.PageLink so that
            // pd.PageLink.ID can be passed to UpdateImageList.
            if (pd == null) {
                pd = new PageData(e.PageLink);	
            }
            if (pd == null) {
                return;
            }

            // Each field is parsed in its own try block. A bad value keeps only that field at its
            // default and does not stop the others from being read.
            try
            {
                nrOfCols = int.Parse(tb_nrOfCols.Text);
            }
            catch (Exception) { }
            try
            {
                nrOfRows = int.Parse(tb_nrOfRows.Text);
            }
            catch (Exception) { }
            try
            {
                viewThumbnail = int.Parse(hi_viewThumbnail.Value);
            }
            catch (Exception) { }
            try
            {
                // idx is passed by ref with the current Number. UpdateImageList may replace it,
                // and only a true result lets the metadata and images be stored under the returned
                // id.
                int idx = this.Number;
                // The whole update sits inside a try block whose catch is empty. Any exception
                // here leaves the page save going ahead with the list record partly written or not
                // written at all.
                if (ImageStoreNET.Classes.Data.DataFactory.Instance.UpdateImageList(pd.PageLink.ID, -1, this.PageDefinitionID, ref idx, nrOfCols, nrOfRows, viewThumbnail) == true)
                {
                    //Set MetaData
                    this.Number = idx;
                    // The hidden field holds whatever comma-separated ids the browser posted.
                    // Empty or non-numeric pieces become -1, so "4,,x,7" gives [4,-1,-1,7], and an
                    // empty value gives the single entry [-1].
                    string[] SelMetaDataList = hi_selectedMetaData.Value.Split(',');
                    int[] metadataIdList = new int[SelMetaDataList.Length];
                    for (int i=0;i< SelMetaDataList.Length;i++)
                    {
                        metadataIdList[i] = -1;
                        if (SelMetaDataList[i] != null && SelMetaDataList[i].Length > 0)
                        {
                            try
                            {
                                metadataIdList[i] = int.Parse(SelMetaDataList[i]);
                            }
                            catch (Exception) { }
                        }
                    }
                    // Metadata ids are stored under idx, the id confirmed by UpdateImageList and
                    // not the id from before the save.
                    ImageStoreNET.Classes.Data.DataFactory.Instance.SetSelectedMetaData(idx, metadataIdList);

                    //Set Images
                    string[] SelImageList = hi_selectedImages.Value.Split(',');
                    // Images follow the same parse rule as the metadata. For example, "12,15"
                    // gives [12,15], while an empty posted value gives [-1].
                    int[] imageIDList = new int[SelImageList.Length];
                    for (int i = 0; i < SelImageList.Length; i++)
                    {
                        imageIDList[i] = -1;
                        if (SelImageList[i] != null && SelImageList[i].Length > 0)
                        {
                            try
                            {
                                imageIDList[i] = int.Parse(SelImageList[i]);
                            }
                            catch (Exception) { }
                        }
                    }
                    // The array order follows the posted string, so the order of the list box on
                    // the client is the order that is saved.
                    ImageStoreNET.Classes.Data.DataFactory.Instance.SetSelectedImages(idx, imageIDList);

                }

                
            } catch (Exception) { }
        }

        /// <summary>
        /// Event handler for OnSavedPage.
        /// Saves the ImageHandlers connection to the PageID so the ImageList compoenents can be opened with a correct context
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SavedPage(object sender, PageEventArgs e)
        {
            // This handler runs on SavedPage and CreatedPage, after SavingPage has already written
            // the list id into Number. Without that earlier step, the page would be linked to the
            // id from before the save.
            PageData pd = e.Page;
            if (pd == null)
            {
                pd = new PageData(e.PageLink);
            }
            if (pd == null)
            {
                return;
            }

            // Links the list record to the page id and to the WorkPageID of the page version that
            // was just saved.
            ImageStoreNET.Classes.Data.DataFactory.Instance.SetImageListPageIDs(this.Number, pd.PageLink.ID, pd.WorkPageID);
        }

        /// <summary>
        /// The handlers were attached through Global.EPDataFactory and hold a reference to this
        /// instance. Removing them at page Unload keeps later saves of any page from calling into
        /// this object again. A new delegate still removes the old one because delegate equality
        /// compares the target object and the method.
        /// </summary>
        private void DetachPageEvents(object sender, EventArgs e)
        {
            Global.EPDataFactory.SavingPage -= new PageEventHandler(SavingPage);
            Global.EPDataFactory.CreatingPage -= new PageEventHandler(SavingPage);
            Global.EPDataFactory.SavedPage -= new PageEventHandler(SavedPage);
            Global.EPDataFactory.CreatedPage -= new PageEventHandler(SavedPage);
        }

        #region IImageVaultTraceableContent Members

        private string _currentUICultureName;
        /// <summary>
        /// Caches the current user's language from ISecurity on the first read and passes it to the
        /// client script. An empty result is not cached, so each later read asks again.
        /// </summary>
        public virtual string CurrentUICultureName
        {
            get
            {
                if (string.IsNullOrEmpty(_currentUICultureName))
                {
                    _currentUICultureName = ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
                }

                return _currentUICultureName;
            }
        }

        /// <summary>
        /// Only the "edit" render type builds controls. The base method is not called, so any other
        /// renderType adds nothing to the container here.
        /// </summary>
        public override void CreateChildControls(string renderType, Control container)
        {

            //Setup defaults 
            int nrOfCols;
            int nrOfRows;
            byte viewThumbnail;

            switch(renderType)
            {
                case "edit":
                    
                    // Saving and creating both go to SavingPage, and saved and created both go to
                    // SavedPage. New pages and existing pages therefore store their list in the
                    // same way.
                    Global.EPDataFactory.SavingPage += new PageEventHandler(SavingPage);
                    Global.EPDataFactory.CreatingPage += new PageEventHandler(SavingPage);
                    Global.EPDataFactory.SavedPage += new PageEventHandler(SavedPage);
                    Global.EPDataFactory.CreatedPage += new PageEventHandler(SavedPage);

                    // The cast throws if the hosting page is not a PageBase. Its Unload event
                    // marks the end of the request, when the handlers are removed.
                    PageBase p = (PageBase)container.Parent.Page;
                    p.Unload += new EventHandler(DetachPageEvents);
                    
                    //get the image list
                    int idx = this.Number;
                    // Fills the column count, row count and thumbnail mode of list idx. The code
                    // below treats an idx of 0 or less as a list that has not been saved yet.
                    ImageStoreNET.Classes.Data.DataFactory.Instance.GetImageList(idx, out nrOfCols, out nrOfRows, out viewThumbnail);

                    //Get a clone, as we going to remove objects from the colection and dont want to destroy anything
                    MetaDataList avaliableMetaDataList = ImageStoreNET.Classes.Data.DataFactory.Instance.MetaData.Clone;
                    MetaDataList selectedMetaDataList = new MetaDataList();
                    ImageStoreNET.Classes.Data.DataFactory.Instance.GetSelectedMetaData(idx, selectedMetaDataList);


                    //Remove all thats selected alredy from all available..
                    foreach (MetaData md in selectedMetaDataList)
                        avaliableMetaDataList.Remove(md);

                    //Empty image list
                    DataObjectList selImages = new DataObjectList();
                    ImageStoreNET.Classes.Data.DataFactory.Instance.GetImageListImages(idx, selImages);

                    hi_propertyId = new HtmlInputHidden();
                    // The hidden field takes the property name as its ID and carries the current
                    // list id in the form.
                    hi_propertyId.ID = base.Name;
                    hi_propertyId.Value = idx.ToString();
                    container.Controls.Add(hi_propertyId);

                    hi_selectedMetaData = new HtmlInputHidden();
                    hi_selectedMetaData.ID = "hi_selectedMetaData";
                    // The selection fields start empty. For an unsaved list, the restore region
                    // below reads the posted values straight from Request by Name.
                    hi_selectedMetaData.Value = "";
                    container.Controls.Add(hi_selectedMetaData);

                    hi_selectedImages = new HtmlInputHidden();
                    hi_selectedImages.ID = "hi_selectedImages";
                    hi_selectedImages.Value = "";
                    container.Controls.Add(hi_selectedImages);

                    hi_viewThumbnail = new HtmlInputHidden();
                    hi_viewThumbnail.ID = "hi_viewThumbnail";
                    hi_viewThumbnail.Value = viewThumbnail.ToString();
                    container.Controls.Add(hi_viewThumbnail);

                    #region Restore the posted selection so the album tool script keeps working after a postback
                    // While the list has no database id, the posted form is the only record of
                    // what the user picked. It is reapplied so that the boxes keep their contents
                    // across a postback before the first save.
                    if (idx <= 0)
                    {
                        //Restore selected images
                        if (container.Page.Request[hi_selectedImages.Name] != null)
                        {
                            // Example: a posted "12,15" adds the images with ids 12 and 15 unless
                            // they are already in selImages. Entries that fail to parse, or whose
                            // fetch throws, are dropped by the empty catch.
                            string[] imageIDs = container.Page.Request[hi_selectedImages.Name].Split(',');
                            foreach (string strImageId in imageIDs)
                            {
                                try
                                {
                                    int imageId = int.Parse(strImageId);
                                    DataObject selImage = selImages.GetDataObjectById(imageId);
                                    if (selImage == null)
                                    {
                                        ImageStoreNET.Classes.Data.DataFactory.Instance.GetDataObject(imageId, out selImage);
                                        if (selImage != null)
                                        {
                                            selImages.Add(selImage);
                                        }
                                    }
                                }
                                catch { }
                            }
                        }

                        //Restore selected metadata
                        if (container.Page.Request[hi_selectedMetaData.Name] != null)
                        {
                            string[] metadataIDs = container.Page.Request[hi_selectedMetaData.Name].Split(',');
                            foreach (string strMetaDataId in metadataIDs)
                            {
                                try
                                {
                                    int metadataId = int.Parse(strMetaDataId);
                                    // An id that is not in the available list returns no entry.
                                    // Reading Name on it then throws, and the empty catch skips
                                    // that id. A field is only moved if it was still available.
                                    MetaData moveMetadata = avaliableMetaDataList.GetMetaDataByMetaDataId(metadataId);
                                    string metaDataName = moveMetadata.Name;
                                    if (metaDataName != null)
                                    {
                                        avaliableMetaDataList.Remove(moveMetadata);
                                        // The moved entry is taken from the shared master list
                                        // rather than from the clone that was just trimmed.
                                        moveMetadata = ImageStoreNET.Classes.Data.DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metadataId);
                                        if (moveMetadata != null)
                                        {
                                            selectedMetaDataList.Add(moveMetadata);
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    #endregion

                    HtmlInputRadioButton rb_none;
                    HtmlInputRadioButton rb_small;
                    HtmlInputRadioButton rb_large;

                    // The markup closes the cell and row that the host container is in, and opens
                    // a layout table. The literal added near the end reopens "<tr><td>", so the
                    // host's table stays balanced.
                    container.Controls.Add(new LiteralControl("</td></tr>" +
                        "<tr><td colspan=2><table border=0 width=500>" +
                        "<tr><td colspan=4><hr></td></tr>" +
                        "<tr><td valign='top'><table><tr><td class='EP-tableCaptionCell'><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/NumOfColumnsCaption") + "\" style='cursor: default;'>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/NumOfColumns") + "</span></td><td colspan=2>"));

                    tb_nrOfCols = new TextBox();
                    tb_nrOfCols.ID = "tb_nrOfCols";
                    tb_nrOfCols.Style.Add("width", "140");
                    // The number goes both into Text and into an explicit value attribute. The
                    // parse validator from the base class is added after the box and refers to it.
                    tb_nrOfCols.Text = nrOfCols.ToString();
                    tb_nrOfCols.Attributes.Add("value", nrOfCols.ToString());
                    tb_nrOfCols.CssClass = "EPEdit-inputNumber";
                    CopyWebAttributes(container, tb_nrOfCols);
                    container.Controls.Add(tb_nrOfCols);
                    container.Controls.Add(CreateParseValidator(tb_nrOfCols));


                    container.Controls.Add(new LiteralControl("</td></tr>"));


                    container.Controls.Add(new LiteralControl("<tr>" + 
                        "<td class='EP-tableCaptionCell'><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailCaption") + "\" style='cursor: default;'>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNail") + "</span></td>"));

                    container.Controls.Add(new LiteralControl("<td colspan=2 class='EP-tableCaptionCell'>"));

                    // All three radio buttons share the name ClientID + "_thumbnail", so the
                    // browser treats them as one group. Their values 1, 2 and 0 match
                    // viewThumbnail. The save reads hi_viewThumbnail and not this group.
                    rb_small = new HtmlInputRadioButton();
                    rb_small.ID = "rb_small";
                    rb_small.Name = container.ClientID + "_thumbnail";
                    rb_small.Value = "1";
                    rb_small.Checked = (viewThumbnail == 1);
                    container.Controls.Add(rb_small);
                    container.Controls.Add(new LiteralControl("<span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailSmallCaption") + "\" style='cursor: default;'>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailSmall") + "</span> "));

                    rb_large = new HtmlInputRadioButton();
                    rb_large.ID = "rb_large";
                    rb_large.Name = container.ClientID + "_thumbnail";
                    rb_large.Value = "2";
                    rb_large.Checked = (viewThumbnail == 2);
                    container.Controls.Add(rb_large);
                    container.Controls.Add(new LiteralControl("<span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailLargeCaption") + "\" style='cursor: default;'>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailLarge") + "</span> "));

                    rb_none = new HtmlInputRadioButton();
                    rb_none.ID = "rb_none";
                    rb_none.Name = container.ClientID + "_thumbnail";
                    rb_none.Value = "0";
                    rb_none.Checked = (viewThumbnail == 0);
                    container.Controls.Add(rb_none);
                    container.Controls.Add(new LiteralControl("<span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailNoneCaption") + "\" style='cursor: default;'>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ThumbNailNone") + "</span> "));

                    container.Controls.Add(new LiteralControl("</td></tr>"));

                    container.Controls.Add(new LiteralControl("<tr>" + "<td class='EP-tableCaptionCell'><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAvailableCaption") + "\" style='cursor: default;'>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAvailable") + "</span></td>" + "<td></td>" + "<td class='EP-tableCaptionCell'><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataSelectedCaption") + "\" style='cursor: default;'>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataSelected") + "</span></td>" + "</tr>"));


                    container.Controls.Add(new LiteralControl("<tr>" + "<td class='EP-tableCaptionCell'>"));

                    // The available box shows md.Name, but the selected box shows
                    // md.TranslatedName. Both use MetaDataId as the item value, which is the id
                    // format SavingPage parses.
                    ListBox li_avaliableMetaData = new ListBox();
                    li_avaliableMetaData.ID = "li_avaliableMetaData";
                    li_avaliableMetaData.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Multiple;
                    li_avaliableMetaData.Rows = 5;
                    li_avaliableMetaData.Width = 120;
                
                    foreach (MetaData md in avaliableMetaDataList)
                    {
                        li_avaliableMetaData.Items.Add(new ListItem(md.Name, md.MetaDataId.ToString()));
                    }
                    CopyWebAttributes(container, li_avaliableMetaData);
                    container.Controls.Add(li_avaliableMetaData);
                    
                    container.Controls.Add(new LiteralControl("</td>" + "<td class='EP-tableCaptionCell'>"));

                    // These buttons have no server handler. Their client ids are passed to the
                    // script, which is the only thing that connects them to the list boxes.
                    HtmlButton bu_add = new HtmlButton();
                    bu_add.ID = "bu_add";
                    bu_add.InnerHtml = "<b>" + "&gt;" + "</b>";
                    bu_add.Attributes.Add("title", TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataAdd"));
                    HtmlButton bu_remove = new HtmlButton();
                    bu_remove.InnerHtml = "<b>" + "&lt;" + "</b>";
                    bu_remove.Attributes.Add("title", TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/MetaDataRemove"));
                    bu_remove.ID = "bu_remove";
                    container.Controls.Add(bu_add);
                    container.Controls.Add(new LiteralControl("<br>"));
                    container.Controls.Add(bu_remove);
                                    
                    container.Controls.Add(new LiteralControl("</td>" + "<td class='EP-tableCaptionCell'>"));

                    HtmlSelect hs_selectedMetaData = new HtmlSelect();
                    hs_selectedMetaData.ID = "hs_selectedMetaData";
                    hs_selectedMetaData.Multiple = true;
                    hs_selectedMetaData.Size = 5;
                    hs_selectedMetaData.Style.Add("width", "120");
                    CopyWebAttributes(container, hs_selectedMetaData);

                    foreach (MetaData md in selectedMetaDataList)
                    {
                        hs_selectedMetaData.Items.Add(new ListItem(md.TranslatedName, md.MetaDataId.ToString()));
                    }
                    container.Controls.Add(hs_selectedMetaData);
                    
                    container.Controls.Add(new LiteralControl("</td></tr>" +
                        "<tr><td colspan=3 class='EP-tableCaptionCell'><span title=\"" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImagesSelectedCaption") + "\" style='cursor: default;'>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImagesSelected") + "</span></td></tr>" +
                        "<tr><td colspan=3 class='EP-tableCaptionCell'>"));

                    HtmlSelect hs_images = new HtmlSelect();
                    hs_images.ID = "hs_images";
                    hs_images.Size = 9;
                    hs_images.Multiple = true;
                    hs_images.Style.Add("width", "265");

                    container.Controls.Add(hs_images);
                    container.Controls.Add(new LiteralControl("<br>"));


                    hs_images.Items.Clear();
                    for (int i = 0; selImages != null && i < selImages.Count; i++)
                    {
                        // The item text joins the album name and the image's default metadata
                        // value with "/", for example "Products/Red chair", and the item value is
                        // the image id, for example "42".
                        string itemName = selImages[i].TranslatedAlbumName + "/" + selImages[i].MetaDataDefaultValue;
                        string itemValue = selImages[i].Id.ToString();
                        hs_images.Items.Add(new ListItem(itemName, itemValue));
                    }
                    
                    HtmlButton bu_addImage = new HtmlButton();
                    bu_addImage.ID = "bu_addImage";
                    bu_addImage.InnerHtml = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageAdd");
                    bu_addImage.Attributes.Add("title", ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageAddCaption"));
                    bu_addImage.Style.Add("font", "normal 11px tahoma");
                    container.Controls.Add(bu_addImage);

                    HtmlButton bu_removeImage = new HtmlButton();
                    bu_removeImage.ID = "bu_removeImage";
                    bu_removeImage.InnerHtml = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageRemove");
                    bu_removeImage.Attributes.Add("title", ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/Edit/ImageList/ImageRemoveCaption"));
                    bu_removeImage.Style.Add("font", "normal 11px tahoma");
                    container.Controls.Add(bu_removeImage);

                    container.Controls.Add(new LiteralControl("</td></tr>"));

                    container.Controls.Add(new LiteralControl("</table></td>" +
                        "<td style='width:100%' valign='top'>"));

                    // The preview starts hidden with no source. Its client id is one of the script
                    // arguments.
                    HtmlImage img_preview = new HtmlImage();
                    img_preview.ID = "img_preview";
                    img_preview.Style.Add("display", "none");
                    img_preview.Src = "";
                    container.Controls.Add(img_preview);

                    container.Controls.Add(new LiteralControl("</td></tr>" +
                        "<tr><td></td></tr></table></td></tr><tr><td>"));


                    JScriptUtil.RegisterClientScriptIncludeBlock(typeof(Se.AlteTec.Web.JScript.Functions), p);
                    // Because the include is keyed by CID, several such properties on one page
                    // share one ImageList.js tag, while each still gets its own constructor call
                    // below. The src is built from RootDir directly, without the trailing-slash
                    // handling of EPiBasePath.
                    if (p.IsClientScriptBlockRegistered(CID) == false)
                    {
                        p.RegisterClientScriptBlock(CID,
                        "<Script language='JScript' src='" + EPiServer.Global.EPConfig.RootDir + "ImageStoreNet/Scripts/ImageList.js'></Script>");
                    }

                    // The 17 arguments are positional, and each is quoted through
                    // GetStringParameterAsJScript. Adding, removing or reordering one shifts what
                    // every later parameter receives on the client.
                    string scriptTag = "<script type=\"text/javascript\">new " + CID + "(" +
                        JScriptUtil.GetStringParameterAsJScript(container.ClientID) + "," +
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

                    
                    // The call is added after all the controls it names, so it comes after those
                    // elements in the rendered markup.
                    container.Controls.Add(new LiteralControl(scriptTag));

                    // Only an unsaved list takes its thumbnail mode and column count back from the
                    // posted form. This runs after the script text has been built, so it changes
                    // only the server-side values that render into the controls.
                    if (idx <= 0)
                    {
                        if (container.Page.Request[hi_viewThumbnail.Name] != null)
                        {
                            hi_viewThumbnail.Value = container.Page.Request[hi_viewThumbnail.Name];
                        }
                    #region This code is to let albumtool work each time modal dialog close, Dropdownlist <postback were fired
                        // The text box is looked up by UniqueID, while the hidden field above is
                        // looked up by Name.
                        if (container.Page.Request[tb_nrOfCols.UniqueID] != null)
                        {
                            tb_nrOfCols.Text = container.Page.Request[tb_nrOfCols.UniqueID];
                        }                       
                        #endregion
                    }
                    

                    break;

                
            }
                
        }
        #endregion
    }
}
