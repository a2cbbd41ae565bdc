/*
 * Renders a file's earlier originals as an HTML table inside a div. RenderContents writes a
 * heading row, then one row per history entry: a thumbnail link, the date changed, the format, the
 * pixel size and the file size. RenderHeading and RenderCell write the text cells with the text
 * HTML-encoded. The editable flag is fixed at construction and adds a heading and a download-link
 * cell to every row, so the columns stay aligned.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Controls
{
	/// <summary>
	/// Lists the earlier originals (the history) of a file: a thumbnail, the date it was replaced, its format,
	/// size and file size. When editable each earlier original links to its download, so that it can be taken back.
	/// </summary>
	public class DataObjectHistoryListControl : WebControl
	{
		/// <summary>
		/// Each translation key is this prefix plus a column name, e.g. the prefix followed by
		/// "Format".
		/// </summary>
		private const string XML_LANGUAGE_BASE_PATH = "/ImageStoreEPi/EditImageStore/ChangeOriginal/HistoryList/";

		private readonly DataObject _image;
		private readonly bool _editable;
		private string _tableStyleWidth;

		public DataObjectHistoryListControl(DataObject image, bool editable)
			: base(HtmlTextWriterTag.Div)
		{
			_image = image;
			_editable = editable;
			CssClass = "IV-HistoryList";
		}

		/// <summary>
		/// The file whose history is listed.
		/// </summary>
		public DataObject Image
		{
			get { return _image; }
		}

		/// <summary>
		/// True when the earlier originals can be downloaded from the list.
		/// </summary>
		public bool Editable
		{
			get { return _editable; }
		}

		/// <summary>
		/// The width of the table, as a style value (e.g. "510px").
		/// </summary>
		public string TableStyleWidth
		{
			get { return _tableStyleWidth; }
			set { _tableStyleWidth = value; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// With no image or an empty history nothing is written here, so WebControl.Render
			// still outputs the div, just empty.
			DataObjectHistoryList history = (_image != null) ? _image.History : null;
			if (history == null || history.Count == 0)
			{
				return;
			}

			// AddStyleAttribute applies to the next RenderBeginTag, so the width and class must be
			// added before the table tag opens.
			if (!String.IsNullOrEmpty(_tableStyleWidth))
			{
				writer.AddStyleAttribute(HtmlTextWriterStyle.Width, _tableStyleWidth);
			}
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "IV-HistoryTable");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			// This blank heading sits over the thumbnail column.
			RenderHeading(writer, "");
			RenderHeading(writer, TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "DateChanged"));
			RenderHeading(writer, TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "Format"));
			RenderHeading(writer, TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "ImageSize"));
			RenderHeading(writer, TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "FileSize"));
			if (_editable)
			{
				// This blank heading sits over the download column, so there are six headings and
				// six cells per row when editable, and five of each otherwise.
				RenderHeading(writer, "");
			}
			writer.RenderEndTag();

			for (int i = 0; i < history.Count; i++)
			{
				DataObjectHistory version = history[i];

				writer.RenderBeginTag(HtmlTextWriterTag.Tr);

				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				// The thumbnail opens the big thumbnail in a new window; the attributes must
				// precede the anchor's RenderBeginTag.
				writer.AddAttribute(HtmlTextWriterAttribute.Href, UrlFactory.GetBigThumbnailUrl(version));
				writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.AddAttribute(HtmlTextWriterAttribute.Src, UrlFactory.GetIconThumbnailUrl(version));
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, version.OriginalFilename ?? "");
				writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				// Closes img, then a, then td, in reverse order of opening.
				writer.RenderEndTag();
				writer.RenderEndTag();
				writer.RenderEndTag();

				// A missing date or one whose IsNull is set gives an empty cell.
				RenderCell(writer, (version.DateChanged == null || version.DateChanged.IsNull) ? "" : version.DateChanged.ToString());
				RenderCell(writer, version.Format);
				if (version.FormatInfo != null)
				{
					// E.g. Width 800 and Height 600 give "800 x 600px".
					RenderCell(writer, version.FormatInfo.Width + " x " + version.FormatInfo.Height + "px");
					RenderCell(writer, version.FormatInfo.FormatedFileSize);
				}
				else
				{
					// Two empty cells keep the row aligned with the headings when there is no
					// format info.
					RenderCell(writer, "");
					RenderCell(writer, "");
				}

				if (_editable)
				{
					writer.RenderBeginTag(HtmlTextWriterTag.Td);
					writer.AddAttribute(HtmlTextWriterAttribute.Href, UrlFactory.GetUrl(version, ImageScopes.Download));
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.WriteEncodedText(TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "Download"));
					writer.RenderEndTag();
					writer.RenderEndTag();
				}

				writer.RenderEndTag();
			}

			writer.RenderEndTag();
		}

		/// <summary>
		/// A null text writes an empty cell.
		/// </summary>
		private static void RenderHeading(HtmlTextWriter writer, string text)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Th);
			writer.WriteEncodedText(text ?? "");
			writer.RenderEndTag();
		}

		private static void RenderCell(HtmlTextWriter writer, string text)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.WriteEncodedText(text ?? "");
			writer.RenderEndTag();
		}
	}
}
