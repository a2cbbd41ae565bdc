/*
 * Checks the link editor at three levels. First, pages are fetched from the site shared through
 * the "Site" collection's SiteFixture. Second, plug-in objects are created and their properties
 * read directly. Third, the editor tool attributes and the tool validator are checked as the HTML
 * editor sees them. EditedImage is the single ImageVault link used throughout: both plug-ins must
 * accept it and show "[Edited image]" for it, and each rejects an ordinary URL. Get fails the test
 * unless the request returns 200 OK.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using DradeRa.Edit.Beldavia.DradeRa;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Editor.Tools;
using EPiServer.PlugIn;
using ImageStoreNET.Classes.Data;
using ImageVaultLinkEditorPlugin;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>
	/// The link editor DradeRa (012) with ImageVault's plug-ins (004): the dialog in the running site, the plug-ins'
	/// output for a link, and the editor tools in the EPiServer stand-in's HTML editor.
	/// </summary>
	[Collection("Site")]
	public class LinkEditorTests
	{
		/// <summary>
		/// This link goes into the dialog's query string and into both plug-ins' ValidateURL,
		/// DisplayValue and hidden-input checks.
		/// </summary>
		private const string EditedImage = "/ImageVaultFiles/id_0/cf_3/st_edited/portrait.jpg";
		private readonly SiteFixture mSite;

		public LinkEditorTests(SiteFixture site)
		{
			mSite = site;
		}

		private string Get(string path)
		{
			string html;
			// Request hands back the response body through the out parameter and returns the
			// status code.
			Assert.Equal(HttpStatusCode.OK, mSite.Request("/" + path, null, out html));
			return html;
		}

		#region The dialog (edit/Beldavia/DradeRa/DradeRa.aspx) in the site

		[Fact]
		public void DialogListsThePluginsOfBinDradeRaPlugins()
		{
			// The plug-in DLL must be in the web folder's bin/DradeRaPlugins for the dialog to
			// list it, so a missing build fails here first.
			Assert.True(File.Exists(Path.Combine(InstallerTests.RepositoryFolder, "web/bin/DradeRaPlugins/ImageVaultLinkEditorPlugin.dll")));

			// The link is URL-encoded so its slashes and segments reach the dialog as one url
			// parameter.
			string html = Get("edit/Beldavia/DradeRa/DradeRa.aspx?PageFolderID=3&url=" + HttpUtility.UrlEncode(EditedImage));

			Assert.Contains("<label for=\"linkRadioImageVaultLinkEditorInformationImagePlugin\">ImageVault image</label>", html);
			Assert.Contains("<label for=\"targetRadioImageVaultLinkEditorTargetImagePlugin\">ImageVault file</label>", html);
			// the link is an ImageVault file: the target plug-in takes it, on the file tab
			Assert.Contains("id=\"targetRadioImageVaultLinkEditorTargetImagePlugin\" value=\"ImageVaultLinkEditorTargetImagePluginValue\" checked=\"checked\"", html);
			Assert.Contains("<body onload=\"DradeRaInit(1);\">", html);
			Assert.Contains("id=\"ImageVaultLinkEditorTargetImagePluginDisplayValue\" size=\"40\" readonly=\"readonly\" value=\"[Edited image]\"", html);
		}

		[Fact]
		public void DialogSendsThePageUrlInActionMode()
		{
			string html = Get("edit/Beldavia/DradeRa/DradeRa.aspx?ActionMode=1&Action=pageurl&pageid=1&CallbackFunction=DradeRaSetPageUrl");

			// In action mode the dialog renders only a script, with no form.
			Assert.DoesNotContain("<form", html);
			// Page id 1 is turned into its URL '/default.aspx?id=1' and passed to the named
			// callback.
			Assert.Contains("callback( '/default.aspx?id=1' );", html);
		}

		#endregion

		#region ImageVault's plug-ins

		[Fact]
		public void TargetPluginTakesAnImageVaultLink()
		{
			LinkEditorTargetPlugin plugin = new LinkEditorTargetPlugin();

			Assert.False(plugin.ValidateURL("http://www.example.com/portrait.jpg"));
			Assert.True(plugin.ValidateURL(EditedImage));

			Assert.Equal(BeldaviaLinkEditorPluginType.Target, plugin.PluginType);
			Assert.Equal(BeldaviaLinkEditorPluginTargetArea.File, plugin.TargetArea);
			Assert.Equal("[Edited image]", plugin.DisplayValue);
			Assert.Equal("<input type=\"hidden\" id=\"ImageVaultLinkEditorTargetImagePluginValue\" name=\"ImageVaultLinkEditorTargetImagePluginValue\" value=\"" + EditedImage + "\" />", plugin.CustomInvisibleHTML);
			Assert.Contains("onclick=\"ImageVaultLinkEditorTargetImagePluginOpen();\"", plugin.ControlButton);
			// The mode flags are combined with OR and cast to int, so the script must carry that
			// one number as ApplicationMode2.
			int mode = (int)(ApplicationModes2.ImageEngine | ApplicationModes2.ImageDirect);
			Assert.Contains("ImageStoreNET/Edit/Default2.aspx?ApplicationMode2=" + mode + "&", plugin.CustomScripts);
		}

		[Fact]
		public void InformationPluginTakesAnImageVaultImage()
		{
			LinkEditorInformationPlugin plugin = new LinkEditorInformationPlugin();

			Assert.False(plugin.ValidateURL("/images/portrait.jpg"));
			Assert.True(plugin.ValidateURL(EditedImage));

			Assert.Equal(BeldaviaLinkEditorPluginType.Information, plugin.PluginType);
			Assert.Equal(BeldaviaLinkEditorPluginTargetArea.None, plugin.TargetArea);
			Assert.Equal("[Edited image]", plugin.DisplayValue);
			Assert.Equal("ImageVaultLinkEditorInformationImagePluginValue", plugin.ValueInputID);
			Assert.Contains("value=\"" + EditedImage + "\"", plugin.CustomInvisibleHTML);
			// The information plug-in opens the image dialog with its own flag combination, which
			// differs from the target plug-in's.
			int mode = (int)(ApplicationModes2.OpenEditImageWindow | ApplicationModes2.ImageDirect | ApplicationModes2.ImageDirectEditOnly);
			Assert.Contains("ApplicationMode2=" + mode + "&", plugin.CustomScripts);
		}

		#endregion

		#region The editor tools in the stand-in's HTML editor

		[Fact]
		public void EditorFindsTheLinkToolAndItsRemover()
		{
			// the locator looks in the loaded assemblies: the site has loaded those of its bin
			Assembly site = typeof(DradeRaPluginRemoverPlugin).Assembly;
			Dictionary<Type, EditorPlugInAttribute> found = new Dictionary<Type, EditorPlugInAttribute>();
			foreach (PlugInDescriptor plugIn in PlugInLocator.Search(typeof(EditorPlugInAttribute)))
			{
				// Descriptors are keyed by plug-in type, so each tool's attribute can be looked up
				// directly.
				found[plugIn.PlugInType] = (EditorPlugInAttribute)plugIn.Attribute;
			}

			EditorPlugInAttribute tool = found[site.GetType("DradeRa.Edit.Beldavia.DradeRa.DradeRaPlugin")];
			Assert.Equal(ToolUsage.Link, tool.Usage);
			Assert.False(tool.ServerOnly);
			// The remover is server-only, while the link tool it hides is not.
			Assert.True(found[typeof(DradeRaPluginRemoverPlugin)].ServerOnly);
		}

		[Fact]
		public void RemoverHidesTheLinkToolOnAPageWithTheProperty()
		{
			IToolValidator remover = new DradeRaPluginRemoverPlugin();
			// Passing true allows a non-public constructor when the link tool is created by
			// reflection.
			ToolBase linkTool = (ToolBase)Activator.CreateInstance(typeof(DradeRaPluginRemoverPlugin).Assembly.GetType("DradeRa.Edit.Beldavia.DradeRa.DradeRaPlugin"), true);
			HtmlEditor editor = new HtmlEditor();
			// The editor's ID starts the property name the remover checks: "MainBody" plus
			// "HideBeldaviaLinkEditor".
			editor.ID = "MainBody";
			editor.CurrentPage = new PageData(new PageReference(3));

			// Without the property on the page, the link tool may be created.
			Assert.True(remover.ValidateToolCreation(editor, linkTool));

			editor.CurrentPage.Property.Add("MainBodyHideBeldaviaLinkEditor", new PropertyBoolean(true));
			Assert.False(remover.ValidateToolCreation(editor, linkTool));
			// With the property set, only the link tool is refused; any other tool is still
			// allowed.
			Assert.True(remover.ValidateToolCreation(editor, new ToolBase()));
		}

		#endregion
	}
}
