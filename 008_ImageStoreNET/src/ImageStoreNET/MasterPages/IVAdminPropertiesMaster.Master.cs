/*
 * Master page for admin property pages. It sets the page title and emits the AJAX script services
 * and startup script calls collected during the request.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ImageStoreNET.MasterPages
{
  public partial class IVAdminPropertiesMaster : IVMasterBase
  {

    protected Literal litPageTitle;
    protected PlaceHolder plhPageLoadScripts;
    protected PlaceHolder plhAjaxScripts;
    protected Controls.AjaxAdminPropertiesControl adminPropertiesControl;

    protected void Page_Load(object sender, EventArgs e)
    {

      // set Title
      if (Page is BaseForm)
      {
        // Uses the content page's PageName when the page is a BaseForm. An empty result falls back
        // to the default title.
        BaseForm page = Page as BaseForm;
        if (page != null)
          litPageTitle.Text = page.PageName;
      }
      if (litPageTitle.Text == null || litPageTitle.Text.Length == 0)
        litPageTitle.Text = "ImageVault Administration";
    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);

      // add default ajax script service
      AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/AjaxAlbumProperties.asmx");

      // Runs at PreRender, so services and calls added by content pages during their load stage
      // are included. One ScriptManager carries a reference to each service.
      if (AjaxScriptServices != null && AjaxScriptServices.Count > 0)
      {
        var scriptManager1 = new ScriptManager();
        plhAjaxScripts.Controls.Add(scriptManager1);

        foreach (String script in AjaxScriptServices)
        {
          scriptManager1.Services.Add(new ServiceReference(script));
        }
      }


      // Each client call is written out verbatim as a literal.
      plhPageLoadScripts.Controls.Clear();
      if (OnLoadClientScriptCalls.Count > 0)
      {
        foreach (String call in OnLoadClientScriptCalls)
        {
          plhPageLoadScripts.Controls.Add(new LiteralControl(call));
        }
      }
    }

  }
}
