/*
 * Static helpers that wrap EPiServer configuration, page and file lookups, and the dialog's
 * language choice. The language is kept in the IVLang cookie and a static field. The editor tool's
 * Initialize sets it, and the dialog's Page_Load calls SetLanguage to apply it to the EPiServer
 * language context.
 */
using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using System.Globalization;
using EPiServer.FileSystem;
using EPiServer.Security;

namespace DradeRa.Edit.Beldavia.DradeRa.Legacy
{
	/// <summary>
	/// Summary description for LEConfig.
	/// </summary>
	public class LEConfig
	{

		/// <summary>
		/// Prefers the request's IVLang cookie, then the last value set in this process, then en.
		/// The setter adds a one-day cookie only when the value differs from the request's cookie.
		/// It always updates the static field, which all requests share.
		/// </summary>
		public static string CurrentUserLanguage 
		{
			get
			{

			   System.Web.HttpCookie own = System.Web.HttpContext.Current == null ? null : System.Web.HttpContext.Current.Request.Cookies[PARAMETER_LANG];
			   if(own != null && !String.IsNullOrEmpty(own.Value))
					return own.Value;
			   else if(!String.IsNullOrEmpty(_currentUserLanguage))
					return _currentUserLanguage;
				else
					return "en";
			}
			set
			{
				System.Web.HttpCookieCollection c =  System.Web.HttpContext.Current.Request.Cookies;
				if( c[PARAMETER_LANG] == null || value != c[PARAMETER_LANG].Value)
				{
					System.Web.HttpCookie cookie = new System.Web.HttpCookie(PARAMETER_LANG,value);
					cookie.Expires = System.DateTime.Now.Add(new System.TimeSpan(1, 0, 0, 0));
					System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
				}
				_currentUserLanguage = value;
			}
		}
        private static string _currentUserLanguage = null;
		public const string PARAMETER_LANG = "IVLang";

		public static bool IsEPiCMS()
        {
            return false;
        }

		#region internal static properties

		public static string RootDir 
		{
			get
			{
				return EPiServer.Global.EPConfig.RootDir;
			}
		}

		public static string EditUrl 
		{
			get
			{
				return EPiServer.Global.EPConfig.EditUrl;
			}
		}

		public static string ImagePath 
		{
			get
			{
                return "Util/images/Editor/";
			}
		}

		#endregion

		#region internal static methods

		/// <summary>
		/// PageNotFoundException becomes null so callers can test for a missing page; other
		/// exceptions pass through.
		/// </summary>
		public static PageData GetPage(EPiServer.Core.PageReference pr)
		{
			try
			{
				return EPiServer.Global.EPDataFactory.GetPage(pr, AccessControlList.NoAccess);
			}
			catch (PageNotFoundException)
			{
				return null;
			}
		}

		public static string EpiScriptPath 
		{
			get
			{
				return EPiServer.Global.EPConfig.HostUrl + "/util/javascript/";
			}
		}

		/// <summary>
		/// A null or empty url gives false without asking the file system; otherwise the result is
		/// whether GetFile returns a file.
		/// </summary>
		public static bool UnifiedFileExists(string url)
		{
			if (string.IsNullOrEmpty(url))
				return false;

			UnifiedFile info = UnifiedFileSystem.GetFile(url, AccessControlList.NoAccess);
			if (info != null)
				return true;

			return false;
		}

		public static string GetFileManagerBrowserUrl(string pageID, string folderID, string parrentID)
		{
			return EditUrl + "FileManagerBrowser.aspx?folderId=" + folderID;
		}

		/// <summary>
		/// Returns a script statement, not a URL, that opens the page browser modally with the
		/// given page id and names the dialog's local page inputs for the result.
		/// </summary>
		public static string GetPageBrowserDialog(string pageID)
		{
			return "window.showModalDialog('"  + EPiServer.Global.EPConfig.EditUrl  + "PageBrowser.aspx?info=targetLocalPageInputInfo&id="+pageID+"&value=targetLocalPageInputValue', window.document, 'status:no; resizable:yes; help:no; dialogWidth:400px; dialogHeight: 550px; center:yes;scroll:no;');";
		}
		public static bool GlobalizationEnabled 
		{
			get
			{
				return EPiServer.Global.EPConfig.EnableGlobalizationSupport;
			}
		}

		public static LanguageBranchCollection Languages 
		{
			get
			{
				return LanguageBranch.List(true);        
			}
		}

        public static void SetLanguage()
        {
            // Reduces the stored culture name to its two-letter language, so sv-SE becomes sv; a
            // name CultureInfo does not recognize throws here.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo( CurrentUserLanguage );
            EPiServer.Core.LanguageContext.Current.CurrentUILanguageID = culture.TwoLetterISOLanguageName;
            return;
        }

        /// <summary>
        /// Drops only the leading tilde of an app-relative path, so ~/upload/a.pdf becomes
        /// /upload/a.pdf; other urls come back unchanged.
        /// </summary>
        private static string RemoveTilde(string url)
        {
            if (url.StartsWith("~/"))
            {
                return url.Substring(1);
            }

            return url;
        }

		#endregion
	}
}
