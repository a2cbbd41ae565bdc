namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// The icons of tree view nodes: the image [name in lower case].gif in Images/Se.AlteTec.Web.UI.TreeView/.
	/// </summary>
	public enum TreeViewNodeIcons
	{
		/// <summary>No icon.</summary>
		None = 0,
		Folder,
		FolderOpen,
		FolderOpenPen,
		PcOpen,
		Page,
		CartCheck,
		CartOpen,
		Tag
	}
}
