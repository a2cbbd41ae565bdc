/*
 * Integration tests that run ImageVault's data layer, scheduled jobs, property types, plug-ins and
 * EPiServer bridges against a shared database fixture. Each test sets up its own files, albums,
 * users or pages through Database and PageStore, acts through DataFactory, a bridge or the host's
 * ScheduledJob, and then checks what was stored. SavePage, Job and Run wrap the host APIs, and
 * SetDatabaseSetting reaches the internal configuration reader by reflection. Tests that depend on
 * page events call PluginStartup.Init first and Dispose in a finally block, so its handlers do not
 * stay attached for later tests.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Editor;
using EPiServer.Enterprise;
using EPiServer.PlugIn;
using EPiServer.Security;
using ImageStoreNET;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.WebControls;
using ImageVault.EPiServer5.Mirroring;
using Xunit;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;
using PageStore = EPiServer.DataFactory;

namespace ImageVault.Tests
{
	/// <summary>
	/// ImageVault inside the EPiServer stand-in, on the database: PluginStartup's page events and scheduled jobs, the
	/// property types and plug-ins, the EPiServer 4 and 5 bridges and the developer API's web controls.
	/// </summary>
	[Collection("Database")]
	public class IntegrationTests
	{
		/// <summary>
		/// Fixture shared through the xUnit "Database" collection; it supplies Folder, AddFile and
		/// NewImage for every test in the class.
		/// </summary>
		private Database _database;

		public IntegrationTests(Database database)
		{
			_database = database;
			// Gives the thread a principal with an empty name and no roles, so code that reads
			// Thread.CurrentPrincipal sees no logged-on user; the EPiServer 5 test expects the
			// anonymous role until Database.LogOn is called.
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(""), new string[0]);
		}

		[Fact]
		public void ASavedPageRecordsTheImageItUsesUntilItIsDeleted()
		{
			int file = _database.AddFile("used.png");
			PluginStartup module = new PluginStartup();
			// Init attaches the page-event handlers that record used images; without it the
			// published page below would leave no record, and the finally block detaches them
			// again.
			module.Init(null);
			try
			{
				PropertyImageVaultFile image = new PropertyImageVaultFile();
				image.Value = file;
				PageReference link = SavePage("Article", "MainImage", image);

				UsedImageList used = new UsedImageList();
				DataFactory.Instance.GetUsedImages(file, used);
				Assert.Equal(1, used.Count);
				// A page identity starts with the page's ID and WorkID; page 5 with work 2 gives a
				// prefix of "id=5&workid=2&".
				Assert.StartsWith("id=" + link.ID + "&workid=" + link.WorkID + "&", used[0].PageIdentity);

				// Deleting the page must also remove its used-image row, so a fresh list for the
				// same file comes back empty.
				PageStore.Instance.Delete(link, true);
				used = new UsedImageList();
				DataFactory.Instance.GetUsedImages(file, used);
				Assert.Equal(0, used.Count);
			}
			finally
			{
				module.Dispose();
			}
		}

		[Fact]
		public void PluginStartupRegistersItsJobsAndTheHostRunsThoseThatAreDue()
		{
			PluginStartup module = new PluginStartup();
			module.Init(null);
			// The jobs registered by Init stay stored after Dispose, which is why the loop below
			// can still load them.
			module.Dispose();
			foreach (string name in new string[] { "ConversionJob", "ImportJob", "CleanupJob", "ArchiverNotificationJob", "ShoppingJob" })
			{
				ScheduledJob job = Job(name);
				// Each of these five jobs must be stored with an ID, enabled, and given a positive
				// interval.
				Assert.True(job.ID != Guid.Empty && job.IsEnabled && job.IntervalLength > 0, name);
			}
			// the others are the [ScheduledPlugIn] classes the host offers: a job for them is made when one is started
			foreach (string name in new string[] { "FileListJob", "UserAndGroupSynchronizerJob", "DeletedPagesCleanupJob" })
			{
				ScheduledJob job = Job(name);
				Assert.True(job.ID == Guid.Empty && !job.IsEnabled, name);
			}

			ScheduledJob cleanup = Job("CleanupJob");
			// Moving NextExecution a minute into the past makes CleanupJob due; the check is ">=
			// 1" because other jobs may also be due at the same time.
			cleanup.NextExecution = DateTime.Now.AddMinutes(-1);
			cleanup.Save();
			Assert.True(ScheduledJob.ExecuteDueJobs() >= 1);
			// Reloads the job by ID to read the message and the new next run that the host stored
			// after executing it.
			cleanup = ScheduledJob.Load(cleanup.ID);
			Assert.StartsWith("CleanupJob finished", cleanup.LastExecutionMessage);
			Assert.True(cleanup.NextExecution > DateTime.Now);
		}

		[Fact]
		public void TheImportConversionAndFileListJobsWorkOnTheFiles()
		{
			Database.NewUser("iv10importer", "Importers");
			// The import job takes files from a folder named after the user under Folder/import,
			// so the user needs the upload right on albums.
			Database.GrantRight("Importers", RightsType.UploadAlbumRight);
			string folder = Path.Combine(Path.Combine(_database.Folder, "import"), "iv10importer");
			Directory.CreateDirectory(folder);
			File.Copy(_database.NewImage("import/boat.png", 30), Path.Combine(folder, "boat.png"));
			Assert.Contains("1 files was imported", Run("ImportJob"));
			// A successful import removes the source file from the import folder.
			Assert.False(File.Exists(Path.Combine(folder, "boat.png")));

			int album = IVDataFactory.NewAlbum("Converted", IVDataFactory.RootAlbumId, null);
			int file = _database.AddFile("convert.png");
			// Moves the file into its own album so that the conversion job has a file to convert.
			DataFactory.Instance.MoveImage(file, album);
			string conversion = Run("ConversionJob");
			Assert.True(conversion == "ConversionJob finished OK", conversion);
			ConvertedDataObjectList converted = new ConvertedDataObjectList(true);
			DataFactory.Instance.GetConvertedDataObjects(file, 0, converted);
			Assert.True(converted.Count >= 3, "the three thumbnail formats");
			// The EPiServer 5 wrapper of the conversion job is stored under its own type name, so
			// it is loaded by method, type and assembly.
			ScheduledJob conversion5 = ScheduledJob.Load("Execute", "ImageVault.EPiServer5.Scheduler.ConversionJob", "ImageStoreNET");
			conversion5.ExecuteNow();
			Assert.False(conversion5.LastExecutionFailed, conversion5.LastExecutionMessage);

			string export = Path.Combine(_database.Folder, "filelist");
			Directory.CreateDirectory(export);
			// Points the file list export at the test folder; Run returns an empty message for
			// this job when it succeeds.
			SetDatabaseSetting("FileListExportPath", export);
			Assert.Equal("", Run("FileListJob"));
			string[] lists = Directory.GetFiles(export, "iv_filelist_*.txt");
			Assert.Single(lists);
			// The list holds the file's ID as a quoted field followed by a separator; file 12
			// appears as "12";".
			Assert.Contains("\"" + file + "\";\"", File.ReadAllText(lists[0]));
			// the EPiServer 5 bridge's wrapper runs the same job
			File.Delete(lists[0]);
			Assert.Equal("", ImageVault.EPiServer5.Scheduler.FileListJob.Execute());
			Assert.Single(Directory.GetFiles(export, "iv_filelist_*.txt"));
		}

		[Fact]
		public void TheShoppingCleanupSynchronisationDeletedPagesAndArchiverJobsWorkOnTheDatabase()
		{
			int file = _database.AddFile("ordered.png");
			DataObject image;
			// The data object supplies the filename that the order's file must have inside the
			// order folder.
			DataFactory.Instance.GetDataObject(file, out image);
			int order;
			// a user orders in a session that ImageVault's pages logged on
			User buyer = Database.NewUser("olle");
			Assert.True(DataFactory.Instance.Logon(buyer, "shopping-session"));
			Assert.True(DataFactory.Instance.AddOrder(buyer, out order));
			DirectoryInfo orderFolder = DataFactory.Instance.GetShoppingOrderFolder(order);
			// Places the ordered file in the order folder under the object's filename; once the
			// order is processed, the zip exists and this copy is gone.
			File.Copy(_database.NewImage("order/ordered.png", 30), Path.Combine(orderFolder.FullName, image.Filename));
			Assert.True(DataFactory.Instance.AddOrderRow(image, 0, order));
			// Runs spProcessOrder for the order before ShoppingJob so that the job finds an order
			// to process.
			DataFactory.Instance.PrepareProcedure("spProcessOrder", delegate(SqlCommand cmd)
			{
				cmd.Parameters.AddWithValue("@OrderId", order);
				cmd.ExecuteNonQuery();
			});
			Assert.Contains("1 orders was processed", Run("ShoppingJob"));
			// the jobs mail through the site's SMTP server (EPsSmtpServer), not through localhost
			UserSid mailed = new UserSid(0, SecurityIdentityType.ExtranetUser, "mailed", "mailed");
			mailed.Email = "mailed@example.com";
			mailed.Save();
			// SendMail fails because the configured SMTP host cannot be reached, and the exception
			// message names that host, which shows which server the jobs use.
			System.Web.HttpException mail = Assert.Throws<System.Web.HttpException>(() => DataFactory.Instance.SendMail(DataFactory.Instance.ISecurity.GetUser("mailed"), "Order", "Ready"));
			Assert.Contains("smtp.invalid", mail.Message);
			ShoppingOrder placed;
			DataFactory.Instance.GetOrder(order, out placed);
			Assert.Equal((int)ShoppingOrderStatus.Finished, placed.Status);
			Assert.True(File.Exists(Path.Combine(orderFolder.FullName, placed.ZipPath)));
			Assert.False(File.Exists(Path.Combine(orderFolder.FullName, image.Filename)));

			FileInfo temp = DataFactory.Instance.GetTempFile(DataFactory.Instance.SystemUser, "old.tmp");
			File.WriteAllText(temp.FullName, "old");
			// A temp file last written two days ago is one that CleanupJob removes.
			File.SetLastWriteTime(temp.FullName, DateTime.Now.AddDays(-2));
			// removal of finished orders is off (no FinishedOrdersRemoveAfterDays): an order without a date stays too
			DataFactory.Instance.ExecuteSql("UPDATE IS_Orders SET OrderDate = NULL WHERE OrderId = " + order);
			Assert.StartsWith("CleanupJob finished", Run("CleanupJob"));
			Assert.False(File.Exists(temp.FullName));
			Assert.True(File.Exists(Path.Combine(orderFolder.FullName, placed.ZipPath)));

			int album = IVDataFactory.NewAlbum("Synchronised", IVDataFactory.RootAlbumId, null);
			// Gives album rights to a group that does not exist in EPiServer; the synchronizer
			// reports it by name without marking the run failed.
			Database.GrantAlbumRights("GroupRemovedFromEPiServer", album, EffectiveAlbumRights.View);
			Assert.Contains("Group with groupname GroupRemovedFromEPiServer was not found", Run("UserAndGroupSynchronizerJob"));

			UsedImageList used = new UsedImageList();
			// Records a use on page 424242, which was never saved; DeletedPagesCleanupJob treats
			// that page as deleted and removes the row.
			used.Add(new UsedImage(-1, UsedImage.GetPageIdentity(424242, 1, 0), file, ""));
			DataFactory.Instance.UpdateUsedImages(used);
			Assert.Equal("", Run("DeletedPagesCleanupJob"));
			used = new UsedImageList();
			DataFactory.Instance.GetUsedImages(file, used);
			Assert.Equal(0, used.Count);

			Assert.Equal("ArchiverNotificationJob finished OK.", Run("ArchiverNotificationJob"));
		}

		[Fact]
		public void TheEPiServer4BridgeAnswersFromTheStandIn()
		{
			// DataFactory answers configuration calls through the EPiServer 4 ConfigImpl.
			Assert.IsType<ImageVault.EPiServer4.ConfigImpl>(DataFactory.Instance.IConfig);
			Assert.Equal("4.62.0.0", DataFactory.Instance.IConfig.EPiVersion());
			Assert.Equal("/", DataFactory.Instance.IConfig.RootDir());
			// An unknown translation key yields the fallback that was passed in.
			Assert.Equal("fallback", DataFactory.Instance.IConfig.Translate("/no/such/key", "fallback"));

			ImageStoreNET.CMS.Data.User user = Database.NewUser("iv10editor", "Editors");
			Assert.True(user is ImageVault.EPiServer4.Data.UserImpl && user.IsUser);
			Assert.True(DataFactory.Instance.ISecurity.GetUserRoles("iv10editor").Contains("Editors"));
			Assert.Equal(EveryoneRole.RoleName, DataFactory.Instance.ISecurity.Everyone().Name);

			PageReference link = SavePage("Four", "Text", new PropertyString("text"));
			Assert.IsType<ImageVault.EPiServer4.PageImpl>(DataFactory.Instance.IPage);
			string identity = UsedImage.GetPageIdentity(link.ID, link.WorkID, 0);
			Assert.False(DataFactory.Instance.IPage.IsPageDeleted(identity));
			// GetPageIdFromUrl turns the page's LinkURL back into its ID.
			Assert.Equal(link.ID, DataFactory.Instance.IPage.GetPageIdFromUrl(PageStore.Instance.GetPage(link).LinkURL));
			PageStore.Instance.Delete(link, true);
			// IsPageDeleted changes from false to true once the page is deleted.
			Assert.True(DataFactory.Instance.IPage.IsPageDeleted(identity));

			AssertScheduledJobAndEvents(new ImageVault.EPiServer4.ScheduledJobImpl(), new ImageVault.EPiServer4.EventFactoryImpl());
		}

		[Fact]
		public void TheEPiServer5BridgeAnswersFromTheStandIn()
		{
			// The EPiServer 5 classes are created directly here instead of being reached through
			// DataFactory.
			ImageVault.EPiServer5.ConfigImpl config = new ImageVault.EPiServer5.ConfigImpl();
			Assert.Equal("/", config.RootDir());
			Assert.Equal("4.62.0.0", config.EPiVersion());
			Assert.Equal("fallback", config.Translate("/no/such/key", "fallback"));
			Assert.Equal(EPiServer.Global.BaseDirectory, config.BaseDirectory());

			PageReference link = SavePage("Five", "Text", new PropertyString("text"));
			ImageVault.EPiServer5.PageImpl page = new ImageVault.EPiServer5.PageImpl();
			string identity = UsedImage.GetPageIdentity(link.ID, link.WorkID, 0);
			Assert.False(page.IsPageDeleted(identity));
			Assert.Equal(link.ID, page.GetPageIdFromUrl(PageStore.Instance.GetPage(link).LinkURL));
			PageStore.Instance.Delete(link, true);
			Assert.True(page.IsPageDeleted(identity));

			ImageVault.EPiServer5.SecurityImpl security = new ImageVault.EPiServer5.SecurityImpl();
			// Under the anonymous principal set in the constructor, CurrentUser is the anonymous
			// role until LogOn names a user.
			Assert.Equal(AnonymousRole.RoleName, security.CurrentUser().Name);
			Database.LogOn("iv10five");
			Assert.Equal("iv10five", security.CurrentUser().Name);
			Assert.True(security.CurrentUser().IsUser);

			AssertScheduledJobAndEvents(new ImageVault.EPiServer5.ScheduledJobImpl(), new ImageVault.EPiServer5.EventFactoryImpl());
		}

		[Fact]
		public void ThePropertyTypesAndPlugInsAreFoundAndMakeTheirControls()
		{
			// PlugInLocator finds every type carrying the given plug-in attribute; the types are
			// then compared by identity.
			List<Type> propertyTypes = PlugInTypes(typeof(PageDefinitionTypePlugInAttribute));
			Assert.Contains(typeof(ImageType), propertyTypes);
			Assert.Contains(typeof(PropertyImageList), propertyTypes);
			// (the edit controls of these two register their scripts with the request's page: they need a site)
			PropertyData[] properties = { new PropertyImageVaultFile(), new PropertyImageVaultFileList(), new PropertyImageVaultURL(),
				new PropertyImageVaultAlbum(), new PropertyImageVaultComplexMedia() };
			foreach (PropertyData property in properties)
			{
				Assert.Contains(property.GetType(), propertyTypes);
				property.Name = "Property";
				// Each property gets a new Page as the parent of its container, so its edit
				// controls sit in a control tree.
				Page page = new Page();
				PlaceHolder container = new PlaceHolder();
				page.Controls.Add(container);
				property.CreateChildControls(RenderType.EDIT, container);
				Assert.True(container.Controls.Count > 0, property.GetType().Name);
				// The raw property's TypeName is the class's full name, which maps a stored
				// property back to its class.
				Assert.Equal(property.GetType().FullName, property.ToRawProperty().TypeName);
			}
			Assert.IsType<PropertyFileControl>(new PropertyImageVaultFile().CreatePropertyControl());
			Assert.IsType<PropertyAlbumControl>(new PropertyImageVaultAlbum().CreatePropertyControl());
			Assert.IsType<PropertyComplexMediaControl>(new PropertyImageVaultComplexMedia().CreatePropertyControl());
			Assert.IsType<PropertyImageListControl>(new PropertyImageList().CreatePropertyControl());

			PropertyImageVaultFile file = new PropertyImageVaultFile();
			// ParseToSelf("42") sets DataObjectID to 42, and the raw value is again "42".
			file.ParseToSelf("42");
			Assert.Equal(42, file.DataObjectID);
			Assert.Equal("42", file.ToRawProperty().Value);
			PropertyImageVaultFileList files = new PropertyImageVaultFileList();
			// The file list keeps its comma-separated IDs unchanged in the raw value.
			files.Value = "4,2";
			Assert.Equal("4,2", files.ToRawProperty().Value);

			List<string> editorTools = PlugInNames(typeof(EditorPlugInAttribute));
			Assert.Contains("ImageStoreNET.Plugins.ImageVaultEditorPlugin", editorTools);
			Assert.Contains("ImageStoreNET.Plugins.ImageVaultEditorPluginRemoverPlugin", editorTools);
			Assert.Contains("ImageVault.EPiServer5.Legacy.Plugin.ImageCssPlugin", editorTools);
			Assert.Contains("ImageStoreNET.Plugins.EditTreePlugin", PlugInNames(typeof(GuiPlugInAttribute)));
			// Exactly ten scheduled plug-ins must come from the two scheduler namespaces together.
			Assert.Equal(10, PlugInNames(typeof(ScheduledPlugInAttribute)).FindAll(delegate(string name) { return name.StartsWith("ImageStoreNET.Scheduler.") || name.StartsWith("ImageVault.EPiServer5.Scheduler."); }).Count);
		}

		[Fact]
		public void TheMirroringHandlersCarryAnImageAlongWithAnExportedPage()
		{
			Assert.Equal("MirroringPropertyImageVaultFile", MirroringHandler.GetMirroringProperty(typeof(PropertyImageVaultFile).FullName).GetType().Name);
			Assert.Equal("MirroringPropertyAlbum", MirroringHandler.GetMirroringProperty(typeof(PropertyImageVaultAlbum).FullName).GetType().Name);
			// Types without a mirroring handler, such as PropertyNumber, yield null.
			Assert.Null(MirroringHandler.GetMirroringProperty(typeof(PropertyNumber).FullName));

			string mirror = Path.Combine(_database.Folder, "mirror");
			SetDatabaseSetting("MirroringPhysicalPath", mirror);
			// The physical path is where the exported image files are written; the virtual path is
			// the prefix used in the exported values.
			SetDatabaseSetting("MirroringVirtualPath", "/mirror/");
			int file = _database.AddFile("mirrored.png");
			UrlBuilder url = UrlBuilder.Create();
			url.Id = file;
			ImageType image = new ImageType();
			// The ImageType value is a URL built around the file's ID.
			image.Value = url.ToString();
			PageReference link = SavePage("Exported", "Image", image);

			// Register hooks the mirroring handlers into export and import; Unregister in the
			// finally block removes them again.
			MirroringHandler.Register();
			try
			{
				DataExporter exporter = new DataExporter();
				exporter.Export(link);
				string exported = (string)exporter.DestinationPages[0]["Image"];
				// The exported value contains "~exp:/mirror/<id>_" followed by a suffix; for file
				// 12 the text up to the last '_' ends with "~exp:/mirror/12_".
				Assert.EndsWith("~exp:/mirror/" + file + "_", exported.Substring(0, exported.LastIndexOf('_') + 1));
				// The part after the last '/' names the image file written to the mirror folder.
				Assert.True(File.Exists(Path.Combine(mirror, exported.Substring(exported.LastIndexOf('/') + 1))));
				Assert.Contains(exported.Substring(exported.IndexOf("/mirror/")), exporter.Files);

				PageReference[] imported = new DataImporter().Import(exporter.DestinationPages, PageReference.RootPage);
				UrlBuilder importedUrl = UrlBuilder.ParseUrl((string)PageStore.Instance.GetPage(imported[0])["Image"]);
				// Importing creates a new ImageVault file, so its ID is larger than that of the
				// exported one.
				Assert.True(importedUrl.Id > file);
				DataObject importedFile;
				Assert.True(DataFactory.Instance.GetDataObject(importedUrl.Id, out importedFile));
			}
			finally
			{
				MirroringHandler.Unregister();
			}
		}

		[Fact]
		public void AFileListRendersTheFilesOfAnAlbum()
		{
			int album = IVDataFactory.NewAlbum("Rendered", IVDataFactory.RootAlbumId, null);
			// The view right goes to the anonymous role because the test runs under the anonymous
			// principal.
			Database.GrantAlbumRights(AnonymousRole.RoleName, album, EffectiveAlbumRights.View);
			foreach (string name in new string[] { "red.png", "blue.png" })
			{
				DataFactory.Instance.MoveImage(_database.AddFile(name), album);
			}
			IVFileList list = new IVFileList();
			list.AlbumId = album;
			list.ItemTemplate = new TitleTemplate();
			list.DataBind();
			StringWriter html = new StringWriter();
			list.RenderControl(new HtmlTextWriter(html));
			// The list renders blue before red, even though red was added first.
			Assert.Equal("[blue][red]", html.ToString());

			// with only an image template, a document is shown through it too
			string notes = Path.Combine(_database.Folder, "notes.txt");
			File.WriteAllText(notes, "notes");
			// FinalizeUpload stores the text file and returns its ID, which MoveImage then puts
			// into the album.
			DataFactory.Instance.MoveImage(DataFactory.Instance.FinalizeUpload(new FileInfo(notes), DataFactory.Instance.SystemUser.Name, "notes.txt"), album);
			list = new IVFileList();
			list.AlbumId = album;
			list.ImageTemplate = new TitleTemplate();
			list.DataBind();
			html = new StringWriter();
			list.RenderControl(new HtmlTextWriter(html));
			Assert.Equal("[blue][notes][red]", html.ToString());
		}

		/// <summary>
		/// Template that shows each file as its title in brackets, so the rendered HTML lists the
		/// files in order.
		/// </summary>
		private class TitleTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
				Literal title = new Literal();
				// The text is set only when data binding reaches the item, because the container's
				// CurrentFile is read from that handler.
				title.DataBinding += delegate { title.Text = "[" + ((IVFileTemplateContainer)container).CurrentFile.Title + "]"; };
				container.Controls.Add(title);
			}
		}

		/// <summary>
		/// Checks one bridge's job and event classes: its job lookup must find a job saved by the
		/// host and read back its next run, and its event factory must raise
		/// IVDataFactory.DeleteFileEvent with the ID it was given.
		/// </summary>
		private static void AssertScheduledJobAndEvents(ImageStoreNET.CMS.EPiServerInterfaces.IScheduledJob scheduledJob, ImageStoreNET.CMS.IIVEventFactory events)
		{
			ScheduledJob job = new ScheduledJob();
			job.Name = "Bridge test";
			// The GUID suffix makes the type name unique, so GetJobId cannot match a job left by
			// another run.
			job.TypeName = "ImageVault.Tests.BridgeJob" + Guid.NewGuid().ToString("N");
			job.AssemblyName = "ImageVault.Tests";
			job.MethodName = "Execute";
			job.NextExecution = new DateTime(2030, 1, 2);
			job.Save();
			Guid id = scheduledJob.GetJobId("Execute", job.TypeName, "ImageVault.Tests");
			Assert.Equal(job.ID, id);
			Assert.Equal(new DateTime(2030, 1, 2), scheduledJob.NextExecution(id));
			job.Delete();

			List<int> deleted = new List<int>();
			IVDataEventHandler handler = delegate(object sender, IVDataEventArgs e) { deleted.Add(e.ID); };
			IVDataFactory.DeleteFileEvent += handler;
			try
			{
				events.DeleteFile(new IVDataEventArgs(17, IVDataEventArgs.IVEventTypes.DeleteFile));
			}
			finally
			{
				// Detaches the handler from the static event even if the bridge throws, so it does
				// not keep collecting IDs in later tests.
				IVDataFactory.DeleteFileEvent -= handler;
			}
			Assert.Equal(new int[] { 17 }, deleted.ToArray());
		}

		private static PageReference SavePage(string name, string propertyName, PropertyData property)
		{
			// Starts from a default "Article" page under the root, adds the one property and
			// publishes it; the returned reference carries the ID and WorkID.
			PageData page = PageStore.Instance.GetDefaultPageData(PageReference.RootPage, "Article");
			page.PageName = name;
			page.Property.Add(propertyName, property);
			return PageStore.Instance.Save(page, SaveAction.Publish, AccessLevel.NoAccess);
		}

		private static ScheduledJob Job(string name)
		{
			// Loads a job stored for method Execute on the ImageStoreNET.Scheduler type of that
			// name; a job that was never saved comes back with an empty ID and disabled.
			return ScheduledJob.Load("Execute", "ImageStoreNET.Scheduler." + name, "ImageStoreNET");
		}

		/// <summary>
		/// Starts the job as the host's "start now" does, and returns its message
		/// </summary>
		private static string Run(string name)
		{
			ScheduledJob job = Job(name);
			string message = job.ExecuteNow();
			// Fails the test with the job's name and message when the host marks the run as
			// failed.
			Assert.False(job.LastExecutionFailed, name + ": " + message);
			return message;
		}

		/// <summary>
		/// Changes a setting kept in the database as the settings screen does, through DataFactory's reader of them
		/// </summary>
		internal static void SetDatabaseSetting(string name, string value)
		{
			// Reads the non-public static ConfigReader property of DataFactory by reflection,
			// since it is not reachable otherwise.
			ImageVaultConfigurationHandler reader = (ImageVaultConfigurationHandler)typeof(DataFactory).GetProperty("ConfigReader", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
			foreach (ImageVaultConfigurationSetting setting in reader.DatabaseSettings)
			{
				// Settings are matched by name: a missing name changes nothing, and each matching
				// entry is updated.
				if (setting.Name == name)
				{
					Assert.True(reader.UpdateDatabaseSetting(setting.ID, value));
				}
			}
		}

		private static List<Type> PlugInTypes(Type attributeType)
		{
			List<Type> types = new List<Type>();
			foreach (PlugInDescriptor plugIn in PlugInLocator.Search(attributeType))
			{
				types.Add(plugIn.PlugInType);
			}
			return types;
		}

		/// <summary>
		/// Full type names of every plug-in found for the attribute, for comparison with expected
		/// class names.
		/// </summary>
		private static List<string> PlugInNames(Type attributeType)
		{
			List<string> names = new List<string>();
			foreach (Type type in PlugInTypes(attributeType))
			{
				names.Add(type.FullName);
			}
			return names;
		}
	}
}
