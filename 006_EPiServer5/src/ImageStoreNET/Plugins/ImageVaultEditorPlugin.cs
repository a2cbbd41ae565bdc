/*
 * Adds an ImageVault button to the rich text editor's toolbar and context menu. Initialize
 * registers the client scripts, sets the label and icon, and builds an onclick call to
 * OpenImageVault with the editor id, base path, message, query fragment, window features and
 * culture. The base path, message and culture are each read once and cached on the tool instance.
 */
namespace ImageStoreNET.Plugins
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web;
    using System.Web.UI;
	using EPiServer.Editor;
	using EPiServer.Editor.ManagementUtilities;
	using EPiServer.Editor.Tools;
	using ImageStoreNET;
	using ImageStoreNET.Classes;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.CMS.EPiServerInterfaces;
    using EPiServer.Core;

	/// <summary>
    /// Runs ImageStore as an Episerver RTE plugin.
	/// </summary>
	[ToolboxData("<{0}:Tools.ImageVault runat=server></{0}:Tools.ImageVault>")]
	[EditorPlugIn(DisplayName = "Insert/edit image with ImageVault", Usage = ToolUsage.Toolbar | ToolUsage.ContextMenu, MenuName = "InsertMenu", ToolbarIndex = 13001, MenuIndex = 12999)]
    internal class ImageVaultEditorPlugin : ToolBase, IInitializableTool, IConfigurableTool {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ImageVaultEditorPlugin));
        
        private string _ePiBasePath;
        /// <summary>
        /// Normalises the site root to end with "/", so "/site" becomes "/site/" and a null root
        /// becomes "/". The script paths below concatenate onto it.
        /// </summary>
        private string EPiBasePath {
            get {
                if(_ePiBasePath == null) {
                    _ePiBasePath = DataFactory.Instance.IConfig.RootDir();
                    if(_ePiBasePath == null) {
                        _ePiBasePath = "/";
                    } else if(!_ePiBasePath.EndsWith("/")) {
                        _ePiBasePath = _ePiBasePath + "/";
                    }
                    if(Log.IsDebugEnabled) Log.Debug("EPiBasePath = " + _ePiBasePath);
                }
                return _ePiBasePath;
            }
        }

        private string _canNotEditObjectSelectionMessage;
        private string CanNotEditObjectSelectionMessage {
            get {
                if(_canNotEditObjectSelectionMessage == null) {
                    _canNotEditObjectSelectionMessage = TranslateClass.Translate("/ImageStoreEPi/EditorPlugin/CanNotEditObjectSelectionMessage","The selected items can not be edited at the same time.");
                    if(Log.IsDebugEnabled) Log.Debug("CanNotEditObjectSelectionMessage = " + _canNotEditObjectSelectionMessage);
                }
                return _canNotEditObjectSelectionMessage;
            }
        }

        private string _currentUICultureName;
        public virtual string CurrentUICultureName {
            get {
                // Checks IsNullOrEmpty rather than null, so an empty language is looked up again
                // on each access.
                if(string.IsNullOrEmpty(_currentUICultureName)) {
                    _currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
                    if(Log.IsDebugEnabled) Log.Debug("CurrentUICultureName = " + _currentUICultureName);
                }
                return _currentUICultureName;
            }
        }
        
		void IInitializableTool.Initialize(HtmlEditor editor) {
            if(Log.IsDebugEnabled) Log.Debug("Called, editor = " + editor);
			// Registered under a fixed key so the dialog script is included at most once per page.
			editor.Page.ClientScript.RegisterClientScriptInclude("IVDialogManager", EPiBasePath + "ImageStoreNET/Scripts/DialogManager.js");
			this.ClientScriptKey = this.EPiBasePath + "ImageStoreNet/Scripts/ImageVaultEditorPlugin.js";
			this.ClientScriptBlock = editor.GetScriptTag(this.ClientScriptKey, true);
			this.Label = this.Context.Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/EditorPlugin/ButtonToolTip", "Insert/edit image with ImageVault"));
			this.IconBase = "ImageVaultEditorPlugin";
			this.IconType = "gif";
			this.MenuLabel = "ImageVault";

            string folderId = DataFactory.Instance.ISecurity.GetIVFolderIdFromEPi().ToString();
            
            string qsPageFolderId;
            string pageFolderId = string.Empty;
            PageData currentPage = editor.CurrentPage;

            // The page's folder id property is read if present; a missing, null or unparsable
            // value leaves intPageFolderId at 0.
            PropertyNumber pIVFolderId = currentPage.Property[ImageStoreNET.Class.PageFolderIdProperty] as PropertyNumber;
            int intPageFolderId = 0;
            if (pIVFolderId != null && pIVFolderId.Value != null)
                int.TryParse(pIVFolderId.Value.ToString(), out intPageFolderId);

            // Forms the query fragment appended to folderId, e.g. folder 12, page folder 0, page 5
            // and parent 3 give "12&pageFolderId=0&pageId=5&parentId=3".
            qsPageFolderId = "&pageFolderId=" + intPageFolderId + "&pageId=" + currentPage.PageLink.ID + "&parentId=" + currentPage.ParentLink.ID;
            this.ClientSideOnClick = "OpenImageVault('" + editor.ClientID + "','" + EPiBasePath + "','" + CanNotEditObjectSelectionMessage + "', '" + folderId + qsPageFolderId + "', 'width=830,height=710,resizable=yes,scrollbars=no', '" + CurrentUICultureName + "' );";
       }

        #region IConfigurableTool Members

        /// <summary>
        /// The tool is offered in every editor.
        /// </summary>
        public bool Available(HtmlEditor editor) {
            if(Log.IsDebugEnabled) Log.Debug("Available = true");
            return true;
        }
        #endregion
    }
}
