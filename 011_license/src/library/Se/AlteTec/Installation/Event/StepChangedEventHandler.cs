using System;

namespace Se.AlteTec.Installation.Event
{
	/// <summary>
	/// Tells that the wizard is to show another step.
	/// </summary>
	public class StepChangedEventArgs : EventArgs
	{
		public IInstallationWizardStep Step = null;

		public StepChangedEventArgs(IInstallationWizardStep step)
		{
			Step = step;
		}
	}

	public delegate void StepChangedEventHandler(object sender, StepChangedEventArgs e);
}
