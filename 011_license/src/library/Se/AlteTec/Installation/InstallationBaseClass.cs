using System;
using Se.AlteTec.DirectoryServices.IIs;
using Se.AlteTec.Threading;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// Base class of a product's own installation logic, which the installer runs beside its steps: it narrows the web
	/// sites and folders offered, checks the one selected, and performs its share of each part of the installation.
	/// </summary>
	public abstract class InstallationBaseClass
	{
		public virtual IIsWebServer[] FilterWebServers(IIsWebServer[] webServers)
		{
			return webServers;
		}

		public virtual IIsWebFolder[] FilterWebFolders(IIsWebFolder[] webFolders)
		{
			return webFolders;
		}

		/// <summary>
		/// Throws if the product can't be installed in the folder of the web site.
		/// </summary>
		public virtual void ValidateSelectedWebServer(IIsWebServer webServer, IIsWebFolder webFolder)
		{
		}

		public virtual void PerformInstallationStep(InstallationProcedureSteps step, BackgroundWorker worker)
		{
		}
	}
}
