/*
 * Renders a page's image list as an HTML table. It takes the list id from the current page's
 * number property named PropertyName, then loads the list's layout settings, its images and its
 * selected metadata fields through DataFactory. Each image adds up to three cells to the current
 * row: a linked thumbnail (modes 1 and 2 only), a nested table of metadata name/value pairs with a
 * download link, and a spacer. After every itemsPerRow images, a blank spacer row and a fresh row
 * are started.
 */
using System;
using System.Drawing.Imaging;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using EPiServer;
using EPiServer.WebControls;
using EPiServer.Util;
using EPiServer.UI.Edit;
using EPiServer.Core;
using EPiServer.Data;
using System.Web.UI.Design;
using EPiServer.PlugIn;
using EPiServer.DataAbstraction;
using Se.AlteTec;
using Se.AlteTec.Web;
using Se.AlteTec.Web.HTMLElements;
using Se.AlteTec.Web.JScript;

using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;

namespace ImageStoreNET
{
	public class ImageListProperty : EPiServer.WebControls.Property
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Creates the child controls that will be displayed in this control.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Resetting the child collection means a repeated call cannot append a second table.
			Controls.Clear(); // clear any child controls to ensure that we start from a clean sheet
		
			PageBase currentPage = Page as PageBase;
			PageData pageData = currentPage.CurrentPage;

			int imageListId = 0;
			int currentPageId = pageData.PageLink.ID;
			int currentWorkPageId = pageData.WorkPageID;

			// A WorkPageID of 0 is replaced by the published work page id that DataFactory reports
			// for the page.
			if(currentWorkPageId == 0)
			{
				DataFactory.Instance.GetPublishedWorkPageId(currentPageId, out currentWorkPageId);
			}
		
			PropertyNumber imageIdProp = pageData.Property[PropertyName] as PropertyNumber;
		
			// When the property is missing or empty, imageListId stays 0 and is still passed to
			// GetImageList; nothing is rendered if that returns false.
			if(imageIdProp!=null && imageIdProp.Value !=null)
			{
				int pageDefId = imageIdProp.PageDefinitionID;
				imageListId = (int) imageIdProp.Value;
			}

			int itemsPerRow;
			int imageCount;
			byte mode;

			DataObjectList imageList = new DataObjectList();
			MetaDataList selectedMetaDataFields = new MetaDataList();

			bool exists = DataFactory.Instance.GetImageList(imageListId, out itemsPerRow, out imageCount, out mode);

			if(exists)
			{
				DataFactory.Instance.GetImageListImages(imageListId, imageList, true);
				DataFactory.Instance.GetSelectedMetaData(imageListId, selectedMetaDataFields);

				HtmlTable rootTable = new HtmlTable();
				rootTable.Border = 0;
				rootTable.CellPadding = 2;

				HtmlTableRow tableRow = new HtmlTableRow();
				rootTable.Controls.Add(tableRow);

				string imageUrl;

				// The null check runs on every pass, so a null list gives an empty table rather
				// than an exception.
				for(int i=0; imageList != null && i<imageList.Count; i++)
				{
					if(mode == 2) // Big thumbnails
					{
						imageUrl = UrlFactory.GetBigThumbnailUrl(imageList[i].Id);
					}
					else
					{
						imageUrl = UrlFactory.GetSmallThumbnailUrl(imageList[i].Id);
					}

					// With itemsPerRow = 3, images at indexes 3, 6, 9 and so on each start a new
					// row, preceded by a one-cell blank row.
					if(i!=0 && (i%itemsPerRow == 0))
					{
						HtmlTableRow emptyRow = new HtmlTableRow();
					
						HtmlTableCell emptyCell = new HtmlTableCell();
					
						// Mode 1 doubles the span, so itemsPerRow = 3 gives a blank cell spanning
						// 6 columns; other modes span 3.
						if(mode==1)
						{
							emptyCell.ColSpan = itemsPerRow * 2;
						}
						else
						{
							emptyCell.ColSpan = itemsPerRow;
						}
					
						emptyCell.InnerHtml = "&nbsp;";
						emptyRow.Controls.Add(emptyCell);
						rootTable.Controls.Add(emptyRow);

						tableRow = new HtmlTableRow();
						rootTable.Controls.Add(tableRow);
					}

					string downloadUrl = UrlFactory.GetDownloadUrl(imageList[i].Id);
					HtmlTableCell imageCell;

					// Any mode other than 1 or 2 skips the image cell and shows only metadata and
					// the download link.
					if(mode==1 || mode==2)
					{
						imageCell = new HtmlTableCell();
						imageCell.VAlign = "top";
						imageCell.Align = "center";
						imageCell.InnerHtml = "<a href='" + downloadUrl + "' target='_blank'><img src='"+ imageUrl +"' border='0'></a>";
						tableRow.Controls.Add(imageCell);
					}
				
					HtmlTable metaDataTable = new HtmlTable();
					metaDataTable.CellPadding = 0;
					metaDataTable.CellSpacing  = 1;
					metaDataTable.Border = 0;
					metaDataTable.Height = "100%";

					foreach(MetaData metaData in selectedMetaDataFields)
					{
						HtmlTableRow metaDataRow = new HtmlTableRow();
						HtmlTableCell metaDataNameCell = new HtmlTableCell();
						HtmlTableCell metaDataValueCell = new HtmlTableCell();

						metaDataNameCell.VAlign="top";
						metaDataValueCell.VAlign= "top";

						metaDataNameCell.InnerHtml = "<b>" + metaData.TranslatedName + ":</b>&nbsp;";
						// The value is looked up on the image by the field's MetaDataId; a missing
						// or null value leaves a non-breaking space in the cell.
						MetaData imageMetaData = imageList[i].MetaData.GetMetaDataByMetaDataId(metaData.MetaDataId);
						
						if(imageMetaData != null && imageMetaData.Value!=null)
						{
							metaDataValueCell.InnerHtml = HttpUtility.HtmlEncode(imageMetaData.Value);
						}
						else
						{
							metaDataValueCell.InnerHtml ="&nbsp;";
						}

						metaDataRow.Controls.Add(metaDataNameCell);
						metaDataRow.Controls.Add(metaDataValueCell);

						metaDataTable.Controls.Add(metaDataRow);
					}


					HtmlTableRow downloadRow = new HtmlTableRow();

					HtmlTableCell downloadCell = new HtmlTableCell();
					// Spans both the name column and the value column of the metadata table.
					downloadCell.ColSpan = 2;
					downloadCell.InnerHtml = "<br><a href='" + downloadUrl + "' target='_blank'>" + TranslateClass.Translate("/ImageStoreEPi/Application/ShowImage/DownloadLink") + " >></a>";
					downloadRow.Controls.Add(downloadCell);

					metaDataTable.Controls.Add(downloadRow);
					

					HtmlTableCell metaDataCell = new HtmlTableCell();
					metaDataCell.VAlign = "top";
					metaDataCell.Controls.Add(metaDataTable);

					tableRow.Controls.Add(metaDataCell);

					// A 15-pixel cell follows each image's cells in the row.
					HtmlTableCell rightSpaceCell = new HtmlTableCell();
					rightSpaceCell.InnerHtml = "&nbsp;";
					rightSpaceCell.Width = "15";

					tableRow.Controls.Add(rightSpaceCell);
				}
				
				Controls.Add(rootTable);
			}

			// Set even when the list does not exist, so EnsureChildControls will not rebuild the
			// controls later in the request.
			ChildControlsCreated = true;
		}

		protected override void OnInit(EventArgs e)
		{
			// The Load handler is attached before the base class raises Init.
			InitializeComponent();		
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
