/*
 * Numbers the upload-and-edit steps from Upload at 0 through SelectAlbum and SetMetadata to
 * SelectCategories at 3, so default(UploadAndEditSteps) is Upload.
 */
using System.Web;
using System.Web.Hosting;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using EPiServer.Security;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Controls;


namespace ImageStoreNET.Edit {
    public enum UploadAndEditSteps {

        Upload = 0,
        SelectAlbum = 1,
        SetMetadata = 2,
        SelectCategories = 3
    }
}
