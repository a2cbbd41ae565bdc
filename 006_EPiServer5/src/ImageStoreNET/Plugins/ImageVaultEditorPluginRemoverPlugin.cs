using EPiServer.Editor;
using EPiServer.Editor.Tools;
using EPiServer.Security;
using EPiServer.Core;

namespace ImageStoreNET.Plugins
{
    /// <summary>
    /// This plug in removes the ImageVault plug in on editor initialization if the ImageVault property is present on the page
    /// </summary>
    [EditorPlugIn(ServerOnly = true)]
    public class ImageVaultEditorPluginRemoverPlugin : ToolBase, IToolValidator
    {

        private PageData _currentPage;
        /// <summary>
        /// The current page
        /// </summary>
        private PageData CurrentPage
        {
            get { return _currentPage; }
        }

        /// <summary>
        /// The editor ID
        /// </summary>
        private string EditorID;

        private bool hiderChecked = false;
        private object _hider;
        /// <summary>
        /// The property on the page to check if it is there
        /// </summary>
        private object Hider { 
            get
            {
                // The property name is the editor ID followed by "HideImageVault". A non-null
                // result counts as present.
                if (!hiderChecked && CurrentPage != null)
                {
                    _hider = CurrentPage.Property[EditorID + "HideImageVault"];
                }
                return _hider;
            }
        }
        
        private bool ivShouldHide = false;
        
        /// <summary>
        /// Returns if the current HTML editor has the ImageVault hide property
        /// </summary>
        /// <param name="editor">The HTML editor</param>
        /// <returns>True if page has the property</returns>
        private bool ShouldImageVaultHide(HtmlEditor editor)
        {
            // The page and editor ID come from the first editor seen. Later calls reuse them.
            if (_currentPage == null) {
                _currentPage = editor.CurrentPage;
                EditorID = editor.ID;
                ivShouldHide = Hider != null;
            }
            // For administrators the flag is cleared on every call, so the plugin is never hidden
            // from them.
            if (EPiServer.Security.PrincipalInfo.Current.IsPermitted(Permission.Administrator)) { 
                ivShouldHide = false;
            }

            return ivShouldHide;
        }

        #region IToolValidator Members

        /// <summary>
        /// Validates if the tool should be added or not. If the property is there the ImageVault plug in is removed
        /// </summary>
        /// <param name="editor">The editor</param>
        /// <param name="tool">The tool from the reflection</param>
        /// <returns>True if the tool should be created</returns>
        bool IToolValidator.ValidateToolCreation(HtmlEditor editor, ToolBase tool)
        {
            // Only ImageVaultEditorPlugin is suppressed. Every other tool is created.
            if (ShouldImageVaultHide(editor) && tool is ImageVaultEditorPlugin)
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
