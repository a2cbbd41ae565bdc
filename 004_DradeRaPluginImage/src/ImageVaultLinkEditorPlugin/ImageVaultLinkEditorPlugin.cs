/*
 * Lets a page choose and describe a link for an image: it defines the plugin contract with its
 * type and target-area enums, then a Web Forms page that finds plugins by loading every DLL in the
 * site's bin folder and creating each non-abstract type that implements the contract. The
 * discovered list is filtered lazily into information plugins and target plugins, and the target
 * plugins again by area, each list cached for the page instance. Page_Load first sets the UI
 * culture, then either runs action mode, which clears the page and can only emit a script passing
 * a page URL to a parent-window callback, or classifies the image and url request values. That
 * classification fills protected properties such as ActiveTargetRadio, ActiveLinkRadio, Image,
 * MailTo and the local page values, so they are meaningful only after Page_Load has run.
 */
using System;
using System.IO;
using System.Configuration;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.UI;
using ImageStoreNET.Classes.Data;
using DradeRa.Tools;
using log4net;

namespace ImageVaultLinkEditorPlugin
{
    /// <summary>
    /// Separates plugins that describe the linked image (Information) from those that supply the
    /// link target (Target); the page splits AllPlugins by this value.
    /// </summary>
    public enum BeldaviaLinkEditorPluginType
    {
        Information = 1,
        Target = 2
    }

    /// <summary>
    /// Numbered from 1 so ActiveTargetTab can subtract one to get a zero-based tab index; None
    /// (255) is for plugins with no target area, which fall into none of the per-area lists.
    /// </summary>
    public enum BeldaviaLinkEditorPluginTargetArea
    {
        WebbPage = 1,
        File = 2,
        MailTo = 3,
        None = 255
    }

    /// <summary>
    /// Contract each plugin in the bin folder must meet; the page takes the first plugin whose
    /// ValidateURL accepts the incoming value and builds radio-button ids from UniquePluginName.
    /// </summary>
    public interface IBeldaviaLinkEditorPlugin
    {
        BeldaviaLinkEditorPluginType PluginType { get; }
        BeldaviaLinkEditorPluginTargetArea TargetArea { get; }
        string UniquePluginName { get; }
        string ShortDescription { get; }
        string DisplayValue { get; }
        string DisplayValueID { get; }
        string ControlButton { get; }
        string ControlButtonID { get; }
        string CustomScripts { get; }
        string InitializingScriptCalls { get; }
        string CustomInvisibleHTML { get; }
        string ValueInputID { get; }
        /// <summary>
        /// Information plugins receive the trimmed image value, Target plugins the trimmed,
        /// URL-decoded url; returning true claims the value and stops the search.
        /// </summary>
        bool ValidateURL(string url);
    }

    /// <summary>
    /// Instance fields cache per-request values with null as the "not yet read" marker, so a value
    /// that stays null is read again on each access.
    /// </summary>
    public class DradeRa : Page
    {
        private static readonly ILog Log =
            LogManager.GetLogger(typeof(DradeRa));

        private IBeldaviaLinkEditorPluginList _allPlugins;
        private IBeldaviaLinkEditorPluginList _informationPlugins;
        /// <summary>
        /// Set in Page_Load to the Information plugin that accepted the image; stays null when no
        /// image was passed or none accepted it.
        /// </summary>
        protected IBeldaviaLinkEditorPlugin ActiveInformationPlugin;

        private IBeldaviaLinkEditorPluginList _targetPlugins;
        /// <summary>
        /// Set the same way from the url parameter and the Target plugins.
        /// </summary>
        protected IBeldaviaLinkEditorPlugin ActiveTargetPlugin;
        private IBeldaviaLinkEditorPluginList _webbPageTargetPlugins;
        private IBeldaviaLinkEditorPluginList _fileTargetPlugins;
        private IBeldaviaLinkEditorPluginList _mailToTargetPlugins;

        private List<CultureInfo> _languages;
        /// <summary>
        /// Static, so the version string is computed once and shared by every page instance.
        /// </summary>
        private static string _linkToolVersion;

        private bool? _actionMode;
        private string _action;
        private string _callbackFunction;
        private string _epslanguage;
        
        /// <summary>
        /// Stays at its default 0, which is not a named member, when no url was classified.
        /// </summary>
        private BeldaviaLinkEditorPluginTargetArea _activeTargetArea;
        private string _activeLinkRadio;
        private string _targetFrame;
        private string _externalURL;
        private string _localFileURL;
        private string _virtualIconPath;
        private string[] _linkIcons;
        private string _altTextInputHeading;
        private bool? _hideDeleteButton;

