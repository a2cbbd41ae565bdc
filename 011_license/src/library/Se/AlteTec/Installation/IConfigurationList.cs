namespace Se.AlteTec.Installation
{
	/// <summary>
	/// An installer's configuration: its named values and the installation classes it runs.
	/// </summary>
	public interface IConfigurationList
	{
		string this[string key] { get; }
		string this[string key, string defaultValue] { get; }
		InstallerClassList InstallerClasses { get; }
	}
}
