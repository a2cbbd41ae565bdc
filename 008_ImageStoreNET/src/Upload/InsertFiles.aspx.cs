using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using EPiServer.Security;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Utility;
using ImageStoreNET.Classes.EPiServerImplementation;
using ImageStoreNET.WS.API.Util;
using ImageStoreNET.Localization;
using ImageStoreNET.CMS;
using ISHC = ImageStoreDLLServerControl;

namespace ImageStoreNET.Edit {
    public enum InsertFilesActions {

        Download = 0,
        Insert = 1
    }

    public enum InsertFilesSteps {

        SelectFormat = 0,
        EnterAltText = 1
    }
}
