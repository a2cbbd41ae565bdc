using System;
using System.Windows.Forms;
using Se.AlteTec.Threading;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// A step of the installation wizard: the control it shows, its texts, the way on, and its part of the installation.
	/// </summary>
	public interface IInstallationWizardStep
	{
		IInstallationWizardStep NextStep { get; set; }
		IInstallationWizardStep PreviousStep { get; set; }
		string Heading { get; }
		string Message { get; }
		string Message2 { get; }
		Control Control { get; }

		/// <summary>
		/// What the step will do, shown before the installation starts; null for nothing.
		/// </summary>
		string SummaryText { get; }

		/// <summary>
		/// Checks the step before the wizard goes on; throws an ErrorMessageException to stay.
		/// </summary>
		bool NextStepRequested();
		bool PreviousStepRequested();

		/// <summary>
		/// Called each time the step is shown.
		/// </summary>
		void Activated();

		void PerformInstallationStep(InstallationProcedureSteps step, BackgroundWorker worker);
	}
}