        protected IBeldaviaLinkEditorPluginList AllPlugins
        {
            get
            {
                // The scan runs at most once per page instance; the result, possibly empty, is
                // kept in _allPlugins.
                if (_allPlugins == null)
                {
                    _allPlugins = new IBeldaviaLinkEditorPluginList();

                    // If the bin folder under LEConfig.RootDir does not exist, nothing is loaded
                    // and an empty list is returned.
                    DirectoryInfo dir = new DirectoryInfo(Server.MapPath(LEConfig.RootDir + "bin"));
                    if (dir.Exists)
                    {
                        FileInfo[] files = dir.GetFiles("*.dll");
                        foreach (FileInfo file in files)
                        {
                            // Any failure for one file, whether loading, reflecting or creating a
                            // type, is logged at Info level and skips the rest of that file;
                            // plugins already added from it stay, and the other files are still
                            // scanned.
                            try
                            {
                                Assembly ass = Assembly.LoadFrom(file.FullName);
                                Type[] types = ass.GetTypes();
                                foreach (Type type in types)
                                {
                                    // IsAbstract is also true for interfaces, so the interface
                                    // itself and abstract bases are skipped.
                                    if (!type.IsAbstract &&
                                        typeof(IBeldaviaLinkEditorPlugin).IsAssignableFrom(type))
                                    {
                                        // CreateInstance by full name needs a public parameterless
                                        // constructor; a type without one throws and ends the scan
                                        // of this assembly through the catch below.
                                        IBeldaviaLinkEditorPlugin plugin = ass.CreateInstance(type.FullName)
                                                                            as IBeldaviaLinkEditorPlugin;
                                        if (plugin != null)
                                        {
                                            // List order follows the file order from GetFiles and
                                            // the type order within each assembly, and that order
                                            // decides which plugin wins in Page_Load when several
                                            // accept the same value.
                                            _allPlugins.Add(plugin);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Info("Cannot load assembly named " + file.FullName, ex);
                            }
                        }
                    }
                }
                return _allPlugins;
            }
        }

        protected IBeldaviaLinkEditorPluginList InformationPlugins
        {
            get
            {
                // Filtered once from AllPlugins, keeping its order.
                if (_informationPlugins == null)
                {
                    _informationPlugins = new IBeldaviaLinkEditorPluginList();
                    for (int i = 0; i < AllPlugins.Count; i++)
                    {
                        if (AllPlugins[i].PluginType == BeldaviaLinkEditorPluginType.Information)
                        {
                            _informationPlugins.Add(AllPlugins[i]);
                        }
                    }
                }
                return _informationPlugins;
            }
        }

        protected IBeldaviaLinkEditorPluginList TargetPlugins
        {
            get
            {
                // Holds every Target plugin whatever its area; those reporting None appear here
                // but in none of the three area lists below.
                if (_targetPlugins == null)
                {
                    _targetPlugins = new IBeldaviaLinkEditorPluginList();
                    for (int i = 0; i < AllPlugins.Count; i++)
                    {
                        if (AllPlugins[i].PluginType == BeldaviaLinkEditorPluginType.Target)
                        {
                            _targetPlugins.Add(AllPlugins[i]);
                        }
                    }
                }
                return _targetPlugins;
            }
        }

        protected IBeldaviaLinkEditorPluginList WebbPageTargetPlugins
        {
            get
            {
                if (_webbPageTargetPlugins == null)
                {
                    // Built from TargetPlugins; the File and MailTo lists below follow the same
                    // pattern for their own area.
                    _webbPageTargetPlugins = new IBeldaviaLinkEditorPluginList();
                    for (int i = 0; i < TargetPlugins.Count; i++)
                    {
                        if (TargetPlugins[i].TargetArea == BeldaviaLinkEditorPluginTargetArea.WebbPage)
                        {
                            _webbPageTargetPlugins.Add(TargetPlugins[i]);
                        }
                    }
                }
                return _webbPageTargetPlugins;
            }
        }

        protected IBeldaviaLinkEditorPluginList FileTargetPlugins
        {
            get
            {
                if (_fileTargetPlugins == null)
                {
                    _fileTargetPlugins = new IBeldaviaLinkEditorPluginList();
                    for (int i = 0; i < TargetPlugins.Count; i++)
                    {
                        if (TargetPlugins[i].TargetArea == BeldaviaLinkEditorPluginTargetArea.File)
                        {
                            _fileTargetPlugins.Add(TargetPlugins[i]);
                        }
                    }
                }
                return _fileTargetPlugins;
            }
        }

        protected IBeldaviaLinkEditorPluginList MailToTargetPlugins
        {
            get
            {
                if (_mailToTargetPlugins == null)
                {
                    _mailToTargetPlugins = new IBeldaviaLinkEditorPluginList();
                    for (int i = 0; i < TargetPlugins.Count; i++)
                    {
                        if (TargetPlugins[i].TargetArea == BeldaviaLinkEditorPluginTargetArea.MailTo)
                        {
                            _mailToTargetPlugins.Add(TargetPlugins[i]);
                        }
                    }
                }
                return _mailToTargetPlugins;
            }
        }

        protected List<CultureInfo> Languages
        {
            get
            {
                // Never null: with globalization disabled the list stays empty.
                if (_languages == null)
                {
                    _languages = new List<CultureInfo>();

                    if (LEConfig.GlobalizationEnabled)
                    {
                        _languages.AddRange(LEConfig.Languages);
                    }
                }

                return _languages;
            }
        }

        protected bool IsEPiCMS
        {
            get
            {
                // Returns true unconditionally.
                return true;
            }
        }

        protected static string LinkToolVersion
        {
            get
            {
                if (_linkToolVersion == null)
                {
                    Type t = typeof(DradeRa);
                    _linkToolVersion = t.Assembly.GetName().Version.ToString(2);
                }
                return _linkToolVersion;
            }
        }

        protected string PageFolderID
        {
            get
            {
                // Missing, zero or negative values all yield "0"; only a positive parsed value is
                // returned, in its int form.
                if (Request["PageFolderID"] == null)
                    return "0";

                int pageFolderId = StringTool.ToInt(Request["PageFolderID"]);

                if (pageFolderId > 0)
                    return pageFolderId.ToString();

                return "0";
            }
        }

        protected string PageID
        {
            get
            {
                if (Request["PageID"] == null)
                    return "0";

                string pageId = Request["PageID"];

                // Unlike PageFolderID and ParentID, the value is returned as received without
                // converting to int; only a missing value maps to "0", and "0" itself comes back
                // unchanged either way.
                if (pageId != "0")
                    return pageId;

                return "0";
            }
        }

        protected string ParentID
        {
            get
            {
                if (Request["parentID"] == null)
                    return "0";

                int parentId = StringTool.ToInt(Request["parentID"]);

                if (parentId > 0)
                    return parentId.ToString();

                return "0";
            }
        }

        private bool ActionMode
        {
            get
            {
                if (_actionMode == null)
                {
                    // Presence alone turns on action mode, whatever the value, even an empty one.
                    _actionMode = Request["ActionMode"] != null;
                }

                return (bool)_actionMode;
            }
        }

        private string Action
        {
            get
            {
                // Read only in action mode, otherwise null; lowercased so "PageURL" still matches
                // "pageurl" in Page_Load, and a missing Action becomes "".
                if (_action == null && ActionMode)
                {
                    _action = Request["Action"];
                    _action = _action == null ? "" : _action.ToLower();
                }

                return _action;
            }
        }

        private string CallbackFunction
        {
            get
            {
                // A missing parameter leaves the field null, so it is read again on each access;
                // LinkLanguage below behaves the same.
                if (_callbackFunction == null)
                {
                    _callbackFunction = Request["CallbackFunction"];
                }

                return _callbackFunction;
            }
        }

        private string LinkLanguage
        {
            get
            {
                if (_epslanguage == null)
                {
                    _epslanguage = Request["epslanguage"];
                }

                return _epslanguage;
            }
        }

        protected int ActiveTargetTab
        {
            get
            {
                // Maps area to zero-based tab: WebbPage 1 gives 0, File 2 gives 1, MailTo 3 gives
                // 2; with no classified url the default 0 gives -1.
                return ((int)_activeTargetArea) - 1;
            }
        }

        protected string ActiveTargetRadio { get; private set; }

        protected string ActiveLinkRadio
        {
            get
            {
                // Falls back to the text option when Page_Load selected no image option.
                return _activeLinkRadio ?? "linkRadioText";
            }
        }

        protected string Image { get; private set; }

        protected string TargetFrame
            {
            get
            {
                if (_targetFrame == null)
                {
                    // A missing target becomes "", so the cached value holds after the first read.
                    _targetFrame = Request["target"] ?? "";
                }

                return _targetFrame;
            }
        }

        protected string CssClass
        {
            get
            {
                // Not cached, and null when the parameter is absent.
                string result = Request["cssClass"];
                return result;
            }
        }

        protected string ExternalURL
        {
            get
            {
                if (_externalURL == null)
                {
                    return "http://";
                }

                return _externalURL;
            }
        }

        protected string LocalPageDisplayValue { get; private set; }
        protected string LocalPageLinkURL { get; private set; }
        protected string LocalPageID { get; private set; }
        protected string Bookmark { get; private set; }

        protected string LocalFileURL
        {
            get
            {
                if (_localFileURL == null)
                {
                    return "file:///";
                }

                return _localFileURL;
            }
        }

        protected string LocalUnifiedFile { get; private set; }
        protected string MailTo { get; private set; }

        protected string VirtualIconPath
        {
            get
            {
                if (_virtualIconPath == null)
                {
                    // Trimmed and given a trailing slash, so " /icons " becomes "/icons/"; stays
                    // null when the setting is absent, which leaves LinkIcons null too.
                    _virtualIconPath = ConfigurationManager.AppSettings["DradeRaLinkIconPath"];

                    if (_virtualIconPath != null)
                    {
                        _virtualIconPath = _virtualIconPath.Trim();

                        if (!_virtualIconPath.EndsWith("/"))
                        {
                            _virtualIconPath += "/";
                        }
                    }
                }

                return _virtualIconPath;
            }
        }

        protected string[] LinkIcons
        {
            get
            {
                // A missing path, folder or file also leaves null here, so those cases re-check
                // the folder on each access and callers get null rather than an empty array.
                if (_linkIcons == null)
                {
                    try
                    {
                        if (VirtualIconPath != null)
                        {
                            DirectoryInfo directoryInfo = new DirectoryInfo(Server.MapPath(VirtualIconPath));
                            if (directoryInfo.Exists)
                            {
                                FileInfo[] iconFiles = directoryInfo.GetFiles();
                                if (iconFiles.Length > 0)
                                {
                                    _linkIcons = new string[iconFiles.Length];
                                    for (int i = 0; i < iconFiles.Length; i++)
                                    {
                                        // Only file names are kept, without the folder path;
                                        // GetFiles has no pattern, so every file in the folder is
                                        // included.
                                        _linkIcons[i] = iconFiles[i].Name;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any exception is logged and swallowed, and the property returns whatever
                        // _linkIcons holds.
                        Log.Error("Error getting LinkIcons", exc);
                    }
                }

                return _linkIcons;
            }
        }

        protected string AltTextInputHeading
        {
            get
            {
                if (_altTextInputHeading == null)
                {
                    // An empty value counts as absent and falls back to the translated default.
                    if (Request["AltTextInputHeading"] != null &&
                        Request["AltTextInputHeading"].Length > 0)
                    {
                        _altTextInputHeading = Request["AltTextInputHeading"];
                    }
                    else
                    {
                        _altTextInputHeading = EPiTranslate("TextClickableImageAltText", "Alt-text");
                    }
                }

                return _altTextInputHeading;
            }
        }

        protected bool HideDeleteButton
        {
            get
            {
                if (_hideDeleteButton == null)
                {
                    // Case-insensitive after trimming: " TRUE " gives true, while "yes" or "1"
                    // give false.
                    _hideDeleteButton = Request["HideDeleteButton"] != null
                                        && Request["HideDeleteButton"].Trim().ToLower().Equals("true");
                }

                return (bool)_hideDeleteButton;
            }
        }

        private void GetPageLinkURL()
        {
            // Reads "pageid" directly, not through the PageID property.
            string pageId = Request["pageid"];

            // The script is added only for a non-zero page id and a callback name that starts with
            // a letter, underscore or $ followed by word characters, $ or dots, so
            // "editor.setLink" passes and "f();g" does not; otherwise the response stays empty
            // because Page_Load has already cleared the controls.
            if (pageId != null && pageId != "0"
                && CallbackFunction != null && Regex.IsMatch(CallbackFunction, @"^[A-Za-z_$][\w$.]*$"))
            {
                // The script resolves the callback on the parent window and, if found, calls it
                // with the URL LEConfig.GetPageUrl builds from the page id and LinkLanguage.
                Controls.Add(
                    new LiteralControl
                        (
                        "\r\n<script language=JavaScript>\r\n\tvar callback = eval( 'parent." + CallbackFunction + "' );\r\n\tif( callback ){\r\n\t\tcallback( '" + LEConfig.GetPageUrl(pageId, LinkLanguage) + "' );\r\n\t}\r\n</script>\r\n"
                        )
                    );
            }
        }

        protected string EPiTranslate(string that, string fallBack)
        {
            // Prefixes the key, so "TextClickableImageAltText" is looked up as
            // "/BeldaviaLinkEditor/Dialog/TextClickableImageAltText", with fallBack as the default
            // text.
            return DataFactory.Instance.IConfig.Translate("/BeldaviaLinkEditor/Dialog/" + that, fallBack);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // An explicit lang sets the UI culture for this request; an unknown culture name makes
            // the CultureInfo constructor throw.
            if (Request["lang"] != null)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Request["lang"]);
            }
            else
            {
                LEConfig.SetLanguage();
            }

            // Action mode returns before the image and url handling below, so none of the display
            // properties are set; any action other than pageurl, or none, yields an empty
            // response.
            if (ActionMode)
            {
                // DON'T LET THE HTML BE SENDT TO CLIENT!
                Controls.Clear();

                if (Action == "pageurl")
                {
                    GetPageLinkURL();
                }
                return;
            }
            {
                // An empty or missing image leaves ActiveLinkRadio at its default.
                string image = (Request["image"] ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(image))
                {
                    for (int i = 0; i < InformationPlugins.Count; i++)
                    {
                        // The first plugin to accept wins; its radio id is "linkRadio" plus its
                        // name, e.g. "linkRadioImageVaultLinkEditorInformationImagePlugin".
                        if (InformationPlugins[i].ValidateURL(image))
                        {
                            ActiveInformationPlugin = InformationPlugins[i];
                            _activeLinkRadio = "linkRadio" + InformationPlugins[i].UniquePluginName;
                            break;
                        }
                    }
                    // No plugin accepted, so the raw value is kept as Image and the plain image
                    // option is selected.
                    if (ActiveInformationPlugin == null)
                    {
                        Image = image;
                        _activeLinkRadio = "linkRadioImage";
                    }
                }
            }
            {
                string url = (Request["url"] ?? string.Empty).Trim();
                // Trimming happens before decoding, so whitespace that was encoded survives.
                url = Server.UrlDecode(url);

                if (!string.IsNullOrEmpty(url))
                {
                    // Plugins get the first chance; the built-in classification below runs only
                    // when none accepts.
                    for (int i = 0; i < TargetPlugins.Count; i++)
                    {
                        if (TargetPlugins[i].ValidateURL(url))
                        {
                            ActiveTargetPlugin = TargetPlugins[i];
                            ActiveTargetRadio = "targetRadio" + TargetPlugins[i].UniquePluginName;
                            _activeTargetArea = TargetPlugins[i].TargetArea;
                            break;
                        }
                    }
                    if (ActiveTargetPlugin == null)
                    {
                        if (url.ToLower().IndexOf("file://") == 0)
                        {
                            _localFileURL = url;
                            _activeTargetArea = BeldaviaLinkEditorPluginTargetArea.File;
                            ActiveTargetRadio = "targetRadioFile";
                        }
                        else if (url.ToLower().IndexOf("://") > -1)
                        {
                            _externalURL = url;
                            _activeTargetArea = BeldaviaLinkEditorPluginTargetArea.WebbPage;
                            ActiveTargetRadio = "targetRadioExternalPage";
                        }
                        else if (url.IndexOf("mailto:") == 0)
                        {
                            MailTo = url.Substring("mailto:".Length);
                            _activeTargetArea = BeldaviaLinkEditorPluginTargetArea.MailTo;
                            ActiveTargetRadio = "targetRadioEmail";
                        }
                        else if (url.IndexOf("#") == 0)
                        {
                            Bookmark = url.Substring("#".Length);
                            _activeTargetArea = BeldaviaLinkEditorPluginTargetArea.WebbPage;
                            ActiveTargetRadio = "targetRadioAnchor";
                        }
                        else
                        {
                            // Anything left, such as a relative path, is tried first as a local
                            // page; a page named News with id 12 displays as "News [12]".
                            string localPage = DataFactory.Instance.IPage.GetPageNameFromUrl(url);
                            if (localPage != null)
                            {
                                int localPageID = DataFactory.Instance.IPage.GetPageIdFromUrl(url);
                                LocalPageDisplayValue = localPage + " [" + localPageID + "]";
                                LocalPageLinkURL = url;
                                LocalPageID = localPageID.ToString();
                                _activeTargetArea = BeldaviaLinkEditorPluginTargetArea.WebbPage;
                                ActiveTargetRadio = "targetRadioLocalPage";
                            }
                            else if (LEConfig.UnifiedFileExists(url))
                            {
                                LocalUnifiedFile = url;
                                _activeTargetArea = BeldaviaLinkEditorPluginTargetArea.File;
                                ActiveTargetRadio = "targetRadioUploadFile";
                            }
                        }
                    }
                }
            }
        }
    }
}
