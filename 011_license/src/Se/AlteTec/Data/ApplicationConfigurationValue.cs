namespace Se.AlteTec.Data
{
	/// <summary>
	/// This is a very simple, inner-class style object which is used mainly to
	/// be a 'holder' of a Name/Value pair.
	/// </summary>
	public class ApplicationConfigurationValue
	{
		/// <summary>
		/// Both fields start null, which the list reads as unset.
		/// </summary>
		public ApplicationConfigurationValue() {}
		public string Name;
		public string Value;
	}
}
