using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// The running site, started as run.sh starts it (SQL Server stand-in, fastcgi-mono-server4 behind nginx) on ports of
	/// the tests' own, with a new database; stopped when the tests that share it are done.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		public const int HttpPort = 18080;
		public readonly string Root;
		/// <summary>
		/// A folder per fixture, so two runs never share state; Dispose deletes it.
		/// </summary>
		readonly string _state = Path.Combine(Path.GetTempPath(), "iv-site-" + Guid.NewGuid().ToString("N"));
		readonly string _connectionStrings;
		readonly string _oldConnectionStrings;

		public SiteFixture()
		{
			Root = InstallerTests.RepositoryFolder;
			// run.sh points the site's connection strings at its database: a site already running on web/ gets its own back
			_connectionStrings = Path.Combine(Root, "web/App_Data/ConnectionStrings.config");
			// The old contents are read before run.sh rewrites the file. If there was no file, the
			// one run.sh writes stays after the tests.
			if (File.Exists(_connectionStrings))
				_oldConnectionStrings = File.ReadAllText(_connectionStrings);
			RunScript("start");
		}

		public void Dispose()
		{
			// The site is stopped before its state folder is deleted.
			RunScript("stop");
			Directory.Delete(_state, true);
			if (_oldConnectionStrings != null)
				File.WriteAllText(_connectionStrings, _oldConnectionStrings);
		}

		void RunScript(string command)
		{
			ProcessStartInfo info = new ProcessStartInfo("bash", "run.sh " + command);
			info.WorkingDirectory = Root;
			info.UseShellExecute = false;
			// These ports must match HttpPort and the port in ServiceTests' connection string.
			info.EnvironmentVariables["IV_HTTP_PORT"] = HttpPort.ToString();
			info.EnvironmentVariables["IV_FASTCGI_PORT"] = "18090";
			info.EnvironmentVariables["IV_SQL_PORT"] = "18433";
			info.EnvironmentVariables["IV_STATE_DIR"] = _state;
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
				// A failing script fails the fixture, and with it every test of the "Site"
				// collection.
				Assert.Equal(0, process.ExitCode);
			}
		}

		/// <summary>
		/// Requests a path of the site (POSTing the form data if given) and returns the status code and the body.
		/// </summary>
		public HttpStatusCode Request(string path, string formData, out string body)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + HttpPort + path);
			request.AllowAutoRedirect = false;
			if (formData != null)
			{
				byte[] data = Encoding.UTF8.GetBytes(formData);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				using (Stream stream = request.GetRequestStream())
					stream.Write(data, 0, data.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				// Error statuses come back in the exception; only a failure with no response is
				// rethrown.
				response = (HttpWebResponse)e.Response;
				if (response == null)
					throw;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				body = reader.ReadToEnd();
				return response.StatusCode;
			}
		}
	}

	/// <summary>
	/// xUnit starts one SiteFixture for all classes in this collection, runs their tests one after
	/// another and disposes it after the last.
	/// </summary>
	[CollectionDefinition("Site")]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}
}
