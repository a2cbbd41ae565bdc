/*
 * Drives the installer wizard's steps and helpers directly, without running the wizard itself.
 * Step controls are found by name and filled in, and their validation is checked through the
 * ErrorMessageException messages they throw. Install work runs through Perform, and Errors joins
 * the error messages into one string that is empty when nothing failed. InstallerFixture gives the
 * whole class one temporary folder, a metabase file inside it and an X display. SelectNewSite
 * registers a site in that metabase and stores it in InstallationHelper's static selection, which
 * later procedure steps act on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;
using Installation.Configuration;
using Installation.Controls;
using Installation.Steps;
using Se.AlteTec;
using Se.AlteTec.Data;
using Se.AlteTec.DirectoryServices.IIs;
using Se.AlteTec.Installation;
using Se.AlteTec.IO;
using Se.AlteTec.Threading;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// The installer's steps run on a display of their own (Xvfb, unless DISPLAY is set; it ends with the test run), with
	/// the IIS metabase stand-in in a file of the fixture's folder.
	/// </summary>
	public class InstallerFixture : IDisposable
	{
		/// <summary>
		/// There is one folder for the whole test class, because xUnit creates the class fixture
		/// once and passes it to every test instance.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "iv-installer-" + Guid.NewGuid().ToString("N"));

		public InstallerFixture()
		{
			Directory.CreateDirectory(Folder);
			// Pointing the metabase at a file in the folder means every site created by the tests
			// is deleted along with the folder.
			Environment.SetEnvironmentVariable("IV_IIS_METABASE", Path.Combine(Folder, "metabase.xml"));
			if (Environment.GetEnvironmentVariable("DISPLAY") == null)
			{
				// -displayfd 1 makes Xvfb write the display number it picked to standard output.
				// The shell loop checks the test process every second with kill -0 and stops Xvfb
				// once that process is gone.
				ProcessStartInfo info = new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -screen 0 800x600x24 -nolisten tcp & x=$!; " +
					"while kill -0 " + Process.GetCurrentProcess().Id + " 2>/dev/null; do sleep 1; done; kill $x\"");
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				// ReadLine blocks until Xvfb reports its display number, so DISPLAY is set, for
				// example to ":1", before any form is created.
				Environment.SetEnvironmentVariable("DISPLAY", ":" + Process.Start(info).StandardOutput.ReadLine().Trim());
			}
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}

	public class InstallerTests : IClassFixture<InstallerFixture>
	{
		private InstallerFixture _fixture;

		public InstallerTests(InstallerFixture fixture)
		{
			_fixture = fixture;
			// The configuration is reloaded from the file beside the test binaries for every test,
			// because xUnit builds a new instance per test.
			ConfigurationFactory.Current = InstallationConfiguration.LoadConfiguration(
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFactory.ConfigurationFileName));
		}

		[Fact]
		public void SelectWebSiteChecksTheSiteAndItsFolder()
		{
			IIsWebService webService = new IIsWebService("localhost");
			string folder = NewFolder("checked");
			IIsWebServer site = webService.CreateNewSite("Checked", new ServerBinding(IPAddress.Any, 80, "checked.test"), folder);
			// This site's physical folder is never created, so validation must reject it.
			IIsWebServer siteWithoutFolder = webService.CreateNewSite("No folder", new ServerBinding(IPAddress.Any, 80, null), folder + "-missing");

			SelectWebSiteControl step = new SelectWebSiteControl();
			new Form().Controls.Add(step);
			step.Activated();
			ComboBox sites = (ComboBox)Find(step, "EPiServerURLComboBox");

			// Three cases are checked in turn: no site selected, a site whose folder is missing,
			// and a valid site whose folder then becomes SelectedWebFolder.
			sites.SelectedItem = null;
			Assert.Equal("You must select a web site.", Assert.Throws<ErrorMessageException>(() => step.ValidateSelectedWebsite()).Message);
			sites.SelectedItem = siteWithoutFolder;
			Assert.Contains("does not exists", Assert.Throws<ErrorMessageException>(() => step.ValidateSelectedWebsite()).Message);
			sites.SelectedItem = site;
			step.ValidateSelectedWebsite();
			Assert.Equal(folder, step.SelectedWebFolder.PhysicalPath);
		}

		[Fact]
		public void CreateNewWebSiteRecordsTheSiteInTheMetabase()
		{
			// The nested folder does not exist yet; the step must create it, as the
			// Directory.Exists check shows.
			string folder = Path.Combine(_fixture.Folder, "new/site");
			CreateNewWebSiteControl step = new CreateNewWebSiteControl();
			Find(step, "tb_description").Text = "New site";
			Find(step, "tb_path").Text = folder;
			// The surrounding spaces are entered on purpose: the site must store the trimmed
			// "new.test".
			Find(step, "tb_hostname").Text = " new.test ";
			Assert.True(step.NextStepRequested());

			Assert.True(Directory.Exists(folder));
			// A fresh IIsWebService rereads the metabase, so the site found proves it was written
			// there and not only kept on the step.
			IIsWebServer site = Array.Find(new IIsWebService("localhost").WebServers, delegate(IIsWebServer s) { return s.ServerComment == "New site"; });
			Assert.Equal(step.CreatedServer, site);
			Assert.Equal("new.test", site.DefaultHostname);
			// No port is entered, so the site gets 80.
			Assert.Equal(80, site.DefaultPort);
			Assert.Equal(folder, site.RootVirtualDir.PhysicalPath);
		}

		[Fact]
		public void InstallationCreatesFoldersAndVirtualDirectoriesAndMergesWebConfig()
		{
			string folder = SelectNewSite("Installed");
			// The existing web.config holds an app setting and an httpModule of its own, which the
			// merge must keep next to the ones it adds.
			File.WriteAllText(Path.Combine(folder, "web.config"), "<configuration><appSettings><add key=\"Other\" value=\"kept\" /></appSettings>" +
				"<system.web><httpModules><add name=\"SiteModule\" type=\"Site.Module, Site\" /></httpModules></system.web></configuration>");
			// the wizard's copy of Files/www beside Setup.exe (Backup_DeleteExpiredFiles; its folder is the test host's here)
			IOUtil.CopyDirectory(Path.Combine(RepositoryFolder, "005_Setup/bin/Debug/net48/Files/www"), folder, true, true, null);
			// This confirms the setup project's build output was found under RepositoryFolder
			// before the steps that configure it run.
			Assert.True(File.Exists(Path.Combine(folder, "bin/ImageStoreNET.dll")));

			// The three procedure steps run in this order; an empty Errors result means none of
			// them sent an error message.
			Assert.Equal("", Errors(Perform(new SelectWebSiteControl(), InstallationProcedureSteps.Backup_CreateDirectories,
				InstallationProcedureSteps.Backup_CreateVirtualDirecories, InstallationProcedureSteps.Configuration_ConfigureIIS)));

			Assert.True(Directory.Exists(Path.Combine(folder, "ImageStoreNET/Data/ImageDB")));
			Assert.True(Directory.Exists(Path.Combine(folder, "ImageStoreNET/Data/Orders")));
			Assert.True(InstallationHelper.SelectedWebServer.WebFolderExists("ImageStoreNET"));
			IIsWebFolder webFolder = InstallationHelper.SelectedWebFolder.WebFolders[0];
			Assert.Equal("/ImageStoreNET", webFolder.VirtualPath);
			Assert.Equal(folder + "/ImageStoreNET", webFolder.PhysicalPath);

			XmlDocument webConfig = Load(Path.Combine(folder, "web.config"));
			Assert.Equal("kept", Setting(webConfig, "Other"));
			// The merge must add its modules to the existing system.web element, not add a second
			// one.
			Assert.Equal(1, webConfig.SelectNodes("/configuration/system.web").Count);
			Assert.Equal("Site.Module, Site", webConfig.SelectSingleNode("//httpModules/add[@name='SiteModule']/@type").Value);
			Assert.Equal("ImageStoreNET.PluginStartup, ImageStoreNET", webConfig.SelectSingleNode("//httpModules/add[@name='ImageVaultPluginStartup']/@type").Value);
			XmlElement imageVault = (XmlElement)webConfig.SelectSingleNode("/configuration/se.beldavia.epiServer.extensions/imageVault");
			Assert.Equal(folder + "/ImageStoreNET/Data/ImageDB", imageVault.GetAttribute("ImagePathOriginal"));
			Assert.Equal(folder + "/ImageStoreNET/Data/Orders", imageVault.GetAttribute("ShoppingOrderPath"));
		}

		[Fact]
		public void WebConfigMergeAddsAndReplacesAndKeeps()
		{
			string file = Path.Combine(NewFolder("merge"), "web.config");
			File.WriteAllText(file, "<configuration><system.web><compilation debug=\"true\" /></system.web></configuration>");
			XmlDocument data = new XmlDocument();
			data.LoadXml("<configuration><configSections><section name=\"imageVault\" type=\"T\" /></configSections>" +
				"<system.web><compilation debug=\"false\" /><httpRuntime maxRequestLength=\"1024\" /></system.web></configuration>");

			// The merge data holds a new configSections, a changed compilation element and a new
			// httpRuntime element, all merged into the file's one system.web.
			new WebConfigurationUtil(file).MergeXmlData(data.DocumentElement);
			XmlDocument merged = Load(file);
			// configSections must be the first child of configuration in a .NET config file, so
			// the merge must insert it ahead of system.web.
			Assert.Equal("configSections", merged.DocumentElement.FirstChild.Name);
			// The existing compilation element is replaced by the data's version, not duplicated,
			// so its debug value becomes "false".
			Assert.Equal(1, merged.SelectNodes("//compilation").Count);
			Assert.Equal("false", merged.SelectSingleNode("//compilation/@debug").Value);
			Assert.Equal("1024", merged.SelectSingleNode("/configuration/system.web/httpRuntime/@maxRequestLength").Value);
		}

		[Fact]
		public void SelectLicenseStepTakesALicenseFileAndCopiesItIntoTheSite()
		{
			string folder = NewFolder("licenses");
			SelectLicenseStep step = new SelectLicenseStep();
			Control path = Find(step.Control, "tb_licenseFile");
			// Validation is tried in order: an empty path, a path to no file, an existing file
			// that is not a license, and finally a file with a LicenseFile root.
			Assert.Equal("You must select a license file.", Assert.Throws<ErrorMessageException>(() => step.NextStepRequested()).Message);
			path.Text = Path.Combine(folder, "missing.license");
			Assert.Contains("does not exist", Assert.Throws<ErrorMessageException>(() => step.NextStepRequested()).Message);
			path.Text = Path.Combine(folder, "web.config");
			File.WriteAllText(path.Text, "<configuration />");
			Assert.Contains("is not a license file", Assert.Throws<ErrorMessageException>(() => step.NextStepRequested()).Message);

			path.Text = Path.Combine(folder, "ImageVault.license");
			File.WriteAllText(path.Text, "<LicenseFile><Licenses name=\"ImageVault\" licenseId=\"1\"><SignHash>AAAA</SignHash></Licenses></LicenseFile>");
			Assert.True(step.NextStepRequested());
			// Once the license is accepted, the wizard moves on to the database step.
			Assert.IsType<SelectDatabaseControl>(step.NextStep);

			// The site is selected only now; the copy step writes ImageVault.license into the site
			// root, and its text must match the chosen file exactly.
			string site = SelectNewSite("Licensed");
			Assert.Equal("", Errors(Perform(step, InstallationProcedureSteps.License_CopyLicenseFile)));
			Assert.Equal(File.ReadAllText(path.Text), File.ReadAllText(Path.Combine(site, "ImageVault.license")));
		}

		[Fact]
		public void SelectDatabaseChecksTheServerAndInstallsTheTables()
		{
			SelectDatabaseControl step = new SelectDatabaseControl();
			Find(step, "tb_server").Text = "";
			Assert.Equal("You must enter the SQL Server.", Assert.Throws<ErrorMessageException>(() => step.NextStepRequested()).Message);
			// FreePort returns a port that nothing was listening on, so the connection attempt
			// fails.
			Find(step, "tb_server").Text = "127.0.0.1," + FreePort();
			Find(step, "tb_userName").Text = "sa";
			Assert.Contains("Could not connect", Assert.Throws<ErrorMessageException>(() => step.NextStepRequested()).Message);

			int port = FreePort();
			// The server process stores its data in a file under the fixture's folder.
			Process sqlServer = StartSqlServer(port, Path.Combine(NewFolder("database"), "imagevault.db"));
			try
			{
				Find(step, "tb_server").Text = "127.0.0.1," + port;
				Assert.True(step.NextStepRequested());
				string site = SelectNewSite("With database");
				// The repository's App_Data is copied in because the step writes the connection
				// string into App_Data/ConnectionStrings.config.
				IOUtil.CopyDirectory(Path.Combine(RepositoryFolder, "web/App_Data"), Path.Combine(site, "App_Data"), true, true, null);

				Assert.Equal("", Errors(Perform(step, InstallationProcedureSteps.Database_RunInstallationScript)));
				// The count is 0 only if the installation script created the table, and it starts
				// with no rows.
				Assert.Equal(0, SqlUtil.GetScalarIntValue("SELECT COUNT(*) FROM IS_DataObjects", new System.Data.SqlClient.SqlConnection(step.ConnectionString)));
				Assert.Equal(step.ConnectionString, Load(Path.Combine(site, "App_Data/ConnectionStrings.config"))
					.SelectSingleNode("/connectionStrings/add[@name='ImageVault']/@connectionString").Value);
			}
			finally
			{
				// The kill is in finally, so the server process does not outlive a failed
				// assertion.
				sqlServer.Kill();
			}
		}

		private string NewFolder(string name)
		{
			string folder = Path.Combine(_fixture.Folder, name);
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// A new web site in the metabase, selected as the wizard's step does.
		/// </summary>
		private string SelectNewSite(string name)
		{
			string folder = NewFolder(name);
			IIsWebServer site = new IIsWebService("localhost").CreateNewSite(name, new ServerBinding(IPAddress.Any, 80, null), folder);
			InstallationHelper.SelectedWebServer = site;
			InstallationHelper.SelectedWebFolder = site.RootVirtualDir;
			return folder;
		}

		private static Control Find(Control parent, string name)
		{
			// The search is recursive and takes the first match; if no control has the name,
			// indexing the empty result throws.
			return parent.Controls.Find(name, true)[0];
		}

		private static List<BackgroundWorkerMessage> Perform(IInstallationWizardStep step, params InstallationProcedureSteps[] parts)
		{
			List<BackgroundWorkerMessage> messages = new List<BackgroundWorkerMessage>();
			// The worker only relays messages here; the handler collects every message sent while
			// the steps run one after another in the order given.
			BackgroundWorker worker = new BackgroundWorker(null);
			worker.MessageSent += delegate(object sender, BackgroundWorkerMessage message) { messages.Add(message); };
			foreach (InstallationProcedureSteps part in parts)
			{
				step.PerformInstallationStep(part, worker);
			}
			return messages;
		}

		private static string Errors(List<BackgroundWorkerMessage> messages)
		{
			string errors = "";
			foreach (BackgroundWorkerMessage message in messages)
			{
				if (message.MessageType == MessageTypes.Error)
				{
					// Only error messages are kept, each as "Title: Message" on its own line.
					errors += message.Title + ": " + message.Message + "\n";
				}
			}
			return errors;
		}

		private static XmlDocument Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc;
		}

		private static string Setting(XmlDocument webConfig, string key)
		{
			// If no appSettings entry has the key, SelectSingleNode returns null and reading Value
			// throws NullReferenceException.
			return webConfig.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']/@value").Value;
		}

		internal static string RepositoryFolder
		{
			// Five levels up from bin/<configuration>/<framework> in tests/ImageVault.Tests is the
			// repository root.
			get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..")); }
		}

		internal static int FreePort()
		{
			// Port 0 lets the system choose a free port. It is released on Stop, so it is only
			// known to have been free at that moment.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// The SQL Server stand-in (stubs/SqlServer, built here if it is not), once it listens.
		/// </summary>
		internal static Process StartSqlServer(int port, string dataFile)
		{
			string project = Path.Combine(RepositoryFolder, "stubs/SqlServer");
			string program = Path.Combine(project, "bin/Debug/net10.0/SqlServer.dll");
			// The project is built only when the output is missing; an existing build is used as
			// it is.
			if (!File.Exists(program))
			{
				Process.Start(new ProcessStartInfo("dotnet", "build \"" + project + "\"") { UseShellExecute = false }).WaitForExit();
			}
			ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + program + "\" " + port + " \"" + dataFile + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			Process sqlServer = Process.Start(info);
			// ReadLine waits for the server's first output line, so the process is returned only
			// after it reports that it is listening.
			Assert.Contains("listening", sqlServer.StandardOutput.ReadLine());
			return sqlServer;
		}
	}
}
