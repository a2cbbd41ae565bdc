using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Principal;
using System.Threading;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Developer.Core;
using Se.AlteTec.Data;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// The tests that go through DataFactory (one per process) share one database.
	/// </summary>
	[CollectionDefinition("Database")]
	public class DatabaseCollection : ICollectionFixture<Database>
	{
	}

	/// <summary>
	/// A new ImageVault database on the SQL Server stand-in (on a free port, its file in a temp folder), installed from
	/// the three script folders as run.sh does. DataFactory finds it as the site does: App.config's ImageVault section
	/// names the connection string, which this writes into ConnectionStrings.config before DataFactory is first used.
	/// The files go to the output folder's ImageStoreNET/Data (ImagePathOriginal); the import job imports from Folder/import.
	/// </summary>
	public class Database : IDisposable
	{
		/// <summary>
		/// A new folder for each fixture, so runs never share a database file or an import folder.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "iv-database-" + Guid.NewGuid().ToString("N"));
		private readonly Process _sqlServer;

		public Database()
		{
			// Files left in the output folder from an earlier run would otherwise mix with this
			// run's files.
			DeleteSiteData();
			Directory.CreateDirectory(Folder);
			int port = InstallerTests.FreePort();
			_sqlServer = InstallerTests.StartSqlServer(port, Path.Combine(Folder, "imagevault.db"));
			string connection = "Data Source=127.0.0.1," + port + ";Initial Catalog=ImageVault;User ID=sa;Password=imagevault";
			try
			{
				// The order matters: each folder's scripts build on the tables of the folders
				// before it.
				foreach (string scripts in new string[] { "web/App_Data/ImageVault", "stubs/EPiServer/Database", "web/App_Data/ImageVault.EPiServer" })
				{
					DirectoryInfo folder = new DirectoryInfo(Path.Combine(InstallerTests.RepositoryFolder, scripts));
					Assert.True(SqlUtil.RunInstallationScript(new SqlConnection(connection), folder), "installing " + scripts);
				}
				// Points the import job at Folder/import, where NewImage("import/...") puts the
				// files it should find.
				SqlCommand setting = new SqlCommand("UPDATE IS_SystemSettings SET settingValue = @Folder WHERE settingName = 'ImportFolder'", new SqlConnection(connection));
				setting.Parameters.AddWithValue("@Folder", Path.Combine(Folder, "import"));
				SqlUtil.ExecuteNonQuery(setting);
			}
			catch
			{
				// The fixture is never disposed when its constructor throws, so the server process
				// is stopped here.
				_sqlServer.Kill();
				throw;
			}
			// Written only after the database is installed, so DataFactory never sees a connection
			// string to a database that is only half installed.
			File.WriteAllText(ConnectionStringsFile, "<connectionStrings>\n\t<add name=\"ImageVault\" connectionString=\"" + connection +
				"\" providerName=\"System.Data.SqlClient\" />\n</connectionStrings>\n");
		}

		public void Dispose()
		{
			// Waiting for the server to exit lets it release the database file before the folder
			// is deleted.
			_sqlServer.Kill();
			_sqlServer.WaitForExit();
			File.Delete(ConnectionStringsFile);
			DeleteSiteData();
			Directory.Delete(Folder, true);
		}

		private static string ConnectionStringsFile
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnectionStrings.config"); }
		}

		private static void DeleteSiteData()
		{
			string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImageStoreNET");
			if (Directory.Exists(data))
			{
				Directory.Delete(data, true);
			}
		}

		/// <summary>
		/// A PNG image, width x 20 pixels, in the fixture's folder
		/// </summary>
		public string NewImage(string name, int width)
		{
			string path = Path.Combine(Folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (Bitmap bitmap = new Bitmap(width, 20))
			{
				bitmap.Save(path, ImageFormat.Png);
			}
			return path;
		}

		/// <summary>
		/// A new file in the upload album, added as the upload pages add an uploaded file
		/// </summary>
		public int AddFile(string name)
		{
			return DataFactory.Instance.FinalizeUpload(new FileInfo(NewImage(name, 40)), DataFactory.Instance.SystemUser.Name, name);
		}

		/// <summary>
		/// A user of the CMS in the given groups (made when missing), saved in the EPiServer stand-in as the host does
		/// </summary>
		public static User NewUser(string name, params string[] groups)
		{
			// An id of 0 makes a new user. A group is looked up by name first, so tests that share
			// a group name share the group.
			UserSid user = new UserSid(0, SecurityIdentityType.ExtranetUser, name, name);
			foreach (string group in groups)
			{
				GroupSid sid = GroupSid.Load(group);
				if (sid == null)
				{
					sid = new GroupSid(0, SecurityIdentityType.LocalGroup, group, group);
					sid.Save();
				}
				user.AddToGroup(sid);
			}
			user.Save();
			// Read back through DataFactory, so the user carries the groups just saved.
			return DataFactory.Instance.ISecurity.GetUser(name);
		}

		/// <summary>
		/// Makes the user the current user of the CMS (the thread's principal, as outside a request)
		/// </summary>
		public static void LogOn(string name)
		{
			// No roles are given; group membership comes from the saved user.
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(name), new string[0]);
		}

		/// <summary>
		/// Gives a group rights on an album, as the album administration does
		/// </summary>
		public static void GrantAlbumRights(string group, int albumId, EffectiveAlbumRights rights)
		{
			int groupId = AddGroup(group);
			DataFactory.Instance.PrepareProcedure("spAddImageStoreGroup", delegate(SqlCommand cmd)
			{
				cmd.Parameters.AddWithValue("@AlbumID", albumId);
				cmd.Parameters.AddWithValue("@GroupID", groupId);
				cmd.Parameters.AddWithValue("@Rights", (int)rights);
				cmd.ExecuteNonQuery();
			});
		}

		/// <summary>
		/// Gives a group a right on the special albums, as the rights administration does
		/// </summary>
		public static void GrantRight(string group, RightsType right)
		{
			int groupId = AddGroup(group);
			DataFactory.Instance.PrepareProcedure("spSetRightsForGroup", delegate(SqlCommand cmd)
			{
				cmd.Parameters.AddWithValue("@Group_Id", groupId);
				cmd.Parameters.AddWithValue("@RightsId", (int)right);
				cmd.Parameters.AddWithValue("@Value", 1);
				cmd.ExecuteNonQuery();
			});
		}

		/// <summary>
		/// A new category, added as the category administration adds one
		/// </summary>
		public static IVCategory NewCategory(string name)
		{
			// An id of 0 adds a category. The new one is then found by its name, so with duplicate
			// names the first match is returned.
			Assert.True(DataFactory.Instance.UpdateCategory(0, name));
			foreach (Category category in DataFactory.Instance.Categories)
			{
				if (category.Name == name)
					return new IVCategory(category.Id);
			}
			throw new InvalidOperationException("The category " + name + " was not added");
		}

		/// <summary>
		/// Adds the group and returns the id the procedure hands back in its output parameter.
		/// </summary>
		private static int AddGroup(string group)
		{
			int groupId = 0;
			DataFactory.Instance.PrepareProcedure("spAddGroup", delegate(SqlCommand cmd)
			{
				cmd.Parameters.AddWithValue("@name", group);
				SqlParameter id = cmd.Parameters.Add("@ID", SqlDbType.Int);
				id.Direction = ParameterDirection.Output;
				cmd.ExecuteNonQuery();
				groupId = (int)id.Value;
			});
			return groupId;
		}
	}
}
