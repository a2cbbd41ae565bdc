/*
 * When the request carries a non-empty "key" value, the page decrypts it into a user name and
 * password and logs that user in. If decryption reports failure, no login is attempted. Any
 * exception is logged and swallowed, so the page still renders. Domain reads the "Domain"
 * configuration value.
 */
using System;
using System.Web.UI;
using log4net;

namespace ImageStoreNET {
    public class IvLauncher : Page {
        public static string Domain {
            get {
                return ImageStoreNET.Classes.Data.DataFactory.ConfigReader.GetString("Domain");
            }
        }

        protected void Page_Load(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(Request["key"])) {
                try {
                    string userName;
                    string password;

                    if (ImageStoreNET.Classes.Data.DataFactory.Instance.CryptoUtil.DecryptIdentity(Request["key"], out userName, out password)) {
                        ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.LoginUser(userName, password);
                    }
                } catch (Exception ex) {
                    Classes.Handlers.ErrorHandler.Log("IvLauncher login failed", ex);
                }
            }
        }
    }
}
