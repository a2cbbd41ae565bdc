namespace DradeRa.Edit.Beldavia.DradeRa
{
	/// <summary>
	/// Summary description for BeldaviaLinkEditorPluginTypes.
	/// </summary>
	public enum BeldaviaLinkEditorPluginTargetArea
	{
		/// <summary>
		/// Values start at 1 because ActiveTargetTab subtracts one to get a zero-based tab index.
		/// </summary>
		WebbPage = 1,
		File = 2,
		MailTo = 3,
		None = 255
	}
}
