namespace Se.AlteTec.Installation
{
	/// <summary>
	/// The parts of the installation. Each wizard step performs its share of each part.
	/// </summary>
	public enum InstallationProcedureSteps
	{
		// Run at once, when the web site has been selected:
		Installation_CreateToolsFolder,
		Installation_ConfigureCommon,
		// Run in this order when the wizard finishes:
		Backup_DeleteExpiredFiles,
		Backup_CreateDirectories,
		Backup_CreateVirtualDirecories,
		License_CopyLicenseFile,
		Database_RunInstallationScript,
		Configuration_ConfigureIIS
	}
}
