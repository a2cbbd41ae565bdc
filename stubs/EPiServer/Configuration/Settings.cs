// Stand-in for EPiServer CMS 4.6/5 (not the real product): the EPiServer 5 site settings, read from the same
// appSettings of web.config as the EPiServer 4 ApplicationConfiguration.
using System;

namespace EPiServer.Configuration
{
	public class Settings
	{
		private static readonly Settings _instance = new Settings();

		public static Settings Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// The site's address (setting EPsSiteUrl, else the request's host and the application path).
		/// </summary>
		public Uri SiteUrl
		{
			get { return Global.EPConfig.SiteUrl; }
		}

		/// <summary>
		/// The address of the user interface folder, e.g. ~/ui/ (setting EPsUIUrl).
		/// </summary>
		public Uri UIUrl
		{
			get { return new Uri(ApplicationConfiguration.EnsureSlash(ApplicationConfiguration.Setting("EPsUIUrl", "~/ui/")), UriKind.RelativeOrAbsolute); }
		}

		/// <summary>
		/// Whether edit mode shows the language tools (setting EPfUIShowGlobalizationUserInterface, else
		/// EPfEnableGlobalizationSupport).
		/// </summary>
		public bool UIShowGlobalizationUserInterface
		{
			get
			{
				string value = ApplicationConfiguration.Setting("EPfUIShowGlobalizationUserInterface", null);
				return value == null ? Global.EPConfig.EnableGlobalizationSupport : String.Compare(value, "true", true) == 0;
			}
		}

		/// <summary>
		/// The tags the editor keeps when it removes formatting (setting EPsUIEditorUnformattingPersistedTags).
		/// </summary>
		public string UIEditorUnformattingPersistedTags
		{
			get { return ApplicationConfiguration.Setting("EPsUIEditorUnformattingPersistedTags", "a,img"); }
		}
	}
}
