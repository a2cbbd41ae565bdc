/*
 * Code-behind for an edit page that shows one stored file, identified by the fileId query-string
 * value. Each request loads the DataObject and sets the big thumbnail URL. On the first request
 * the page opens the file information view when viewdetails=true, and otherwise a preview: a media
 * preview when QbrickUtil recognises a media file, an image preview if not. The change-view button
 * toggles between these on postback. The information view is a table built in code from the
 * object's metadata, format information, categories, IPTC values and, when enabled, history;
 * reading each of these can trigger a lazy load.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using System.Collections.Generic;
using ImageStoreNET.Classes;
using System.Globalization;

namespace ImageStoreNET.Edit
{
    public partial class ShowImage : EditBaseForm
    {
        /// <summary>
        /// Loaded again in Page_Load on every request, including postbacks, so the click handler
        /// can use it.
        /// </summary>
        private ImageStoreNET.Classes.Data.DataObject Image;

        protected string MediaIdentifier { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            int id = int.Parse(Request.QueryString["fileId"]);
            DataFactory.Instance.GetDataObject(id, out Image);

            imgPreview.ImageUrl = UrlFactory.GetBigThumbnailUrl(Image.Id);

            if (!(IsPostBack))
            {
                if (Request.QueryString["viewdetails"] == "true")
                {
                    DisplayFileInformation();
                }
                else
                {
                    if (QbrickUtil.IsMediaFile(Image))
                    {
                        // The protected MediaIdentifier is set before the media placeholder is
                        // made visible.
                        MediaIdentifier = QbrickUtil.GetMediaIdentifier(Image);
                        DisplayMediaPreview();
                    }
                    else
                    {
                        DisplayImagePreview();
                    }
                }
            }
        }

        /// <summary>
        /// The image and media previews share the outer preview placeholder and differ only in
        /// which inner element is visible; both set the button to offer the detail view.
        /// </summary>
        private void DisplayImagePreview()
        {
            imgPreview.Visible = true;
            plhMediaPreview.Visible = false;
            plhFileInformation.Visible = false;
            plhPreview.Visible = true;
            btnChangeView.Text = "<span>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageDetailLink") + "</span>";
            ltrHeading.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImagePreviewHeading", "Preview");
        }

        private void DisplayMediaPreview()
        {
            imgPreview.Visible = false;
            plhMediaPreview.Visible = true;
            plhFileInformation.Visible = false;
            plhPreview.Visible = true;
            btnChangeView.Text = "<span>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageDetailLink") + "</span>";
            ltrHeading.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImagePreviewHeading", "Preview");
        }
        
        private void DisplayFileInformation()
        {
            ltrHeading.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageDetailHeading", "File information");

            plhFileInformation.Visible = true;
            plhPreview.Visible = false;
            btnChangeView.Text = "<span>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageLink") + "</span>";

            // Clearing first stops a repeated switch to this view from stacking a second table in
            // the panel.
            pnlViewImage.Controls.Clear();
            HtmlTable tblImageData = new HtmlTable();
            pnlViewImage.Controls.Add(tblImageData);
            tblImageData.Border = 0;
            tblImageData.Attributes.Add("class", "edit IV-Table");

            // An empty first row is placed ahead of the section rows.
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell();
            row.Cells.Add(cell);
            tblImageData.Rows.Add(row);

            row = new HtmlTableRow();
            cell = new HtmlTableCell();
            cell.Attributes.Add("class", "IV-SectionHeading");
            cell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageDetailHeading", "Image Information");
            row.Cells.Add(cell);
            tblImageData.Rows.Add(row);

            row = new HtmlTableRow();
            cell = new HtmlTableCell();
            GeneratImageInformation(cell);
            row.Cells.Add(cell);
            tblImageData.Rows.Add(row);

            row = new HtmlTableRow();
            cell = new HtmlTableCell();
            cell.Attributes.Add("class", "IV-SectionHeading");
            cell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageFormatHeading", "Image Format");
            row.Cells.Add(cell);
            tblImageData.Rows.Add(row);

            row = new HtmlTableRow();
            cell = new HtmlTableCell();
            GenerateFormatInfo(cell);
            row.Cells.Add(cell);
            tblImageData.Rows.Add(row);

            // Each optional section is added only when it has content; reading Categories,
            // IptcData and History here can trigger their loads from DataFactory.
            if (Image.Categories.Count > 0)
            {
                row = new HtmlTableRow();
                cell = new HtmlTableCell();
                cell.Attributes.Add("class", "IV-SectionHeading");
                cell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageCategories", "Image Categories");
                row.Cells.Add(cell);
                tblImageData.Rows.Add(row);

                row = new HtmlTableRow();
                cell = new HtmlTableCell();
                GenerateCategoryInformation(cell);
                row.Cells.Add(cell);
                tblImageData.Rows.Add(row);
            }

            if (Image.IptcData.Count > 0)
            {
                row = new HtmlTableRow();
                cell = new HtmlTableCell();
                cell.Attributes.Add("class", "IV-SectionHeading");
                cell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageIptcData", "IPTC Data");
                row.Cells.Add(cell);
                tblImageData.Rows.Add(row);

                row = new HtmlTableRow();
                cell = new HtmlTableCell();
                GenerateIptcDataInformation(cell);
                row.Cells.Add(cell);
                tblImageData.Rows.Add(row);
            }

            // The feature flag is checked first, so History is not loaded at all when original
            // changes are disabled.
            if(DataFactory.Instance.EnableOriginalChange && Image.History.Count > 0)
            {
                row = new HtmlTableRow();
                cell = new HtmlTableCell();
                cell.Attributes.Add("class", "IV-SectionHeading");
                cell.InnerHtml = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/DataObjectHistory", "History");
                row.Cells.Add(cell);
                tblImageData.Rows.Add(row);

                row = new HtmlTableRow();
                cell = new HtmlTableCell();
                ImageStoreNET.Controls.DataObjectHistoryListControl history = new ImageStoreNET.Controls.DataObjectHistoryListControl(Image, false);
                cell.Controls.Add(history);
                row.Cells.Add(cell);
                tblImageData.Rows.Add(row);
            }
        }

        private void GenerateIptcDataInformation(Control target)
        {
            HtmlTable tbl = new HtmlTable();
            IptcValueList tags = Image.IptcData;
            for (int i = 0; i < tags.Count; i++)
            {
                HtmlTableRow row = new HtmlTableRow();
                HtmlTableCell cell = null;
                cell = new HtmlTableCell();
                cell.VAlign = "top";
                cell.InnerHtml = "<b>" + Server.HtmlEncode(tags[i].KeyName) + "</b>";
                cell.Attributes.Add("class", "IV-RowTitle");
                row.Cells.Add(cell);

                cell = new HtmlTableCell();
                // Text is HTML-encoded before line breaks become <br>. Replacing \r\n first turns
                // "a\r\nb" into one break rather than two.
                cell.InnerHtml = Server.HtmlEncode(tags[i].Value).Replace("\r\n", "<br>").Replace("\n", "<br>").Replace("\r", "<br>");
                row.Cells.Add(cell);
                tbl.Rows.Add(row);
            }
            target.Controls.Add(tbl);
        }

        private void GenerateCategoryInformation(Control target)
        {
            // With no categories, a non-breaking space is rendered instead of a table.
            if(Image.Categories.Count == 0)
            {
                target.Controls.Add(new LiteralControl("&nbsp;"));
                return;
            }
            string text = "";
            // Each encoded name is followed by <br>, so two categories A and B give "A<br>B<br>"
            // inside a single cell.
            foreach (Category alb in Image.Categories)
                text += Server.HtmlEncode(alb.TranslatedName) + "<br>";

            target.Controls.Add(new LiteralControl("<table><tr><td>" + text + "</td></tr></table>"));
        }

        /// <summary>
        /// Returns an empty row when the value is null or empty, so callers may add the result
        /// without checking. Otherwise the row has a bold, encoded label cell and a value cell
        /// whose line breaks become &lt;br/&gt;.
        /// </summary>
        private HtmlTableRow GetMetaDataRow(string name, string value)
        {
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell();


            if (!string.IsNullOrEmpty(value))
            {
                row = new HtmlTableRow();
                cell = new HtmlTableCell();
                cell.InnerHtml = "<b>" + Server.HtmlEncode(name) + "</b>";
                cell.Attributes.Add("class", "IV-RowTitle");
                row.Cells.Add(cell);

                cell = new HtmlTableCell();
                cell.InnerHtml = Server.HtmlEncode(value).Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>");
                row.Cells.Add(cell);
            }
            return row;
        }

        private void GeneratImageInformation(Control target)
        {
            HtmlTable tbl = new HtmlTable();


            List<CultureInfo> cultureList = DataFactory.Instance.IConfig.GetLanguages();

            // Metadata rows follow the order of AlbumMetaData.
            var orderedMetaData = Image.AlbumMetaData;

            if (orderedMetaData != null)
            {
                // For each field, the indexer with null gives the default value and with a culture
                // name gives that language's value; language rows are skipped for date fields.
                // Example: a field with a default plus a value for one of two configured languages
                // yields two rows, the second labelled with the field name, " - " and that
                // language's native name.
                foreach (MetaData md in orderedMetaData)
                {
                    // default value
                    if (!string.IsNullOrEmpty(md[null]))
                        tbl.Rows.Add(GetMetaDataRow(md.TranslatedName, md[null]));

                    // per language
                    foreach (CultureInfo c in cultureList)
                        if (!string.IsNullOrEmpty(md[c.Name]) && md.MetaDataType.ValueType != MetaDataTypeValueTypes.Date)
                            tbl.Rows.Add(GetMetaDataRow(md.TranslatedName + " - " + c.NativeName, md[c.Name]));
                }
            }

            // Fixed rows follow the metadata: uploader, original file name, a spacer spanning both
            // columns, then the album breadcrumb.
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell = null;
            cell = new HtmlTableCell();
            cell.InnerHtml = "<b>" + Server.HtmlEncode(Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/AddedBy")) + "</b>";
            cell.Attributes.Add("class", "IV-RowTitle");
            row.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.InnerHtml = Server.HtmlEncode(Image.UserName);
            row.Cells.Add(cell);
            tbl.Rows.Add(row);

            row = new HtmlTableRow();
            cell = new HtmlTableCell();
            cell.InnerHtml = "<b>" + Server.HtmlEncode(Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/OriginalImageHeading")) + "</b>";
            cell.Attributes.Add("class", "IV-RowTitle");
            row.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.InnerHtml = Server.HtmlEncode(Image.OriginalFilename);
            row.Cells.Add(cell);
            tbl.Rows.Add(row);

            row = new HtmlTableRow();
            cell = new HtmlTableCell();
            cell.ColSpan = 2;
            cell.InnerHtml = "&nbsp;";
            row.Cells.Add(cell);
            tbl.Rows.Add(row);


            // add album name
            row = new HtmlTableRow();
            cell = new HtmlTableCell();
            cell.InnerHtml = "<b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbum", "Album") + "</b>";
            row.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.InnerHtml = Server.HtmlEncode(Image.TranslatedAlbumBreadcrumb);
            row.Cells.Add(cell);
            tbl.Rows.Add(row);

            target.Controls.Add(tbl);
        }

        private void GenerateFormatInfo(Control target)
        {
            // Rows appear in the Hashtable's enumeration order, which is not sorted. InnerText
            // encodes the value, and a value that is not a string gives an empty cell.
            Hashtable format = Image.FormatInfo.AsHash;
            HtmlTable tbl = new HtmlTable();
            foreach (string key in format.Keys)
            {
                HtmlTableRow row = new HtmlTableRow();
                HtmlTableCell cell = null;

                cell = new HtmlTableCell();
                cell.InnerHtml = "<b>" + Server.HtmlEncode(InitCap(key)) + "</b>";
                cell.Attributes.Add("class", "IV-RowTitle");
                row.Cells.Add(cell);

                cell = new HtmlTableCell();
                cell.InnerText = format[key] as string;
                row.Cells.Add(cell);
                tbl.Rows.Add(row);
            }
            target.Controls.Add(tbl);
        }

        #region InitCap
        /// <summary>
        /// InitCap capitalize first char in input string
        /// </summary>
        /// <param name="str">string to capitalize</param>
        private static string InitCap(string str)
        {
            // Each space-separated word is lower-cased, trimmed and given a capital first letter.
            // Empty words are dropped and each kept word is followed by a space, so "BIT  depth"
            // becomes "Bit Depth ".
            if (str == null) return null;

            string newWord = "";
            string[] words = str.Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                words[i] = words[i].ToLower().Trim();
                if (words[i].Length > 0)
                {
                    string firstCapitalLetter = Convert.ToString(words[i][0]);
                    newWord = newWord + firstCapitalLetter.ToUpper() + words[i].Substring(1) + " ";
                }
            }
            return newWord;
        }
        #endregion InitCap

        protected void ShowImageChangeView_Click(object sender, EventArgs e)
        {
            // If the information view is hidden it is shown; otherwise the preview is rebuilt,
            // again choosing media or image by file type.
            if (!plhFileInformation.Visible)
                DisplayFileInformation();
            else if (QbrickUtil.IsMediaFile(Image))
            {
                MediaIdentifier = QbrickUtil.GetMediaIdentifier(Image);
                DisplayMediaPreview();
            }
            else
                DisplayImagePreview();

        }
    }
}
