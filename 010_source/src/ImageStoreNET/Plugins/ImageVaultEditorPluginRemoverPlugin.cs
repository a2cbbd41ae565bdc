using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Editor.Tools;
using EPiServer.Security;

namespace ImageStoreNET.Plugins
{
	/// <summary>
	/// Removes the ImageVault editor tool from editors whose page asks to hide it,
	/// unless the current user is permitted to use all editor functions.
	/// </summary>
	[EditorPlugIn(ServerOnly = true)]
	public class ImageVaultEditorPluginRemoverPlugin : ToolBase, IToolValidator
	{
		private PageData _currentPage;
		private string EditorID;
		private object _hider;
		private bool hiderChecked;
		private bool ivShouldHide;

		private PageData CurrentPage
		{
			get { return _currentPage; }
		}

		private object Hider
		{
			get
			{
				if (!hiderChecked && CurrentPage != null)
				{
					// The page property is named from the editor ID plus "HideImageVault". Any
					// value present counts as a request to hide.
					_hider = CurrentPage.Property[EditorID + "HideImageVault"];
				}
				return _hider;
			}
		}

		private bool ShouldImageVaultHide(HtmlEditor editor)
		{
			// The page and the editor ID are captured on the first call only, and later calls
			// reuse them.
			if (_currentPage == null)
			{
				_currentPage = editor.CurrentPage;
				EditorID = editor.ID;
				ivShouldHide = Hider != null;
			}
			// Checked on every call. Once a permitted user clears the flag, it stays false for
			// this instance.
			if (UnifiedPrincipal.Current.IsPermitted(Permission.EditorUnlimitedFunctions))
			{
				ivShouldHide = false;
			}
			return ivShouldHide;
		}

		bool IToolValidator.ValidateToolCreation(HtmlEditor editor, ToolBase tool)
		{
			// Only ImageVaultEditorPlugin tools are blocked; every other tool always passes.
			if (ShouldImageVaultHide(editor) && tool is ImageVaultEditorPlugin)
			{
				return false;
			}
			return true;
		}
	}
}
