/*
 * Checks the running site's admin, shopping, database updater, launcher, error and help pages over
 * HTTP, and checks its database directly over SQL. Every test uses the one SiteFixture from the
 * "Site" collection. That fixture supplies the port and a Request call that returns the status and
 * body. Send skips the fixture so that a redirect can be seen as it comes. PostDatabaseUpdater
 * must fetch the updater page before posting to it, because the post needs the page's own hidden
 * fields. The install test drops a procedure first, then presses the updater's button and expects
 * the procedure to be back.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// The admin screens and the remaining pages in the running site: every page opens, and the pages outside
	/// BaseForm run for real (the database updater installs the scripts again and runs the scheduled jobs by hand). The site
	/// has no login: AdminBaseForm sends the anonymous visitor to NotAuthorized.aspx, which shows BaseForm's licence
	/// message; EditBaseForm (the shopping pages) turns the visitor away before the licence check.
	/// </summary>
	[Collection("Site")]
	public class AdminScreenTests
	{
		private const string LicenceMessage = "Cannot get publicKey resource";
		/// <summary>
		/// Text shown to a visitor who is turned away, such as on the shopping pages or
		/// Edit/Top.aspx before a login.
		/// </summary>
		private const string NoAccess = "You have no access to ImageVault.";
		// The SQL Server stand-in's port that Site.cs gives run.sh.
		private const string SiteDatabase = "Data Source=127.0.0.1,18433;Initial Catalog=ImageVault;User ID=sa;Password=imagevault";

		// The pages on AdminBaseForm, at the paths of their markup (the site's file names are case sensitive until ASP.NET has
		// compiled the folder).
		private static readonly string[] AdminPages = new string[] {
			"Admin/Default.aspx", "Admin/AlbumFrameset.aspx?AlbumAdminMode=Albums", "Admin/AlbumTreeForm.aspx", "Admin/AlbumTopForm.aspx",
			"Admin/AdminTreeNodeProducer.aspx?getNodes=1", "Admin/AdminAlbumPathProducer.aspx?albumId=1", "Admin/AlbumAdmin.aspx?albumId=1",
			"Admin/Albums.aspx?albumId=1", "Admin/Filler.aspx", "Admin/AlbumAdministration.aspx", "Admin/RightsAndSettings.aspx?albumId=1",
			"Admin/DialogSelectUsersOrGroups.aspx", "Admin/Categories.aspx", "Admin/MetaData.aspx", "Admin/ConversionFormatForm.aspx",
			"Admin/FormatInfoFix.aspx" };

		// The pages on EditBaseForm.
		private static readonly string[] ShoppingPages = new string[] {
			"Edit/shoppingcart.aspx", "Edit/FinishOrder.aspx", "Edit/OrderList.aspx", "Edit/ShowOrder.aspx?orderId=1" };

		/// <summary>
		/// Shared by every test in the class, so requests in one test can change what the site
		/// holds for the others.
		/// </summary>
		private readonly SiteFixture mSite;

		public AdminScreenTests(SiteFixture site)
		{
			mSite = site;
		}

		[Fact]
		public void EveryPageOpens()
		{
			string body;
			// Each admin page must answer 302 with a Location ending in the NotAuthorized path.
			// Send is used because following the redirect would hide that 302.
			foreach (string page in AdminPages)
			{
				using (HttpWebResponse response = Send("/ImageStoreNET/" + page))
				{
					// The message names the page, so a failure shows which page of the list broke.
					Assert.True(HttpStatusCode.Found == response.StatusCode, page + ": " + response.StatusCode);
					Assert.EndsWith("/NotAuthorized.aspx?errorMessageId=1", response.Headers["Location"]);
				}
			}
			// BaseForm.RedirectToNotAuthorizedPage's path (BASEPATH "ImageStoreNet/")
			foreach (string page in new string[] { "ImageStoreNet/NotAuthorized.aspx?errorMessageId=1", "ImageStoreNET/ViewAdminSettingsTest.aspx" })
			{
				// "ImageStoreNet" is lower-case 'n' here, in the letter case of the redirect path,
				// not the "ImageStoreNET" used elsewhere.
				Assert.True(HttpStatusCode.OK == mSite.Request("/" + page, null, out body), page + ": " + body);
				Assert.Contains(LicenceMessage, body);
			}
			foreach (string page in ShoppingPages)
			{
				Assert.True(HttpStatusCode.OK == mSite.Request("/ImageStoreNET/" + page, null, out body), page + ": " + body);
				// Either message passes, because a shopping page may answer with the no-access
				// text or with the licence text.
				Assert.True(body.Contains(NoAccess) || body.Contains(LicenceMessage), page + ": " + body);
			}

			// The pages outside BaseForm answer for themselves.
			Assert.Contains("Scheduled jobs", Get("/ImageStoreNET/Admin/DataBaseUpdater.aspx"));
			Assert.Contains("No remote sites specified", Get("/ImageStoreNET/Admin/TestRemoteSites.aspx"));
			Assert.Contains("An error has occurred", Get("/ImageStoreNET/error.aspx"));
			Assert.Contains("<p>ImageVault", Get("/ImageStoreNET/IvLauncher.aspx"));
			Assert.Contains("<h1>The image editor</h1>", Get("/ImageStoreNET/IVBuiltInHelp/English/Editor.aspx"));
			Assert.Contains("<h1>Bildredigeraren</h1>", Get("/ImageStoreNET/IVBuiltInHelp/Svenska/editor.aspx"));
			Assert.Contains("<h1>Conversion formats</h1>", Get("/ImageStoreNET/IVBuiltInHelp/FormatAdmin.aspx"));
		}

		[Fact]
		public void PagesOpenInTheLetterCaseTheCodeLinksThem()
		{
			string body;
			// The same shopping pages in other letter cases. Each must still answer 200 with the
			// no-access text.
			foreach (string page in new string[] { "ImageStoreNET/Edit/shoppingCart.aspx", "ImageStoreNET/Edit/ShoppingCart.aspx",
				"ImageStoreNET/Edit/finishOrder.aspx", "ImageStoreNET/Edit/orderlist.aspx", "ImageStoreNET/Edit/showOrder.aspx?orderId=1" })
			{
				Assert.True(HttpStatusCode.OK == mSite.Request("/" + page, null, out body), page + ": " + body);
				Assert.Contains(NoAccess, body);
			}
			// A path written all in lower case must still reach the admin page and get its 302.
			using (HttpWebResponse response = Send("/imagestorenet/admin/albumadministration.aspx"))
			{
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			}
		}

		[Fact]
		public void DatabaseUpdaterRunsTheCleanupJob()
		{
			string result = PostDatabaseUpdater("bu_cleanupJob");
			Assert.StartsWith("CleanupJob finished", result);
		}

		[Fact]
		public void DatabaseUpdaterRunsTheShoppingJob()
		{
			string result = PostDatabaseUpdater("bu_shoppingJob");
			Assert.StartsWith("ShoppingJob finished OK.", result);
		}

		[Fact]
		public void DatabaseUpdaterInstallsTheScriptsBesideItAgain()
		{
			// Dropping the procedure first means the test passes only if the updater really
			// creates it again. The null check proves the drop worked.
			ExecuteSql("DROP PROCEDURE spDeliverOrder");
			Assert.Null(ProcedureId("spDeliverOrder"));

			// "Button1" is the updater's install button. Its result label must read exactly
			// "Update done".
			Assert.Equal("Update done", PostDatabaseUpdater("Button1"));

			Assert.NotNull(ProcedureId("spDeliverOrder"));
		}

		[Fact]
		public void TestRemoteSitesSaysThatNoneIsConfigured()
		{
			string body = Get("/ImageStoreNET/Admin/TestRemoteSites.aspx");
			Assert.Contains("<span id=\"OutuptLabel\">No remote sites specified</span>", body);
		}

		[Fact]
		public void IvLauncherLogsInOnlyWithAKeyOfTheSitesCryptoUtil()
		{
			// One client is used for all the requests that follow, so a login made through the
			// launcher shows up in its later Top.aspx requests.
			SiteClient visitor = new SiteClient(mSite);
			// A key that doesn't decrypt still gets the launcher page, but Top.aspx still turns
			// the visitor away. So a bad key gives no login.
			Assert.Contains("<p>ImageVault", Get(visitor, "/ImageStoreNET/IvLauncher.aspx?key=" + HttpUtility.UrlEncode("not a key")));
			Assert.Contains(NoAccess, Get(visitor, "/ImageStoreNET/Edit/Top.aspx"));

			// The key is built the way the site expects, from the service's crypto key and the
			// admin user's password.
			string key = new CryptoUtil(SiteClient.ServiceCryptoKey(mSite)).EncryptIdentity(SiteClient.Admin, SiteClient.Password(mSite, SiteClient.Admin));
			Assert.Contains("<p>ImageVault", Get(visitor, "/ImageStoreNET/IvLauncher.aspx?key=" + HttpUtility.UrlEncode(key)));
			Assert.Contains(LicenceMessage, Get(visitor, "/ImageStoreNET/Edit/Top.aspx"));

			// each key of the same identity is another string, and each logs in
			string second = new CryptoUtil(SiteClient.ServiceCryptoKey(mSite)).EncryptIdentity(SiteClient.Admin, SiteClient.Password(mSite, SiteClient.Admin));
			// Encrypting the same identity twice gives different strings, so the encryption is not
			// deterministic.
			Assert.NotEqual(key, second);
			// A fresh client, so the login checked next can only come from the second key and not
			// from the first one.
			visitor = new SiteClient(mSite);
			Assert.Contains("<p>ImageVault", Get(visitor, "/ImageStoreNET/IvLauncher.aspx?key=" + HttpUtility.UrlEncode(second)));
			Assert.Contains(LicenceMessage, Get(visitor, "/ImageStoreNET/Edit/Top.aspx"));
		}

		[Fact]
		public void ErrorPageAnswers()
		{
			Assert.Contains("The request could not be completed.", Get("/ImageStoreNET/error.aspx"));
		}

		[Fact]
		public void HelpPagesShowTheirText()
		{
			Assert.Contains("Crop", Get("/ImageStoreNET/IVBuiltInHelp/English/Editor.aspx"));
			Assert.Contains("Beskär", Get("/ImageStoreNET/IVBuiltInHelp/Svenska/editor.aspx"));
			Assert.Contains("Keep aspect ratio", Get("/ImageStoreNET/IVBuiltInHelp/FormatAdmin.aspx"));
		}

		/// <summary>
		/// Presses a button of the database updater (a postback with the page's view state) and returns its result label.
		/// </summary>
		private string PostDatabaseUpdater(string button)
		{
			// The GET supplies the view state and event validation that the postback must send
			// back.
			string page = Get("/ImageStoreNET/Admin/DataBaseUpdater.aspx");
			string form = "__VIEWSTATE=" + HttpUtility.UrlEncode(HiddenField(page, "__VIEWSTATE"))
				+ "&__EVENTVALIDATION=" + HttpUtility.UrlEncode(HiddenField(page, "__EVENTVALIDATION"))
				+ "&" + button + "=" + HttpUtility.UrlEncode(button);
			string body;
			Assert.Equal(HttpStatusCode.OK, mSite.Request("/ImageStoreNET/Admin/DataBaseUpdater.aspx", form, out body));
			// Singleline lets the label's text span several lines, and the lazy match stops at the
			// label's first closing span.
			Match result = Regex.Match(body, "<span id=\"la_result\">(.*?)</span>", RegexOptions.Singleline);
			Assert.True(result.Success, body);
			return result.Groups[1].Value;
		}

		private static string HiddenField(string page, string name)
		{
			// The pattern expects id before value in the tag. When the field is missing the result
			// is empty, and the post goes out without a usable value.
			Match field = Regex.Match(page, "id=\"" + name + "\" value=\"([^\"]*)\"");
			return field.Success ? field.Groups[1].Value : "";
		}

		private static void ExecuteSql(string sql)
		{
			using (SqlConnection connection = new SqlConnection(SiteDatabase))
			using (SqlCommand cmd = new SqlCommand(sql, connection))
			{
				connection.Open();
				cmd.ExecuteNonQuery();
			}
		}

		private static object ProcedureId(string name)
		{
			using (SqlConnection connection = new SqlConnection(SiteDatabase))
			using (SqlCommand cmd = new SqlCommand("SELECT OBJECT_ID('" + name + "')", connection))
			{
				connection.Open();
				object id = cmd.ExecuteScalar();
				// OBJECT_ID gives SQL NULL when no procedure has that name. ExecuteScalar returns
				// that as DBNull, which is turned into null here for Assert.Null and
				// Assert.NotNull.
				return id == DBNull.Value ? null : id;
			}
		}

		private string Get(string path)
		{
			string body;
			// Any status other than 200 fails the test and shows the path and the body.
			Assert.True(HttpStatusCode.OK == mSite.Request(path, null, out body), path + ": " + body);
			return body;
		}

		private static string Get(SiteClient client, string path)
		{
			byte[] data;
			Assert.Equal(HttpStatusCode.OK, client.Get(path, out data));
			// The client's raw bytes are read as UTF-8, so the Swedish help text compares as
			// characters.
			return Encoding.UTF8.GetString(data);
		}

		/// <summary>
		/// Requests a path of the site and returns the response as it comes (redirects are not followed).
		/// </summary>
		private static HttpWebResponse Send(string path)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + SiteFixture.HttpPort + path);
			// Without this, a 302 would be followed and the test would see the target page
			// instead.
			request.AllowAutoRedirect = false;
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				// GetResponse throws for error statuses but still carries the response. Only a
				// failure with no response at all, such as no connection, is rethrown.
				if (e.Response == null)
				{
					throw;
				}
				return (HttpWebResponse)e.Response;
			}
		}
	}
}
