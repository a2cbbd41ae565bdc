/*
 * Implements IConfig over EPiServer 5 settings, giving ImageVault paths and URLs, translations,
 * the EPiServer version, languages and remote-sender checks. URLs from Settings may start with
 * "~/", and RemoveTilde turns those into "/"-rooted paths. The EPiServer version is cached in
 * _epiVersion after the first successful read. Cache notifications are forwarded to PluginStartup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using EPiServer;
using EPiServer.Configuration;
using EPiServer.Core;

using ImageStoreNET;

using ImageStoreNET.CMS.EPiServerInterfaces;
using log4net;
using ImageStoreNET.Classes.Data;

using DataFactory = EPiServer.DataFactory;
using EPiServer.DataAbstraction;
using EPiServer.Globalization;
namespace ImageVault.EPiServer5
{
    /// <summary>
    /// Provides all EPiServer related operations
    /// </summary>
    public class ConfigImpl : IConfig {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ConfigImpl));
        private string _epiVersion;
        /// <summary>
        /// Returns the absolute path of the EPiServer site URL
        /// </summary>
        /// <returns>the site root path</returns>
        public string RootDir() {
            // Only the path part of the site URL, so the host is dropped; EPiStylePath builds on
            // this.
            return Settings.Instance.SiteUrl.AbsolutePath;
        }
        public string HostUrl() {
            return RemoveTilde(Settings.Instance.SiteUrl.ToString());
        }
        public string EditUrl() {
            // Appends "edit" to the UI URL string, which relies on that URL ending with a
            // separator.
            return RemoveTilde(Settings.Instance.UIUrl.ToString() + "edit");
        }
        public string BaseDirectory() {
            return EPiServer.Global.BaseDirectory;
        }
        public void InitSmtpServer()
        {
        }        
       
        public string Translate(string key, string fallback) {
            return LanguageManager.Instance.TranslateFallback(key, fallback);
        }
        public string Translate(string key, string fallback, string language) {
            return LanguageManager.Instance.TranslateFallback(key, fallback, language);
        }

        public string EPiVersion() {
            if(_epiVersion == null) {
                // The version of the assembly that holds EPiServer.DataFactory; if it is not
                // found, _epiVersion stays null and the lookup runs again next call.
                Assembly desiredAssembly = Assembly.GetAssembly(typeof(EPiServer.DataFactory));
			    if (desiredAssembly != null) {
				    _epiVersion = desiredAssembly.GetName().Version.ToString();
			    }
            }
            return _epiVersion;
        }

        public string EPiStylePath() {
            return RootDir() + @"App_Themes/Default/Styles/";
        }

        public void NotifyListeners(CachUpdateTypes type, int id) {
            // Forwards with null data.
            NotifyListeners(type, id, null);
        }
        public void NotifyListeners(CachUpdateTypes type, int id, string data) {
            PluginStartup.NotifyListeners(type, id, data);
        }

        /// <summary>
        /// True when the remote sender is one of the remote sites of the configuration
        /// </summary>
        public bool VerifyRemoteSender(string remoteAddress) {
            // A null or empty address never matches. A site matches when its trimmed Url equals
            // the address ignoring case, or when the Url parses as an absolute URI whose host
            // equals the address ignoring case.
            if (remoteAddress != null) {
                foreach (RemoteSitesConfigurationElement site in ImageStoreNET.Classes.Data.DataFactory.Instance.RemoteSites) {
                    Uri siteUri;
                    if (remoteAddress.Length > 0 && site.Url != null
                        && (string.Equals(site.Url.Trim(), remoteAddress, StringComparison.OrdinalIgnoreCase)
                            || (Uri.TryCreate(site.Url, UriKind.Absolute, out siteUri)
                                && string.Equals(siteUri.DnsSafeHost, remoteAddress, StringComparison.OrdinalIgnoreCase)))) {
                        return true;
                    }
                }
            }
            return false;
        }

        public void SetLanuage(string lang) {
            // Sets both the content language and the UI language, so they stay the same.
            SystemLanguage.Instance.SetCulture(lang);
            UserInterfaceLanguage.Instance.SetCulture(lang);
        }
        public bool GlobalizationEnabled() {
            return Settings.Instance.UIShowGlobalizationUserInterface;
        }

        public string EPiScriptPath() {
            return RemoveTilde(Settings.Instance.UIUrl.ToString() + "javascript/");
        }

        public List<CultureInfo> GetLanguages() {
            List<CultureInfo> ci = new List<CultureInfo>();
            // Returns the cultures of the enabled language branches, in the order they are listed.
            LanguageBranchCollection languages = LanguageBranch.ListEnabled();
            foreach (LanguageBranch lang in languages) {
                ci.Add(lang.Culture);
            }
            return ci;
        }

        /// <summary>
        /// Drops only the tilde, so "~/ui/edit" becomes "/ui/edit"; other URLs are returned
        /// unchanged.
        /// </summary>
        private string RemoveTilde(string url) {
            if (url.StartsWith("~/"))
            {
                return  url.Substring(1);
            }
            return url;
        }
    }
}
