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
		public void AFileUsedOnAPageIsKeptUntilThePageIsDeleted()
		{
			int file = _database.AddFile("logo.png");
			PluginStartup startup = new PluginStartup();
			startup.Init(null);
			try
			{
				PageData page = Global.EPDataFactory.GetDefaultPageData(PageReference.RootPage, "Article");
				page.PageName = "News";
				PropertyImageVaultFile logo = new PropertyImageVaultFile();
				logo.Value = file;
				page.Property.Add("Logo", logo);
				PageReference link = Global.EPDataFactory.Save(page, SaveAction.Publish);

				UsedImageList used = new UsedImageList();
				Assert.True(DataFactory.Instance.GetUsedImages(link.ID, link.WorkID, used));
				Assert.Equal(file, ((UsedImage)Assert.Single(used)).OriginalId);
				Assert.True(DataFactory.Instance.IsDataObjectInUse(file));
				Assert.Throws<ApplicationException>(() => IVDataFactory.DeleteFile(file));

				Global.EPDataFactory.Delete(link, true);
				Assert.False(DataFactory.Instance.IsDataObjectInUse(file));
				IVDataFactory.DeleteFile(file);
				DataObject deleted;
				DataFactory.Instance.GetDataObject(file, out deleted);
				Assert.Null(deleted);
			}
			finally
			{
				startup.Dispose();
			}
		}
	}
}
