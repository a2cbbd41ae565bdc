using System;
using System.Web.UI;

namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// A page that includes the scripts of types and runs scripts when it has loaded.
	/// </summary>
	public class JScriptPage : Page, IRegisterClientScriptIncludePage
	{
		/// <summary>
		/// Includes the script of type, once (see JScriptUtil).
		/// </summary>
		public void RegisterClientScriptIncludeBlock(Type type)
		{
			JScriptUtil.RegisterClientScriptIncludeBlock(type, this);
		}

		/// <summary>
		/// Runs script (without script tags) at the end of the form, once per key.
		/// </summary>
		public void RegisterClientScriptEndBlock(string key, string script)
		{
			ClientScript.RegisterStartupScript(typeof(JScriptPage), key, script, true);
		}

		/// <summary>
		/// The URL of the image name of type (Images/[type full name]/name); with name "" the folder.
		/// </summary>
		public string GetImageSource(Type type, string name)
		{
			return JScriptUtil.GetImageSource(type, name);
		}
	}
}
