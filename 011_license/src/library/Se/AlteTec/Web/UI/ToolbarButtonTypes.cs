namespace Se.AlteTec.Web.UI
{
	public enum ToolbarButtonTypes
	{
		/// <summary>An image that runs its ClientOnClick.</summary>
		ImageButton,
		/// <summary>The image inside a link.</summary>
		Link
	}
}
