/*
 * A wizard step that asks for the license file. Its NextStepRequested is the only check: the path
 * must be non-empty, the file must exist, and LicenseFile.GetFromXmlFile must parse it. The path
 * is recorded only after all three pass. During the installation, PerformInstallationStep acts
 * only on License_CopyLicenseFile. It copies the recorded file into the selected web folder and
 * reports Information, then Ok or Error, under one title. The form uses that shared title to
 * update a single progress row.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Se.AlteTec;
using Se.AlteTec.Installation;
using Se.AlteTec.License;
using Se.AlteTec.Threading;
using Installation.Configuration;
using Installation.Controls;

namespace Installation.Steps {
    /// <summary>
    /// Takes the customer's license file and copies it into the web site, where the product checks it when it runs.
    /// The file is only read here, to see that it is a license file: the product checks its licenses and signatures.
    /// </summary>
    public class SelectLicenseStep : IInstallationWizardStep {
        private IInstallationWizardStep _nextStep;
        private IInstallationWizardStep _previousStep;
        private SelectLicenseControl _control;
        /// <summary>
        /// Null until NextStepRequested accepts a file. Later uses depend on that call having
        /// succeeded.
        /// </summary>
        private string _licenseFile;

        #region IInstallationWizardStep Members

        public IInstallationWizardStep NextStep {
            get { return _nextStep; }
            set { }
        }

        public IInstallationWizardStep PreviousStep {
            get { return _previousStep; }
            set { _previousStep = value; }
        }

        public string Heading {
            get { return "Select license file"; }
        }

        public string Message {
            get { return "Select the license file of " + ConfigurationFactory.Current.License_ProductName + "."; }
        }
        public string Message2 {
            get { return null; }
        }
        public Control Control {
            get { return _control; }
        }

        public string SummaryText {
            // Never null, so this step always appears in the summary. Before a file is accepted,
            // nothing follows the colon.
            get { return "License file: " + _licenseFile; }
        }

        #endregion

        public SelectLicenseStep() {

            this._control = new SelectLicenseControl();
            _control.LicenseFileMessage = ConfigurationFactory.Current.LicenseFileMessage;
            // With the setting off, _nextStep stays null and this becomes the last step, so Next
            // leads to the summary.
            if (ConfigurationFactory.Current.InstallSettings_SelectCustomDatabase) {
                this._nextStep = new SelectDatabaseControl();
                // The back-link lets Back on the next step return here.
                _nextStep.PreviousStep = this;
            }

        }

        #region IInstallationWizardStep Members

        public bool NextStepRequested() {
            string path = _control.LicenseFile;
            // These exceptions are shown by the form's Next handler, and the wizard stays on this
            // step.
            if (path.Length == 0)
                throw new ErrorMessageException("Select license file", "You must select a license file.", MessageBoxIcon.Information);
            if (!File.Exists(path))
                throw new ErrorMessageException("Select license file", "The file " + path + " does not exist.", MessageBoxIcon.Information);

            try {
                // The parsed result is discarded. Only whether parsing succeeds matters, and any
                // exception becomes the "not a license file" message with the cause kept as inner
                // exception.
                LicenseFile.GetFromXmlFile(path);
            } catch (Exception ex) {
                throw new ErrorMessageException("Select license file", "The file " + path + " is not a license file.", MessageBoxIcon.Information, ex);
            }

            _licenseFile = path;
            return true;
        }

        public bool PreviousStepRequested() {
            return true;
        }

        public void Activated() {
            _control.Activated();
        }

        public void PerformInstallationStep(InstallationProcedureSteps step, BackgroundWorker worker) {
            // This method is called with other procedure steps too, and it ignores them.
            if (step != InstallationProcedureSteps.License_CopyLicenseFile)
                return;

            // The same message object is sent again with a new type, so its title matches and the
            // form updates one row.
            BackgroundWorkerMessage msg = new BackgroundWorkerMessage();
            msg.Title = "Copy license file";
            msg.MessageType = MessageTypes.Information;
            worker.SendMessage(msg);
            try {
                string target = Path.Combine(InstallationHelper.SelectedWebFolder.PhysicalPath, Path.GetFileName(_licenseFile));
                // The file keeps its own name in the web folder, and the true flag overwrites an
                // existing file of that name.
                File.Copy(_licenseFile, target, true);
                msg.MessageType = MessageTypes.Ok;
                worker.SendMessage(msg);
            } catch (Exception ex) {
                // The failure is sent as an Error message instead of being rethrown. The form
                // marks the row red and the run as failed.
                msg.MessageType = MessageTypes.Error;
                msg.Message = ex.Message;
                msg.Success = false;
                worker.SendMessage(msg);
            }
        }

        #endregion
    }
}
