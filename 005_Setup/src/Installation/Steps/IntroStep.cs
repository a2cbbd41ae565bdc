/*
 * First step of the installation wizard. Its constructor builds the intro page with the greeting
 * from ConfigurationFactory.Current, creates the license-agreement step as the next step and links
 * that step back to this one. PreviousStep is always null, and both navigation checks always allow
 * the move.
 */
using System;
using Se.AlteTec.Installation;
using Se.AlteTec.Threading;
using System.Windows.Forms;
using Installation.Controls;
using Installation.Configuration;

namespace Installation.Steps
{

	public class IntroStep : IInstallationWizardStep
	{
		LicenseAgreementStep _nextStep;
		IntroControl _control;
		
		public IInstallationWizardStep NextStep
		{
			get{ return _nextStep; }
			// Ignores assignment; the next step is fixed by the constructor.
			set{ }
		}
		
		public IInstallationWizardStep PreviousStep
		{
			get{ return null; }
			set{ }
		}
		
		public string Heading
		{
			get
			{
				// Read from the configuration on every call, so the heading reflects
				// ConfigurationFactory.Current at that moment.
				return ConfigurationFactory.Current.InstallProcedure_Welcome_TitleRow_1;
			}
		}
		
		public string Message
		{
			get{ return String.Empty; }
		}
		
		public string Message2
		{
			get{ return null; }
		}
		
		public Control Control
		{
			get{ return _control; }
		}

		public string SummaryText { get {return null;} }

		public IntroStep()
		{
			_control = new IntroControl();
			_control.GreetingMessage = ConfigurationFactory.Current.GreetingMessage;
			_nextStep = new LicenseAgreementStep();
			_nextStep.PreviousStep = this;
		}

		public bool NextStepRequested()
		{
			return true;
		}

		public bool PreviousStepRequested()
		{
			return true;
		}

		public bool PerformInstallationAction()
		{
			return true;
		}
		
		public void Activated()
		{
			_control.Activated();
		}

		public void PerformInstallationStep(InstallationProcedureSteps step, BackgroundWorker worker)
		{
		}
	}
}
