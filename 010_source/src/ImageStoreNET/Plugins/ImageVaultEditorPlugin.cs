/*
 * Adds an editor toolbar and menu button that opens an image dialog in a popup window. On
 * initialization it registers the dialog manager and plugin scripts under the site root. It also
 * builds a client click handler that passes the editor's client ID, the root path, a translated
 * message and the user's UI language to the client function OpenImageVault. The root path, message
 * and culture are each fetched once and then cached in fields for the life of the tool instance.
 */
using System;
using System.Web.UI;
using EPiServer.Editor;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using EPiServer.Editor.Tools;

namespace ImageStoreNET.Plugins
{
	/// <summary>
	/// Editor tool that opens ImageVault to insert or edit images.
	/// </summary>
    [EditorPlugInAttribute(MenuIndex = 12999, MenuGroup = "Insert", ToolbarIndex = 13001, DisplayName = "Insert/edit image with ImageVault", Usage = ToolUsage.Rte | ToolUsage.HtmlArea)]
    [ToolboxData("<{0}:Tools.ImageVault runat=server></{0}:Tools.ImageVault>")]
    class ImageVaultEditorPlugin : ToolBase, IInitializableTool
    {
        private string _ePiBasePath;
        private string _canNotEditObjectSelectionMessage;
        private string _currentUICultureName;

        /// <summary>
        /// Gets the ePi base path.
        /// </summary>
        /// <value>The ePi base path.</value>
        private string EPiBasePath
        {
            get
            {
                // Reads the root directory once. A null value becomes "/", and a trailing slash is
                // added otherwise, so "/site" becomes "/site/" and the script paths below can be
                // appended directly.
                if (this._ePiBasePath == null)
                {
                    this._ePiBasePath = DataFactory.Instance.IConfig.RootDir();

                    if (this._ePiBasePath == null)
                        this._ePiBasePath = "/";
                    else if (!this._ePiBasePath.EndsWith("/"))
                        this._ePiBasePath += "/";
                }

                return this._ePiBasePath;
            }
        }

        private string CanNotEditObjectSelectionMessage
        {
            get
            {
                if (this._canNotEditObjectSelectionMessage == null)
                {
                     // Translated text with an English fallback, which is passed as an argument to
                     // the client click handler.
                     this._canNotEditObjectSelectionMessage = TranslateClass.Translate("/ImageStoreEPi/EditorPlugin/CanNotEditObjectSelectionMessage", "The selected items can not be edited at the same time.");
                }

                return this._canNotEditObjectSelectionMessage;
            }
        }

        /// <summary>
        /// Gets the current UI culture name.
        /// </summary>
        /// <value>The name of the current UI culture.</value>
        public virtual string CurrentUICultureName
        {
            get 
            {
                // An empty string is treated like null, so an empty language from ISecurity is
                // fetched again on the next read.
                if (string.IsNullOrEmpty(this._currentUICultureName))
                    this._currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();

                return this._currentUICultureName;
            }
        }

        /// <summary>
        /// Initializes the specified editor.
        /// </summary>
        /// <param name="editor">The editor.</param>
        void IInitializableTool.Initialize(HtmlEditor editor)
        {
            // The key "IVDialogManager" makes the dialog manager script register only once per
            // page, even with several editors.
            editor.Page.ClientScript.RegisterClientScriptInclude("IVDialogManager", this.EPiBasePath + "ImageStoreNET/Scripts/DialogManager.js");

            this.ClientScriptKey = this.EPiBasePath + "ImageStoreNet/Scripts/ImageVaultEditorPlugin.js";
            this.ClientScriptBlock = editor.GetScriptTag(this.ClientScriptKey, true);
            // The translated tooltip is HTML-encoded before being used as the button label.
            this.Label = this.Context.Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/EditorPlugin/ButtonToolTip", "Insert/edit ImageVault"));
            
            this.IconBase = "ImageVaultEditorPlugin";
            this.IconType = "gif";

            this.MenuLabel = "ImageVault";
            // String values are inserted between single quotes as they stand; 64 and the window
            // feature string are passed unchanged to OpenImageVault.
            this.ClientSideOnClick = "OpenImageVault('" + editor.ClientID + "','" + this.EPiBasePath + "','" + this.CanNotEditObjectSelectionMessage + "', " + 64 + ", 'width=830,height=710,resizable=yes,scrollbars=no', '" + this.CurrentUICultureName + "' );";
        }
    }
}
