using System;
using System.Web;
using ImageStoreNET.MasterPages;

namespace ImageStoreNET.Controls {
    /// <summary>
    /// Album administration (properties, rights and view rights of the selected album) through AjaxAlbumAdmin.asmx.
    /// The client calls [ClientID]AdministerAlbum(albumId) when an album is selected in the tree.
    /// </summary>
    public class AjaxAlbumAdminControl : BaseControl {

        protected void Page_Load(object sender, EventArgs e) {
            // A hidden control registers no script service. A master page that does not implement
            // IVMasterBase also registers nothing, without any error.
            if (Visible) {
                IVMasterBase master = Page.Master as IVMasterBase;
                if (master != null) {
                    master.AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/AjaxAlbumAdmin.asmx");
                }
            }
        }

        /// <summary>
        /// Static and uncached, so each read calls the translation again.
        /// </summary>
        protected static string ConfirmAlbumDelete {
            get {
                return Classes.TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmDeleteMessage");
            }
        }

        protected static string ConfirmFileSubfolderDelete {
            get {
                return Classes.TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmFileSubfolderDelete");
            }
        }

        protected static string ErrorValidatingAlbumName {
            get {
                return Classes.TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorValidatingAlbumName");
            }
        }
    }
}
