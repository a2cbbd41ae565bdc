/*
 * A user control that hands the markup translated confirmation texts for deleting categories,
 * conversion formats, metadata entries and maximum sizes. Each is looked up on every read.
 */
using System;
using System.Web;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Controls {
    public class AjaxAdminPropertiesControl : System.Web.UI.UserControl {

        protected void Page_Load(object sender, EventArgs e) {

        }

        protected static string ConfirmCategoryDelete {
            get {
                return Classes.TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ConfirmDeleteMessage");
            }
        }

        protected static string ConfirmConversionFormatDelete {
            get {
                return Classes.TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/ConfirmDeleteMessage");
            }
        }

        protected static string ConfirmMetaDataDelete {
            get {
                return Classes.TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ConfirmDeleteMessage");
            }
        }

        protected static string ConfirmMaxSizeDelete {
            get {
                // Unlike the other three messages, this one uses the lookup variant with an
                // English fallback.
                return Classes.TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/MaxSizeAdmin/ConfirmDeleteMessage");
            }
        }

    }
}
