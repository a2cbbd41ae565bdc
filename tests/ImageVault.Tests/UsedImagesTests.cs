/*
 * Checks that PluginStartup, once Init has attached its page-event handlers, keeps the used-image
 * records in step with a page's ImageVault file properties. The records must follow properties as
 * they are added, removed or changed, and must go when the page is deleted. A file counted as in
 * use cannot be deleted through IVDataFactory, but it can once it has been released. Startup is
 * disposed in a finally block so that its handlers do not outlast the test.
 */
using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using ImageStoreNET;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.WebControls;
using Xunit;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;

namespace ImageVault.Tests
{
	/// <summary>
	/// The files used on the CMS's pages, as PluginStartup records them from the page events of the EPiServer stand-in.
	/// </summary>
	[Collection("Database")]
	public class UsedImagesTests
	{
		private Database _database;

		public UsedImagesTests(Database database)
		{
			_database = database;
		}

		[Fact]
		public void AFileUsedOnAPageIsKeptUntilItsPropertyOrThePageIsDeleted()
		{
			int file = _database.AddFile("logo.png");
			int banner = _database.AddFile("banner.png");
			PluginStartup startup = new PluginStartup();
			startup.Init(null);
			try
			{
				PageData page = Global.EPDataFactory.GetDefaultPageData(PageReference.RootPage, "Article");
				page.PageName = "News";
				PropertyImageVaultFile logo = new PropertyImageVaultFile();
				logo.Value = file;
				page.Property.Add("Logo", logo);
				PropertyImageVaultFile bannerProperty = new PropertyImageVaultFile();
				bannerProperty.Value = banner;
				page.Property.Add("Banner", bannerProperty);
				// Publishing with both properties set fires the page event that records two used
				// files for this page version.
				PageReference link = Global.EPDataFactory.Save(page, SaveAction.Publish);

				UsedImageList used = new UsedImageList();
				// The lookup by page ID and WorkID returns one row for each file property.
				Assert.True(DataFactory.Instance.GetUsedImages(link.ID, link.WorkID, used));
				Assert.Equal(2, used.Count);
				Assert.True(DataFactory.Instance.IsDataObjectInUse(file));
				// A file that is in use cannot be deleted; IVDataFactory throws instead.
				Assert.Throws<ApplicationException>(() => IVDataFactory.DeleteFile(file));

				// the page loses its logo property: the logo's file is no longer used, the banner's still is
				PageData saved = Global.EPDataFactory.GetPage(link);
				saved.Property.Remove("Logo");
				Global.EPDataFactory.Save(saved, SaveAction.Publish);
				Assert.False(DataFactory.Instance.IsDataObjectInUse(file));
				Assert.True(DataFactory.Instance.IsDataObjectInUse(banner));

				// the banner property gets another file: that file is used in its place
				int poster = _database.AddFile("poster.png");
				saved = Global.EPDataFactory.GetPage(link);
				// Changing the property's value moves the use from the banner file to the poster
				// file.
				saved.Property["Banner"].Value = poster;
				Global.EPDataFactory.Save(saved, SaveAction.Publish);
				Assert.True(DataFactory.Instance.IsDataObjectInUse(poster));
				Assert.False(DataFactory.Instance.IsDataObjectInUse(banner));

				// Deleting the page releases every file it used, so the banner can now be deleted.
				Global.EPDataFactory.Delete(link, true);
				Assert.False(DataFactory.Instance.IsDataObjectInUse(banner));
				Assert.False(DataFactory.Instance.IsDataObjectInUse(poster));
				IVDataFactory.DeleteFile(banner);
				DataObject deleted;
				DataFactory.Instance.GetDataObject(banner, out deleted);
				// After deletion the lookup leaves the out value null.
				Assert.Null(deleted);
			}
			finally
			{
				startup.Dispose();
			}
		}
	}
}
