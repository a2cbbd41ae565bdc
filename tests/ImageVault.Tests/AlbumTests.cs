/*
 * Builds album trees through IVDataFactory and checks them through its tree listing and through
 * DataFactory's indexed albums under RootAlbum. Every class in the "Database" collection shares
 * one Database fixture, so albums and settings made here stay for later tests. Each test therefore
 * makes albums of its own under the root and reads only below them. Outline flattens
 * GetCompleteAlbumTree into one string, so a whole subtree can be compared in a single assert.
 */
using System;
using System.Data.SqlClient;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Security;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// The album tree through the developer API (IVDataFactory) and DataFactory, on the database.
	/// </summary>
	[Collection("Database")]
	public class AlbumTests
	{
		/// <summary>
		/// The shared fixture, used here only to add a file.
		/// </summary>
		private Database _database;

		public AlbumTests(Database database)
		{
			_database = database;
		}

		[Fact]
		public void NewAlbumsAreAddedBelowTheirParents()
		{
			int nature = IVDataFactory.NewAlbum("Nature", IVDataFactory.RootAlbumId, "Outdoors");
			int birds = IVDataFactory.NewAlbum("Birds", nature, null);
			int trees = IVDataFactory.NewAlbum("Trees", nature, null);
			IVDataFactory.NewAlbum("Owls", birds, null);

			// Each '>' is one Indent level below Nature: Owls sits two levels down under Birds,
			// and Trees is one level down after Birds' subtree.
			Assert.Equal("Nature >Birds >>Owls >Trees", Outline(nature));
			Assert.Equal("Outdoors", IVDataFactory.GetAlbum(nature, IVAccessLevel.IgnoreAccess).Description);
			Album root = DataFactory.Instance.RootAlbum;
			Assert.Equal(nature, root.GetIndexedAlbum(trees).ParentAlbumId);
			// A child's Left and Right bounds lie strictly inside its parent's, so containment in
			// the tree comes down to comparing two numbers.
			Assert.True(root.GetIndexedAlbum(nature).Left < root.GetIndexedAlbum(trees).Left && root.GetIndexedAlbum(trees).Right < root.GetIndexedAlbum(nature).Right);
		}

		[Fact]
		public void AnAlbumMovesWithItsSubAlbumsButNotIntoThem()
		{
			int cities = IVDataFactory.NewAlbum("Cities", IVDataFactory.RootAlbumId, null);
			int travel = IVDataFactory.NewAlbum("Travel", IVDataFactory.RootAlbumId, null);
			int paris = IVDataFactory.NewAlbum("Paris", cities, null);
			int louvre = IVDataFactory.NewAlbum("Louvre", paris, null);

			// Moving Paris carries Louvre with it and leaves Cities empty; the third argument
			// replaces the description.
			IVDataFactory.UpdateAlbum(paris, travel, "moved");
			Assert.Equal("Cities", Outline(cities));
			Assert.Equal("Travel >Paris >>Louvre", Outline(travel));
			Assert.Equal("moved", IVDataFactory.GetAlbum(paris, IVAccessLevel.IgnoreAccess).Description);

			// The indexed album is changed in memory and then saved through DataFactory; making
			// Louvre, a descendant of Paris, its parent is refused by the database with
			// SqlException.
			Album intoItsOwnSubAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(paris);
			intoItsOwnSubAlbum.Name = "Paris renamed";
			intoItsOwnSubAlbum.ParentAlbumId = louvre;
			Assert.Throws<SqlException>(() => DataFactory.Instance.UpdateAlbum(intoItsOwnSubAlbum));
			// Neither the new parent nor the rename reaches the tree: the outline still shows
			// Paris under Travel.
			Assert.Equal("Travel >Paris >>Louvre", Outline(travel));
		}

		[Fact]
		public void DeletingAnAlbumTakesItsSubAlbumsAndLeavesTheirFilesInTheUploadAlbum()
		{
			int archive = IVDataFactory.NewAlbum("Old", IVDataFactory.RootAlbumId, null);
			int year = IVDataFactory.NewAlbum("1999", archive, null);
			int file = _database.AddFile("party.png");
			DataFactory.Instance.MoveImage(file, year);

			// The developer API refuses this delete with ApplicationException, and DataFactory's
			// delete of the root leaves 1999 in the tree, so only the next call removes anything.
			Assert.Throws<ApplicationException>(() => IVDataFactory.DeleteAlbum(archive));
			DataFactory.Instance.DeleteAlbum(IVDataFactory.RootAlbumId);
			Assert.NotNull(DataFactory.Instance.RootAlbum.GetIndexedAlbum(year));
			Assert.True(DataFactory.Instance.DeleteAlbum(archive));

			Assert.Null(DataFactory.Instance.RootAlbum.GetIndexedAlbum(archive));
			Assert.Null(DataFactory.Instance.RootAlbum.GetIndexedAlbum(year));
			// Once the album is gone, each developer-API call given its id throws
			// IVAlbumNotFoundException rather than returning an empty result.
			Assert.Throws<IVAlbumNotFoundException>(() => IVDataFactory.DeleteAlbum(year));
			Assert.Throws<IVAlbumNotFoundException>(() => IVDataFactory.GetCompleteAlbumTree(year, -1, IVAccessLevel.IgnoreAccess));
			Assert.Throws<IVAlbumNotFoundException>(() => IVDataFactory.GetChildAlbums(year, IVAccessLevel.IgnoreAccess));
			DataObject moved;
			DataFactory.Instance.GetDataObject(file, out moved);
			// The file outlives its album; its new album id is expected at or below zero.
			Assert.True(moved.AlbumId <= 0);
		}

		[Fact]
		public void AnAlbumsSizeLimitIsSetAloneAndStaysWithinItsParents()
		{
			// The finally turns the setting off again, so the other tests sharing this database
			// run without the restriction.
			IntegrationTests.SetDatabaseSetting("EnableAlbumSizeRestriction", "true");
			try
			{
				int limited = IVDataFactory.NewAlbum("Limited", IVDataFactory.RootAlbumId, null);
				int within = IVDataFactory.NewAlbum("Within", limited, null);
				// The overload with a number sets only the size limit. 500 fits within Limited's
				// 1000 and is kept; 2000 would exceed it and is stored as 0.
				IVDataFactory.UpdateAlbum(limited, 1000);
				IVDataFactory.UpdateAlbum(within, 500);
				Assert.Equal(500, DataFactory.Instance.RootAlbum.GetIndexedAlbum(within).FileSizeRestriction);
				IVDataFactory.UpdateAlbum(within, 2000);
				Assert.Equal(0, DataFactory.Instance.RootAlbum.GetIndexedAlbum(within).FileSizeRestriction);
				// Resets the root's limit; only that the call does not throw is checked.
				IVDataFactory.UpdateAlbum(IVDataFactory.RootAlbumId, 0);
			}
			finally
			{
				IntegrationTests.SetDatabaseSetting("EnableAlbumSizeRestriction", "false");
			}
		}

		/// <summary>
		/// The album and those below it, each name after a '>' for each level it is below the album
		/// </summary>
		private static string Outline(int albumId)
		{
			// Example: Nature at Indent 0, Birds 1, Owls 2 and Trees 1 give "Nature >Birds >>Owls
			// >Trees", with a space before every name but the first.
			string outline = "";
			foreach (IVAlbumData album in IVDataFactory.GetCompleteAlbumTree(albumId, -1, IVAccessLevel.IgnoreAccess))
			{
				outline += (outline.Length > 0 ? " " : "") + new string('>', album.Indent) + album.Name;
			}
			return outline;
		}
	}
}
