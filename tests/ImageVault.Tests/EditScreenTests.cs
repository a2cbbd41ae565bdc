/*
 * Requests the site's edit-mode pages over HTTP through the shared SiteFixture and checks how far
 * each gets before a check stops it. A request without a login gets the no-access alert. An editor
 * logged on through SiteClient gets the licence message and no form. The admin-based effects
 * dialog redirects, and the pages outside BaseForm render their own form. GetResponse turns HTTP
 * error statuses back into responses, so statuses such as 302 can be asserted.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// The edit-mode screens in the running site: every page opens, and the rules the pages run before the
	/// licence check of BaseForm.OnLoad (or without it) answer. A request without a login comes from an
	/// anonymous visitor: EditBaseForm turns a visitor outside the ImageVault editor groups away before BaseForm's
	/// licence check, AdminBaseForm sends one outside the admin groups to NotAuthorized.aspx.
	/// </summary>
	[Collection("Site")]
	public class EditScreenTests
	{
		/// <summary>
		/// The English no-access text; the Swedish one is checked on its own.
		/// </summary>
		private const string NoAccess = "You have no access to ImageVault.";
		/// <summary>
		/// Text shown when the licence check fails, used to tell how far a page got.
		/// </summary>
		private const string LicenceMessage = "Cannot get publicKey resource";

		// The pages on EditBaseForm, at the paths (and in the letter case) the code links to them.
		private static readonly string[] EditorPages = new string[] {
			"ImageStoreNet/Edit/EditMainFrameset.aspx", "ImageStoreNET/Edit/EditMainToolbar.aspx", "ImageStoreNET/Edit/Top.aspx",
			"ImageStoreNET/Edit/menu2.aspx", "ImageStoreNET/Edit/Menu.aspx", "ImageStoreNET/Edit/EditTreeNodeProducer.aspx",
			"ImageStoreNET/Edit/EditAlbumPathProducer.aspx", "ImageStoreNET/Util/AlbumBrowserTreeNodeProducer.aspx",
			"ImageStoreNET/Edit/ShowImages.aspx", "ImageStoreNET/Edit/ShowImage2.aspx", "ImageStoreNET/Edit/showImage.aspx",
			"ImageStoreNET/Edit/editimage.aspx", "ImageStoreNET/Edit/EditImage2.aspx", "ImageStoreNET/Edit/EditImageImageList.aspx",
			"ImageStoreNET/Edit/Search.aspx", "ImageStoreNET/Edit/advsearchform.aspx", "ImageStoreNET/Edit/ActiveX.aspx",
			"ImageStoreNET/Edit/FileUpload.aspx", "ImageStoreNET/Edit/ChangeOriginal.aspx", "ImageStoreNET/Edit/DialogChangeOriginal.aspx",
			"ImageStoreNET/Edit/ChangeDataObjectOriginal.aspx", "ImageStoreNET/Edit/OriginalFrameSet.aspx", "ImageStoreNET/Edit/Default2.aspx",
			"ImageStoreNET/Edit/selectlinkproperties.aspx", "ImageStoreNET/Edit/selectthumbnaildimagesoptions.aspx", "ImageStoreNET/Edit/AddLinks.aspx",
			"ImageStoreNET/Controls/ImageMapPropertiesDialog.aspx", "ImageStoreNET/Edit/DialogEditImageControlImageDimensionsToBig.aspx",
			"ImageStoreNET/Edit/DialogDownloadFileSelectFormat.aspx", "ImageStoreNET/Controls/ConvertImageDialog.aspx",
			"ImageStoreNET/Edit/ImageEffectsDialog.aspx" };

		/// <summary>
		/// The running site shared by the "Site" collection; requests built by hand reach it
		/// through the static SiteFixture.HttpPort.
		/// </summary>
		private readonly SiteFixture mSite;

		public EditScreenTests(SiteFixture site)
		{
			mSite = site;
		}

		[Fact]
		public void EveryEditModePageOpens()
		{
			string body;
			foreach (string page in EditorPages)
			{
				// Every page answers 200 even when it refuses, so the body decides: either text
				// shows the page reached its checks. The query string gives pages that read an
				// image or album id something to read.
				Assert.True(HttpStatusCode.OK == mSite.Request("/" + page + "?imageId=1&albumId=1", null, out body), page + ": " + body);
				Assert.True(body.Contains(NoAccess) || body.Contains(LicenceMessage), page + ": " + body);
			}

			// The effects dialog is on AdminBaseForm.
			Assert.Equal(HttpStatusCode.Found, mSite.Request("/ImageStoreNET/Edit/EffectsSelect.aspx?ids=1", null, out body));

			// The pages outside BaseForm answer for themselves.
			Assert.Equal(HttpStatusCode.OK, mSite.Request("/ImageStoreNET/Edit/altText.aspx", null, out body));
			Assert.Contains("Alternative text", body);
			// These three pages are expected to render a post form with no login at all, as
			// nothing stops them first.
			foreach (string page in new string[] { "ImageStoreNET/Edit/CropZoomImagePopup.aspx?imageId=1&lang=en",
				"ImageStoreNET/Controls/ImageMapProperties1.aspx", "ImageStoreNET/Util/LinkEditor.aspx" })
			{
				Assert.True(HttpStatusCode.OK == mSite.Request("/" + page, null, out body), page + ": " + body);
				Assert.Contains("<form method=\"post\"", body);
			}
		}

		[Fact]
		public void AnEditorLoggedOnMeetsTheLicenceMessageAndNothingBehindIt()
		{
			// The admin logs on through the site's login, so the request passes the group check
			// and stops at the licence check.
			SiteClient editor = SiteClient.LogOn(mSite, SiteClient.Admin);
			foreach (string page in new string[] { "/ImageStoreNET/Edit/Top.aspx", "/ImageStoreNET/Edit/ShowImages.aspx?albumId=1" })
			{
				byte[] data;
				Assert.Equal(HttpStatusCode.OK, editor.Get(page, out data));
				string body = System.Text.Encoding.UTF8.GetString(data);
				Assert.Contains(LicenceMessage, body);
				// No form in the body shows the page stopped at the licence message and rendered
				// none of its content.
				Assert.DoesNotContain("<form", body);
			}
		}

		[Fact]
		public void AVisitorOutsideTheEditorGroupsIsTurnedAwayBeforeTheLicenceCheck()
		{
			string body;
			// Without a login the visitor is in no editor group.
			Assert.Equal(HttpStatusCode.OK, mSite.Request("/ImageStoreNET/Edit/Top.aspx", null, out body));
			// The refusal is a script alert followed by closing the window, and the licence text
			// is absent, so the group check ran first.
			Assert.Contains("alert(\"" + NoAccess, body);
			Assert.Contains("window.close();", body);
			Assert.DoesNotContain(LicenceMessage, body);
		}

		[Fact]
		public void TheIVLangCookieChoosesTheLanguageBeforeTheChecks()
		{
			// The same refused page in Swedish and in English, chosen only by the IVLang cookie.
			Assert.Contains("Du har inte tillgång till ImageVault.", Get("/ImageStoreNET/Edit/Top.aspx", "IVLang=sv"));
			Assert.Contains(NoAccess, Get("/ImageStoreNET/Edit/Top.aspx", "IVLang=en"));
		}

		[Fact]
		public void AVisitorOutsideTheAdminGroupsIsSentFromTheEffectsDialogToNotAuthorized()
		{
			// Built by hand so the redirect is not followed and its Location header can be read.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + SiteFixture.HttpPort + "/ImageStoreNET/Edit/EffectsSelect.aspx?ids=1");
			request.AllowAutoRedirect = false;
			using (HttpWebResponse response = GetResponse(request))
			{
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.EndsWith("/NotAuthorized.aspx?errorMessageId=1", response.Headers["Location"]);
			}
		}

		private static string Get(string path, string cookie)
		{
			// Sends the cookie header as given and returns the body once the status is 200.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + SiteFixture.HttpPort + path);
			request.Headers[HttpRequestHeader.Cookie] = cookie;
			using (HttpWebResponse response = GetResponse(request))
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				return reader.ReadToEnd();
			}
		}

		private static HttpWebResponse GetResponse(HttpWebRequest request)
		{
			// HttpWebRequest throws WebException for error statuses; when a response came back, it
			// is returned so the caller can check its status.
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				// With no response there was no HTTP answer at all, so there is nothing to return
				// and the error goes on.
				if (e.Response == null)
				{
					throw;
				}
				return (HttpWebResponse)e.Response;
			}
		}
	}
}
