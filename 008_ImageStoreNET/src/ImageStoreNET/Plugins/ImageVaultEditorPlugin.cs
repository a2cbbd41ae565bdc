/*
 * Defines two EPiServer editor tools. One adds a toolbar and insert-menu button that opens
 * ImageVault from the HTML editor through client script. The other is a server-only validator that
 * vetoes creation of that button when the edited page has a property named after the editor's ID
 * followed by "HideImageVault". The button's script URLs and onclick call are built in Initialize
 * from the site root path and a translated message.
 */
using System;
using System.Web;
using System.Web.UI;
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor.Tools;
using EPiServer.Editor;
using EPiServer.Security;
using static EPiServer.Global;
using Se.AlteTec;
using Se.AlteTec.Web.JScript;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Web.UI;

namespace ImageStoreNET.Plugins
{
    /// <summary>
    /// Editor plug-in that inserts or edits images with ImageVault.
    /// </summary>
    [EPiServer.Editor.EditorPlugIn(DisplayName = "Insert/edit image with ImageVault",
        Usage = EPiServer.Editor.ToolUsage.Toolbar | EPiServer.Editor.ToolUsage.InsertMenu, MenuGroup = "Insert",
        ToolbarIndex = 13001, MenuIndex = 12999)]
    [ToolboxData("<{0}:Tools.ImageVault runat=server></{0}:Tools.ImageVault>")]
    class ImageVaultEditorPlugin : ToolBase, IInitializableTool
    {
        private string _ePiBasePath;
        private string _canNotEditObjectSelectionMessage;

        /// <summary>
        /// Root directory with a guaranteed trailing slash, or "/" when unset; "/site" becomes
        /// "/site/". The value is cached after the first read.
        /// </summary>
        private string EPiBasePath
        {
            get
            {
                if (_ePiBasePath == null)
                {
                    _ePiBasePath = EPConfig.RootDir;
                    if (_ePiBasePath == null)
                    {
                        _ePiBasePath = "/";
                    }
                    else if (!_ePiBasePath.EndsWith("/"))
                    {
                        _ePiBasePath += "/";
                    }
                }
                return _ePiBasePath;
            }
        }

        private string CanNotEditObjectSelectionMessage
        {
            get
            {
                if (_canNotEditObjectSelectionMessage == null)
                {
                    _canNotEditObjectSelectionMessage = TranslateClass.Translate(
                        "/ImageStoreEPi/EditorPlugin/CanNotEditObjectSelectionMessage",
                        "The selected items can not be edited at the same time.");
                }
                return _canNotEditObjectSelectionMessage;
            }
        }

        #region IInitializableTool Members
        void IInitializableTool.Initialize(HtmlEditor editor)
        {
            // ClientScriptKey is also used to build the first script tag, and the DialogManager.js
            // tag is appended after it.
            base.ClientScriptKey = EPiBasePath + "ImageStoreNet/Scripts/ImageVaultEditorPlugin.js";
            base.ClientScriptBlock = editor.GetScriptTag(ClientScriptKey);
            base.ClientScriptBlock += editor.GetScriptTag(EPiBasePath + "ImageStoreNet/Scripts/DialogManager.js");
            
            base.Label = Context.Server.HtmlEncode(TranslateClass.Translate(
                "/ImageStoreEPi/EditorPlugin/ButtonToolTip", "Insert/edit image with ImageVault"));
            base.IconBase = "ImageVaultEditorPlugin";
            base.IconType = "gif";
            base.MenuLabel = "ImageVault";
            // string.Format substitutes only {0}, the editor's client ID; the base path and
            // message are concatenated into the literal. With base path "/" the result has the
            // form OpenImageVault('<clientID>','/','<message>');.
            base.ClientSideOnClick = string.Format( @"OpenImageVault('{0}','" + EPiBasePath + "','" + 
                CanNotEditObjectSelectionMessage + "');", editor.ClientID);
        }

        #endregion
    }

    /// <summary>
    /// Hides the ImageVault editor plug-in when the page has a matching HideImageVault property.
    /// </summary>
    [EPiServer.Editor.EditorPlugIn(ServerOnly=true)]
    public class ImageVaultEditorPluginRemoverPlugin : ToolBase, IToolValidator
    {
        /// <summary>
        /// Cached decision for this validator instance, set on the first call to
        /// ShouldImageVaultHide.
        /// </summary>
        private bool ivShouldHide = false;
        private string EditorID = null;
        private object _hider;
        private bool hiderChecked = false;
        private PageData _currentPage = null;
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
                    // Any property with the editor-specific name hides the button, whatever its
                    // value; with no current page the result is null.
                    _hider = CurrentPage.Property[EditorID + "HideImageVault"];
                }
                return _hider;
            }
        }

        /// <summary>
        /// The page, editor ID and decision are captured on the first call that finds a page, and
        /// later calls reuse them whatever editor is passed. If the editor has no current page, the
        /// check is repeated on each call.
        /// </summary>
        private bool ShouldImageVaultHide(HtmlEditor editor)
        {
            if (_currentPage == null)
            {
                _currentPage = editor.CurrentPage;
                EditorID = editor.ID;
                ivShouldHide = (Hider != null);
            }
             
            return ivShouldHide;
        }

        #region IToolValidator Members

        /// <summary>
        /// Implementation of <see cref="IToolValidator.ValidateToolCreation"/>.
        /// </summary>
        bool IToolValidator.ValidateToolCreation(HtmlEditor editor, ToolBase tool)
        {
            // Only ImageVaultEditorPlugin instances can be vetoed; every other tool is always
            // allowed.
            if (ShouldImageVaultHide(editor) && tool is ImageVaultEditorPlugin)
            {
                return false;
            }  
            return true;
        }
        #endregion
    }
}
