/*
 * Edit page that hosts the AJAX image editor and hands it the image id from the request. When the
 * master page is an IVEditMaster, Page_Load registers the editor's script service and the init()
 * startup call with it.
 */
using System;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Controls;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.MasterPages;
using Se.AlteTec;

namespace ImageStoreNET.Edit
{
  public partial class EditImage2 : EditBaseForm
  {
    protected AjaxEditImageControl imageEditControl;
    /// <summary>
    /// A request parameter wins over ViewState. A stored ViewState id counts only when it is
    /// positive, and any exception while reading yields 0.
    /// </summary>
    private int ImageId
    {
      get
      {
        try
        {
          if (Request[PARAMETER_IMAGEID] != null)
          {
            return StringUtil.ToInt32(Request[PARAMETER_IMAGEID], 0);
          }
          else if (ViewState[PARAMETER_IMAGEID] != null &&
            (int)ViewState[PARAMETER_IMAGEID] > 0)
          {
            return (int)ViewState[PARAMETER_IMAGEID];
          }
        }
        catch (Exception)
        {
          //ignore
        }
        return 0;
      }
      set { ViewState[PARAMETER_IMAGEID] = value; }
    }

  
    protected void Page_Load(object sender, EventArgs e)
    {
      IVEditMaster master = Master as IVEditMaster;
      if (master != null)
      {
        master.AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/AjaxEditImageService.asmx");
        master.OnLoadClientScriptCalls.Add("init();");
      }

      // force control to get id
      imageEditControl.ImageID = ImageId;
    }


  
  }
}
