/*
 * Checks that album rights granted to a group reach a user in that group and nobody else. It makes
 * two albums under the root, grants view and use on one of them to "Viewers", creates one user in
 * that group and one in no group, and moves a file into the granted album. Each user is then
 * checked through direct rights, the album tree filtered by view, the file listing, and fetching
 * the file after logging on.
 */
using System;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// A user's album rights, given to a group of the CMS that the user is in.
	/// </summary>
	[Collection("Database")]
	public class RightsTests
	{
		private Database _database;

		public RightsTests(Database database)
		{
			_database = database;
		}

		[Fact]
		public void AUserSeesTheAlbumsAndFilesItsGroupMayViewAndNoOthers()
		{
			int shared = IVDataFactory.NewAlbum("Shared", IVDataFactory.RootAlbumId, null);
			int secret = IVDataFactory.NewAlbum("Secret", IVDataFactory.RootAlbumId, null);
			Database.GrantAlbumRights("Viewers", shared, EffectiveAlbumRights.View | EffectiveAlbumRights.Use);
			User viewer = Database.NewUser("vera", "Viewers");
			User stranger = Database.NewUser("otto");
			int file = _database.AddFile("shared.png");
			DataFactory.Instance.MoveImage(file, shared);

			// Rights come back as an int, so the combined flags are cast before comparing.
			Assert.Equal((int)(EffectiveAlbumRights.View | EffectiveAlbumRights.Use), DataFactory.Instance.GetDirectUserRights(shared, viewer));
			Assert.Equal(0, DataFactory.Instance.GetDirectUserRights(secret, viewer));
			Album tree = DataFactory.Instance.GetAlbum(0, viewer, EffectiveAlbumRights.View, true);
			Assert.NotNull(tree.GetIndexedAlbum(shared));
			Assert.Null(tree.GetIndexedAlbum(secret));
			Assert.Equal(file, ((DataObject)Assert.Single(DataFactory.Instance.GetImages(shared, ArchiveSearchOptions.NotArchived, viewer, true))).Id);
			// GetFile takes no user, so the test logs on first to fetch the file as that user.
			Database.LogOn("vera");
			Assert.Equal(file, IVDataFactory.GetFile(file).Id);

			Assert.Equal(0, DataFactory.Instance.GetDirectUserRights(shared, stranger));
			// The stranger's tree from album 0 has no child albums at all.
			Assert.Empty(DataFactory.Instance.GetAlbum(0, stranger, EffectiveAlbumRights.View, true).ChildAlbums);
			Assert.Empty(DataFactory.Instance.GetImages(shared, ArchiveSearchOptions.NotArchived, stranger, true));
			Database.LogOn("otto");
			// Fetching a file without rights throws rather than returning null.
			Assert.Throws<IVAccessDeniedException>(() => IVDataFactory.GetFile(file));
		}
	}
}
