using System;
using System.Web;
using System.Web.UI;
using Se.AlteTec.Web.UI;

namespace Se.AlteTec.Web
{
	/// <summary>
	/// Helpers for writing JavaScript from server code and for registering the scripts of types on a page.
	/// The script of a type is the embedded resource "[type full name].js" of its assembly (served by WebResource.axd),
	/// or else the file Scripts/[type full name].js of the application; its images are under Images/[type full name]/.
	/// </summary>
	public class JScriptUtil
	{
		private JScriptUtil() {}

		/// <summary>
		/// The virtual path of the web application, ending with "/".
		/// </summary>
		public static string ApplicationBasePath
		{
			get { return UriUtil.EnsureSlashAtEnd(HttpRuntime.AppDomainAppVirtualPath); }
		}

		/// <summary>
		/// Escapes backslashes and quotes so the text can stand inside a JavaScript string.
		/// </summary>
		public static string EscapeQuotes(string text)
		{
			if (text == null)
				return null;
			return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
		}

		/// <summary>
		/// The text as a JavaScript string literal ('...'), or null.
		/// </summary>
		public static string GetStringParameterAsJScript(string text)
		{
			if (text == null)
				return "null";
			return "'" + EscapeQuotes(text).Replace("\r", "\\r").Replace("\n", "\\n").Replace("</", "<\\/") + "'";
		}

		/// <summary>
		/// Includes the script of type in the page, once.
		/// </summary>
		public static void RegisterClientScriptIncludeBlock(Type type, Page page)
		{
			RegisterClientScriptIncludeBlock(type, GetScriptSource(type, page), page);
		}

		/// <summary>
		/// Includes the script of type, read from url, in the page, once.
		/// </summary>
		public static void RegisterClientScriptIncludeBlock(Type type, string url, Page page)
		{
			if (!page.ClientScript.IsClientScriptIncludeRegistered(typeof(JScriptUtil), type.FullName))
				page.ClientScript.RegisterClientScriptInclude(typeof(JScriptUtil), type.FullName, url);
		}

		/// <summary>
		/// Runs script when the page has loaded, once per control and key.
		/// </summary>
		public static void RegisterEndScript(Control control, string key, string script, JScriptPage page)
		{
			page.RegisterClientScriptEndBlock(control.ClientID + "_" + key, script);
		}

		internal static string GetScriptSource(Type type, Page page)
		{
			string resource = type.FullName + ".js";
			if (type.Assembly.GetManifestResourceInfo(resource) != null)
				return page.ClientScript.GetWebResourceUrl(type, resource);
			return ApplicationBasePath + "Scripts/" + resource;
		}

		internal static string GetImageSource(Type type, string name)
		{
			return ApplicationBasePath + "Images/" + type.FullName + "/" + name;
		}
	}
}
