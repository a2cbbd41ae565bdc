using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ImageStoreNET.WS;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// The web services and handlers of the running site, over HTTP, on data made through the services: the
	/// album tree, the image URLs, the uploads, the Office add-in's service and the cache invalidation between sites.
	/// </summary>
	[Collection("Site")]
	public class ServiceTests
	{
		// The SQL Server stand-in's port that Site.cs gives run.sh.
		private const string SiteDatabase = "Data Source=127.0.0.1,18433;Initial Catalog=ImageVault;User ID=sa;Password=imagevault";

		private readonly SiteFixture mSite;

		public ServiceTests(SiteFixture site)
		{
			mSite = site;
		}

		[Fact]
		public void TreeServiceListsTheChildrenOfAnAlbumToWhoMayViewThem()
		{
			SiteClient admin = SiteClient.LogOn(mSite, SiteClient.Admin);
			int parent = admin.NewAlbum("Trees", SiteClient.RootAlbumId);
			admin.NewAlbum("Oaks", parent);
			admin.NewAlbum("Birches", parent);

			// Script services wrap the answer in a "d" object, so the asserts search the raw JSON
			// text instead of parsing it.
			string children = admin.Json("TreeService.asmx/GetChildren", "{\"controlClientID\":\"tree\",\"parentAlbumID\":" + parent + ",\"requiredRightsToSelectAlbum\":16,\"adminMode\":false}");
			Assert.Contains("\"Name\":\"Birches\"", children);
			Assert.Contains("\"Name\":\"Oaks\"", children);
			Assert.Contains("\"HasViewRights\":true", children);

			// a visitor has no rights on them, an album that doesn't exist has no children
			string visitor = new SiteClient(mSite).Json("TreeService.asmx/GetChildren", "{\"controlClientID\":\"tree\",\"parentAlbumID\":" + parent + ",\"requiredRightsToSelectAlbum\":16,\"adminMode\":false}");
			// The children of the same album come back as an empty list for a caller without a
			// session cookie, not as an error.
			Assert.Contains("\"Items\":[]", visitor);
			string unknown = admin.Json("TreeService.asmx/GetChildren", "{\"controlClientID\":\"tree\",\"parentAlbumID\":999999,\"requiredRightsToSelectAlbum\":0,\"adminMode\":false}");
			Assert.Contains("\"Items\":[]", unknown);

			// a user without administrator rights on it can neither rename nor delete it
			SiteClient user = SiteClient.LogOn(mSite, SiteClient.User);
			// The answers of these two calls are ignored; the test only checks afterwards, as the
			// administrator, that the name and the children are unchanged.
			user.Json("TreeService.asmx/RenameAlbum", "{\"albumId\":" + parent + ",\"newName\":\"Bushes\"}");
			user.Json("TreeService.asmx/DeleteAlbum", "{\"albumId\":" + parent + ",\"deleteFilesAndSubAlbums\":true,\"forceDelete\":true}");
			Assert.Contains("Trees", admin.Json("TreeService.asmx/GetAlbumNamePath", "{\"albumId\":" + parent + "}"));
			Assert.Contains("\"Name\":\"Oaks\"", admin.Json("TreeService.asmx/GetChildren", "{\"controlClientID\":\"tree\",\"parentAlbumID\":" + parent + ",\"requiredRightsToSelectAlbum\":16,\"adminMode\":false}"));
		}

		[Fact]
		public void TheAlbumAdministrationIsForAdministratorsOnly()
		{
			SiteClient user = SiteClient.LogOn(mSite, SiteClient.User);
			string body;
			// The service refuses by throwing, which a script service answers with 500 and the
			// exception message in the body.
			Assert.Equal(HttpStatusCode.InternalServerError, user.Post("/ImageStoreNET/WS/Ajax/AjaxAlbumAdmin.asmx/NewAlbum", "application/json; charset=utf-8",
				"{\"parentAlbumId\":" + SiteClient.RootAlbumId + ",\"clientId\":\"c\"}", null, out body));
			Assert.Contains("Only administrators", body);
		}

		[Fact]
		public void ImageVaultFileHandlerServesAnImageInAConversionFormat()
		{
			SiteClient admin = SiteClient.LogOn(mSite, SiteClient.Admin);
			int album = admin.NewAlbum("Thumbnails", SiteClient.RootAlbumId);
			int image = admin.Upload("wide.png", NewImage(400, 200), 1);
			// UpdateImage puts the uploaded image into the new album, so the handler's view check
			// below is made on that album.
			Assert.Contains("<UpdateImageResult>true</UpdateImageResult>", admin.Soap("ExternDataService.asmx", "http://tempuri.org/", "UpdateImage",
				"<imageID>" + image + "</imageID><albumID>" + album + "</albumID>"));

			// the small thumbnail, 100 pixels at most
			string url = Regex.Match(admin.Json("AjaxLinkService.asmx/GetSmallThumbnailImageById", "{\"id\":" + image + "}"), "\"d\":\"([^\"]+)\"").Groups[1].Value;
			Assert.StartsWith("/ImageVaultFiles/id_" + image + "/", url);
			byte[] data;
			Assert.Equal(HttpStatusCode.OK, admin.Get(url, out data));
			using (System.Drawing.Image thumbnail = System.Drawing.Image.FromStream(new MemoryStream(data)))
			{
				// 400 x 200 scaled to the 100-pixel limit keeps the 2:1 ratio, giving 100 x 50.
				Assert.Equal(100, thumbnail.Width);
				Assert.Equal(50, thumbnail.Height);
			}

			// a visitor has no view rights on the album; there is no such file
			Assert.Equal(HttpStatusCode.Forbidden, new SiteClient(mSite).Get(url, out data));
			// An id that doesn't exist is refused with 403, the same as a file the caller may not
			// view.
			Assert.Equal(HttpStatusCode.Forbidden, admin.Get("/ImageVaultFiles/id_999999/cf_2/none.png", out data));

			// an edited copy: a visitor refused first doesn't refuse who may view it
			string edited = "edited-" + image + ".png";
			string editedFolder = Path.Combine(mSite.Root, "web/ImageStoreNET/Data/ImageDB/Edited");
			// The Edited folder may not exist on a new install, so the copy's folder is made
			// first.
			Directory.CreateDirectory(editedFolder);
			File.WriteAllBytes(Path.Combine(editedFolder, edited), NewImage(40, 20));
			Assert.Equal(HttpStatusCode.Forbidden, new SiteClient(mSite).Get("/ImageVaultFiles/id_" + image + "/st_edited/" + edited, out data));
			Assert.Equal(HttpStatusCode.OK, admin.Get("/ImageVaultFiles/id_" + image + "/st_edited/" + edited, out data));
		}

		[Fact]
		public void UploadHandlerStoresAFileSentInParts()
		{
			SiteClient admin = SiteClient.LogOn(mSite, SiteClient.Admin);
			byte[] file = NewImage(300, 120);
			int image = admin.Upload("parts.png", file, 3);
			Assert.True(image > 0);
			string stored = admin.Soap("DatabaseService.asmx", "http://imagestore.example/imagestorews", "GetImagePaths", "<ImageID>" + image + "</ImageID><SessionID>" + admin.SessionId + "</SessionID>");
			// The stored name is a generated alphanumeric name with the extension kept, not the
			// uploaded filename.
			Assert.Matches("<GetImagePathsResult>[A-Za-z0-9]+\\.png</GetImagePathsResult>", stored);

			// without a logged on session nothing is stored
			HttpStatusCode status;
			// A single part with no upload id; the null result means the answer carried no ImageId
			// header.
			string imageId = SiteClient.PostPart(mSite, "no-such-session", "parts.png", file, 1, 1, null, out status);
			Assert.NotEqual(HttpStatusCode.OK, status);
			Assert.Null(imageId);
		}

		[Fact]
		public void UploadServiceStoresAFileSentInChunks()
		{
			SiteClient admin = SiteClient.LogOn(mSite, SiteClient.Admin);
			byte[] file = NewImage(200, 100);
			string begin = admin.Soap("UploadService.asmx", "http://www.vendor.example/imagestorews", "BeginUpload", "<Filename>chunks.png</Filename><SessionID>" + admin.SessionId + "</SessionID>");
			string uploadId = Regex.Match(begin, "<BeginUploadResult>([^<]+)</BeginUploadResult>").Groups[1].Value;
			Assert.NotEqual("", uploadId);
			for (int offset = 0; offset < file.Length; offset += 1000)
			{
				// Every chunk is 1000 bytes except the last, which takes the rest.
				byte[] chunk = new byte[Math.Min(1000, file.Length - offset)];
				Array.Copy(file, offset, chunk, 0, chunk.Length);
				Assert.Contains("<UploadChunkResult>true</UploadChunkResult>", admin.Soap("UploadService.asmx", "http://www.vendor.example/imagestorews", "UploadChunk",
					"<UploadID>" + uploadId + "</UploadID><DataBuffer>" + Convert.ToBase64String(chunk) + "</DataBuffer><SessionID>" + admin.SessionId + "</SessionID>"));
			}
			string finalized = admin.Soap("UploadService.asmx", "http://www.vendor.example/imagestorews", "FinalizeUpload", "<UploadID>" + uploadId + "</UploadID><SessionID>" + admin.SessionId + "</SessionID>");
			// int.Parse fails the test with a FormatException if the answer holds no numeric
			// FinalizeUploadResult.
			int image = int.Parse(Regex.Match(finalized, "<FinalizeUploadResult>(\\d+)</FinalizeUploadResult>").Groups[1].Value);

			string information = admin.Json("AjaxImageService.asmx/GetFileInformation", "{\"fileIDs\":[" + image + "],\"conversionFormatID\":0,\"webSafe\":false,\"applySizeRestriction\":false}");
			Assert.Contains("\"OriginalFilename\":\"chunks.png\"", information);

			// an unknown session is refused
			Assert.Contains("is not authenticated", admin.Soap("UploadService.asmx", "http://www.vendor.example/imagestorews", "BeginUpload", "<Filename>chunks.png</Filename><SessionID>no-such-session</SessionID>"));
		}

		[Fact]
		public void ExternDataServiceLogsInAndListsTheAlbums()
		{
			SiteClient admin = SiteClient.LogOn(mSite, SiteClient.Admin);
			Assert.NotEmpty(admin.SessionId);
			int album = admin.NewAlbum("Office", SiteClient.RootAlbumId);
			string albums = admin.Soap("ExternDataService.asmx", "http://tempuri.org/", "GetAlbums", "");
			// AlbumID and Name must be adjacent in this order in the answer for the match to hold.
			Assert.Contains("<AlbumID>" + album + "</AlbumID><Name>Office</Name>", albums);
			Assert.Contains("<Name>ImageVault</Name>", albums);

			// a wrong password logs no one on; not logged on, the albums are not listed
			SiteClient stranger = new SiteClient(mSite);
			Assert.DoesNotContain("<LoginResult>", stranger.Soap("ExternDataService.asmx", "http://tempuri.org/", "Login",
				"<username>" + SiteClient.Encrypt(mSite, SiteClient.Admin) + "</username><password>" + SiteClient.Encrypt(mSite, "wrong") + "</password>"));
			string refused = stranger.Soap("ExternDataService.asmx", "http://tempuri.org/", "GetAlbums", "");
			// Without a session the service answers a SOAP fault whose text names
			// SecurityException.
			Assert.Contains("SecurityException", refused);
			Assert.DoesNotContain("<AlbumID>", refused);
		}

		[Fact]
		public void ACacheRemoveOfAnotherSiteReachesTheSitesCache()
		{
			SiteClient admin = SiteClient.LogOn(mSite, SiteClient.Admin);
			int album = admin.NewAlbum("Cached", SiteClient.RootAlbumId);
			// This first read fills the site's cache, so the direct update below is not seen until
			// the cache entry is removed.
			Assert.Equal("Cached", AlbumNameInTree(admin, album));

			// another site sharing the database renames the album
			Guid databaseGuid;
			using (SqlConnection connection = new SqlConnection(SiteDatabase))
			{
				connection.Open();
				new SqlCommand("UPDATE IS_Albums SET AlbumName = N'Renamed' WHERE Album_id = " + album, connection).ExecuteNonQuery();
				// The setting is stored as text; the cast fails if it is stored with another type.
				databaseGuid = new Guid((string)new SqlCommand("SELECT [Value] FROM IS_GlobalSettings WHERE [Key] = 'DatabaseGuid'", connection).ExecuteScalar());
			}
			Assert.Equal("Cached", AlbumNameInTree(admin, album));

			// a sender that is no remote site of the site's cache listeners is not listened to (CacheService), nor a site
			// of another database (AuthenticationService, through its CacheClient)
			string remove = "<type>6</type><id>" + album + "</id>";
			// SoapFrom's answer holds the raw status line, so "200 OK" shows the call was accepted
			// while the unchanged name shows it was ignored.
			Assert.Contains("200 OK", SoapFrom("127.0.0.2", "CacheService.asmx", "http://schemas.episerver.com/WebServices/v4/", "Remove", remove));
			Assert.Equal("Cached", AlbumNameInTree(admin, album));
			CacheClient client = new CacheClient("http://127.0.0.1:" + SiteFixture.HttpPort, "other site", "", "");
			// A new Guid stands for a database other than the site's.
			client.Remove(Guid.NewGuid(), 6, album, null);
			Assert.Equal("Cached", AlbumNameInTree(admin, album));

			// the remote site of web.config's cache listeners is (at 127.0.0.1), and so is a site of the same database
			admin.Soap("CacheService.asmx", "http://schemas.episerver.com/WebServices/v4/", "Remove", remove);
			Assert.Equal("Renamed", AlbumNameInTree(admin, album));
			using (SqlConnection connection = new SqlConnection(SiteDatabase))
			{
				connection.Open();
				// A second rename before the CacheClient call, so its effect can be told apart
				// from the earlier Remove.
				new SqlCommand("UPDATE IS_Albums SET AlbumName = N'Renamed again' WHERE Album_id = " + album, connection).ExecuteNonQuery();
			}
			// The same database Guid as the site's, read above from IS_GlobalSettings.
			client.Remove(databaseGuid, 6, album, null);
			Assert.Equal("Renamed again", AlbumNameInTree(admin, album));
		}

		/// <summary>
		/// Calls a method of a SOAP service under ImageStoreNET/WS from another address of this machine; returns the answer
		/// </summary>
		private static string SoapFrom(string address, string service, string ns, string method, string parameters)
		{
			// The SOAPAction below is ns + method with no separator, so ns must end with a slash.
			byte[] envelope = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" +
				method + " xmlns=\"" + ns + "\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>");
			// Binding the local end to the given loopback address makes the site see that address
			// as the sender; HttpWebRequest can't choose it.
			using (TcpClient tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0)))
			{
				tcp.Connect(IPAddress.Loopback, SiteFixture.HttpPort);
				NetworkStream stream = tcp.GetStream();
				// HTTP/1.0 makes the server close the connection after the answer, which lets
				// ReadToEnd return; the returned text includes the status line and headers.
				byte[] head = Encoding.ASCII.GetBytes("POST /ImageStoreNET/WS/" + service + " HTTP/1.0\r\nHost: 127.0.0.1\r\nContent-Type: text/xml; charset=utf-8\r\nSOAPAction: \"" +
					ns + method + "\"\r\nContent-Length: " + envelope.Length + "\r\n\r\n");
				stream.Write(head, 0, head.Length);
				stream.Write(envelope, 0, envelope.Length);
				return new StreamReader(stream).ReadToEnd();
			}
		}

		private static string AlbumNameInTree(SiteClient client, int album)
		{
			string single = client.Json("TreeService.asmx/GetSingleAlbum", "{\"controlClientID\":\"tree\",\"albumID\":" + album + ",\"requiredRightsToSelectAlbum\":0,\"adminMode\":true}");
			// An empty string when the answer holds no Name.
			return Regex.Match(single, "\"Name\":\"([^\"]*)\"").Groups[1].Value;
		}

		/// <summary>
		/// A PNG image of the given size
		/// </summary>
		public static byte[] NewImage(int width, int height)
		{
			// A new Bitmap is fully transparent black, so only the size varies between images.
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}
	}

	/// <summary>
	/// A visitor of the running site: keeps the forms and session cookies, calls the Ajax services (JSON) and the SOAP
	/// services, logs on through ExternDataService as the uploader does and uploads to uploadhandler.ashx.
	/// </summary>
	public class SiteClient
	{
		/// <summary>The root album that the install script adds</summary>
		public const int RootAlbumId = 1;
		/// <summary>The site's users (web.config's forms credentials): an administrator and a user in no ImageVault group</summary>
		public const string Admin = "ivadmin";
		public const string User = "ivuser";

		private readonly SiteFixture mSite;
		/// <summary>
		/// A client keeps the forms and session cookies across its calls; a new SiteClient has
		/// none, which is how the tests act as a visitor.
		/// </summary>
		private readonly CookieContainer mCookies = new CookieContainer();
		public string SessionId;

		public SiteClient(SiteFixture site)
		{
			mSite = site;
		}

		/// <summary>
		/// Logs the user on through ExternDataService.Login with the password web.config gives it
		/// </summary>
		public static SiteClient LogOn(SiteFixture site, string user)
		{
			SiteClient client = new SiteClient(site);
			string login = client.Soap("ExternDataService.asmx", "http://tempuri.org/", "Login",
				"<username>" + Encrypt(site, user) + "</username><password>" + Encrypt(site, Password(site, user)) + "</password>");
			// The match is empty when the answer holds no LoginResult, as with a refused login,
			// and the assert then fails.
			client.SessionId = Regex.Match(login, "<LoginResult>([^<]+)</LoginResult>").Groups[1].Value;
			Assert.NotEqual("", client.SessionId);
			return client;
		}

		/// <summary>
		/// A new album (named name and a unique suffix) under the parent, on which the administrators get all rights, as the
		/// album administration makes it
		/// </summary>
		public int NewAlbum(string name, int parent)
		{
			string saved = Json("AjaxAlbumAdmin.asmx/SaveAlbum", "{\"albumId\":0,\"parentId\":" + parent + ",\"albName\":\"" + name +
				"\",\"albDesc\":\"\",\"mataDataList\":[],\"conversionList\":[],\"notifyDaysBefor\":\"\",\"sizeRestriction\":0}");
			int album = int.Parse(Regex.Match(saved, "\"AlbumID\":(\\d+)").Groups[1].Value);
			// The rights are set in a second call because the album's id is only known once
			// SaveAlbum answers.
			Json("AjaxAlbumAdmin.asmx/SaveRights", "{\"albumId\":" + album + ",\"rightsList\":[\"type_group:name_Administrators:63\"],\"recursive\":false}");
			return album;
		}

		/// <summary>
		/// Uploads a file in parts to the upload handler, as 013's UploadUtil does; returns the id of the new file
		/// </summary>
		public int Upload(string filename, byte[] data, int parts)
		{
			string uploadId = null;
			// The part size is rounded up, e.g. 1000 bytes in 3 parts gives 334, 334 and 332;
			// parts must be at least 1, and with more parts than bytes a late part's length turns
			// negative and the array allocation throws.
			int partSize = (data.Length + parts - 1) / parts;
			for (int part = 1; part <= parts; part++)
			{
				byte[] chunk = new byte[Math.Min(partSize, data.Length - (part - 1) * partSize)];
				Array.Copy(data, (part - 1) * partSize, chunk, 0, chunk.Length);
				HttpStatusCode status;
				string answer = PostPart(mSite, SessionId, filename, chunk, part, parts, uploadId, out status);
				Assert.Equal(HttpStatusCode.OK, status);
				if (part < parts)
				{
					// Each answer but the last gives the upload id that goes with the next part;
					// the first part is sent without one.
					uploadId = answer;
				}
				else
				{
					return int.Parse(answer);
				}
			}
			// Reached only when parts is less than 1.
			return 0;
		}

		/// <summary>
		/// Posts a part of a file to uploadhandler.ashx; returns the UploadId (ImageId after the last part) it answers
		/// </summary>
		public static string PostPart(SiteFixture site, string sessionId, string filename, byte[] data, int part, int parts, string uploadId, out HttpStatusCode status)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + SiteFixture.HttpPort + "/uploadhandler.ashx");
			request.Method = "POST";
			request.AllowAutoRedirect = false;
			request.ContentType = "multipart/form-data";
			// The session, filename and part numbers go in headers; the body holds only the part's
			// raw bytes.
			request.Headers["SessionId"] = sessionId;
			request.Headers["Filename"] = filename;
			request.Headers["PartNo"] = part.ToString();
			request.Headers["NoOfParts"] = parts.ToString();
			if (uploadId != null)
			{
				request.Headers["UploadId"] = uploadId;
			}
			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(data, 0, data.Length);
			}
			using (HttpWebResponse response = GetResponse(request))
			{
				status = response.StatusCode;
				// The header name depends on whether this is the last part; null when the answer
				// has no such header, as when the session is refused.
				return response.Headers[part < parts ? "UploadId" : "ImageId"];
			}
		}

		/// <summary>
		/// Calls a method of an Ajax script service (under ImageStoreNET/WS/Ajax) with JSON; returns the answer
		/// </summary>
		public string Json(string serviceMethod, string json)
		{
			string body;
			Post("/ImageStoreNET/WS/Ajax/" + serviceMethod, "application/json; charset=utf-8", json, null, out body);
			return body;
		}

		/// <summary>
		/// Calls a method of a SOAP service under ImageStoreNET/WS; returns the answer (a fault too)
		/// </summary>
		public string Soap(string service, string ns, string method, string parameters)
		{
			string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" +
				method + " xmlns=\"" + ns + "\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>";
			string body;
			Post("/ImageStoreNET/WS/" + service, "text/xml; charset=utf-8", envelope, ns.TrimEnd('/') + "/" + method, out body);
			return body;
		}

		public HttpStatusCode Post(string path, string contentType, string content, string soapAction, out string body)
		{
			HttpWebRequest request = NewRequest(path);
			request.Method = "POST";
			request.ContentType = contentType;
			if (soapAction != null)
			{
				request.Headers["SOAPAction"] = "\"" + soapAction + "\"";
			}
			byte[] data = Encoding.UTF8.GetBytes(content);
			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(data, 0, data.Length);
			}
			using (HttpWebResponse response = GetResponse(request))
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				body = reader.ReadToEnd();
				return response.StatusCode;
			}
		}

		public HttpStatusCode Get(string path, out byte[] data)
		{
			using (HttpWebResponse response = GetResponse(NewRequest(path)))
			using (MemoryStream memory = new MemoryStream())
			{
				response.GetResponseStream().CopyTo(memory);
				data = memory.ToArray();
				return response.StatusCode;
			}
		}

		private HttpWebRequest NewRequest(string path)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + SiteFixture.HttpPort + path);
			// A redirect comes back as its own status instead of being followed, so the tests see
			// what the site answered.
			request.AllowAutoRedirect = false;
			request.CookieContainer = mCookies;
			return request;
		}

		private static HttpWebResponse GetResponse(HttpWebRequest request)
		{
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				// Error statuses arrive as a WebException that carries the response; only a
				// failure with no response at all, such as a refused connection, is rethrown.
				if (e.Response == null)
				{
					throw;
				}
				return (HttpWebResponse)e.Response;
			}
		}

		/// <summary>
		/// A login field as ExternDataService decrypts it: TripleDES with the CryptoKey and CryptoIV of web.config, in base64
		/// </summary>
		public static string Encrypt(SiteFixture site, string text)
		{
			// The provider's default mode and padding (CBC, PKCS7) must match the service's
			// decryption; the key from web.config must decode to 16 or 24 bytes.
			TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
			provider.Key = Convert.FromBase64String(CryptoKey(site));
			provider.IV = Convert.FromBase64String(CryptoIV(site));
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(provider.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
		}

		public static string CryptoKey(SiteFixture site)
		{
			return WebConfig(site).SelectSingleNode("/configuration/se.beldavia.epiServer.extensions/imageVault/@CryptoKey").Value;
		}

		public static string CryptoIV(SiteFixture site)
		{
			return WebConfig(site).SelectSingleNode("/configuration/se.beldavia.epiServer.extensions/imageVault/@CryptoIV").Value;
		}

		public static string ServiceCryptoKey(SiteFixture site)
		{
			return WebConfig(site).SelectSingleNode("/configuration/se.beldavia.epiServer.extensions/imageVault/@ServiceCryptoKey").Value;
		}

		/// <summary>
		/// The password web.config's forms credentials give the user
		/// </summary>
		public static string Password(SiteFixture site, string user)
		{
			// SelectSingleNode gives null for a user not in the credentials, and .Value then
			// throws.
			return WebConfig(site).SelectSingleNode("/configuration/system.web/authentication/forms/credentials/user[@name='" + user + "']/@password").Value;
		}

		private static XmlDocument WebConfig(SiteFixture site)
		{
			XmlDocument config = new XmlDocument();
			// The file is read again on each call; nothing is cached between calls.
			config.Load(Path.Combine(Path.Combine(site.Root, "web"), "web.config"));
			return config;
		}
	}
}
