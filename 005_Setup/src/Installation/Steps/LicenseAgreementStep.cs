/*
 * Supplies the license page of the installation wizard. The constructor builds a
 * LicenseAgreementControl filled with ConfigurationFactory.Current.LicenseMessage, creates the
 * following SelectWebSiteControl step and links that step back to this one. NextStepRequested,
 * PreviousStepRequested and PerformInstallationAction each return true, Activated forwards to the
 * control, and PerformInstallationStep does nothing.
 */
using System.Windows.Forms;
using Se.AlteTec;
using Se.AlteTec.Installation;
using Se.AlteTec.Threading;
using Installation.Configuration;
using Installation.Controls;

namespace Installation.Steps {
    public class LicenseAgreementStep : IInstallationWizardStep {
        private SelectWebSiteControl _nextStep;
        private IInstallationWizardStep _previousStep;
        private LicenseAgreementControl _control;

        #region IInstallationWizardStep Members

        /// <summary>
        /// The setter discards its value, so the successor stays the SelectWebSiteControl built in
        /// the constructor.
        /// </summary>
        public IInstallationWizardStep NextStep {
            get { return _nextStep; }
            set { }
        }

        public IInstallationWizardStep PreviousStep {
            get { return _previousStep; }
            set { _previousStep = value; }
        }

        public string Heading {
            get { return "Read License agreement"; }
        }

        /// <summary>
        /// Message, Message2 and SummaryText all return null; only Heading carries text for this
        /// step.
        /// </summary>
        public string Message {
            get { return null; }
        }
        public string Message2 {
            get { return null; }
        }
        public Control Control {
            get { return _control; }
        }

        public string SummaryText {
            get { return null; }
        }

        #endregion

        public LicenseAgreementStep() {

            this._control = new LicenseAgreementControl();
            // Overwrites the control's built-in default text with the configured message, read
            // once here at construction.
            _control.LicenseAgreement = ConfigurationFactory.Current.LicenseMessage;
            this._nextStep = new SelectWebSiteControl();
            // This step creates its successor, so it also sets the successor's back-link here.
            _nextStep.PreviousStep = this;

        }

        #region IInstallationWizardStep Members

        /// <summary>
        /// Returns true unconditionally, so this step never blocks moving forward.
        /// </summary>
        public bool NextStepRequested() {
        return true;
        }

        public bool PreviousStepRequested() {
            return true;
        }

        public bool PerformInstallationAction() {
            return true;
        }

        /// <summary>
        /// Forwards to the control, which then reads InstallationHelper.DefaultControl as its focus
        /// target.
        /// </summary>
        public void Activated() {
            _control.Activated();
        }

        #endregion

        #region IWizardStep Members

        /// <summary>
        /// Empty: this step does no work for any installation procedure step.
        /// </summary>
        public void PerformInstallationStep(
            InstallationProcedureSteps step, BackgroundWorker worker) {
        }

        #endregion
    }
}
