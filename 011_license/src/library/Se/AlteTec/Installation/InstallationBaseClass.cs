using System;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// Base class of a product's own installation logic, which the installer runs beside its steps.
	/// </summary>
	public abstract class InstallationBaseClass
	{
	}
}
