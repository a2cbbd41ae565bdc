using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// A control with client scripts: RegisterReferences includes them before the page renders.
	/// </summary>
	public abstract class JScriptControl : WebControl
	{
		public abstract void RegisterReferences(IRegisterClientScriptIncludePage page);

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			IRegisterClientScriptIncludePage page = Page as IRegisterClientScriptIncludePage;
			RegisterReferences(page != null ? page : new ScriptIncludePage(Page));
		}

		/// <summary>
		/// Includes scripts in a page that is no JScriptPage.
		/// </summary>
		class ScriptIncludePage : IRegisterClientScriptIncludePage
		{
			Page _page;

			public ScriptIncludePage(Page page)
			{
				_page = page;
			}

			public void RegisterClientScriptIncludeBlock(Type type)
			{
				JScriptUtil.RegisterClientScriptIncludeBlock(type, _page);
			}
		}
	}
}
