using System;
using System.IO;
using System.Windows.Forms;
using Se.AlteTec.Installation;

namespace Installation.Configuration
{
	/// <summary>
	/// The installer's configuration, read from InstallationConfiguration.xml beside the program.
	/// </summary>
	public class ConfigurationFactory
	{
		public const string ConfigurationFileName = "InstallationConfiguration.xml";

		private static InstallationConfiguration _current = null;

		/// <summary>
		/// The file is looked up in the program's startup folder, not the working directory.
		/// </summary>
		public static string ConfigurationPath
		{
			get { return Path.Combine(Application.StartupPath, ConfigurationFileName); }
		}

		/// <summary>
		/// The configuration, null if the file is missing.
		/// </summary>
		public static InstallationConfiguration Current
		{
			get
			{
				// When the file is missing, LoadConfiguration returns null. _current then stays
				// null, so every read tries to load again and sets
				// InstallationHelper.Configuration to null.
				if (_current == null)
				{
					Current = InstallationConfiguration.LoadConfiguration(ConfigurationPath);
				}
				return _current;
			}
			set
			{
				// Assignments always go through this setter, so InstallationHelper.Configuration
				// always matches _current.
				_current = value;
				InstallationHelper.Configuration = value;
			}
		}
	}
}
