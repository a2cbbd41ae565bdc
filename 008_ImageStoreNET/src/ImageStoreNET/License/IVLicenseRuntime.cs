using System;
using System.Web.UI;
using log4net;

// The licence runtime reads the key, the default licence name and the licence file from the assembly that calls it.
[assembly: Se.AlteTec.License.LicenseSettings("Se.AlteTec.License.publicKey.xml", "ImageVault", "ImageVault.license")]

namespace ImageStoreNET.License
{
    /// <summary>
    /// Wraps the shared licence check so that a valid EPiCreate licence can stand in for a missing
    /// or invalid ImageVault licence.
    /// </summary>
    public class IVLicenseRuntime {

        /// <summary>
        /// The logger is named after the shared LicenseRuntime type, so these entries are filed
        /// under that logger and not under this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(Se.AlteTec.License.LicenseRuntime));

        public static void ValidateLicense(string licenseName) {
            try {
                Se.AlteTec.License.LicenseRuntime.ValidateLicense(licenseName);
            } catch (Exception ex) {
                // The exception is swallowed whenever the EPiCreate licence is valid; it is logged
                // and rethrown only when both licences fail.
                if (!Classes.Data.DataFactory.Instance.ISecurity.HasValidEPiCreateLicense()) {
                    Log.Error(ex.Message);
                    // A bare throw keeps the original stack trace of the licence failure.
                    throw;
                }
            }
        }        
    }
}
