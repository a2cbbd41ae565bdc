namespace Se.AlteTec.Web.HTMLElements
{
	/// <summary>
	/// The type attribute of an input element.
	/// </summary>
	public enum InputTypes
	{
		Text,
		CheckBox
	}
}
