namespace Installation.Configuration
{
	/// <summary>
	/// A setting of a web.config's appSettings.
	/// </summary>
	public class WebConfigApplicationSetting
	{
		/// <summary>
		/// Key and Value of one appSettings entry. Both stay null unless set.
		/// </summary>
		public string Key;
		public string Value;
	}
}
