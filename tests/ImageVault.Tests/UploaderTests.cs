/*
 * Two test classes drive the uploader code: UploaderTests runs UploadUtil against a local
 * HttpListener that stands in for the upload handler, while UploaderSiteTests shares the running
 * site through the "Site" collection fixture. The site tests log on with the SOAP client, upload a
 * real image, file it in an album and list it back. Every service call there is started
 * asynchronously and then waited for, with one event and one stored result shared by all calls, so
 * calls must go one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using QuasaRo.Uploader.ExternDataServiceProxy;
using QuasaRo.Uploader.Util;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// 013's UploadUtil against a listener that answers as the site's UploadHandler does: the upload id after each part
	/// but the last, the image id after the last.
	/// </summary>
	public class UploaderTests
	{
		[Fact]
		public void UploadUtilSendsAFileInPartsOf64KiB()
		{
			// 150000 bytes split into 64 KiB parts gives 65536 + 65536 + 18928, so three parts.
			byte[] data = new byte[150000];
			new Random(1).NextBytes(data);
			string path = Path.Combine(Path.GetTempPath(), "iv-upload-" + Guid.NewGuid().ToString("N") + ".jpg");
			File.WriteAllBytes(path, data);
			int port = FreePort();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			List<string> parts = new List<string>();
			MemoryStream received = new MemoryStream();
			Thread handler = new Thread(delegate() {
				// The listener serves exactly three requests: the first two answer with an
				// UploadId and the third with ImageId 42.
				for (int partNo = 1; partNo <= 3; partNo++) {
					HttpListenerContext context = listener.GetContext();
					NameValueCollection headers = context.Request.Headers;
					// Each part is recorded as file name, session, part number over part count,
					// upload id and body length, for comparison below.
					parts.Add(headers["Filename"] + " " + headers["SessionId"] + " " + headers["PartNo"] + "/" + headers["NoOfParts"] + " " +
						headers["UploadId"] + " " + context.Request.ContentLength64);
					// The bodies are appended in arrival order, so the concatenation must equal
					// the file's bytes.
					context.Request.InputStream.CopyTo(received);
					context.Response.AddHeader(partNo < 3 ? "UploadId" : "ImageId", partNo < 3 ? "part.upload" : "42");
					context.Response.Close();
				}
			});
			// A background thread does not keep the test process alive if GetContext is still
			// blocked.
			handler.IsBackground = true;
			handler.Start();
			try {
				List<int> imageIDs = null;
				string error = null;
				ManualResetEvent done = new ManualResetEvent(false);
				UploadUtil upload = new UploadUtil(new FileInfo[] { new FileInfo(path) }, "session-1", "http://127.0.0.1:" + port + "/uploadhandler.ashx");
				upload.UploadFinshed += delegate(object sender, UploadUtil.FilesUploadedArgs e) { imageIDs = e.ImageID; done.Set(); };
				upload.UploadError += delegate(object sender, UploadUtil.ErrorArgs e) { error = e.ErrorDescription; done.Set(); };
				upload.UploadFiles();

				// The event is set by either the finish or the error handler, so a timeout means
				// neither fired.
				Assert.True(done.WaitOne(30000), "the upload did not finish");
				Assert.Null(error);
				Assert.Equal(new int[] { 42 }, imageIDs);
				string name = Path.GetFileName(path);
				// The first part carries no UploadId yet, which leaves two spaces before its
				// length; the later parts echo "part.upload" from the first answer.
				Assert.Equal(new string[] { name + " session-1 1/3  65536", name + " session-1 2/3 part.upload 65536", name + " session-1 3/3 part.upload 18928" }, parts);
				Assert.Equal(data, received.ToArray());
			}
			finally {
				listener.Close();
				File.Delete(path);
			}
		}

		/// <summary>
		/// Binding to port 0 lets the system choose a port, which is then released for the
		/// HttpListener to take.
		/// </summary>
		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}

	/// <summary>
	/// 013's ExternDataService proxy and UploadUtil against the running site, as the uploader's host uses them.
	/// </summary>
	[Collection("Site")]
	public class UploaderSiteTests
	{
		private readonly SiteFixture mSite;
		/// <summary>
		/// Set by OnCompleted and by the upload handlers; each WaitOne consumes one Set.
		/// </summary>
		private readonly AutoResetEvent mDone = new AutoResetEvent(false);
		private System.ComponentModel.AsyncCompletedEventArgs mCompleted;

		public UploaderSiteTests(SiteFixture site)
		{
			mSite = site;
		}

		[Fact]
		public void AWrongPasswordIsRefused()
		{
			ExternDataServiceSoapClient client = NewClient();
			client.LoginAsync(SiteClient.Encrypt(mSite, SiteClient.Admin), SiteClient.Encrypt(mSite, "not the password"));
			// A refused login yields an empty or null session id rather than an error.
			Assert.True(string.IsNullOrEmpty(Wait<LoginCompletedEventArgs>().Result));
		}

		[Fact]
		public void TheAlbumsAreListed()
		{
			int album = SiteClient.LogOn(mSite, SiteClient.Admin).NewAlbum("Listed", SiteClient.RootAlbumId);
			ExternDataServiceSoapClient client = NewClient();
			LogOn(client);

			client.GetAlbumsAsync();
			List<string> albums = new List<string>();
			foreach (ExternAlbumData a in Wait<GetAlbumsCompletedEventArgs>().Result)
			{
				albums.Add(a.AlbumID + " " + a.Name + " " + a.ParentAlbumID);
			}
			Assert.Contains(album + " Listed " + SiteClient.RootAlbumId, albums);
			// The root album is listed with parent 0.
			Assert.Contains(SiteClient.RootAlbumId + " ImageVault 0", albums);
		}

		[Fact]
		public void AnUploadedFileIsFoundInItsAlbum()
		{
			int album = SiteClient.LogOn(mSite, SiteClient.Admin).NewAlbum("Uploads", SiteClient.RootAlbumId);
			ExternDataServiceSoapClient client = NewClient();
			string sessionId = LogOn(client);

			string path = Path.Combine(Path.GetTempPath(), "iv-uploaded-" + Guid.NewGuid().ToString("N") + ".png");
			File.WriteAllBytes(path, ServiceTests.NewImage(150, 90));
			List<int> imageIDs = null;
			string error = null;
			try
			{
				// UploadUtil gets an empty handler address below, so the site's address is set on
				// the application host first.
				Application.Current.Host.Source = new Uri("http://127.0.0.1:" + SiteFixture.HttpPort + "/");
				UploadUtil upload = new UploadUtil(new FileInfo[] { new FileInfo(path) }, sessionId, string.Empty);
				upload.UploadFinshed += delegate(object sender, UploadUtil.FilesUploadedArgs e) { imageIDs = e.ImageID; mDone.Set(); };
				upload.UploadError += delegate(object sender, UploadUtil.ErrorArgs e) { error = e.ErrorDescription; mDone.Set(); };
				upload.UploadFiles();
				Assert.True(mDone.WaitOne(60000), "the upload did not finish");
			}
			finally
			{
				File.Delete(path);
			}
			Assert.Null(error);
			// Read only after the error check, so a failed upload fails on the assertion rather
			// than on a null list.
			int image = imageIDs[0];

			// Puts the uploaded image in the new album, which the listing below then checks.
			client.UpdateImageAsync(image, album, null, null);
			Assert.True(Wait<UpdateImageCompletedEventArgs>().Result);
			client.GetImagesByAlbumAsync(album);
			List<string> files = new List<string>();
			foreach (ExternImageData file in Wait<GetImagesByAlbumCompletedEventArgs>().Result)
			{
				files.Add(file.ImageID + " " + file.OriginalFilename);
			}
			// The new album must hold exactly this one image, under the name it was uploaded with.
			Assert.Equal(new string[] { image + " " + Path.GetFileName(path) }, files);
		}

		private ExternDataServiceSoapClient NewClient()
		{
			// the service keeps the login in the forms and session cookies
			BasicHttpBinding binding = new BasicHttpBinding();
			binding.AllowCookies = true;
			ExternDataServiceSoapClient client = new ExternDataServiceSoapClient(binding,
				new EndpointAddress("http://127.0.0.1:" + SiteFixture.HttpPort + "/ImageStoreNET/WS/ExternDataService.asmx"));
			// All four completion events share one handler, so Wait<T> casts to the type of the
			// call last started.
			client.LoginCompleted += OnCompleted;
			client.GetAlbumsCompleted += OnCompleted;
			client.UpdateImageCompleted += OnCompleted;
			client.GetImagesByAlbumCompleted += OnCompleted;
			return client;
		}

		private string LogOn(ExternDataServiceSoapClient client)
		{
			client.LoginAsync(SiteClient.Encrypt(mSite, SiteClient.Admin), SiteClient.Encrypt(mSite, SiteClient.Password(mSite, SiteClient.Admin)));
			string sessionId = Wait<LoginCompletedEventArgs>().Result;
			Assert.False(string.IsNullOrEmpty(sessionId));
			return sessionId;
		}

		private void OnCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			mCompleted = e;
			mDone.Set();
		}

		/// <summary>
		/// Fails if no answer comes within 60 seconds or the call ended with an error, then returns
		/// the stored arguments as the expected type.
		/// </summary>
		private T Wait<T>() where T : System.ComponentModel.AsyncCompletedEventArgs
		{
			Assert.True(mDone.WaitOne(60000), "the service did not answer");
			Assert.Null(mCompleted.Error);
			return (T)mCompleted;
		}
	}
}
