/*
 * Renders an image list as an HTML table for an EPiServer page property. The property's number
 * value is an id that is passed to DataFactory to read the column count, the layout, the images
 * and the metadata fields chosen for display. Each image becomes a thumbnail cell in layouts 1 and
 * 2, then a nested table of metadata rows ending in a download link, then a spacer cell. After
 * every cols images a blank separator row is added and a new row begins.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web.WebControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;

namespace ImageStoreNET
{
    [Obsolete("Implement migration strategy for this property")]
    public class ImageListProperty : Property
    {
        private void Page_Load(object sender, EventArgs e)
        {
        }

        protected override void CreateChildControls()
        {
            // Clearing first means that building the controls again does not duplicate the table.
            Controls.Clear();
            // The direct cast throws InvalidCastException if the hosting page does not derive from
            // PageBase.
            PageBase page = (PageBase) Page;
            PageData d = page.CurrentPage;

            int cols;
            int rows;
            byte layout;
            
            // The id stays 0 if the property is missing, is not a PropertyNumber, or has a null
            // value.
            var detailsPropertyNumber = d.Property[PropertyName] as PropertyNumber;
            int detailsPageId = 0;
            if (detailsPropertyNumber != null && detailsPropertyNumber.Value != null)
            {
                detailsPageId = (int)detailsPropertyNumber.Value;
            }

            var _iminfo = new DataObjectList();
            var meta = new MetaDataList();
            // When this returns false, no table is added and the control renders empty.
            var showImages = DataFactory.Instance.GetImageList(detailsPageId, out cols, out rows, out layout);
            if (showImages)
            {
                DataFactory.Instance.GetImageListImages(detailsPageId, _iminfo, true);
                DataFactory.Instance.GetSelectedMetaData(detailsPageId, meta);

                var table = new HtmlTable { Border = 0, CellPadding = 2 };
                var tr = new HtmlTableRow();
                table.Controls.Add(tr);

                HtmlTableCell td;
                for (var pos = 0; _iminfo != null && pos < _iminfo.Count; pos++)
                {
                    string _tnuri;
                    // Layout 2 uses the big thumbnail and every other layout uses the small one.
                    if (layout == 2)
                    {
                        _tnuri = UrlFactory.GetBigThumbnailUrl(_iminfo[pos].Id);
                    }
                    else
                    {
                        _tnuri = UrlFactory.GetSmallThumbnailUrl(_iminfo[pos].Id);
                    }
                    
                    // The pos != 0 test runs first, so the first image never starts a new row and
                    // skips the modulo. With cols 3, new rows begin before positions 3, 6 and so
                    // on.
                    if ((pos != 0) && (pos % cols == 0))
                    {
                        var rowEnd = new HtmlTableRow();
                        var tdEnd = new HtmlTableCell();
                        if (layout == 1)
                        {
                            // With cols 4, the separator cell spans 8 columns in layout 1 and 4
                            // columns in other layouts.
                            tdEnd.ColSpan = cols * 2;
                        }
                        else
                        {
                            tdEnd.ColSpan = cols;
                        }
                        tdEnd.InnerHtml = "&nbsp;";
                        rowEnd.Controls.Add(tdEnd);
                        table.Controls.Add(rowEnd);

                        tr = new HtmlTableRow();
                        table.Controls.Add(tr);
                    }
                    var _dluri = UrlFactory.GetDownloadUrl(_iminfo[pos].Id);

                    // Other layouts get no thumbnail cell and show only the metadata table and the
                    // link.
                    if (layout == 1 || layout == 2)
                    {
                        td = new HtmlTableCell {VAlign = "top", Align = "center"};
                        td.InnerHtml = "<a href='" + _dluri + "' target='_blank'><img src='" + _tnuri +
                                       "' border='0'></a>";
                        tr.Controls.Add(td);
                    }

                    var t = new HtmlTable {CellPadding = 0, CellSpacing = 1, Border = 0, Height = "100%"};

                    foreach (MetaData m in meta)
                    {
                        var trInfo = new HtmlTableRow();
                        var tdInfo = new HtmlTableCell();
                        var tdInfoValue = new HtmlTableCell {VAlign = "top"};
                        tdInfo.VAlign = "top";

                        // The field name is HTML-encoded because it is written into InnerHtml.
                        tdInfo.InnerHtml = "<b>" + HttpUtility.HtmlEncode(m.TranslatedName) + ":</b>&nbsp;";
                        
                        var metaData = _iminfo[pos].MetaData.GetMetaDataByMetaDataId(m.MetaDataId);
                        // An image that lacks the field, or has a null value for it, gets a
                        // non-breaking space, so each field still takes one row.
                        tdInfoValue.InnerHtml = metaData != null && metaData.Value != null ? HttpUtility.HtmlEncode(metaData.Value) : "&nbsp;";

                        trInfo.Controls.Add(tdInfo);
                        trInfo.Controls.Add(tdInfoValue);
                        t.Controls.Add(trInfo);
                    }

                    var trLink = new HtmlTableRow();
                    var tdLink = new HtmlTableCell { ColSpan = 2 };

                    // The link text comes from the translation resources, so it follows the site
                    // language.
                    var _downloadUrl = "<br><a href='" + _dluri + "' target='_blank'>" +
                                               TranslateClass.Translate("/ImageStoreEPi/Application/ShowImage/DownloadLink") + " >></a>";
                    tdLink.InnerHtml = _downloadUrl;
                    trLink.Controls.Add(tdLink);
                    t.Controls.Add(trLink);

                    td = new HtmlTableCell {VAlign = "top"};
                    td.Controls.Add(t);
                    tr.Controls.Add(td);

                    //spacer
                    var tdSpacer = new HtmlTableCell();
                    tdSpacer.InnerHtml = "&nbsp;";
                    tdSpacer.Width = "15";
                    tr.Controls.Add(tdSpacer);
                }
                Controls.Add(table);
            }

            // Setting this stops ASP.NET from calling CreateChildControls again for this request.
            ChildControlsCreated = true;
        }

        #region Web Form Designer generated code

        /// <summary>
        /// InitializeComponent subscribes Page_Load to Load before base.OnInit runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += Page_Load;
        }

        #endregion
    }
}
