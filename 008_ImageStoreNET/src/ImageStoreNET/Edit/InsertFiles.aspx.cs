/*
 * Two small enums: the action on chosen files, Download 0 or Insert 1, and the insert step,
 * SelectFormat 0 or EnterAltText 1.
 */
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using EPiServer.Security;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS;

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
