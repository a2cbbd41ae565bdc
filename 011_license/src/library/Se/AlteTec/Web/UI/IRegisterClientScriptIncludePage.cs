using System;

namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// A page that includes the scripts of types.
	/// </summary>
	public interface IRegisterClientScriptIncludePage
	{
		void RegisterClientScriptIncludeBlock(Type type);
	}
}
