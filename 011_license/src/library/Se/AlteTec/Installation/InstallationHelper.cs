using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Se.AlteTec.DirectoryServices.IIs;
using Se.AlteTec.Installation.Event;
using Se.AlteTec.Threading;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// The installer's state and engine: the configuration, the wizard's steps from the first one on, the web site and
	/// folder selected, and the parts of the installation that the steps and the installation classes perform.
	/// </summary>
	public class InstallationHelper
	{
		/// <summary>
		/// The parts run when the wizard finishes, in order.
		/// </summary>
		public static readonly InstallationProcedureSteps[] InstallationProcedure = new InstallationProcedureSteps[] {
			InstallationProcedureSteps.Backup_DeleteExpiredFiles,
			InstallationProcedureSteps.Backup_CreateDirectories,
			InstallationProcedureSteps.Backup_CreateVirtualDirecories,
			InstallationProcedureSteps.License_CopyLicenseFile,
			InstallationProcedureSteps.Database_RunInstallationScript,
			InstallationProcedureSteps.Configuration_ConfigureIIS };

		private static IConfigurationList _configuration = null;
		private static InstallationBaseClassList _installationClasses = null;
		private static IInstallationWizardStep _firstStep = null;
		private static IInstallationWizardStep _currentStep = null;
		private static Control _defaultControl = null;
		private static IIsWebServer _selectedWebServer = null;
		private static IIsWebFolder _selectedWebFolder = null;

		/// <summary>
		/// Raised by SetCurrentStep: the wizard shows the step.
		/// </summary>
		public static event StepChangedEventHandler CurrentStepChanged;

		public static IConfigurationList Configuration
		{
			get { return _configuration; }
			set
			{
				_configuration = value;
				_installationClasses = null;
			}
		}

		/// <summary>
		/// The installation classes that the configuration names.
		/// </summary>
		public static InstallationBaseClassList InstallationClasses
		{
			get
			{
				if (_installationClasses == null)
				{
					InstallationBaseClassList classes = new InstallationBaseClassList();
					if (_configuration != null)
					{
						foreach (InstallerClass installerClass in _configuration.InstallerClasses)
						{
							classes.Add(installerClass.CreateInstance());
						}
					}
					_installationClasses = classes;
				}
				return _installationClasses;
			}
		}

		/// <summary>
		/// The control that has the focus when a step shows only information (the wizard's Next button).
		/// </summary>
		public static Control DefaultControl
		{
			get { return _defaultControl; }
			set { _defaultControl = value; }
		}

		public static IInstallationWizardStep FirstStep
		{
			get { return _firstStep; }
			set { _firstStep = value; }
		}

		public static IInstallationWizardStep CurrentStep
		{
			get { return _currentStep; }
		}

		/// <summary>
		/// The wizard's steps as they stand: the first one and each one's NextStep.
		/// </summary>
		public static IInstallationWizardStep[] Steps
		{
			get
			{
				ArrayList steps = new ArrayList();
				for (IInstallationWizardStep step = _firstStep; step != null && !steps.Contains(step); step = step.NextStep)
				{
					steps.Add(step);
				}
				return (IInstallationWizardStep[])steps.ToArray(typeof(IInstallationWizardStep));
			}
		}

		public static IIsWebServer SelectedWebServer
		{
			get { return _selectedWebServer; }
			set { _selectedWebServer = value; }
		}

		public static IIsWebFolder SelectedWebFolder
		{
			get { return _selectedWebFolder; }
			set { _selectedWebFolder = value; }
		}

		/// <summary>
		/// The web.config of the selected web folder.
		/// </summary>
		public static WebConfigurationUtil WebConfigurationUtil
		{
			get { return new WebConfigurationUtil(Path.Combine(_selectedWebFolder.PhysicalPath, "web.config")); }
		}

		public static void SetCurrentStep(IInstallationWizardStep step)
		{
			_currentStep = step;
			if (CurrentStepChanged != null)
			{
				CurrentStepChanged(null, new StepChangedEventArgs(step));
			}
		}

		/// <summary>
		/// Replaces %PhysicalPath% and %VirtualPath% by those of the selected web folder, then the environment's %variables%.
		/// </summary>
		public static string ExpandVariables(string text)
		{
			if (text == null)
			{
				return null;
			}
			if (_selectedWebFolder != null)
			{
				text = text.Replace("%PhysicalPath%", _selectedWebFolder.PhysicalPath);
				text = text.Replace("%VirtualPath%", _selectedWebFolder.VirtualPath);
			}
			return Environment.ExpandEnvironmentVariables(text);
		}

		/// <summary>
		/// Performs a part of the installation at once, e.g. when a step is left; throws an ErrorMessageException with the
		/// first error reported.
		/// </summary>
		public static void PerformInstallationProcedureSteps(InstallationProcedureSteps step)
		{
			BackgroundWorker worker = new BackgroundWorker(null);
			ArrayList errors = new ArrayList();
			worker.MessageSent += delegate(object sender, BackgroundWorkerMessage message)
			{
				if (message.MessageType == MessageTypes.Error)
				{
					errors.Add(message);
				}
			};
			PerformInstallationStep(step, worker);
			if (errors.Count > 0)
			{
				BackgroundWorkerMessage error = (BackgroundWorkerMessage)errors[0];
				throw new ErrorMessageException(error.Title, error.Message);
			}
		}

		/// <summary>
		/// The whole installation, run by the wizard's BackgroundWorker when it finishes.
		/// </summary>
		public static void PerformInstallation(BackgroundWorker worker)
		{
			foreach (InstallationProcedureSteps step in InstallationProcedure)
			{
				if (worker.CancellationPending)
				{
					return;
				}
				PerformInstallationStep(step, worker);
			}
		}

		private static void PerformInstallationStep(InstallationProcedureSteps step, BackgroundWorker worker)
		{
			foreach (IInstallationWizardStep wizardStep in Steps)
			{
				wizardStep.PerformInstallationStep(step, worker);
			}
			foreach (InstallationBaseClass installationClass in InstallationClasses)
			{
				installationClass.PerformInstallationStep(step, worker);
			}
		}
	}
}
