using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
				for (int partNo = 1; partNo <= 3; partNo++) {
					HttpListenerContext context = listener.GetContext();
					NameValueCollection headers = context.Request.Headers;
					parts.Add(headers["Filename"] + " " + headers["SessionId"] + " " + headers["PartNo"] + "/" + headers["NoOfParts"] + " " +
						headers["UploadId"] + " " + context.Request.ContentLength64);
					context.Request.InputStream.CopyTo(received);
					context.Response.AddHeader(partNo < 3 ? "UploadId" : "ImageId", partNo < 3 ? "part.upload" : "42");
					context.Response.Close();
				}
			});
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

				Assert.True(done.WaitOne(30000), "the upload did not finish");
				Assert.Null(error);
				Assert.Equal(new int[] { 42 }, imageIDs);
				string name = Path.GetFileName(path);
				Assert.Equal(new string[] { name + " session-1 1/3  65536", name + " session-1 2/3 part.upload 65536", name + " session-1 3/3 part.upload 18928" }, parts);
				Assert.Equal(data, received.ToArray());
			}
			finally {
				listener.Close();
				File.Delete(path);
			}
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
