using System;
using System.Web.UI;

[assembly: WebResource("Se.AlteTec.Web.JScript.Functions.js", "text/javascript")]

namespace Se.AlteTec.Web.JScript
{
	/// <summary>
	/// Carries Functions.js, the client functions of the Se.AlteTec web controls (toolbar buttons, tree views):
	/// JScriptUtil.RegisterClientScriptIncludeBlock(typeof(Functions), page) includes it.
	/// </summary>
	public sealed class Functions
	{
		private Functions() {}
	}
}
