/*
 * Scheduled job that processes shopping orders still marked as processing. Each order's files are
 * packed into a zip in its order folder together with an HTML index page. The order is then given
 * the zip's name, size and a new status before it is finished. Orders that also ship a CD are
 * listed in one mail to every user with shopping album admin rights; if there are no such orders,
 * no mail is sent. Source images are deleted once they are in the zip. Exceptions are not caught
 * here, so a failure in one order stops the orders after it.
 */
using System;
using System.Collections;
using System.IO;
using EPiServer.PlugIn;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using Se.AlteTec.IO.Compress;
using Se.AlteTec.IO.Compress.Checksums;
using Se.AlteTec.IO.Compress.Zip;
using Se.AlteTec.IO;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Scheduler
{
	[ScheduledPlugIn(DisplayName = "ImageVault_ShoppingJob", Description = "Process orders made in the shopping part of Imagevault",
		LanguagePath = "/ImageStoreEPi/Scheduler/ImageVault_ShoppingJob")]
	public class ShoppingJob
	{
		//Const
		private const int STATUS_DELIVERING = 3;
		/// <summary>
		/// Status values ZipOrder writes before FinishOrder: CD orders move to delivering, all
		/// others to finished.
		/// </summary>
		private const int STATUS_FINISHED = 4;

		public ShoppingJob()
		{
		}

		public static String Main()
		{
			return Execute();
		}

		public static String Execute()
		{
			// The result is extended with the number of orders processed.
			string result = "ShoppingJob finished OK.";

			ShoppingOrderList notFinishedOrders = new ShoppingOrderList();
			DataFactory.Instance.GetProcessingOrderList(notFinishedOrders);
			if (notFinishedOrders.Count > 0)
			{
				string subject = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/Scheduler/MailSubject");
				string body = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/Scheduler/MailBodyHeadline") + "\n\n";
				bool admailNeeded = false;

				UserList admins, users;
				foreach (ShoppingOrder o in notFinishedOrders)
				{
					// Each order is zipped and finished before its CD flag is read for the mail.
					ZipOrder(o);
					if (o.SendCD)
					{
						body = body + "Order ID: " + o.Id + "\n";
						admailNeeded = true;
					}
				}

				admins = new UserList();
				users = new UserList();
				DataFactory.Instance.GetUsers(users);
				// Admins are users whose effective ShoppingAlbumAdmin rights value is above zero;
				// this lookup runs even when no mail is sent.
				for (int i = 0; i < users.Count; i++)
				{
					Rights admin = DataFactory.Instance.GetEffectiveRights(RightsType.ShoppingAlbumAdmin, users[i]);
					if (admin.Value > 0)
						admins.Add(users[i]);
				}

				if (admailNeeded)
				{
					// One mail lists every CD order ID, one per line after the headline.
					DataFactory.Instance.SendMail(admins, subject, body);
				}
				result = result + " " + notFinishedOrders.Count + " orders was processed.";
			}
			else
				result += " No orders was processed.";

			return result;
		}

		/// <summary>
		/// Creates a zip file of all orderitems and finishes the order
		/// </summary>
		/// <param name="shoppingOrder">The shoppingOrder that we want to zip</param>
		private static void ZipOrder(ShoppingOrder shoppingOrder)
		{
			
			string srcPath = "";
			string thumbPath = "";
			string imgHTMLcell = "";
			// Order row paths are relative to this folder, and the zip is created inside it.
			DirectoryInfo directory = DataFactory.Instance.GetShoppingOrderFolder(shoppingOrder.Id);
			byte[] buffer;
			ZipEntry entry;
			int count = 0;
			string formatName = "";
			string orderInfo = "";
			string htmlTable = "";
			// Each image cell takes two columns, the image table plus a 40-wide spacer, so
			// full-width cells span cellsPerRow * 2 = 6 columns.
			int cellsPerRow = 3;
			ShoppingOrderRowList orderRows = shoppingOrder.OrderRows;
			ArrayList fileNames = new ArrayList();
			Crc32 crc = new Crc32();
			FileInfo zipFile = IOUtil.GetNewUniqueFileInfo(directory, 10, ".zip");
			ZipOutputStream outputStream = new ZipOutputStream(File.Create(zipFile.FullName));
			outputStream.SetLevel(ZipCompressLevels.BestCompression);

			htmlTable = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\" ><html><head><title>Order " + shoppingOrder.Id + "</title><style>body{padding:2px;margin:2px;border:none;font:normal 11px tahoma;}td{font:normal 11px tahoma;}a{text-decoration:none;}</style></head><body><table cellpadding=0 cellspacing=0 border=0 width=\"100%\"><tr><td colspan=" + (cellsPerRow * 2).ToString() + " height=30><b><font size=2>&nbsp;"
				+ TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Order") + "&nbsp;" + shoppingOrder.Id + "&nbsp;&nbsp;-&nbsp;&nbsp;" + shoppingOrder.CreateDate + "</font></b></td></tr></table>"
				+ "<table  cellpadding=0 cellspacing=0 border=0><tr>";

			foreach (ShoppingOrderRow shoppingOrderRow in orderRows)
			{
				srcPath = Path.Combine(directory.FullName, shoppingOrderRow.ImagePath);
				// A null thumbnail path becomes the folder itself, which File.Exists reports as
				// missing, so no thumbnail is added.
				thumbPath = Path.Combine(directory.FullName, shoppingOrderRow.ThumbNailPath ?? "");

				// Rows whose image file is absent add nothing to the zip or the index, but they
				// still advance count below.
				if (File.Exists(srcPath))
				{
					//Add picture
					FileStream fileDescriptor = File.OpenRead(srcPath);
					// The whole file is read into memory so its size and CRC can be set on the
					// entry before it is written.
					buffer = new byte[fileDescriptor.Length];
					fileDescriptor.Read(buffer, 0, buffer.Length);
					// The entry name is the row's relative path, which matches the href used in
					// the index page.
					entry = new ZipEntry(shoppingOrderRow.ImagePath);
					fileNames.Add(shoppingOrderRow.ImagePath);
					entry.DateTime = DateTime.Now;
					entry.Size = buffer.Length;
					fileDescriptor.Close();

					crc.Reset();
					crc.Update(buffer);
					entry.Crc = crc.Value;

					outputStream.PutNextEntry(entry);
					outputStream.Write(buffer, 0, buffer.Length);

					if (File.Exists(thumbPath))
					{
						//Add thumbnail
						fileDescriptor = File.OpenRead(thumbPath);
						buffer = new byte[fileDescriptor.Length];
						fileDescriptor.Read(buffer, 0, buffer.Length);
						entry = new ZipEntry(shoppingOrderRow.ThumbNailPath);
						fileNames.Add(shoppingOrderRow.ThumbNailPath);
						entry.DateTime = DateTime.Now;
						entry.Size = buffer.Length;
						fileDescriptor.Close();

						crc.Reset();
						crc.Update(buffer);
						entry.Crc = crc.Value;

						outputStream.PutNextEntry(entry);
						outputStream.Write(buffer, 0, buffer.Length);
					}

					//Formatinfo
					orderInfo = "";
					orderInfo += "<tr><td><b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/FormatName") + ":</b></td><td>" + shoppingOrderRow.FormatInfo.Format + "</td></tr>";
					orderInfo += "<tr><td><b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Width") + ":</b></td><td>" + shoppingOrderRow.FormatInfo.Width + "</td></tr>";
					orderInfo += "<tr><td><b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Height") + ":</b></td><td>" + shoppingOrderRow.FormatInfo.Height + "</td></tr>";
					orderInfo += "<tr><td><b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Filesize") + ":</b></td><td>" + shoppingOrderRow.FormatInfo.FileSize + "</td></tr>";
					orderInfo += "<tr><td><b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Depth") + ":</b></td><td>" + shoppingOrderRow.FormatInfo.Depth + "</td></tr>";
					orderInfo += "<tr><td><b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Resolution") + ":</b></td><td>" + shoppingOrderRow.FormatInfo.Resolution + "</td></tr>";

					// Shorten to cells per row
					if (count > 0 && count % cellsPerRow == 0)
					{
						htmlTable += "</tr><tr><td colspan=" + (cellsPerRow * 2).ToString() + " height=20>&nbsp;</td></tr><tr>";
					}

					// -1 and 0 map to translated labels for the modified and the original format;
					// any other id uses the conversion format's own name.
					if (shoppingOrderRow.ConversionFormatId == -1)
						formatName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/ModifiedFormatName");
					else if (shoppingOrderRow.ConversionFormatId == 0)
						formatName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/OrginalFormatName");
					else
						formatName = shoppingOrderRow.ConversionFormatName;

					imgHTMLcell = "<td valign=bottom><table cellpadding=2 cellspacing=0 border=0><tr><td colspan=2 align=center><a href=\"" + shoppingOrderRow.ImagePath + "\" target=_blank>";
					if (shoppingOrderRow.ThumbNailPath != null)
						imgHTMLcell += "<img border=0 src=\"" + shoppingOrderRow.ThumbNailPath.Replace(" ", "%20") + "\">";
					else
						imgHTMLcell += shoppingOrderRow.Title;
					imgHTMLcell += "</a></td></tr><tr><td colspan=2 align=center>" + shoppingOrderRow.Title + "</td></tr><tr>" +
					"<td colspan=2 align=center><a href=\"" + shoppingOrderRow.ImagePath + "\" target=_blank>" + formatName + "</a></td></tr>" + orderInfo + "</table></td><td width=40>&nbsp;</td>";

					htmlTable += imgHTMLcell;
					// The source image is removed after it has been zipped; the thumbnail file is
					// kept.
					File.Delete(srcPath);
				}

				count++;
			}

			// Pads the last row with (count % cellsPerRow) * 2 empty cells; e.g. count 4 gives 2.
			for (int i = 0; i < count % cellsPerRow * 2; i++)
				htmlTable += "<td>&nbsp;</td>";

			htmlTable += "</tr></table></body></html>";
			buffer = Se.AlteTec.StringUtil.GetByteArray(htmlTable);
			// The index page is added last, after all images, as indexFile.html.
			entry = new ZipEntry("indexFile.html");
			entry.DateTime = DateTime.Now;
			entry.Size = buffer.Length;
			crc.Reset();
			crc.Update(buffer);
			entry.Crc = crc.Value;
			outputStream.PutNextEntry(entry);
			outputStream.Write(buffer, 0, buffer.Length);

			// Finish and update order
			outputStream.Finish();
			outputStream.Close();
			zipFile.Refresh();
			shoppingOrder.ZipPath = zipFile.Name;
			shoppingOrder.ZipSize = zipFile.Length;

			if (shoppingOrder.SendCD)
				shoppingOrder.Status = STATUS_DELIVERING;
			else
				shoppingOrder.Status = STATUS_FINISHED;

			// Runs only after the zip is closed, so the path and size set on the order describe a
			// complete file.
			DataFactory.Instance.FinishOrder(shoppingOrder);
		}
	}
}
