/*
 * Implements IConfig on top of the EPiServer 4 API, forwarding paths, URLs, translation, language
 * settings and version lookups to EPConfig, EPLang, LanguageContext and LanguageBranch. It also
 * tells other sites to drop cached items. NotifyListeners sends an asynchronous remove either to
 * the remote sites configured in DataFactory or, when none are configured, to the cache listeners
 * named in EPConfig. Those listeners are resolved into CacheClient objects and kept in the HTTP
 * runtime cache for 30 seconds. VerifyRemoteSender checks an incoming host name against that same
 * listener list.
 */
using System;
using System.Reflection;
using EPiServer;
using EPiServer.WebServices;
using EPiServer.Core;
using EPiServer.Security;
using static EPiServer.Global;
using System.Web;
using EPiServer.SettingsConfiguration;
using ImageStoreNET.CMS.EPiServerInterfaces;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.WS;
using ImageStoreNET.Classes.Data;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;

namespace ImageVault.EPiServer4
{
    public class ConfigImpl : IConfig
    {
        /// <summary>
        /// Key under which the listener client list is stored in HttpRuntime.Cache.
        /// </summary>
        private const string CACHELISTENERKEY = "ImageVaultCacheListenerCachKey";
        private string _epiVersion;

        public string RootDir()
        {
            return EPConfig.RootDir;
        }

        public string HostUrl()
        {
            return EPConfig.HostUrl;
        }

        public string EditUrl()
        {
            return EPConfig.EditUrl;
        }

        public void InitSmtpServer()
        {
            EPConfig.InitSmtpServer();
        }

        public string Translate(string key, string fallback)
        {
            return EPLang.TranslateFallback(key, fallback);
        }

        public string Translate(string key, string fallback, string language)
        {
            return EPLang.TranslateFallback(key, fallback, language);
        }

        public string EPiVersion()
        {
            // The version is read once from the assembly holding EPiServer.DataFactory. If the
            // assembly is not found, the field stays null and the lookup runs again on the next
            // call.
            if(_epiVersion == null)
            {
                Assembly asm;
                asm = Assembly.GetAssembly(typeof(EPiServer.DataFactory));
                if (asm != null)
                {
                    _epiVersion = asm.GetName().Version.ToString();
                }
            }

            return _epiVersion;
        }

        public string EPiStylePath()
        {
                // Appends "/util/styles/" to HostUrl, which assumes HostUrl has no trailing slash.
                return HostUrl() + "/util/styles/";
 
        }

        public void NotifyListeners(CachUpdateTypes type, int id)
        {
            NotifyListeners(type, id, null);
        }

        public void NotifyListeners(CachUpdateTypes type, int id, string data)
        {
            RemoteSitesConfigurationElementCollection sites = DataFactory.Instance.RemoteSites;
            CacheClientList cacheClients = new CacheClientList();

            if (sites.Count > 0)
            {
                foreach (RemoteSitesConfigurationElement element in sites)
                {
                    cacheClients.Add(new CacheClient(element.Url, element.Name, element.UserName, element.Password));
                }
            }
            else
            {
                // Remote sites configured in DataFactory take precedence; the EPConfig listener
                // list is used only when none are configured.
                cacheClients = this.CacheClients;
            }

            for (int i = 0; i < cacheClients.Count; i++)
            {
                // Clients whose RemoteSiteName is null are skipped.
                if (cacheClients[i].RemoteSiteName != null)
                {
                    // BeginRemove starts the call without waiting and with no callback, so no
                    // result reaches the caller. Each call sends the database GUID, the update
                    // type as an integer, the ID and the optional data.
                    cacheClients[i].BeginRemove(DataFactory.Instance.DatabaseGuid, (int)type, id, data, null, null);
                }
            }
        }

        private CacheClientList CacheClients
        {
            get 
            {
                CacheClientList cacheClients = (CacheClientList)HttpRuntime.Cache[CACHELISTENERKEY];

                if (cacheClients == null)
                {
                    // Each configured listener name is resolved to a remote site through
                    // EPDataFactory to get its URL and credentials.
                    string[] cacheListenerUrls = EPConfig.CacheListeners;

                    if (cacheListenerUrls != null)
                    {
                        cacheClients = new CacheClientList();

                        for (int i = 0; i < cacheListenerUrls.Length; i++)
                        {
                            string name = cacheListenerUrls[i];
                            RemoteSite s = EPDataFactory.LookupRemoteSite(name);
                            CacheClient cacheClient = new CacheClient(s.Url, s.Name, s.UserName, s.Password);
                            cacheClients.Add(cacheClient);
                        }
                    }
                    else
                        cacheClients = new CacheClientList();

                    // Uses an absolute expiry 30 seconds ahead with no sliding window, so listener
                    // configuration changes take effect within 30 seconds. An empty list is cached
                    // too, which avoids a fresh lookup on every call.
                    HttpRuntime.Cache.Add(CACHELISTENERKEY, cacheClients, null, DateTime.Now.AddSeconds(30), TimeSpan.Zero,
                                                  System.Web.Caching.CacheItemPriority.Normal, null);

                }

                return cacheClients;

            }
        }

        /// <summary>
        /// Check to see if the sender is a valid sender
        /// </summary>
        /// <param name="remoteAddress">The address of the remote sender.</param>
        /// <returns>Returns true if its a valid remote sender</returns>
        public bool VerifyRemoteSender(string remoteAddress)
        {
            if (remoteAddress != null)
            {
                CacheClientList cacheClients = CacheClients;

                foreach (CacheClient j in cacheClients)
                {
                    Uri listenerUri;
                    if (Uri.TryCreate(j.Url, UriKind.Absolute, out listenerUri) &&
                        string.Equals(listenerUri.DnsSafeHost, remoteAddress, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        #region IConfig Members


        public void SetLanuage(string lang)
        {
            EPiServer.Core.LanguageContext.Current.CurrentUILanguageID = lang;
        }

        public string BaseDirectory()
        {
            return EPiServer.Global.BaseDirectory;
        }

        public bool GlobalizationEnabled()
        {
            return EPConfig.EnableGlobalizationSupport;
        }

        public string EPiScriptPath()
        {
            return HostUrl() + "/util/javascript/";
        }

        public System.Collections.Generic.List<System.Globalization.CultureInfo> GetLanguages()
        {
            System.Collections.Generic.List<System.Globalization.CultureInfo> languages = new System.Collections.Generic.List<System.Globalization.CultureInfo>();
            // Includes only enabled language branches, each as its CultureInfo, in the order
            // ListEnabled returns them.
            foreach (EPiServer.DataAbstraction.LanguageBranch lang in EPiServer.DataAbstraction.LanguageBranch.ListEnabled())
            {
                languages.Add(lang.Culture);
            }
            return languages;
        }

        #endregion
    }
}
