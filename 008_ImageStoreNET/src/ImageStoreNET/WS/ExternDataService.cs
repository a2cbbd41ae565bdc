/*
 * Exposes a web service that lets a remote client sign in, browse albums and images, read
 * categories and translated interface strings, build image URLs, and update or delete images.
 * Login turns the Base64, Triple DES encrypted credentials back into text with the key and IV read
 * from configuration. It then checks them against the Windows identity or the membership provider,
 * and binds the user to the ASP.NET session ID through DataFactory.Logon. Every data method checks
 * that the request is authenticated and throws SecurityException if not, so a client first calls
 * Login, or GetSessionID when it is already authenticated. Data comes from the shared
 * DataFactory.Instance and is copied into flat Extern* transfer objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
using System.Web.Security;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.CMS.Data;
using System.Security.Cryptography;
using System.IO;
using log4net;
using ImageVaultOfficeData;

namespace ImageStoreNET.WS
{
    /// <summary>
    /// Webservice used by Office2007Image.dll (the Office2007 addin) to communicate with the ImageVault server
    /// </summary>
    public class ExternDataService : System.Web.Services.WebService, IExternDataService
    {
        /// <summary>
        /// Shared by all instances; it writes the Debug traces around login and album loading, and
        /// the decryption error.
        /// </summary>
        private static ILog Log = LogManager.GetLogger(typeof(ExternDataService));
        /// <summary>
        /// Read once, when the type is first used; DecryptString decodes this and CryptoIV from
        /// Base64 into the Triple DES key and IV, so the client must encrypt with the same pair.
        /// </summary>
        private static string CryptoKey = DataFactory.ConfigReader.GetString("CryptoKey");
        private static string CryptoIV = DataFactory.ConfigReader.GetString("CryptoIV");

        /// <summary>
        /// ASMX creates a new instance for each request, so nothing is kept between calls in
        /// instance fields; per-user state lives in the session and in DataFactory.
        /// </summary>
        public ExternDataService() {  }

        /// <summary>
        /// Loads the data object through the out parameter, copies its id and both file names, then
        /// adds one ExternConversioFormatData for each conversion format in the object's album, in
        /// list order.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public ExternImageData GetImage(int imageID)
        {
            if (!this.IsAuthenticated())
                throw new System.Security.SecurityException();

            DataObject t = null;
            DataFactory.Instance.GetDataObject(imageID, out t);
            ExternImageData tmpImage = new ExternImageData(t.Id, t.Filename, t.OriginalFilename);

            ConversionFormatList cfList = new ConversionFormatList();
            // Conversion formats belong to the album, not the image, so every image in the same
            // album reports the same set.
            DataFactory.Instance.GetConversionFormats(cfList, t.AlbumId);

            tmpImage.ConversionFormats = new ExternConversioFormatData[cfList.Count];

            for (int i = 0; i < cfList.Count; i++)
            {
                tmpImage.ConversionFormats[i] = new ExternConversioFormatData(cfList[i].ConversionFormatId, cfList[i].TranslatedName);
            }

            return tmpImage;
        }

        /// <summary>
        /// Builds the album tree for the current user as a flat list, each album with its metadata
        /// definitions and categories, so the client can rebuild the hierarchy from ParentAlbumId.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public List<ExternAlbumData> GetAlbums() {
            Log.Debug("GetAlbums started");
            if (!this.IsAuthenticated()) {
                Log.Debug("User isn't authenticated, throwing security exception");
                throw new System.Security.SecurityException();
            }

            // Id -1 fetches the album this method treats as the root; its Id is the starting point
            // of the walk below.
            Album albumRoot = DataFactory.Instance.GetAlbum(-1, null, EffectiveAlbumRights.Denied, false);
            // Albums under the root are requested for the current user with View rights;
            // MakeFlatAlbumList then turns the nested result into one list, so the query below
            // visits each album once.
            var albumList = DataFactory.Instance.GetAlbums(albumRoot.Id, DataFactory.Instance.CurrentUser, EffectiveAlbumRights.View, true);
            AlbumList flatList = new AlbumList();
            DataFactory.Instance.MakeFlatAlbumList(albumList, flatList);

            // Metadata entries here describe fields to fill in, not values of an image, which is
            // why Value is set to null while the type id, name and enum text are sent for the
            // client to build its input.
            List<ExternAlbumData> r = (from Album album in flatList
                    let metadataList = 
                        from MetaData metadata in album.MetaData
                        select new ExternMetaData
                        {
                            MetaDataID = metadata.MetaDataId,
                            Name = metadata.Name,
                            TranslatedName = metadata.MetaDataType.TranslatedName,
                            Description = metadata.Description,
                            Mandatory = metadata.MustBeEntered,
                            MetaDataTypeID = metadata.MetaDataType.MetaDataTypeId,
                            MetaDataTypeName = metadata.MetaDataType.Name,
                            MetaDataType = metadata.MetaDataType.MetaDataTypeEnum.ToString(),
                            Value = null
                        }
                    let categoryList = 
                        from Category category in album.Categories
                        select new ExternCategory
                            {
                                CategoryID = category.Id,
                                Name = category.TranslatedName
                            }
                    select new ExternAlbumData(album.Id, album.Name, album.ParentAlbumId, metadataList.ToList(), categoryList.ToList())
                ).ToList();

            // The root is added only when the flat list doesn't already contain it, so the client
            // always gets a top node; this projection fills only ID, name, description and
            // mandatory flag, and the type fields keep their defaults.
            if(!flatList.Contains(albumRoot.Id, true)) {
                List<ExternMetaData> metadataList = (from MetaData metadata in albumRoot.MetaData
                    select
                    new ExternMetaData
                    {
                        MetaDataID = metadata.MetaDataId,
                        Name = metadata.Name,
                        Description = metadata.Description,
                        Mandatory = metadata.MustBeEntered
                    }).ToList();
                List<ExternCategory> categoryList = (from Category category in albumRoot.Categories select new ExternCategory { CategoryID = category.Id, Name = category.TranslatedName }).ToList();
                r.Add(new ExternAlbumData(albumRoot.Id, albumRoot.Name, albumRoot.ParentAlbumId, metadataList, categoryList));
            }

            Log.Debug("Found " + r.Count + " albums");
            return r;
        }

        /// <summary>
        /// Lists the objects of one album and skips any whose IsImage is false, so an album holding
        /// only other files returns an empty list, not null.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public List<ExternImageData> GetImagesByAlbum(int albumID) {
            if (!this.IsAuthenticated())
                throw new System.Security.SecurityException();

            List<ExternImageData> images = new List<ExternImageData>();
            var imageList = DataFactory.Instance.GetImages(albumID, ArchiveSearchOptions.Both, 0, false, false, DataFactory.Instance.CurrentUser, false);

            foreach (DataObject t in imageList) {
                if (t.IsImage) {
                    var metaDataList = new List<ExternMetaData>();
                    foreach (MetaData m in t.MetaData)
                    {
                        metaDataList.Add(new ExternMetaData()
                        {
                            MetaDataID = m.MetaDataId,
                            Name = m.Name,
                            Value = m.Value,
                            Description = m.Description,
                            Mandatory = m.MustBeEntered
                        });
                    }

                    // Categories are sent only as translated name strings, unlike GetAlbums, which
                    // sends ID and name pairs.
                    var categoryList = new List<string>();
                    foreach (Category c in t.Categories) {
                        categoryList.Add(c.TranslatedName);
                    }

                    var mid = new ExternImageData(t.Id, t.Filename, t.OriginalFilename);
                    mid.Metadata = metaDataList;
                    mid.Categories = categoryList;
                    // A fresh format list is filled for each image from that image's AlbumId, then
                    // copied into the array in the same order.
                    ConversionFormatList cfList = new ConversionFormatList();
                    DataFactory.Instance.GetConversionFormats(cfList, t.AlbumId);

                    mid.ConversionFormats = new ExternConversioFormatData[cfList.Count];

                    for (int i = 0; i < cfList.Count; i++) {
                        mid.ConversionFormats[i] = new ExternConversioFormatData(cfList[i].ConversionFormatId, cfList[i].TranslatedName);
                    }

                    images.Add(mid);
                }
            }

            return images;
        }

        /// <summary>
        /// Unlike the methods marked EnableSession, this one runs without session state, but it
        /// still requires an authenticated request; every category the store returns is sent as ID
        /// and translated name.
        /// </summary>
        [WebMethod]
        public List<ExternCategory> GetCategories()
        {
            if (!this.IsAuthenticated())
                throw new System.Security.SecurityException();

            CategoryList categories = new CategoryList();
            DataFactory.Instance.GetCategories(categories);
            List<ExternCategory> mitsExtern = new List<ExternCategory>();

            foreach(Category c in categories) {
                mitsExtern.Add(new ExternCategory() { CategoryID = c.Id, Name = c.TranslatedName });
            }

            return mitsExtern;
        }

        /// <summary>
        /// Rebuilds MetaData and Category objects from the client's transfer objects and passes
        /// them with the target album to DataFactory.UpdateImage. A null or empty list becomes an
        /// empty list, not null. Any exception from the update is turned into false, so the caller
        /// learns only success or failure.
        /// </summary>
        [WebMethod]
        public bool UpdateImage(int imageID, int albumID, List<ExternMetaData> metaData, List<ExternCategory> categories)
        {
            if (!this.IsAuthenticated())
                throw new System.Security.SecurityException();

            MetaDataList metaList = new MetaDataList();
            if (metaData != null && metaData.Count > 0)
            {
                foreach (ExternMetaData m in metaData)
                {
                    // The constructor takes the image id from the method argument rather than the
                    // transfer object; the fifth argument, fixed to false, is passed as shown.
                    MetaData meta = new MetaData(m.MetaDataID, imageID, m.Name, m.Description, m.Mandatory, false, m.MetaDataTypeID);
                    // The value is stored through the indexer with a null key; what that key
                    // selects is defined by MetaData.
                    meta[null] = m.Value;
                    metaList.Add(meta);
                }
            }

            CategoryList cl = new CategoryList();
            if (categories != null && categories.Count > 0)
            {
                foreach (ExternCategory c in categories)
                {
                    // Built from the name and ID exactly as the client sent them; the name is not
                    // checked against the store here.
                    cl.Add(new Category(c.Name, c.CategoryID));
                }
            }

            try
            {
                DataFactory.Instance.UpdateImage(imageID, albumID, metaList, cl);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns false without deleting when UsedImagesProvider reports the image in use;
        /// otherwise returns DeleteDataObject's own result, and false if it throws.
        /// </summary>
        [WebMethod]
        public bool DeleteImage(int imageID)
        {
            if (!this.IsAuthenticated())
                throw new System.Security.SecurityException();

            if (DataFactory.Instance.UsedImagesProvider.IsImageInUse(imageID))
                return false;

            try { return DataFactory.Instance.DeleteDataObject(imageID); }
            catch { return false; }
        }

        /// <summary>
        /// Returns key and text pairs for the client's interface; Key is the fixed lookup name and
        /// Text is TranslateClass.Translate of a resource path. The inline numbers give each
        /// entry's index in the returned list.
        /// </summary>
        [WebMethod]
        public List<ExternDataTranslatedText> GetTranslatedStrings()
        {
            if (!this.IsAuthenticated())
                throw new System.Security.SecurityException();

            return new List<ExternDataTranslatedText>
                               {
/* 0  */                               new ExternDataTranslatedText() {Key = "OKButton", Text = TranslateClass.Translate("/ImageVaultBrowser/OKButton")},
/* 1  */                               new ExternDataTranslatedText() {Key = "CancelButton", Text = TranslateClass.Translate("/ImageVaultBrowser/CancelButton")},
/* 2  */                               new ExternDataTranslatedText() {Key = "OriginalFormat", Text = TranslateClass.Translate("/ImageVaultBrowser/OriginalFormat")},
/* 3  */                               new ExternDataTranslatedText() {Key = "SettingsFormTitle", Text = TranslateClass.Translate("/ImageVaultBrowser/SettingsFormTitle")},
/* 4  */                               new ExternDataTranslatedText() {Key = "UploadFormTitle", Text = TranslateClass.Translate("/ImageVaultBrowser/UploadFormTitle")},
/* 5  */                               new ExternDataTranslatedText() {Key = "ConvertFormTitle", Text = TranslateClass.Translate("/ImageVaultBrowser/ConvertFormTitle")},
/* 6  */                               new ExternDataTranslatedText() {Key = "ConvertFormButton", Text = TranslateClass.Translate("/ImageVaultBrowser/ConvertFormButton")},
/* 7  */                               new ExternDataTranslatedText() {Key = "LoginFormTitle", Text = TranslateClass.Translate("/ImageVaultBrowser/LoginFormTitle")},
/* 8  */                               new ExternDataTranslatedText() {Key = "LoginFormUsername", Text = TranslateClass.Translate("/ImageVaultBrowser/LoginFormUsername")},
/* 9  */                               new ExternDataTranslatedText() {Key = "LoginFormPassword", Text = TranslateClass.Translate("/ImageVaultBrowser/LoginFormPassword")},
/* 10 */                               new ExternDataTranslatedText() {Key = "AddImageFormTitle", Text = TranslateClass.Translate("/ImageVaultBrowser/AddImageFormTitle/")},
/* 11 */                               new ExternDataTranslatedText() {Key = "AddImageLeftGroup", Text = TranslateClass.Translate("/ImageVaultBrowser/AddImageLeftGroup")},
/* 12 */                               new ExternDataTranslatedText() {Key = "AddImageRightGroup", Text = TranslateClass.Translate("/ImageVaultBrowser/AddImageRightGroup")},
/* 13 */                               new ExternDataTranslatedText() {Key = "AddImageMetaData", Text = TranslateClass.Translate("/ImageVaultBrowser/AddImageMetaData")},
/* 14 */                               new ExternDataTranslatedText() {Key = "AddImageCategories", Text = TranslateClass.Translate("/ImageVaultBrowser/AddImageCategories")},
/* 15 */                               new ExternDataTranslatedText() {Key = "AddImageValidationError", Text = TranslateClass.Translate("/ImageVaultBrowser/AddImageValidationError")},
/* 16 */                               new ExternDataTranslatedText() {Key = "ContextMenuSettings", Text = TranslateClass.Translate("/ImageVaultBrowser/ContextMenuSettings")},
/* 17 */                               new ExternDataTranslatedText() {Key = "ContextMenuClearPassword", Text = TranslateClass.Translate("/ImageVaultBrowser/ContextMenuClearPassword")},
/* 18 */                               new ExternDataTranslatedText() {Key = "ContextMenuCopyImage", Text = TranslateClass.Translate("/ImageVaultBrowser/ContextMenuCopyImage")},
/* 19 */                               new ExternDataTranslatedText() {Key = "ContextMenuCopyFile", Text = TranslateClass.Translate("/ImageVaultBrowser/ContextMenuCopyFile")},
/* 20 */                               new ExternDataTranslatedText() {Key = "ContextMenuDeleteImage", Text = TranslateClass.Translate("/ImageVaultBrowser/ContextMenuDeleteImage")},
/* 21 */                               new ExternDataTranslatedText() {Key = "NameColumn", Text = TranslateClass.Translate("/ImageVaultBrowser/NameColumn")},
/* 22 */                               new ExternDataTranslatedText() {Key = "CategoryColumn", Text = TranslateClass.Translate("/ImageVaultBrowser/CategoryColumn")},
/* 23 */                               new ExternDataTranslatedText() {Key = "DeleteImageQuestion", Text = TranslateClass.Translate("/ImageVaultBrowser/DeleteImageQuestion")},
/* 24 */                               new ExternDataTranslatedText() {Key = "ErrorDeletingImage", Text = TranslateClass.Translate("/ImageVaultBrowser/ErrorDeletingImage")}
                               };
        }

        /// <summary>
        /// Copies all five arguments onto a new UrlBuilder and returns its string form; the
        /// arguments are not checked here, so their meaning and limits are UrlBuilder's.
        /// </summary>
        [WebMethod]
        public string GetUrl(int dataObjectId, int width, int height, int conversionFormatId, bool isDownload)
        {
            if (!this.IsAuthenticated())
            {
                Log.Debug("User isn't authenticated, throwing security exception");
                throw new System.Security.SecurityException();
            }
            var u = UrlBuilder.Create();
            u.Id = dataObjectId;
            u.ConversionFormatId = conversionFormatId;
            u.Width = width;
            u.Height = height;
            u.Download = isDownload;
            return u.ToString();
        }

        /// <summary>
        /// Returns the session ID on success and null if decryption or authentication fails. Null
        /// or empty arguments are not decrypted. Decryption runs first, so a malformed value ends
        /// the call before the authentication mode is read.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string Login(string username, string password) {
            Log.Debug("Login started for " + username);
            try {
                if (!string.IsNullOrEmpty(username))
                    username = DecryptString(username);
                if (!string.IsNullOrEmpty(password))
                    password = DecryptString(password);
            } catch(Exception ex) {
                // Any decryption exception, such as bad Base64 or wrong padding, is logged and
                // turned into a null result rather than a fault.
                Log.Error("Decryption failed " + username, ex);
                return null;
            }

            AuthenticationMode authMode = GetAuthenticationMode();
            bool auth;            

            // In Windows mode the decrypted credentials are ignored: the result and the username
            // both come from the identity already on the request.
            if (authMode == AuthenticationMode.Windows) {
                if (User == null)
                    Log.Debug("Windows auth User is null");
                auth = User.Identity.IsAuthenticated;
                username = User.Identity.Name;
                Log.Debug("AuthenticationMode = Windows for user " + username + " auth:" + auth);
            } else {
                // For every other mode the membership provider checks the credentials; only Forms
                // mode also issues a cookie, so other modes rely on the session alone.
                auth = Membership.ValidateUser(username, password);
                Log.Debug("Validated " + auth + ":" + username);
                if (GetAuthenticationMode() == AuthenticationMode.Forms) {
                    if (auth) {
                        // Ticket version 1, persistent, expiring one year from now, with the
                        // configured forms cookie path; encrypted into a cookie under
                        // FormsCookieName so later requests from the client are authenticated.
                        FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, username, DateTime.Now, DateTime.Now.AddYears(1), true, FormsAuthentication.FormsCookiePath);
                        HttpCookie cookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket));
                        HttpContext.Current.Response.AppendCookie(cookie);
                        Log.Debug("Added forms authentication cookie");
                    }
                }
            }

            // DataFactory.Logon ties the user record from ISecurity.GetUser to this session, and
            // the ID is returned for the client to send back.
            if (auth) {
                var sessionID = HttpContext.Current.Session.SessionID;
                DataFactory.Instance.Logon(DataFactory.Instance.ISecurity.GetUser(username), sessionID);
                Log.Debug("Logged on user " + username + " got session " + sessionID);
                return sessionID;
            }

            return null;
        }

        /// <summary>
        /// The value comes from the current request, so a forms cookie added by Login in its
        /// response affects only later requests.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public bool IsAuthenticated() {
            return HttpContext.Current.Request.IsAuthenticated;
        }

        /// <summary>
        /// Reads the authentication section of web configuration and returns None when it is
        /// missing; Login calls it to choose between the Windows and membership checks.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public AuthenticationMode GetAuthenticationMode() {
            var section = (AuthenticationSection)WebConfigurationManager.GetSection("system.web/authentication");
            if (section == null)
                return AuthenticationMode.None;
            else
                return section.Mode;
        }

        /// <summary>
        /// Lets a client that is already authenticated, by Windows or by an earlier forms cookie,
        /// bind its current user to this session and get the ID without sending credentials; null
        /// otherwise.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetSessionID() {
            string sessionID = HttpContext.Current.Session.SessionID;
            if (IsAuthenticated()) {
                DataFactory.Instance.Logon(DataFactory.Instance.ISecurity.CurrentUser(), sessionID);
                return sessionID;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Decodes the Base64 input, decrypts it with Triple DES using the configured key and IV in
        /// the provider's default CBC mode and PKCS7 padding, and reads the bytes as UTF-8; invalid
        /// input throws, and Login handles that.
        /// </summary>
        private static string DecryptString(string data) {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            provider.Key = Convert.FromBase64String(CryptoKey);
            provider.IV = Convert.FromBase64String(CryptoIV);
            ICryptoTransform transform = provider.CreateDecryptor();
            byte[] bytes = Convert.FromBase64String(data);
            MemoryStream stream = new MemoryStream();
            CryptoStream stream2 = new CryptoStream(stream, transform, CryptoStreamMode.Write);
            stream2.Write(bytes, 0, bytes.Length);
            // The final block must be flushed before the output is read, so the last block is
            // decrypted and the padding removed; without it the text would lose its tail.
            stream2.FlushFinalBlock();
            stream2.Close();
            // MemoryStream.ToArray still works after Close, so the decrypted bytes can be read
            // after the crypto stream is closed.
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
