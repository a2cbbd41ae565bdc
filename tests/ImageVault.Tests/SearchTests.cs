/*
 * Checks the file search by text, categories and metadata over an album and its sub album. Three
 * files go into "Coast" and its child "North coast", tagged "Night", "Sea" or both. AddFile stores
 * each file and sets its album and categories. Find runs the search with access ignored and
 * returns the sorted ids, so the expected arrays compare element by element.
 */
using System;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Filters;
using ImageStoreNET.Developer.Security;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// DataFactory.GetImages through the developer API's file search: text, categories, metadata, sub albums.
	/// </summary>
	[Collection("Database")]
	public class SearchTests
	{
		private Database _database;

		public SearchTests(Database database)
		{
			_database = database;
		}

		[Fact]
		public void FilesAreFoundByTextCategoriesAndMetaData()
		{
			int coast = IVDataFactory.NewAlbum("Coast", IVDataFactory.RootAlbumId, null);
			int north = IVDataFactory.NewAlbum("North coast", coast, null);
			IVCategory night = Database.NewCategory("Night");
			IVCategory sea = Database.NewCategory("Sea");
			int lighthouse = AddFile("Lighthouse at night.png", coast, night);
			int crane = AddFile("Harbour crane.png", coast, sea);
			int both = AddFile("Harbour lighthouse.png", north, night, sea);

			// The recursive search also finds the match in the sub album.
			Assert.Equal(new int[] { lighthouse, both }, Find(coast, "lighthouse", null, IVSearchConditions.Or, null, true));
			// The lowercase search text finds "Lighthouse at night.png".
			Assert.Equal(new int[] { lighthouse }, Find(coast, "lighthouse", null, IVSearchConditions.Or, null, false));
			Assert.Equal(new int[] { crane, both }, Find(coast, "harbour", null, IVSearchConditions.Or, null, true));
			// With And, only the file tagged with both Night and Sea is found.
			Assert.Equal(new int[] { both }, Find(coast, null, new IVCategoryCollection { night, sea }, IVSearchConditions.And, null, true));
			Assert.Equal(new int[] { lighthouse, crane, both }, Find(coast, null, new IVCategoryCollection { night, sea }, IVSearchConditions.Or, null, true));
			// Only the crane file is expected for metadata value "crane".
			Assert.Equal(new int[] { crane }, Find(coast, null, null, IVSearchConditions.Or, new IVMetaDataCollection { new IVMetaData(1, "crane") }, true));
			// Text, category and metadata criteria given together match no file here.
			Assert.Empty(Find(coast, "lighthouse", new IVCategoryCollection { sea }, IVSearchConditions.Or, new IVMetaDataCollection { new IVMetaData(1, "night") }, true));
		}

		private int AddFile(string name, int albumId, params IVCategory[] categories)
		{
			IVCategoryCollection list = new IVCategoryCollection();
			foreach (IVCategory category in categories)
			{
				list.Add(category);
			}
			int id = _database.AddFile(name);
			// Places the file in the album and sets its categories in one update.
			DataFactory.Instance.UpdateImage(id, albumId, null, list);
			return id;
		}

		/// <summary>
		/// The ids of the files found, in order
		/// </summary>
		private static int[] Find(int albumId, string text, IVCategoryCollection categories, IVSearchConditions condition, IVMetaDataCollection metaData, bool recursive)
		{
			// IgnoreAccess keeps the results independent of any user's rights.
			IVFileDataCollection files = IVDataFactory.FindFilesWithCriteria(albumId, text, categories, condition, metaData, recursive, IVAccessLevel.IgnoreAccess);
			int[] ids = new int[files.Count];
			for (int i = 0; i < files.Count; i++)
			{
				ids[i] = files[i].Id;
			}
			// Sorting keeps the comparison independent of the order the search returns files in.
			Array.Sort(ids);
			return ids;
		}
	}
}
