/*
 * Exercises files in the shared database: the import job reading per-user import folders,
 * categories, moving a file into an album with metadata and categories, and replacing a file's
 * original. Files are added through the Database fixture's AddFile, which puts them in the upload
 * album as an upload does, and are read back through DataFactory.GetDataObject. Users, groups and
 * rights are made per test through the fixture's static helpers and stay in the shared database
 * afterwards.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Security;
using ImageStoreNET.Scheduler;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// Files on the database: added by the import job, read, given categories and metadata, versions and deleted.
	/// </summary>
	[Collection("Database")]
	public class FileTests
	{
		/// <summary>
		/// The shared fixture, giving each test new images and files.
		/// </summary>
		private Database _database;

		public FileTests(Database database)
		{
			_database = database;
		}

		[Fact]
		public void TheImportJobAddsTheFilesOfUsersWithUploadRightsThroughTheirGroup()
		{
			// ingrid gets upload rights only through the Photographers group; ivar is in no group
			// and has no right.
			Database.NewUser("ingrid", "Photographers");
			Database.NewUser("ivar");
			Database.GrantRight("Photographers", RightsType.UploadAlbumRight);
			// Each folder under import is named after the user whose files it holds.
			string imported = _database.NewImage("import/ingrid/Harbour view.png", 64);
			string refused = _database.NewImage("import/ivar/refused.png", 32);

			// The job's message is its only report; an imported file is moved out of the import
			// folder, and a refused one stays.
			string message = ImportJob.Execute();
			Assert.Contains("1 files was imported", message);
			Assert.Contains("User ivar does not have Upload-rights", message);
			Assert.False(File.Exists(imported));
			Assert.True(File.Exists(refused));

			// Filtered to files uploaded by ingrid, so exactly one is expected.
			DataObjectList added = DataFactory.Instance.GetImages(IVDataFactory.UploadAlbumID, ArchiveSearchOptions.NotArchived, 0, false, false, "ingrid", DataFactory.Instance.SystemUser, false);
			DataObject file;
			Assert.True(DataFactory.Instance.GetDataObject(((DataObject)Assert.Single(added)).Id, out file));
			Assert.Equal("Harbour view.png", file.OriginalFilename);
			Assert.True(file.IsImage);
			Assert.Equal(64, file.Width);
			Assert.True(File.Exists(Path.Combine(DataFactory.Instance.ImageFolder.FullName, file.Filename)));
			// The title is the original filename without its extension.
			Assert.Equal("Harbour view", IVDataFactory.GetFile(file.Id, IVAccessLevel.IgnoreAccess).Title);
		}

		[Fact]
		public void UpdateCategoryAddsANewCategoryAndRenamesAnExistingOne()
		{
			// the category administration saves a new category with the id -1 (AjaxAlbumProperties) or 0 (Categories.aspx)
			Assert.True(DataFactory.Instance.UpdateCategory(-1, "Harbours"));
			// Found by name because UpdateCategory returns only a flag, not the new id.
			Category added = DataFactory.Instance.Categories.Cast<Category>().Single(category => category.Name == "Harbours");
			int count = DataFactory.Instance.Categories.Count;

			// With an existing id UpdateCategory renames in place, and the unchanged count shows
			// no category was added.
			Assert.True(DataFactory.Instance.UpdateCategory(added.Id, "Ports"));
			Assert.Equal("Ports", DataFactory.Instance.Categories.GetCategoryById(added.Id).Name);
			Assert.Equal(count, DataFactory.Instance.Categories.Count);
		}

		[Fact]
		public void UpdateFileGivesAFileItsAlbumCategoriesAndMetaData()
		{
			int album = IVDataFactory.NewAlbum("Boats", IVDataFactory.RootAlbumId, null);
			// The album gets metadata field 1, which the file fills later.
			IVDataFactory.UpdateAlbum(album, new IVMetaDataCollection { new IVMetaData(1, null) });
			IVCategoryCollection categories = new IVCategoryCollection { Database.NewCategory("Sail"), Database.NewCategory("Motor") };
			User editor = Database.NewUser("edith", "Boat editors");
			Database.GrantRight("Boat editors", RightsType.UploadAlbumRight);
			// edith may upload, and may view, move and change files in Boats; edgar, made below,
			// is in no group.
			Database.GrantAlbumRights("Boat editors", album, EffectiveAlbumRights.View | EffectiveAlbumRights.Move | EffectiveAlbumRights.Change);
			int id = _database.AddFile("IMG_0001.png");

			// An empty category list is rejected with ArgumentException even for edith; with
			// categories, edgar is refused with IVAccessDeniedException.
			Assert.Throws<ArgumentException>(() => IVDataFactory.UpdateFile(id, album, new IVMetaDataCollection(), new IVCategoryCollection(), editor));
			Assert.Throws<IVAccessDeniedException>(() => IVDataFactory.UpdateFile(id, album, new IVMetaDataCollection(), categories, Database.NewUser("edgar")));
			IVDataFactory.UpdateFile(id, album, new IVMetaDataCollection { new IVMetaData(1, "Two boats") }, categories, editor);

			DataObject file;
			DataFactory.Instance.GetDataObject(id, out file);
			Assert.Equal(album, file.AlbumId);
			// The names are sorted before comparing, so the order of categories on the file does
			// not matter.
			Assert.Equal(new string[] { "Motor", "Sail" }, new string[] { file.Categories[0].Name, file.Categories[1].Name }.OrderBy(name => name));
			Assert.Equal("Two boats", file.MetaData.GetMetaDataByMetaDataId(1).Value);
			// Setting metadata field 1 also changes the title read through the developer API.
			Assert.Equal("Two boats", IVDataFactory.GetFile(id, IVAccessLevel.IgnoreAccess).Title);
		}

		[Fact]
		public void AFileKeepsItsFormerOriginalsUntilItIsDeleted()
		{
			int id = _database.AddFile("first.png");
			DataObject file;
			DataFactory.Instance.GetDataObject(id, out file);
			string first = Path.Combine(DataFactory.Instance.ImageFolder.FullName, file.Filename);
			// The new original goes into the image folder under a name made unique by the file id
			// before the stored procedure points the file at it.
			string second = Path.Combine(DataFactory.Instance.ImageFolder.FullName, "second-" + id + ".png");
			File.Copy(_database.NewImage("second.png", 80), second);

			// a new original, as the change original page stores it
			DataFactory.Instance.PrepareProcedure("spChangeOriginal", delegate(SqlCommand cmd)
			{
				cmd.Parameters.AddWithValue("@dataObject_id", id);
				cmd.Parameters.AddWithValue("@newFilename", Path.GetFileName(second));
				cmd.Parameters.AddWithValue("@newOriginalFilename", "second.png");
				cmd.ExecuteNonQuery();
			});
			DataFactory.Instance.GetDataObject(id, out file);
			// The procedure swaps only the names; refreshing the format information stores the new
			// width, 80, in place of the first image's 40.
			DataFactory.Instance.RefreshFormatInformationAndStoreToDatabase(file);
			DataFactory.Instance.GetDataObject(id, out file);
			Assert.Equal("second.png", file.OriginalFilename);
			Assert.Equal(80, file.Width);
			// The former original stays as the file's single history entry, with both of its
			// names.
			DataObjectHistory former = (DataObjectHistory)Assert.Single(file.History);
			Assert.Equal("first.png", former.OriginalFilename);
			Assert.Equal(Path.GetFileName(first), former.Filename);

			// A user with no rights cannot delete; the system user can, and that removes both the
			// current and the former original from disk.
			Assert.False(DataFactory.Instance.DeleteDataObject(id, Database.NewUser("nodeleter")));
			Assert.True(DataFactory.Instance.DeleteDataObject(id, DataFactory.Instance.SystemUser));
			DataFactory.Instance.GetDataObject(id, out file);
			Assert.Null(file);
			Assert.False(File.Exists(first));
			Assert.False(File.Exists(second));
			// A second delete of the same id returns false rather than throwing.
			Assert.False(DataFactory.Instance.DeleteDataObject(id, DataFactory.Instance.SystemUser));
		}
	}
}
