using System;
using System.Web.UI;
using log4net;

namespace ImageStoreNET.License
{
    public class IVLicenseRuntime {

        private static readonly ILog Log = LogManager.GetLogger(typeof(Se.AlteTec.License.LicenseRuntime));

        public static void ValidateLicense(string licenseName) {
            try {
                Se.AlteTec.License.LicenseRuntime.ValidateLicense(licenseName);
            } catch (Exception ex) {
                if (!Classes.Data.DataFactory.Instance.ISecurity.HasValidEPiCreateLicense()) {
                    Log.Error(ex.Message);
                    throw;
                }
            }
        }        
    }
}
