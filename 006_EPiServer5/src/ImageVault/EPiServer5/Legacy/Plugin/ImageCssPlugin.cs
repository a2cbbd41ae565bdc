/*
 * Adds a CSS dropdown tool to the HTML editor's second toolbar. On initialization it registers a
 * client script found under the site root path and writes the configured unformatting tags into a
 * global JavaScript variable. Given a client ID, it then queues render scripts that build the
 * dropdown and add a translated remove-formatting option. RenderTool writes only an empty div
 * carrying that client ID, and the queued scripts are given the same ID.
 */
using System;
using System.Globalization;
using System.Web.UI;
using EPiServer.Editor;
using EPiServer.Editor.Tools;
using EPiServer.UI.Edit.HtmlEditing;
using ImageStoreNET.Classes.Data;

namespace ImageVault.EPiServer5.Legacy.Plugin
{
    [EditorPlugIn(DisplayName = "ImageCss", Usage = ToolUsage.Toolbar, ToolbarName = "SecondToolbar", MenuIndex = 0x2000, ToolbarIndex = 0x3000)]
    public class ImageCssPlugin : ToolBase, IInitializableTool
    {
        /// <summary>
        /// Cached root path, filled the first time EPiBasePath is read; null means it has not been
        /// read yet.
        /// </summary>
        private string _ePiBasePath;

        void IInitializableTool.Initialize(HtmlEditor editor)
        {
            // The key is also the script path that GetScriptTag uses to build the tag.
            base.ClientScriptKey = this.EPiBasePath + "ImageStoreNet/Scripts/ImageCss.js";
            base.ClientScriptBlock = ((Control)editor).GetScriptTag(base.ClientScriptKey, true);
            editor.RegisterJavascriptCode("unformatPreservedTagsFromConfig", string.Format(CultureInfo.InvariantCulture, "window.unformatPreservedTagsFromConfig = '{0}';", new object[] { EPiServer.Configuration.Settings.Instance.UIEditorUnformattingPersistedTags }));
            base.IconBase = "ImageVaultEditorPlugin";
            base.IconType = "gif";
            base.Availability = AvailabilityOptions.DisplayInGroupsMode;
            // The editor and tool client IDs are formatted into the script so the client can find
            // both elements.
            base.ClientSideEnabled = string.Format("IsCssDropdownEnabled('{0}', {1});", new object[] { ((Control)editor).ClientID, this.ClientID });
            // Without a client ID the queued scripts could not reach the div, so the tool is
            // marked uninitialized and nothing is queued.
            if (string.IsNullOrEmpty(this.ClientID))
            {
                base.IsInitialized = false;
            }
            else
            {
                // Label for the remove-formatting option, looked up by its translation key.
                string translatedRemoveFormattingString = DataFactory.Instance.IConfig.Translate("/ImageStoreEPi/ImageCssPlugin/RemoveFormatting", "Remove Formatting");
                // The dropdown insert script is queued before the script that adds the
                // remove-formatting option with the REMOVEFORMAT command.
                editor.Menu.AddRenderScript(string.Format("insertCssDropdown('{0}', {1});", new object[] { ((Control)editor).ClientID, this.ClientID }), false);
                editor.Menu.AddRenderScript(string.Format("AddFormattingOptionIV('{0}', '{1}', '{2}');", new object[] { translatedRemoveFormattingString, "REMOVEFORMAT", ((Control)editor).ClientID }), false);
            }
        }

        /// <summary>
        /// Replaces the default tool markup with an empty div whose id and name are both the client
        /// ID; the label, icon and size arguments are not used.
        /// </summary>
        protected override void RenderTool(HtmlTextWriter output, string label, string clientID, string clientSideOnClick, string iconOff, string iconOver, int width, int height)
        {
            output.AddAttribute(HtmlTextWriterAttribute.Id, clientID);
            output.AddAttribute(HtmlTextWriterAttribute.Name, clientID);
            output.RenderBeginTag(HtmlTextWriterTag.Div);
            output.RenderEndTag();
        }

        /// <summary>
        /// Root path with a trailing slash, computed once. A null root gives "/", and "/site" gives
        /// "/site/", so the script key becomes "/site/ImageStoreNet/Scripts/ImageCss.js".
        /// </summary>
        private string EPiBasePath
        {
            get
            {
                if (this._ePiBasePath == null)
                {
                    this._ePiBasePath = DataFactory.Instance.IConfig.RootDir();
                    if (this._ePiBasePath == null)
                    {
                        this._ePiBasePath = "/";
                    }
                    else if (!this._ePiBasePath.EndsWith("/"))
                    {
                        this._ePiBasePath = this._ePiBasePath + "/";
                    }
                }
                return this._ePiBasePath;
            }
        }
    }

}
