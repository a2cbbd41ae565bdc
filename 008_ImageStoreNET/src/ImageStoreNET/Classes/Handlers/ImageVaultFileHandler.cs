using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes.Util;
using ImageVault;
using ImageVault.Providers;
using Se.AlteTec.IO;
using log4net;

namespace ImageStoreNET.Classes.Handlers
{
    /// <summary>
    /// The ImageVaultFileHandler is handling all requests to the Assets folder.
    /// All request to said folder should go trough this handler.
    /// The url given should at least contain an id and a filename, but these are not passed directly. There is a UrlBuilder that translates the url to the id and filename.
    /// Parameters beside id and filename are not tested very much.
    /// The handler will check for authentication and will also try to use the cache for authenticated images.
    /// </summary>
    public class ImageVaultFileHandler : IHttpHandler
    {
        #region Public Members

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImageVaultFileHandler));

        /// <summary>
        /// This handler is not reusable
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Do not use this method
        /// </summary>
        /// <param name="id">id of image</param>
        [Obsolete("Do not use this method from within Masters and Pages, as the image might not be initialized.")]
        public static void ClearImageVaultFileCache(int id)
        {
            // Keys built by ProcessRequest have the form "ImageVaultFileCacheKey_{id}_{formatId}",
            // so this bare prefix matches every file path the handler has cached; an id of zero or
            // below leaves it bare and clears them all.
            string keyPrefix = "ImageVaultFileCacheKey_";

            if (id > 0)
            {
                keyPrefix += id;
            }
            if (!DataFactory.DisableCache)
            {
                IDictionaryEnumerator cacheEnumerator = CacheUtil.Current.GetEnumerator();
                // Matching keys are gathered first and removed in a second pass so the cache is
                // not changed while its enumerator is still walking it.
                List<string> keysToDelete = new List<string>();
                while (cacheEnumerator.MoveNext())
                {
                    string key = cacheEnumerator.Key as string;
                    if (key != null && key.StartsWith(keyPrefix))
                    {
                        keysToDelete.Add(key);
                    }
                }
                foreach (string key in keysToDelete)
                {
                    CacheUtil.Current.Remove(key);
                }
            }
           
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Function that handles requests
        /// </summary>
        /// <param name="context">the http context</param>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                UrlBuilder ub = new ImprovedUrlBuilder(context.Request.Path);
                // Id 42 with conversion format 3 gives "ImageVaultFileCacheKey_42_3". History id
                // and storage type are not part of the key, so only the id and format path below
                // reads and writes it.
                string cacheKey = "ImageVaultFileCacheKey_" + ub.Id + "_" + ub.ConversionFormatId;
                // A missing filename is turned into a FileNotFoundException so the catch below
                // answers 404 before any storage lookup or rights check runs.
                if (string.IsNullOrEmpty(ub.Filename))
                {
                    Log.DebugFormat("UrlBuilder is missing filename.");
                    throw new FileNotFoundException("Filename missing.");
                }
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Requested object - Id: {0}, HistoryId: {1}, Filename: {2}, StorageType: {3},  ConversionFormatId: {4}, ConversionFormatType {5}.", ub.Id, ub.HistoryId, ub.Filename, ub.StorageType, ub.ConversionFormatId, ub.ConversionFormatType);
                }

                string filePath = null;

                switch (ub.StorageType)
                {
                    case ImageStorageTypes.Edited:
                        //Image is not authenticated and not converted.
                        //Check if filepath for the image is already available.
                        if (ub.ConversionFormatId > 0)
                        {
                            filePath = ApplyConversionFormatToEditedImage(ub.Filename, ub.ConversionFormatId);
                        }
                        else
                        {
                            filePath = DataFactory.EditedImageFolder + "/" + ub.Filename;
                        }

                        // The rights check needs the object id and the resolved path, since edited
                        // view rights are cached per file path.
                        if (ub.Id > 0)
                        {
                            CheckRightToViewEditedObject(ub.Id, filePath);
                        }
                        break;
                    case ImageStorageTypes.Temporary:
                        if (ub.ConversionFormatId > 0)
                        {
                            filePath = ApplyConversionFormatToTemporaryImage(ub.Filename, ub.ConversionFormatId);
                        }
                        else
                        {
                            filePath = GetTemporaryFilePath(ub.Filename);
                        }
                        break;
                    default:
                        // Rights are checked before any path is resolved, so a ForbiddenException
                        // ends the request as 403 before disk or cache is touched.
                        CheckRightToViewObject(ub.Id, ub.ConversionFormatId);
                        // A historic version is served only when both history id and object id are
                        // positive; otherwise the current version is resolved below.
                        if (ub.HistoryId > 0 && ub.Id > 0)
                        {
                            filePath = GetHistoricFilePath(ub);
                        }
                        break;
                }

                // Edited and temporary requests always set filePath above, so only the default
                // storage type without a history id reaches the cache lookup. HttpContext.Current
                // is required because the cache is reached through the web context.
                if (filePath == null && ub.Id > 0 && HttpContext.Current != null && !DataFactory.DisableCache)
                {
                    //Read filepath from cache
                    filePath = ReadFromCache(cacheKey);
                }

                FileInfo sourceFile;
                if (filePath == null)
                {
                    //Filepath was not found in cache, a new one has to be retrieved.
                    //This file might not exist, call to GetDrawableFile will check for that and if the file does not exist, it will be created.
                    sourceFile = GetDrawableFile(ub.Id, ub);
                    // WriteToCache stores the path only if the file exists, so a failed conversion
                    // is never cached.
                    WriteToCache(cacheKey, sourceFile);
                }
                else
                {
                    //File was found in cache, just create a FileInfo object and return that
                    sourceFile = new FileInfo(filePath);
                }
                // A cached path can outlive its file. The stale entry is dropped so the next
                // request resolves the file again, and this one gets a 404.
                if (!sourceFile.Exists)
                {
                    Log.DebugFormat("File {0} does not exist.", sourceFile.FullName);
                    RemoveFromCache(cacheKey);
                    throw new FileNotFoundException("File does not exist. " + filePath);
                }

                // When the client copy is current, IsFileModified has already written the 304
                // response, so nothing more is sent.
                if (IsFileModified(context, sourceFile))
                {

                    if (ub.Download)
                    {
                        // Falls back to the filename from the URL when the data object cannot be
                        // loaded.
                        string downloadFileName = GetDownloadFilename(ub.Id, ub.ConversionFormatType) ?? ub.Filename;

                        PostFile(context, sourceFile, true, downloadFileName);
                    }
                    else
                    {
                        PostFile(context, sourceFile, false, ub.Filename);
                    }
                }
            }
            catch (FileNotFoundException fnfe)
            {
                Log.Error(fnfe);
                SendErrorResponse(context.Response, 404, fnfe.Message);
            }
            catch (ForbiddenException fe)
            {
                Log.Debug(fe);
                SendErrorResponse(context.Response, 403, fe.Message);
            }
            catch (Exception exc)
            {
                Log.Error(exc);
                SendErrorResponse(context.Response, 500, exc.Message);
            }
            finally
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Processing request finished.");
                }
            }
        }

        /// <summary>
        /// Check whether a format conversion is needed
        /// </summary>
        /// <param name="d">The <see cref="DataObject"/> to convert</param>
        /// <param name="conversionFormatId">The conversion format desired</param>
        private static bool ConversionIsNeeded(DataObject d, int conversionFormatId)
        {
            // Any doubt about the object or format is answered with "convert", so the original is
            // served only when every check below allows it.
            if (d == null || conversionFormatId == 0 || !d.IsImage)
            {
                return true;
            }
            ConversionFormat conFormat = global::ImageStoreNET.Classes.Data.DataFactory.Instance.AllConversionFormats.GetConversionFormatByConversionFormatId(conversionFormatId);
            if (conFormat == null)
            {
                return true;
            }

            // If the conversion format is any aspect ratio we always need to convert
            if (conFormat.AspectRatio != 0)
                return true;

            // A system original format can skip conversion when original downloads are globally
            // enabled or the object's album lists the format. This returns before the size limits
            // below, so such an original is sent even when wider or taller than MaxImageWidth or
            // MaxImageHeight.
            if (conFormat.SystemFormat && conFormat.IsOriginal)
            {
                // If we're always downloading the original file let's send it
                if (global::ImageStoreNET.Classes.Data.DataFactory.Instance.EnableGlobalOriginalFormatDownload)
                {
                    return false;
                }
                Album album = d.Album;
                if (album != null && album.Id > 0 && album.ConversionFormats.Contains(conFormat))
                {
                    return false;
                }
            }

            //All of the following, check for whether the source image are bigger than what the desired image size.
            //In that case a conversion is needed to create the desired rendition.
            if (conFormat.Width > 0 && d.Width > conFormat.Width)
            {
                return true;
            }
            if (conFormat.Height > 0 && d.Height > conFormat.Height)
            {
                return true;
            }
            if (global::ImageStoreNET.Classes.Data.DataFactory.Instance.MaxImageHeight > 0 && d.Height > global::ImageStoreNET.Classes.Data.DataFactory.Instance.MaxImageHeight)
            {
                return true;
            }
            if (global::ImageStoreNET.Classes.Data.DataFactory.Instance.MaxImageWidth > 0 && d.Width > global::ImageStoreNET.Classes.Data.DataFactory.Instance.MaxImageWidth)
            {
                return true;
            }
            FileInfo original = new FileInfo(d.OriginalFilename);
            // Without an extension the source type is unknown, so it is converted.
            if (String.IsNullOrEmpty(original.Extension))
            {
                return true;
            }

            if (conFormat.ImageEffects != null && conFormat.ImageEffects.Count > 0)
            {
                return true;
            }

            if (conFormat.ConversionFormatType == ConversionFormatTypes.WebSafe
                && d.IsWebSafe)
            {
                return false;
            }

            if (conFormat.ConversionFormatType == ConversionFormatTypes.Original)
            {
                return false;
            }

            // The extension is normalised to the format type name: "photo.JPG" gives "jpg", then
            // "jpeg", which matches the Jpeg type ignoring case and needs no conversion.
            string ext = original.Extension.Replace(".", "").ToLower();
            if ("jpg".Equals(ext))
            {
                ext = "jpeg";
            }
            if (String.Equals(conFormat.ConversionFormatType.ToString(), ext, StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }

        /// <summary>
        /// Clears the view right cache.
        /// </summary>
        public static void ClearViewRightCache()
        {
            // Setting null lets the getter create a fresh dictionary on next access. The edited
            // cache is replaced right away because its getter does not create one.
            ViewRightCache = null;
            EditedViewRightCache = new Dictionary<string, bool>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Dictionary containing information about whether a user has view rights for an object.
        /// This dictionary can be cleared.
        /// </summary>
        private static DoubleKeyDictionary _viewRightCache = null;
        private static readonly object ViewRightCacheLock = new object();
        private static DoubleKeyDictionary ViewRightCache
        {
            get
            {
                // Double-checked creation: the unlocked test keeps the common read lock-free, and
                // the second test inside the lock stops two threads each creating a dictionary.
                if (_viewRightCache == null)
                {
                    lock (ViewRightCacheLock)
                    {
                        if (_viewRightCache == null)
                        {
                            _viewRightCache = new DoubleKeyDictionary();
                        }
                    }
                }
                return _viewRightCache;
            }
            set
            {
                lock (ViewRightCacheLock)
                {
                    _viewRightCache = value;

                }
            }
        }

        /// <summary>
        /// The getter returns the field without locking; callers take EditedViewRightCacheLock
        /// around every read and write of the dictionary itself.
        /// </summary>
        private static Dictionary<String, bool> _editiedViewRightCache = new Dictionary<String, bool>(); private static readonly object EditedViewRightCacheLock = new object();
        /// <summary>
        /// Dictionary containing information about whether a user has view rights for an ile that isn't scaled.
        /// This dictionary can be cleared.
        /// </summary>
        private static Dictionary<string, bool> EditedViewRightCache
        {
            get
            {
                return _editiedViewRightCache;
            }
            set
            {
                lock (EditedViewRightCacheLock)
                {
                    _editiedViewRightCache = value;

                }
            }
        }

        private static IDataFactory _dataFactory;

        /// <summary>
        /// The current <see cref="IDataFactory"/>
        /// </summary>
        internal static IDataFactory DataFactory
        {
            get
            {
                // With no factory assigned, the global singleton is used; assigning null restores
                // that default.
                if (_dataFactory == null)
                {
                    return global::ImageStoreNET.Classes.Data.DataFactory.Instance;
                }
                else
                {
                    return _dataFactory;
                }
            }
            set
            {
                _dataFactory = value;
            }
        }

        /// <summary>
        /// Flag specifying whether to use File Dependency or not when updating filesystem files.
        /// </summary>
        static bool? _useFileDependencies;
        static bool UseFileDependencies
        {
            get
            {
                // Read from configuration once per process, defaulting to false; later
                // configuration changes need a restart.
                if (_useFileDependencies == null)
                {
                    _useFileDependencies = global::ImageStoreNET.Classes.Data.DataFactory.ConfigReader.GetBool("UseFileDependencies", false);
                }
                return (bool)_useFileDependencies;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks whether the current http user has rights to view a certain object
        /// </summary>
        /// <param name="dataObjectId">id of the object to check</param>
        /// <exception cref="ForbiddenException">Is thrown when the user has no rights.</exception>
        private static void CheckRightToViewEditedObject(int dataObjectId, string filePath)
        {
            lock (EditedViewRightCacheLock)
            {
                // The cache is keyed by file path, not by user, so only results that hold for
                // everyone are stored as true below.
                if (EditedViewRightCache.ContainsKey(filePath))
                {
                    if (EditedViewRightCache[filePath])
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("Right to view edited object exists.");
                        }
                        return;
                    }
                    else
                    {
                        throw new ForbiddenException("Authentication missing.");
                    }
                }
            }


            // The longest side is the size passed to the rights check: a 1200 by 800 image gives
            // 1200. Format id -1 is passed because an edited file has no conversion format.
            // Image.FromFile throws on a missing file, which ends the request before the existence
            // check in ProcessRequest.
            using (Image img = Image.FromFile(filePath))
            {
                int imgSize = img.Width > img.Height ? img.Width : img.Height;
                ImageRight rights = GetRights(dataObjectId, -1, imgSize);

                if (rights == ImageRight.Forbidden)
                {
                    throw new ForbiddenException("Authentication missing.");
                }
                // ImageRight is tested as flags; only rights that include EveryoneAllowed are
                // cached, so user-specific grants are evaluated on every request.
                if ((rights & ImageRight.EveryoneAllowed) > 0)
                {
                    lock (EditedViewRightCacheLock)
                    {
                        EditedViewRightCache[filePath] = true;
                    }
                }
            }
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Right to view edited object exists.");
            }
        }

        /// <summary>
        /// Checks whether the current http user has rights to view a certain object
        /// </summary>
        /// <param name="dataObjectId">id of the object to check</param>
        /// <exception cref="ForbiddenException">Is thrown when the user has no rights.</exception>
        private static void CheckRightToViewObject(int dataObjectId, int conversionFormatId)
        {
            lock (ViewRightCacheLock)
            {
                // Only a cached true skips the lookup; a cached false still goes to GetRights, so
                // a revoked denial takes effect without clearing the cache.
                if (ViewRightCache.ContainsKey(dataObjectId, conversionFormatId) && ViewRightCache.Get(dataObjectId, conversionFormatId))
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Right to view object exists.");
                    }
                    return;
                }
            }

            ImageRight rights = GetRights(dataObjectId, conversionFormatId);

            if (rights == ImageRight.Forbidden)
            {
                try
                {
                    DataObject dataObject;
                    if (DataFactory.GetDataObject(dataObjectId, out dataObject))
                    {
                        // A zero file size is taken as missing format information. After
                        // refreshing it the rights are read once more, and a second Forbidden is
                        // final.
                        if (dataObject.FormatInfo.FileSize == 0)
                        {
                            Log.Debug("Trying to rebuild format information for image " + dataObject.Id);
                            // We can't read filesize, try refreshing format information.
                            DataFactory.RefreshFormatInformationAndStoreToDatabase(dataObject);
                            if (dataObject.FormatInfo.FileSize == 0)
                            {
                                Log.Warn("Refresh format information didn't update filesize for image " + dataObjectId);
                            }
                            else
                            {
                                rights = GetRights(dataObjectId, conversionFormatId);
                            }
                        }
                    }
                    else
                    {
                        Log.Warn("Couldn't get dataobject with id " + dataObjectId);
                    }
                }
                catch (Exception e)
                {
                    // Failures while refreshing are logged and swallowed; the request continues
                    // with whichever rights were last read.
                    Log.Error("Unable to update format information for image " + dataObjectId, e);
                    // In any case we have already updated the rights if format information has been refreshed.
                }

            }

            // A final denial is cached as false and ends the request with 403. A grant is cached
            // only when it holds for everyone.
            if (rights == ImageRight.Forbidden)
            {
                ViewRightCache.Set(dataObjectId, conversionFormatId, false);
                throw new ForbiddenException("Authentication missing.");
            }
            else if ((rights & ImageRight.EveryoneAllowed) > 0)
            {
                ViewRightCache.Set(dataObjectId, conversionFormatId, true);
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Right to view object exists.");
            }
        }

        /// <summary>
        /// Clears the HttpResponse object and sets an error status code and description.
        /// </summary>
        /// <param name="res"></param>
        private static void SendErrorResponse(HttpResponse res, int code, string description)
        {
            res.Clear();
            res.ClearHeaders();
            res.StatusCode = code;
            // The description goes into the HTTP status line, where a line break is not allowed:
            // "Missing.\r\nFile" becomes "Missing.  File".
            res.StatusDescription = description.Replace("\r", " ").Replace("\n", " ");
            res.ContentType = "text/html";
        }

        /// <summary>
        /// Posts the actual file
        /// </summary>
        /// <param name="res">the httpresponse that will contain the file output</param>
        /// <param name="file">the file object holding the file</param>
        private static void PostFile(HttpContext context, FileInfo file, bool download, string fileName)
        {
            HttpResponse res = context.Response;
            bool isDebug = Log.IsDebugEnabled;
            if (isDebug)
            {
                Log.DebugFormat("Sending file {0}.", fileName);
            }
            res.Clear();
            // The content type is derived from the name passed in, which for downloads may differ
            // from the file on disk.
            res.ContentType = IOUtil.GetContentType(fileName);

            res.BufferOutput = true;

            // Make sure that IIS don't output Date on last modified... also make sure that last modified is max Datetime.Now.
            // this makes sure that browsers don't request the same file twice (this would occur since IIS would create last modified date of server-time+0100 which makes most
            // browsers send ifmodifiedsince including hours and minutes. As IIS always adds seconds to the last modified this would propagate forever.
            if (UseFileDependencies)
            {
                res.AddFileDependency(file.FullName);
                res.Cache.SetETagFromFileDependencies();
                res.Cache.SetLastModifiedFromFileDependencies();
            }
            else
            {
                string etag = GetEtagFromFile(file);

                if (isDebug)
                {
                    Log.DebugFormat("ETAG: " + etag);
                }
                res.Cache.SetETag(etag);
                res.Cache.SetLastModified(file.LastWriteTime > DateTime.Now ? DateTime.Now : file.LastWriteTime);
            }

            // Public caching lets browsers and shared proxies keep the image. Content-Length is
            // set from the file size because the body is streamed unbuffered below.
            res.CacheControl = "Public";
            res.Cache.SetCacheability(HttpCacheability.Public);

            res.AppendHeader("Accept-Ranges", "none");
            res.AppendHeader("Content-Length", file.Length + "");
            // With 60 configured, the response expires one hour from now and max-age is 3600
            // seconds; sliding expiration moves that window on each request. Zero or less sends no
            // expiry headers.
            if (DataFactory.ImagesExpiresInMinutes > 0)
            {
                res.Cache.SetExpires(DateTime.Now.AddMinutes(Convert.ToDouble(DataFactory.ImagesExpiresInMinutes)));
                res.Cache.SetValidUntilExpires(true);
                res.Cache.SetSlidingExpiration(true);
                res.Cache.SetMaxAge(new TimeSpan(0, DataFactory.ImagesExpiresInMinutes, 0));
            }


            if (download)
            {
                SetDownloadHeader(context, fileName);

                // Windows version 5.2 is served by a manual copy loop instead of TransmitFile, and
                // the method returns so TransmitFile is never also called.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2)
                {
                    DownloadFileOnWin2003(res, file);
                    return;
                }

                res.TransmitFile(file.FullName);
            }
            else
            {
                // UrlEncode turns spaces into "+", which browsers would show literally, so they
                // are replaced: "my photo.jpg" becomes "my%20photo.jpg". A null result falls back
                // to "unknown.file".
                res.AddHeader("Content-Disposition", "inline; filename=" + (HttpUtility.UrlEncode(fileName) ?? "unknown.file").Replace("+", "%20"));
                if (isDebug)
                {
                    Log.Debug("Headers set");
                }
                Stream os = res.OutputStream;
                Stream fs = file.OpenRead();
                
                try
                {
                    if (UseFileDependencies)
                    {
                        if (isDebug)
                        {
                            Log.Debug("Flushing headers before writing");
                        }
                        // With file dependencies the headers are flushed before streaming starts,
                        // while response buffering is still on.
                        os.Flush();
                    }

                    // 0x14000 is 81920 bytes per read. Buffering is switched off so each chunk
                    // goes to the client as it is written rather than the whole file being held in
                    // memory.
                    byte[] data = new byte[0x14000];
                    int read;
                    res.Buffer = false;
                    while ((read = fs.Read(data, 0, data.Length)) > 0)
                    {
                        if (isDebug)
                        {
                            Log.Debug("Read " + read + " bytes");
                        }
                        os.Write(data, 0, read);

                        if (isDebug)
                        {
                            Log.Debug("Wrote " + read + " bytes");
                        }
                    }
                    if (isDebug)
                    {
                        Log.Debug("Done reading/writing");
                    }

                }
                finally
                {
                    // Both streams are closed even when the copy fails, so the file handle is not
                    // left open.
                    os.Close();
                    os.Dispose();
                    fs.Close();
                    fs.Dispose();
                    if (isDebug)
                    {
                        Log.Debug("streams closed");
                    }
                }
            }
        }

        /// <summary>
        /// This sets the content-disposition header for download.
        /// </summary>
        /// <param name="ctx">current HttpContext</param>
        /// <param name="filename">the filename to use</param>
        private static void SetDownloadHeader(HttpContext ctx, string filename)
        {
            // Browser names are compared exactly. IE 7 and 8 get a plain filename with path
            // encoding; other IE versions and other browsers get the UTF-8 extended filename*
            // form, and Safari gets a percent-encoded plain filename.
            if (ctx.Request.Browser.Browser == "IE")
            {
                if (ctx.Request.Browser.Version == "7.0" || ctx.Request.Browser.Version == "8.0")
                {
                    ctx.Response.AppendHeader("Content-Disposition", "Attachment; filename=" + HttpUtility.UrlPathEncode(filename));
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("IE7 & IE8: \"Content-Disposition\", \"Attachment; filename=\"" + HttpUtility.UrlPathEncode(filename));
                    }
                }
                else
                {
                    ctx.Response.AppendHeader("Content-Disposition", "Attachment; filename*=UTF-8''" + (HttpUtility.UrlEncode(filename) ?? "unknown.file").Replace("+", "%20"));
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Other browsers: \"Content-Disposition\", \"Attachment; filename*=UTF-8''\"" + (HttpUtility.UrlEncode(filename) ?? "unknown.file").Replace("+", "%20"));
                    }
                }
            }
            else
            {
                if (ctx.Request.Browser.Browser == "AppleMAC-Safari")
                {
                    ctx.Response.AppendHeader("Content-Disposition", "Attachment; filename=" + (HttpUtility.UrlEncode(filename) ?? "unknown.file").Replace("+", "%20"));
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("AppleMAC-Safari: \"Content-Disposition\", \"Attachment; filename=\"" + (HttpUtility.UrlEncode(filename) ?? "unknown.file").Replace("+", "%20"));
                    }
                }
                else
                {
                    ctx.Response.AppendHeader("Content-Disposition", "Attachment; filename*=UTF-8''" + (HttpUtility.UrlEncode(filename) ?? "unknown.file").Replace("+", "%20"));
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Other browsers: \"Content-Disposition\", \"Attachment; filename*=UTF-8''\"" + (HttpUtility.UrlEncode(filename) ?? "unknown.file").Replace("+", "%20"));
                    }
                }
            }
        }

        /// <summary>
        /// Calculates an ETAG base on md5 access
        /// </summary>
        /// <param name="file">the file used to create ETAG</param>
        /// <returns></returns>
        private static string GetEtagFromFile(FileInfo file)
        {
            // The tag comes from the file name alone: its UTF-16 bytes hashed with MD5 and Base64
            // encoded, always 24 characters. The same name gives the same tag whatever the file's
            // content or write time.
            string retVal = file.Name;
            byte[] bytes = new UnicodeEncoding().GetBytes(retVal);
            byte[] hash = new MD5CryptoServiceProvider().ComputeHash(bytes);
            retVal = Convert.ToBase64String(hash);
            
            return retVal;
        }

        /// <summary>
        /// Reads the filepath information from the cache.
        /// If not available it returns null;
        /// This method checks DisableCache property in the underlying datafactory, in case this is set to true it will always return null;
        /// </summary>
        /// <param name="cacheKey">the cache key to identify the filepath</param>
        /// <returns>filepath information or null of not available</returns>
        private static String ReadFromCache(string cacheKey)
        {
            // Returns null when caching is disabled even if an entry exists, so callers fall back
            // to resolving the file.
            if (CacheUtil.Current[cacheKey] != null && !DataFactory.DisableCache)
            {
                return CacheUtil.Current[cacheKey].ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes filepath information to the cache.
        /// If the file given is not valid it will not add to the cache.
        /// This method checks DisableCache property in the underlying datafactory, in case this is set to true it will write no information to the cache;
        /// </summary>
        /// <param name="cacheKey">the key to the file that should be removed from cache</param>
        /// <param name="file">a file containing filepath information</param>
        private static void WriteToCache(string cacheKey, FileSystemInfo file)
        {
            if (!DataFactory.DisableCache)
            {
                // Only existing files are cached, so a path that was never created is never served
                // from cache.
                if (file.Exists)
                {
                    CacheUtil.Current[cacheKey] = file.FullName;
                }
            }
        }

        /// <summary>
        /// Removes file information from the cache.
        /// If the file is not in the cache, it will still return silently.
        /// This method checks DisableCache property in the underlying datafactory, in case this is set to true it will silently return;
        /// </summary>
        /// <param name="cacheKey">the key of the object to remove from cache.</param>
        private static void RemoveFromCache(string cacheKey)
        {
            if (CacheUtil.Current[cacheKey] != null && !DataFactory.DisableCache)
            {
                CacheUtil.Current.Remove(cacheKey);
            }
        }

        /// <summary>
        /// Checks whether a file has been modified since the last time the client requested it.
        /// </summary>
        /// <param name="context">HttpContext of the client.</param>
        /// <param name="file">File that should be requested.</param>
        /// <returns>true if the file has been modified, false otherwise.</returns>
        private static bool IsFileModified(HttpContext context, FileSystemInfo file)
        {
            DateTime ifModifiedSince;
            // A missing or unparsable header counts as modified, so the full file is sent.
            if (context.Request.Headers["If-Modified-Since"] != null && DateTime.TryParse(context.Request.Headers["If-Modified-Since"], out ifModifiedSince))
            {
                DateTime fileLastModified = (DateTime)file.LastWriteTimeUtc;
                // Fractions of a second are dropped because HTTP dates carry whole seconds; a file
                // written at 12:00:00.5 would otherwise always look newer than a header of
                // 12:00:00.
                fileLastModified = new DateTime(fileLastModified.Year, fileLastModified.Month, fileLastModified.Day, fileLastModified.Hour, fileLastModified.Minute, fileLastModified.Second);
                if (((DateTime)ifModifiedSince).ToUniversalTime() >= fileLastModified)
                {
                    context.Response.Clear();
                    context.Response.ClearHeaders();
                    context.Response.StatusCode = (int)HttpStatusCode.NotModified;
                    context.Response.StatusDescription = "Not Modified";
                    context.Response.AppendHeader("Content-Length", "0");
                    // The echoed Last-Modified is the client's own date in the RFC 1123 form, for
                    // example "Tue, 15 Nov 1994 08:12:31 GMT".
                    context.Response.AppendHeader("Last-Modified", ifModifiedSince.ToUniversalTime().ToString("R", DateTimeFormatInfo.InvariantInfo));
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("File is not modified.");
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the file path with historyId as returned from DataObjectBase. Returned path may be forced into temporary context.
        /// </summary>
        /// <param name="ub"></param>
        /// <returns></returns>
        private static string GetHistoricFilePath(UrlBuilder ub)
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Getting historic filepath for object with id {0}", ub.Id);
            }
            User user = DataFactory.ISecurity.CurrentUser();

            DataObject dob;
            DataFactory.GetDataObject(ub.Id, out dob);

            DataObjectBase historicObject = dob.History.GetByHistoryId(ub.HistoryId);
            // The URL filename is replaced by the historic file's name, and again by the temporary
            // converted name below, so the caller's UrlBuilder ends up naming the converted copy.
            ub.Filename = historicObject.Filename;

            FileInfo dob_file = DataFactory.GetFile(ub.Filename, ub.StorageType, user, 0);
            // The historic file is converted into the current user's temporary area and served
            // from there.
            ub.Filename = ImageUtil.ConvertFileToTemp(dob_file.Name, DataFactory.AllConversionFormats.GetConversionFormatByConversionFormatId(ub.ConversionFormatId), user, ub.StorageType, ub.Scope);
            string filePath = DataFactory.GetFile(ub.Filename, ImageStorageTypes.Temporary, user).FullName;
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Returning historic filepath for object with id {0}: Filepath: {1}", ub.Id, filePath);
            }
            return filePath;
        }

        /// <summary>
        /// Returns the temporary file path
        /// </summary>
        /// <param name="fileName"></param>
        private static string GetTemporaryFilePath(string fileName)
        {
            string currentUserName = DataFactory.ISecurity.CurrentUser().Name;
            string validFileName = IVStringUtil.MakeValidFileName( currentUserName);
            // Each user has a subfolder named from the user name made filesystem-valid, giving
            // TempImageFolder/{user}/{fileName}.
            return DataFactory.TempImageFolder + "/" + validFileName + "/" + fileName;
        }

        /// <summary>
        /// Gets the source file object based on data object id and URL. May be web-safe.
        /// </summary>
        /// <param name="id">id of dataobject whose path will be retrieved</param>
        /// <param name="ub">UrlBuilder with all information about the request</param>
        /// <returns>returns the file with path information to a file containing the object</returns>
        private static FileInfo GetDrawableFile(int id, UrlBuilder ub)
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Getting drawable file for object with id {0}.", id);
            }

            string convertedPath = null;
            FileInfo retVal;
            int conversionFormatId = ub.ConversionFormatId;

            DataObject dataObject;
            DataFactory.GetDataObject(id, out dataObject);

            ConvertedDataObject convertedDataObject = DataFactory.GetConvertedDataObject(id, conversionFormatId);
            bool isConverted = false;
            // Without a stored conversion record, only the icon, small and big thumbnail formats
            // may be produced on demand; any other format is a 404.
            if (convertedDataObject != null)
            {
                //Image has been converted, get path to that file
                isConverted = true;
                convertedPath = convertedDataObject.Path;
            }
            else if (conversionFormatId != DataFactory.IconThumbnailFormat.ConversionFormatId && conversionFormatId != DataFactory.SmallThumbnailFormat.ConversionFormatId && conversionFormatId != DataFactory.BigThumbnailFormat.ConversionFormatId)
            {
                throw new FileNotFoundException("File with specified conversion format does not exist.");
            }


            // Branch order matters: an image that needs no conversion and whose original exists is
            // served directly; a non-image gets its icon or original; otherwise the converted file
            // is used or created.
            if (dataObject != null && dataObject.IsImage && !ConversionIsNeeded(dataObject, ub.ConversionFormatId) && File.Exists(DataFactory.ImageFolder.FullName + "/" + dataObject.Filename))
            {
                //Image is found and can be shown as is, return the original image.
                retVal = new FileInfo(DataFactory.ImageFolder.FullName + "/" + dataObject.Filename);
            }
            else if (dataObject != null && !dataObject.IsImage)
            {
                //Image is a file, check whether the current format is primary, set file as the non drawable image for extensions.
                retVal = GetNonDrawableFile(ub, dataObject);
            }
            else if (String.IsNullOrEmpty(convertedPath))
            {
                //Conversion formats not created yet, so the image version in question does not exist
                //Create it.
                retVal = ImageUtil.ConvertDataObject(conversionFormatId, id);
            }
            else
            {
                //Image exist as a conversion format, get filepath and set file info
                string filestring = DataFactory.ConversionFormatImageFolder + "/" + conversionFormatId + "/" + convertedPath;
                retVal = new FileInfo(filestring);
                if (!retVal.Exists)
                {
                    retVal = ImageUtil.ConvertDataObject(conversionFormatId, id);
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Returning drawable file for object with id {0}. FilePath: {1}", id, retVal.FullName);
            }
            return retVal;
        }

        /// <summary>
        /// Gets a non drawable file. This should be an office file or similar.
        /// </summary>
        /// <param name="ub">urlbuilder containing url parsing information</param>
        /// <param name="dob">the dataobject to get file for</param>
        /// <returns></returns>
        private static FileInfo GetNonDrawableFile(UrlBuilder ub, DataObjectBase dob)
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Getting nondrawable file for object with id {0}.", ub.Id);
            }
            FileInfo sourcefile;

            ConversionFormat conFormat = DataFactory.AllConversionFormats.GetConversionFormatByConversionFormatId(ub.ConversionFormatId);

            // Only the original format with no size, DPI or quality settings returns the real
            // file; every other format gets an icon for the file type.
            if (conFormat.IsOriginal && conFormat.Width == 0 && conFormat.Height == 0 && conFormat.DPI == 0 && conFormat.CompressionQuality == 0)
            {
                sourcefile = new FileInfo(DataFactory.ImageFolder.FullName + "/" + dob.Filename);
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Returning non drawable file for object with id {0}. FilePath: {1}", ub.Id, sourcefile.FullName);
                }
                return sourcefile;
            }

            // An extension of "docx" gives "docx-small.gif" for the icon thumbnail format and
            // "docx.gif" otherwise, with "unknown" in place of the extension when no such icon
            // exists.
            string postfix = (conFormat == DataFactory.IconThumbnailFormat) ? "-small.gif" : ".gif";
            DirectoryInfo dirPath = new DirectoryInfo(DataFactory.GetFolderPath(ImageStorageTypes.Extensions, null, 0));

            FileInfo extSpecificIcon = new FileInfo(dirPath + "/" + dob.OriginalFileExtension.ToLower() + postfix);
            if (extSpecificIcon.Exists)
            {
                sourcefile = extSpecificIcon;
            }
            else
            {
                sourcefile = new FileInfo(dirPath + "/unknown" + postfix);
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Returning non drawable file for object with id {0}. FilePath: {1}", ub.Id, sourcefile.FullName);
            }
            return sourcefile;
        }

        /// <summary>
        /// Downloads a file if running Win2k3
        /// </summary>
        /// <param name="response">current http response</param>
        /// <param name="file">the file to transfer</param>
        private static void DownloadFileOnWin2003(HttpResponse response, FileInfo file)
        {
            Stream os = response.OutputStream;
            Stream fs = file.OpenRead();
            try
            {
                byte[] data = new byte[0x14000];
                // Reads 81920 bytes at a time, the full size of the buffer.
                int _32k = 81920;
                response.Buffer = false;
                int read;
                while ((read = fs.Read(data, 0, _32k)) > 0)
                {
                    // The copy stops as soon as the client disconnects instead of reading the rest
                    // of the file.
                    if (response.IsClientConnected)
                    {
                        os.Write(data, 0, read);
                    }
                    else
                    {
                        //Prevent infinite loop if user disconnects
                        break;
                    }
                }

                os.Flush();
            }
            finally
            {
                os.Close();
                os.Dispose();
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Finds the current rights for a certain image.
        /// </summary>
        /// <param name="dataObjectId">the id of the <see cref="DataObject"/> to check permissions for</param>
        /// <returns>an <see cref="ImageRight"/> representing the rights of the currently logged in user for the specific image.</returns>
        private static ImageRight GetRights(int dataObjectId, int conversionFormatId, int? imageSize = null)
        {
            
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Reading view rights for data object with id {0}, conversionformat id {1} and image size {2}", dataObjectId, conversionFormatId, imageSize == null ? "-" : imageSize.ToString());
            }

            // Role names are flattened into an array for the rights provider. imageSize is null
            // except for edited images, where it is the longest side.
            string userName = DataFactory.ISecurity.CurrentUser().Name;
            UserList roles = DataFactory.ISecurity.GetUserRoles(userName);
            bool isEditor = global::ImageStoreNET.Classes.Data.DataFactory.Instance.IsUserEditorOrAdmin(roles);

            string[] roleArr = new string[roles.Count];
            for (int i = 0; i < roles.Count; i++)
            {
                roleArr[i] = roles[i].Name;
            }

            AlbumViewRightsProvider avrp = new AlbumViewRightsProvider(global::ImageStoreNET.Classes.Data.DataFactory.ImageVaultConnStr);
            ImageRight result = avrp.GetRightsForDataObject(userName, roleArr, isEditor, dataObjectId, conversionFormatId, imageSize);

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Returning view right {0} for data object with id {1}", result, dataObjectId);
            }

            return result;
        }

        /// <summary>
        /// Applies conversion format to edited image. This will convert the image if neccesary and should only be used when the image
        /// is not authenticated.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="conversionFormatId"></param>
        /// <returns></returns>
        private static string ApplyConversionFormatToEditedImage(string fileName, int conversionFormatId)
        {
            var conversionFormat = DataFactory.AllConversionFormats.GetConversionFormatByConversionFormatId(conversionFormatId);

            string filePath = DataFactory.EditedImageFolder + "/" + fileName;
            // The original format needs no conversion, so the edited file itself is served.
            if (global::ImageStoreNET.Classes.Data.DataFactory.Instance.IsOriginalConversionFormat(conversionFormat))
            {
                return filePath;
            }

            string convertedPath = global::ImageStoreNET.Classes.Data.DataFactory.Instance.EditedConversionFormatImageFolder + "/" + conversionFormatId + "/" + fileName;
            // Converted edited images are kept on disk under
            // EditedConversionFormatImageFolder/{formatId}/{fileName}; an existing file is reused
            // without converting again.
            if (!File.Exists(convertedPath))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Converting edited image {0} to conversion format {1}", fileName, conversionFormatId);
                }
                string tempFileName = global::ImageStoreNET.Classes.Data.DataFactory.Instance.ConvertImage(filePath, conversionFormat, ImageStorageTypes.Edited,
                                                            global::ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.CurrentUser(), UrlBuilder.ParseImageScopes(null));
                // The conversion writes into the current user's temporary folder; the result is
                // moved into the shared folder, which must exist before MoveTo is called.
                string pathToTempFile = GetTemporaryFilePath(tempFileName);

                var tempFile = new FileInfo(pathToTempFile);
                if (!Directory.Exists(global::ImageStoreNET.Classes.Data.DataFactory.Instance.EditedConversionFormatImageFolder + "/" + conversionFormatId + "/"))
                {
                    Directory.CreateDirectory(global::ImageStoreNET.Classes.Data.DataFactory.Instance.EditedConversionFormatImageFolder + "/" + conversionFormatId + "/");
                }
                tempFile.MoveTo(convertedPath);

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Edited image {0} converted, returning filepath {1}", fileName, convertedPath);
                }
            }

            return convertedPath;
        }

		/// <summary>
		/// Applies conversion format to temporary image.
		/// </summary>
		private static string ApplyConversionFormatToTemporaryImage(string fileName, int conversionFormatId)
		{
			var conversionFormat = DataFactory.AllConversionFormats.GetConversionFormatByConversionFormatId(conversionFormatId);

            string filePath = GetTemporaryFilePath(fileName);
			if (global::ImageStoreNET.Classes.Data.DataFactory.Instance.IsOriginalConversionFormat(conversionFormat))
			{
				return filePath;
			}

			if (Log.IsDebugEnabled)
			{
                Log.DebugFormat("Converting temp image {0} to conversion format {1}", fileName, conversionFormatId);
			}
            // Nothing is kept between requests here: every non-original request converts the
            // temporary image again and returns the new temporary path.
            string tempFileName = global::ImageStoreNET.Classes.Data.DataFactory.Instance.ConvertImage(filePath, conversionFormat, ImageStorageTypes.Edited,
														global::ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.CurrentUser(), UrlBuilder.ParseImageScopes(null));
			string pathToTempFile = GetTemporaryFilePath(tempFileName);
            filePath = pathToTempFile;

            if (Log.IsDebugEnabled) {
                Log.DebugFormat("Temp image {0} converted, returning filepath {1}", fileName, filePath);
            }

            return filePath;
		}

        /// <summary>
        /// Retrieves the download filename by reading the <see cref="ConversionFormatTypes"/> representing the output format of 
        /// downloaded image and combine it with the original image name.
        /// </summary>
        /// <param name="dataObjectId"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        private string GetDownloadFilename(int dataObjectId, ConversionFormatTypes format)
        {
            DataObject dataObject;
            global::ImageStoreNET.Classes.Data.DataFactory.Instance.GetDataObject(dataObjectId, out dataObject);

            if (dataObject == null)
            {
                return null;
            }

            // The name comes from the original filename or the default metadata value, depending
            // on configuration.
            string rawFilename = global::ImageStoreNET.Classes.Data.DataFactory.Instance.UseOriginalFilenameAsContentDisposition ? dataObject.OriginalFilename : dataObject.MetaDataDefaultValue;

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Raw filename = \"" + rawFilename + "\"");
            }

            string filename = rawFilename;

            // Only the last extension is removed: "Beach.Photo.png" becomes "Beach.Photo".
            if (filename.Contains("."))
            {
                filename = filename.Substring(0, filename.LastIndexOf("."));
            }

            // The stem is cut to 240 characters before the id is added, so with
            // AddIdToContentDisposition the final name can be longer.
            if (filename.Length > 240)
            {
                filename = filename.Substring(0, 240);
            }

            if (global::ImageStoreNET.Classes.Data.DataFactory.Instance.AddIdToContentDisposition)
            {
                filename = filename + "-" + dataObjectId;
            }

            string extension = dataObject.OriginalFileExtension.ToLower();
            // A missing or "unknown" extension falls back to "jpg".
            if (string.IsNullOrEmpty(dataObject.OriginalFileExtension) || "unknown" == dataObject.OriginalFileExtension)
            {
                extension = "jpg";
            }

            // Jpeg always gives "jpg". WebSafe keeps jpg and gif and turns any other source, such
            // as "tif", into "png". Original and Unknown keep the source extension, and any other
            // type uses its lowercase name. With id appending on, "Beach.Photo.png" with id 42 and
            // the Jpeg type gives "Beach.Photo-42.jpg".
            switch (format)
            {
                case ConversionFormatTypes.Jpeg:
                    extension = "jpg";
                    break;
                case ConversionFormatTypes.WebSafe:
                    switch (extension.ToLower())
                    {
                        case "jpg":
                        case "jpeg":
                            extension = "jpg";
                            break;
                        case "gif":
                            extension = "gif";
                            break;
                        default:
                            extension = "png";
                            break;
                    }
                    break;
                case ConversionFormatTypes.Original:
                    break;
                case ConversionFormatTypes.Unknown:
                    break;
                default:
                    extension = format.ToString().ToLower();
                    break;

            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format("Filename = {0}.{1}", filename, extension));
            }

            return string.Format("{0}.{1}", filename, extension);
        }

        #endregion Private Methods

    }
}
