/*
 * Declares the host-site configuration contract: site paths and URLs, translation by key with a
 * fallback text, language settings, cache-change notification by CachUpdateTypes plus an id, and a
 * check on a remote sender's address.
 */
using System.Collections.Generic;
using System.Globalization;
using EPiServer.Core;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.CMS.EPiServerInterfaces {
    public interface IConfig {
        string RootDir();
        string HostUrl();
        string EditUrl();
        string BaseDirectory();
        void InitSmtpServer();
        string Translate(string key, string fallback);
        string Translate(string key, string fallback, string language);
        string EPiVersion();
        string EPiStylePath();
        void NotifyListeners(CachUpdateTypes type, int id);
        /// <summary>
        /// Same notification as above, with an extra string carried alongside the id.
        /// </summary>
        void NotifyListeners(CachUpdateTypes type, int id, string data);
        void SetLanuage(string lang);
        bool GlobalizationEnabled();
        string EPiScriptPath();
        List<CultureInfo> GetLanguages();
        bool VerifyRemoteSender(string remoteAddress);
    }
}
