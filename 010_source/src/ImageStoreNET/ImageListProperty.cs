/*
 * Renders a page property holding an image list ID as an HTML table. The list's column count,
 * layout and chosen metadata fields are read through DataFactory. Each image gets a thumbnail cell
 * (only for layouts 1 and 2), a nested table of metadata name/value rows ending in a download
 * link, and a 15-pixel spacer cell. Images wrap to a new row after every Columns images, with a
 * blank separator row inserted between image rows. The Load handler hooked up in OnInit does
 * nothing.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EPiServer;
using EPiServer.WebControls;
using EPiServer.Core;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;

namespace ImageStoreNET
{
    /// <summary>
    /// Renders an image list with the selected metadata of each image.
    /// </summary>
    [Obsolete("Implement migration strategy for this property")]
    public class ImageListProperty : Property
    {
        #region Events

        private void Page_Load(
            object sender,
            EventArgs e
            )
        {

        }

        #endregion

        #region Properties
        #endregion

        #region Methods

        /// <summary> 
        /// Create child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clears existing children so that rebuilding does not add a second table.
            Controls.Clear();

            PageBase CP = (PageBase)this.Page;
            PageData PD;
            PropertyNumber PN;
            int ImageListID;
            int LoopCounter;
            int PageListID;
            int PageID;
            byte Layout;

            PD = CP.CurrentPage;
            PageID = PD.PageLink.ID;
            // A WorkPageID of 0 means the page data carries none, so the published work page ID is
            // looked up by page ID instead.
            PageListID = PD.WorkPageID;

            if (PageListID == 0)
                DataFactory.Instance.GetPublishedWorkPageId(PageID, out PageListID);

            PN = PD.Property[PropertyName] as PropertyNumber;

            // A missing or null property leaves the ID at 0, and that ID is still passed to
            // GetImageList; the table is built only when that call returns true.
            ImageListID = 0;

            if (PN != null && PN.Value != null)
                ImageListID = (int)PN.Value;

            // GetImageList supplies Columns and Layout, which decide where rows wrap and which
            // thumbnail and cells each image gets.
            if (DataFactory.Instance.GetImageList(ImageListID, out int Columns, out int MaxRows, out Layout))
            {
                DataObjectList Images = new DataObjectList();
                MetaDataList MLs = new MetaDataList();

                DataFactory.Instance.GetImageListImages(
                    ImageListID,
                    Images,
                    true
                    );

                DataFactory.Instance.GetSelectedMetaData(
                    ImageListID,
                    MLs
                    );


                HtmlTable RootTable = new HtmlTable();

                RootTable.Border = 0;
                RootTable.CellPadding = 2;

                HtmlTableRow ImageRow = new HtmlTableRow();

                RootTable.Controls.Add(ImageRow);

                for (LoopCounter = 0;
                    Images != null && LoopCounter < Images.Count;
                    LoopCounter++)
                {

                    string UrlLink;

                    // Layout 2 uses the big thumbnail and every other layout uses the small one,
                    // although only layouts 1 and 2 add an image cell further down.
                    if (Layout == 2)
                        UrlLink = UrlFactory.GetBigThumbnailUrl(((DataObject)Images[LoopCounter]).Id);
                    else
                        UrlLink = UrlFactory.GetSmallThumbnailUrl(((DataObject)Images[LoopCounter]).Id);

                    // Starts a new row before every Columns-th image after the first. With Columns
                    // 3, images at zero-based positions 3, 6 and 9 each begin a row, preceded by a
                    // blank separator row.
                    if ((LoopCounter != 0) && ((LoopCounter % Columns) == 0))
                    {

                        HtmlTableRow TRow = new HtmlTableRow();
                        HtmlTableCell TCell = new HtmlTableCell();

                        if (Layout == 1)
                            TCell.ColSpan = Columns * 2;
                        else
                            TCell.ColSpan = Columns;

                        // The non-breaking space keeps the empty separator cell from collapsing.
                        TCell.InnerHtml = "&nbsp;";

                        TRow.Controls.Add(TCell);
                        RootTable.Controls.Add(TRow);

                        ImageRow = new HtmlTableRow();

                        RootTable.Controls.Add(ImageRow);
                    }

                    string DownLoadLink = UrlFactory.GetDownloadUrl(((DataObject)Images[LoopCounter]).Id);

                    if ((Layout == 1) || (Layout == 2))
                    {
                        HtmlTableCell ImageCell = new HtmlTableCell();

                        ImageCell.VAlign = "top";
                        ImageCell.Align = "center";
                        // The thumbnail links to the download URL and opens it in a new window.
                        ImageCell.InnerHtml = "<a href='" + DownLoadLink + @"' target='_blank'><img src='" + UrlLink + "' border='0'></a>";

                        ImageRow.Controls.Add(ImageCell);
                    }
                    
                    HtmlTable ContentTable = new HtmlTable();

                    ContentTable.CellPadding = 0;
                    ContentTable.CellSpacing = 1;
                    ContentTable.Border = 0;
                    ContentTable.Height = "100%";

                    // Adds one row per selected metadata field, in the order MLs holds them. The
                    // label uses the field's translated name, and the value is looked up on the
                    // current image by MetaDataId.
                    foreach (MetaData ML in MLs)
                    {

                        HtmlTableRow TRow = new HtmlTableRow();
                        HtmlTableCell TCell1 = new HtmlTableCell();
                        HtmlTableCell TCell2 = new HtmlTableCell();

                        TCell1.VAlign = "top";
                        TCell2.VAlign = "top";

                        TCell1.InnerHtml = "<b>" + ML.TranslatedName + ":</b>&nbsp;";

                        MetaData MD = Images[LoopCounter].MetaData.GetMetaDataByMetaDataId(ML.MetaDataId);

                        // Values are HTML-encoded; a field the image lacks, or one whose value is
                        // null, gets a non-breaking space so the row still renders.
                        if ((MD != null) && (MD.Value != null))
                            TCell2.InnerHtml = System.Web.HttpUtility.HtmlEncode(MD.Value);
                        else
                            TCell2.InnerHtml = "&nbsp;";
                        
						TRow.Controls.Add(TCell1);
                        TRow.Controls.Add(TCell2);
                        
						ContentTable.Controls.Add(TRow);
                    }

                    HtmlTableRow LinkRow = new HtmlTableRow();
                    HtmlTableCell LinkCell = new HtmlTableCell();

                    LinkCell.ColSpan = 2;

                    // The link text comes from a translation key and is followed by " >>".
                    LinkCell.InnerHtml = "<br><a href='" + DownLoadLink + @"' target='_blank'>" + TranslateClass.Translate("/ImageStoreEPi/Application/ShowImage/DownloadLink") + " >></a>";

                    LinkRow.Controls.Add(LinkCell);
                    
					ContentTable.Controls.Add(LinkRow);

                    HtmlTableCell LeftTable = new HtmlTableCell();

                    LeftTable.VAlign = "top";
                    LeftTable.Controls.Add(ContentTable);
                    
					ImageRow.Controls.Add(LeftTable);

                    // A 15-pixel blank cell separates this image's content from the next image in
                    // the row.
                    HtmlTableCell RightTable = new HtmlTableCell();

                    RightTable.InnerHtml = "&nbsp;";
                    RightTable.Width = "15";
                    
					ImageRow.Controls.Add(RightTable);
                }

                Controls.Add(RootTable);
            }

            // Marks the children as built, so ASP.NET does not call CreateChildControls again for
            // this control during the request.
            ChildControlsCreated = true;
        }

        protected override void OnInit(System.EventArgs e)
        {
            // The empty Page_Load is attached to Load before base initialization runs.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Create the event handlers
        /// Remember! This is required in EP4
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #endregion
    }
}
