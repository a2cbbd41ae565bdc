/*
 * Serves stored files over HTTP. ProcessRequest turns a request path into a FileWrapper, first
 * from an in-memory cache kept per data object and otherwise through ParseUrlAndGetImage, which
 * parses the URL, checks view rights and picks or produces the file: an original, a conversion, an
 * order zip or one of its entries, or an icon for a non-image. ProcessRequest then answers
 * conditional requests with 304, or hands the wrapper to PostFile, which sets content type,
 * disposition and caching headers, may add crawler headers, and streams the bytes. Its catch
 * blocks turn failures into status codes. Cache entries are keyed "ImageVaultFileCacheKey_" plus
 * the object id: ParseUrlAndGetImage fills them, ProcessRequest reads and prunes them, and
 * ClearCache drops them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Caching;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using Se.AlteTec;
using log4net;
using Se.AlteTec.IO;
using Se.AlteTec.IO.Compress.Zip;
using ImageVault;

namespace ImageStoreNET.Classes.Handlers
{
	public class ImageHandler : IHttpHandler
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ImageHandler));
		/// <summary>
		/// Nullable so the config value is read only on first use. After that, the static field
		/// serves every request in the app domain. The default is false when the setting is absent.
		/// </summary>
		private static bool? _useFileDependencies;

		// Scopes that always get a web safe conversion format
		private const int WebSafeScopes = 1414;

		/// <summary>
		/// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
		/// </summary>
		/// <returns>true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.</returns>
		public bool IsReusable
		{
			// False makes ASP.NET create a new handler for each request. The class keeps no
			// instance state anyway, so this costs only the allocation.
			get { return false; }
		}

		#region Properties

		private static CMS.Data.User CurrentUser
		{
			get { return DataFactory.Instance.ISecurity.CurrentUser(); }
		}

		private static bool ContextExists
		{
			// Both checks are needed because the cookie lookup below reads
			// HttpContext.Current.Request, and these static helpers can run outside a request.
			get { return (HttpContext.Current != null && HttpContext.Current.Request != null); }
		}

		private static bool KeepLoggedOnUserCookieExists
		{
			get
			{
				if (!ContextExists)
					return false;
				// Only the presence of the cookie counts, not its value. CheckPermissions uses it
				// to choose a 401 re-authentication answer over a 403.
				return (null != HttpContext.Current.Request.Cookies["KeepLoggedOnUser"]);
			}
		}

		private static int CacheTimeout
		{
			get { return DataFactory.Instance.CacheTimeout; }
		}

		private static bool DisableCache
		{
			get { return DataFactory.Instance.DisableCache; }
		}

		private static bool UseFileDependencies
		{
			get
			{
				if (!_useFileDependencies.HasValue)
					_useFileDependencies = DataFactory.ConfigReader.GetBool("UseFileDependencies", false);
				return _useFileDependencies.Value;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// Enables processing of HTTP Web requests by a custom HttpHandler that implements the <see cref="T:System.Web.IHttpHandler"/> interface.
		/// </summary>
		/// <param name="context">An <see cref="T:System.Web.HttpContext"/> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
		public void ProcessRequest(HttpContext context)
		{
			// Set only when an authenticated user's query string contains the debug marker. It
			// later adds extra headers in PostFile and puts the exception text into the 404 status
			// description.
			var internalIVDebug = false;
			// Kept outside the try so the finally block can prune stale entries of the frame found
			// in the cache lookup.
			CacheFrame cacheFrame = null;

			try
			{
				// Support for internal post requests for debugging and maintainance purposes
				string qs = context.Request.QueryString.ToString();

				// The match is a plain substring test on the whole raw query string, so any
				// parameter name or value containing the marker turns the flag on. Unauthenticated
				// users never reach the debug path.
				if (qs != null && qs.IndexOf("internalIVDebug") > -1 && DataFactory.Instance.ISecurity.IsCurrentUserAuthenticated())
				{
					internalIVDebug = true;

					string options = context.Request.QueryString["internalIVDebugOptions"];
					// A non-empty options value skips normal serving altogether. The exception
					// carries the options to its catch block, which writes diagnostic headers
					// instead of the file.
					if (!string.IsNullOrEmpty(options))
						throw new InternalIVDebugException(options);
				}

				// Normal handling of requests
				string url = context.Request.Path;
				FileWrapper w = null;
				// The cache lookup needs a positive object id parsed from the path. The cached
				// wrapper is found by the exact request path inside that object's frame.
				if (!DisableCache)
				{
					UrlBuilder ub = UrlBuilder.ParseUrl(url);
					if (ub != null)
					{
						if (ub.Id > 0 && HttpContext.Current != null)
						{
							cacheFrame = (CacheFrame)CacheUtil.Current["ImageVaultFileCacheKey_" + ub.Id];
							if (cacheFrame != null)
							{
								CacheItem ci = cacheFrame.Get(url);
								if (ci != null)
								{
									w = ci.File;
									// Refreshing the access time on each hit keeps the item from
									// being removed by CacheFrame.ClearOldItems in the finally
									// block.
									ci.LastAccessed = DateTime.Now;
								}
							}
						}
					}
				}

				if (w == null)
					w = ParseUrlAndGetImage(context.Request.Path);
				else
				{
					// FileInfo caches its attributes, so Refresh is needed before Exists. If the
					// cached file has been deleted, the URL is parsed again, which may regenerate
					// a conversion.
					w.File.Refresh();
					if (!w.File.Exists)
						w = ParseUrlAndGetImage(context.Request.Path);
				}

				// Permissions are checked again here because a cache hit skips the check inside
				// ParseUrlAndGetImage, and the cached file may have been put there by another
				// user.
				CheckPermissions(w.DataObject, w.StorageType);

				DateTime lastModifiedSince = DateTime.MinValue;
				// A malformed If-Modified-Since header is only logged at debug level. The request
				// then goes on as an unconditional one with a full response.
				try
				{
					if (context.Request.Headers["If-Modified-Since"] != null)
						lastModifiedSince = DateTime.Parse(context.Request.Headers["If-Modified-Since"]);
				}
				catch (Exception e)
				{
					Log.Debug("Error checking If-Modified-Since", e);
				}

				DateTime lastModified = w.File.LastWriteTimeUtc;
				if (lastModifiedSince != DateTime.MinValue && w.File != null)
				{
					// HTTP dates have whole-second precision, so the file time is truncated before
					// the comparison. Example: a file written at 10:15:30.700 UTC becomes 10:15:30
					// and matches a header of 10:15:30 GMT, giving 304. Without truncation, 30.700
					// > 30 and the file would be sent again.
					lastModified = new DateTime(lastModified.Year, lastModified.Month, lastModified.Day, lastModified.Hour, lastModified.Minute, lastModified.Second);
					if (lastModified <= lastModifiedSince.ToUniversalTime())
					{
						context.Response.Clear();
						context.Response.ClearHeaders();
						context.Response.StatusCode = 304;
						context.Response.StatusDescription = "Not Modified";
						context.Response.AppendHeader("Content-Length", "0");
						context.Response.AppendHeader("Last-Modified", w.File.LastWriteTimeUtc.ToString("R", DateTimeFormatInfo.InvariantInfo));
						// Crawler headers are added to the 304 too. Their return value is ignored
						// because the response is finished right after either way.
						SendCrawlerHeaders(context, w.DataObject);
						context.Response.Flush();
						return;
					}
				}

				// The name shown to the client comes from GetFilename, which may use the object's
				// metadata or original name rather than the stored file name.
				string filename = GetFilename(w);

				PostFile(w.File, context, w.Download, w.Stream, filename, w.FileDependencies, w.IsOrder, internalIVDebug, w.DataObject);
			}
			catch (DownloadSizeToBigException ex)
			{
				context.Response.Clear();
				context.Response.ClearHeaders();
				// The status stays 200 so the browser shows the HTML explanation page instead of a
				// generic error. The exception message is written into the page and the status
				// description.
				context.Response.StatusCode = 200;
				context.Response.StatusDescription = ex.Message;
				context.Response.ContentType = "text/html";
				context.Response.Write("<html><head><title>File too big to download</title><link rel=\"StyleSheet\" type=\"text/css\" href=\"" + DataFactory.Instance.IConfig.EPiStylePath() + "system.css\"></head><body> <b>" + ex.Message + "</b></body></html>");

				ErrorHandler.Log(ex, GetType());
			}
			catch (AccessDeniedException ex)
			{
				// AccessDeniedException isn't expected to occur at regular basis
				context.Response.Clear();
				context.Response.ClearHeaders();
				// The body is left empty; only the status code and the description carry the
				// reason.
				context.Response.StatusCode = 403;
				context.Response.StatusDescription = ex.Message;

				ErrorHandler.Log(ex, GetType());
			}
			catch (ReAuthenticateRequestException ex)
			{
				context.Response.Clear();
				context.Response.ClearHeaders();
				// A 401 asks the browser to authenticate again. CheckPermissions raises this only
				// for unauthenticated users who still carry the KeepLoggedOnUser cookie.
				context.Response.StatusCode = 401;
				context.Response.Status = "401 " + ex.Message;
				context.Response.StatusDescription = ex.Message;
			}
			catch (InternalIVDebugException ivDebugEx)
			{
				context.Response.Clear();
				context.Response.ClearHeaders();

				// Options is a bit set. Each block below tests one flag with a bitwise AND, so any
				// combination of diagnostics can be asked for in one request.
				int options = (int)ivDebugEx.Options;

				if ((options & (int)InternalIVDebugOptions.WSURL) > 0)
				{
					string url = DataFactory.Instance.RealWebServiceURL;
					context.Response.AddHeader("IV-WS-URL", url ?? "");
				}

				if ((options & (int)InternalIVDebugOptions.OSVersion) > 0)
				{
					try
					{
						OperatingSystem os = Environment.OSVersion;
						context.Response.AddHeader("IV-OSVersion", os.ToString());
					}
					catch (Exception ex)
					{
						context.Response.AddHeader("IV-OSVersion", "Unable to determine (" + ex.Message + ")");
					}
				}

				if ((options & (int)InternalIVDebugOptions.ImagePath) > 0)
				{
					context.Response.AddHeader("IV-ImagePathOriginal", DataFactory.Instance.ImagePath);
				}

				if ((options & (int)InternalIVDebugOptions.ShoppingPath) > 0)
				{
					context.Response.AddHeader("IV-ShoppingOrderPath", DataFactory.Instance.ShoppingOrderFolder.FullName);
				}

				if ((options & (int)InternalIVDebugOptions.AdminGroups) > 0)
				{
					context.Response.AddHeader("IV-AdminGroups", DataFactory.Instance.ImageVaultAdminGroups.ToString(", "));
				}

				if ((options & (int)InternalIVDebugOptions.EditorGroups) > 0)
				{
					context.Response.AddHeader("IV-EditorGroups", DataFactory.Instance.ImageVaultEditorGroups.ToString(", "));
				}

				if ((options & (int)InternalIVDebugOptions.IVVersion) > 0)
				{
					Type x = GetType();
					context.Response.AddHeader("IV-Version", x.Assembly.GetName().Version.ToString());
				}

				if ((options & (int)InternalIVDebugOptions.ItemCounts) > 0)
				{
					try
					{
						int dataObjectCount;
						int albumCount;
						int conversionFormatCount;
						DataFactory.Instance.GetItemCounts(out dataObjectCount, out albumCount, out conversionFormatCount);

						context.Response.AddHeader("IV-DataObjectCount", dataObjectCount.ToString());
						context.Response.AddHeader("IV-AlbumCount", albumCount.ToString());
						context.Response.AddHeader("IV-ConversionFormatCount", conversionFormatCount.ToString());
						context.Response.AddHeader("IV-FileCount", DataFactory.Instance.ImageFolder.GetFiles().LongLength.ToString());
						context.Response.AddHeader("IV-DirectoryCount", DataFactory.Instance.ImageFolder.GetDirectories().LongLength.ToString());
					}
					catch (Exception ex)
					{
						context.Response.AddHeader("IV-ItemCountException", ex.Message);
					}
				}

				if ((options & (int)InternalIVDebugOptions.DiskInfo) > 0)
				{
					DirectoryInfo di = new DirectoryInfo(DataFactory.Instance.ImagePath);
					string drive = di.Root.FullName;
					// Keeps only the drive letter and colon of the image folder root, e.g. "D:\"
					// becomes "D:". This is the form the WMI deviceid key expects. Roots without a
					// colon are passed as they are.
					if (drive.IndexOf(":") > -1)
						drive = drive.Substring(0, drive.IndexOf(":") + 1);

					try
					{
						// A WMI query on the logical disk. A missing Size or FreeSpace property is
						// treated as 0, and each value is sent both formatted and raw.
						var disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + drive + "\"");
						disk.Get();

						context.Response.AddHeader("IV-Disk", drive);

						var sizeObject = disk["Size"] ?? 0;
						context.Response.AddHeader("IV-DiskSize", DataFactory.ConvertFileSize(Se.AlteTec.StringUtil.ToLong(sizeObject.ToString())) + " (" + sizeObject + ")");

						sizeObject = disk["FreeSpace"] ?? 0;
						context.Response.AddHeader("IV-DiskFreeSpace", DataFactory.ConvertFileSize(Se.AlteTec.StringUtil.ToLong(sizeObject.ToString())) + " (" + sizeObject + ")");

						disk.Dispose();
					}
					catch (Exception ex)
					{
						context.Response.AddHeader("IV-DiskInfo-Error", ex.Message);
					}
				}

				if ((options & (int)InternalIVDebugOptions.WebSettings) > 0)
				{
					ImageStoreNET.Classes.Data.ImageVaultConfigurationSettingList configSettings = ImageStoreNET.Classes.Data.DataFactory.Instance.WebSettings;
					if (configSettings != null)
					{
						for (int i = 0; i < configSettings.Count; i++)
							context.Response.AddHeader("IV-Conf-" + configSettings[i].Name, configSettings[i].Value ?? "");
					}
				}

				if ((options & (int)InternalIVDebugOptions.ProcessOwner) > 0)
				{
					WindowsIdentity loggedOnUser = WindowsIdentity.GetCurrent();
					if (loggedOnUser != null)
					    context.Response.AddHeader("IV-ProcessOwner", loggedOnUser.Name);
					else
					    context.Response.AddHeader("IV-ProcessOwner-Error", "No current authenticated user.");
				}

				if ((options & (int)InternalIVDebugOptions.IGVersion) > 0)
				{
					VersionData version = ImageStoreNET.Classes.Data.DataFactory.Instance.ImageConverter.GetImageGlueVersion();
					if (string.IsNullOrEmpty(version.ErrorMessage))
						context.Response.AddHeader("IV-IGVersion", version.Version);
					else
						context.Response.AddHeader("IV-IGVersionError", version.ErrorMessage);
				}

				if ((options & (int)InternalIVDebugOptions.QTVersion) > 0)
				{
					VersionData version = ImageStoreNET.Classes.Data.DataFactory.Instance.ImageConverter.GetQuickTimeVersion();
					if (string.IsNullOrEmpty(version.ErrorMessage))
						context.Response.AddHeader("IV-QTVersion", version.Version);
					else
						context.Response.AddHeader("IV-QTVersionError", version.ErrorMessage);
				}

				if ((options & (int)InternalIVDebugOptions.EPiVersion) > 0)
				{
					context.Response.AddHeader("IV-EPiVersion", ImageStoreNET.Classes.Data.DataFactory.Instance.IConfig.EPiVersion());
				}

				// The diagnostic answer is sent as 404 with a custom description. Callers read the
				// IV-* headers and must not expect a body.
				context.Response.StatusCode = 404;
				context.Response.StatusDescription = "ImageVault core info served";
			}
			catch (Exception ex)
			{
				try
				{
					context.Response.Clear();
					context.Response.ClearHeaders();
					context.Response.StatusCode = 404;
					// CR and LF are replaced with spaces because a status description must stay on
					// one line. The message text is added only in debug mode.
					context.Response.StatusDescription = "File not found" + (internalIVDebug ? ": " + ex.Message.Replace("\r", " ").Replace("\n", " ") : "");
				}
				catch (Exception ex2)
				{
					Log.Debug("Cannot write error to response", ex2);
				}

				ErrorHandler.Log(ex, GetType());
			}
			finally
			{
				// Pruning runs after every request that found a frame in the cache lookup, whether
				// the request succeeded or failed.
				if (cacheFrame != null)
					cacheFrame.ClearOldItems();
				// Ends every response, including the error and 304 paths, so nothing after the
				// handler adds output.
				context.Response.End();
			}
		}

		/// <summary>
		/// Builds the conversion format a URL asks for. It starts from the original format, or from
		/// the stored format whose id the URL names. It then merges the global thumbnail formats
		/// chosen by scope flags, and finally merges a format built from the URL's own values. It
		/// also changes the passed UrlBuilder (width, height, format type), and callers read those
		/// changed values afterwards.
		/// </summary>
		private static ConversionFormat GetRequestedConversionFormat(UrlBuilder ub)
		{
			var format = ConversionFormat.Original;

			if (ub.ConversionFormatId > 0)
				format = DataFactory.Instance.AllConversionFormats.GetConversionFormatByConversionFormatId(ub.ConversionFormatId);

			// First merge global conversion formats
			if (ub.HasScope(ImageScopes.IconThumbnail))
				format = format.Merge(DataFactory.Instance.IconThumbnailFormat);

			if (ub.HasScope(ImageScopes.SmallThumbnail))
				format = format.Merge(DataFactory.Instance.SmallThumbnailFormat);

			if (ub.HasScope(ImageScopes.BigThumbnail))
				format = format.Merge(DataFactory.Instance.BigThumbnailFormat);

			if (ub.HasScope(ImageScopes.LinkIconImage))
			{
				// Link icons get fixed dimensions from configuration, set directly on the format
				// rather than merged.
				format.Width = DataFactory.Instance.LinkIconWidth;
				format.Height = DataFactory.Instance.LinkIconHeight;
			}

			if (ub.HasScope(ImageScopes.SystemRestricted))
			{
				int maxWidth = DataFactory.Instance.MaxImageWidth;
				int maxHeight = DataFactory.Instance.MaxImageHeight;

				// Clamps the requested size to the configured maximum; zero means "unset" on
				// either side. Example with maxWidth 800: a request of 0 becomes 800, a request of
				// 1200 becomes 800 and a request of 500 stays 500. With maxWidth 0, the request
				// stays as it is.
				ub.Width = ub.Width == 0 ? maxWidth : maxWidth == 0 ? ub.Width : Math.Min(ub.Width, maxWidth);
				ub.Height = ub.Height == 0 ? maxHeight : maxHeight == 0 ? ub.Height : Math.Min(ub.Height, maxHeight);
			}

			// WebSafeScopes is a bit mask over the scope flags. If the URL's scope shares any bit
			// with it, WebSafe is merged into the requested format type.
			if (((int)ub.Scope & WebSafeScopes) > 0)
			{
				ub.ConversionFormatType = ConversionFormatTypeFactory.MergeFormatTypes(ub.ConversionFormatType, ConversionFormatTypes.WebSafe);
			}

			// The URL's values are wrapped in an unnamed format with id 0 and merged last, after
			// the scope-based formats. The Download flag travels with it to the FileWrapper.
			var urlSpecifiedFormat = new ConversionFormat(0, null,
				ub.ConversionFormatType,
				ub.Height,
				ub.Width,
				ub.Dpi,
				ub.PreserveAspectRatio,
				ub.UnsharpMask,
				true,
				ub.ICCProfile,
				ub.CompressionQuality,
				ub.AspectRatio) { Download = ub.Download };

			format = format.Merge(urlSpecifiedFormat);

			return format;
		}

		/// <summary>
		/// Writes one file or stream to the response. It checks the inputs and the download size
		/// limit, derives content type and disposition, sets ETag, Last-Modified and expiry
		/// headers, and may hand off to the crawler headers, which can redirect. It then sends the
		/// bytes by TransmitFile or by manual 80 KB chunk copies. It needs either externalFile or
		/// stream, and fileDep must have at least one entry when file dependencies are off.
		/// </summary>
		private static void PostFile(FileInfo externalFile, HttpContext context, bool download, Stream stream, string downloadName, ArrayList fileDep, bool isOrder, bool sendExtraIVHeaders, DataObjectBase dataObject)
		{
            HttpResponse res = context.Response;

			if (externalFile != null)
			{
				if (!externalFile.Exists)
					throw new ApplicationException("File " + externalFile.FullName + " doesn't exists");

				// The size limit applies only to downloads and only when MaxDownloadSize is
				// positive. Inline display of large files is not limited.
				if (download && DataFactory.Instance.MaxDownloadSize > 0 && externalFile.Length > DataFactory.Instance.MaxDownloadSize)
				{
					if (isOrder)
					{
						User user = DataFactory.Instance.ISecurity.CurrentUser();
						var albumRights = DataFactory.Instance.GetEffectiveRights(RightsType.ShoppingAlbumAdmin, user); 
						// Oversized orders may still be downloaded by users with a non-zero
						// ShoppingAlbumAdmin right. Everyone else gets the
						// DownloadSizeToBigException page.
						if (albumRights == null || albumRights.Value == 0)
							throw new DownloadSizeToBigException("File size exceeds the allowed size for download.<br>Only administrators can download orders this big", null, externalFile);
					}
					else
						throw new DownloadSizeToBigException("File size exceeds the allowed size for download", null, externalFile);
				}
			}
			else if (stream == null)
				throw new ArgumentNullException("stream", "Can't call PostFile without specifying path or stream");

			string contentType = null;
			string contentDisposition = null;

			if (download)
			{
				if (downloadName == null)
					throw new ArgumentNullException("downloadName", "Can't call PostFile without specifying path or downloadName");

				contentType = IOUtil.GetContentType(downloadName);
				// UrlEncode turns spaces into '+', which browsers would keep in the saved name, so
				// '+' is replaced with %20. Example: "my photo.jpg" becomes "my%20photo.jpg".
				contentDisposition = "Attachment; filename=" + HttpUtility.UrlEncode(downloadName).Replace("+", "%20");
			}
			else
			{
				if (externalFile != null)
					contentType = IOUtil.GetContentType(externalFile);
				else if (downloadName != null)
					contentType = IOUtil.GetContentType(downloadName);
				else
					throw new ArgumentException("Can't call PostFile without specifying path or downloadName");

				// Inline responses also carry a filename, so a later "save as" in the browser
				// proposes the same name.
				contentDisposition = "inline; filename=" + HttpUtility.UrlEncode(downloadName).Replace("+", "%20");
			}
			
			// An extension with no known content type is an error here; nothing is sent as a
			// generic type.
			if (contentType == null)
			{
				if (externalFile != null)
					throw new ApplicationException("Files with extension " + externalFile.Extension + " has no defined contentType");
				throw new ApplicationException("File " + downloadName + " has no defined contentType");
			}

			// Buffering is turned off so large files stream to the client rather than being held
			// in memory.
			res.Clear();
            res.Buffer = false;
			res.BufferOutput = false;

			if (UseFileDependencies)
			{
				// With file dependencies, ASP.NET computes ETag and Last-Modified from all
				// dependency files, so a change to any of them changes the validators.
				res.AddFileDependencies(fileDep);

				res.Cache.SetETagFromFileDependencies();
				res.Cache.SetLastModifiedFromFileDependencies();
			}
			else
			{
				// Browsers will check etag to determine if files have changed, and can use cache if files are unchanged.
				// Etag and/or LastWriteTime must be reset each time admin creates cache files (thumbnails etc.)
				var fi = new FileInfo(fileDep[0].ToString());
				// The ETag is derived from the first dependency's name only. A file rewritten
				// under the same name keeps its ETag.
				string etag = GetEtagFromFile(fi);
				if (Log.IsDebugEnabled)
					Log.DebugFormat("ETAG: " + etag);

				res.Cache.SetETag(etag);
				// A write time in the future is clamped to now, because a future Last-Modified
				// would confuse conditional requests.
				if(fi.LastWriteTime > DateTime.Now)
				{
					res.Cache.SetLastModified(DateTime.Now);
				}
				else
				{
					res.Cache.SetLastModified(fi.LastWriteTime);
				}
			}

			res.CacheControl = "Public";
			res.Cache.SetCacheability(HttpCacheability.Public);
            res.AppendHeader("Accept-Ranges", "none"); // avoid range requests, the stream stuff doesn't handle it right

			// When ImagesExpiresInMinutes is positive, both Expires and max-age are set from it.
			// Example: 60 gives Expires of now plus 60 minutes and max-age of one hour. A sliding
			// expiration renews that on each cached hit.
			if (DataFactory.Instance.ImagesExpiresInMinutes > 0)
			{
				res.Cache.SetExpires(DateTime.Now.AddMinutes(DataFactory.Instance.ImagesExpiresInMinutes));
				res.Cache.SetValidUntilExpires(true);
				res.Cache.SetSlidingExpiration(true);
				res.Cache.SetMaxAge(new TimeSpan(0, DataFactory.Instance.ImagesExpiresInMinutes, 0));
			}

			res.ContentType = contentType;

			if (contentDisposition != null)
				res.AddHeader("Content-Disposition", contentDisposition);

            if (sendExtraIVHeaders && dataObject != null)
            {
                res.AddHeader("IV-OriginalFilename", dataObject.OriginalFilename);
                if (dataObject is DataObject)
                {
                    DataObject di = dataObject as DataObject;
                    res.AddHeader("IV-AlbumID", di.AlbumId.ToString());
                    res.AddHeader("IV-AddedBy", di.UserName ?? "");
                    res.AddHeader("IV-AddedDate", di.DateAdded.ToString());
                }
            }
			
            // A crawler request for an image may be redirected to its thumbnail URL. In that case
            // the response has already ended and no bytes may be written here.
            if (SendCrawlerHeaders(context, dataObject))
                return;

			if (externalFile != null)
			{
				// Content-Length is sent only for file-backed responses. Stream responses go out
				// without one, unbuffered.
				res.AppendHeader("Content-Length", externalFile.Length + "");

				if (download)
				{
					if (Log.IsDebugEnabled)
						Log.Debug("PostFile: before res.TransmitFile : " + externalFile.FullName);

					try
					{
						// Fix for Win2003 IIS6. TransmitFile fails, so just limit callstack using ordinary copy
						if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2)
						{
							// A manual chunked copy for Windows version 5.2. It stops early when
							// the client disconnects, so the rest of a large file is not read for
							// nobody.
							Stream currentIIS6StreamOut = res.OutputStream;
							Stream currentIIS6StreamIn = externalFile.OpenRead();

							try
							{
								byte[] bytes = new byte[81920];
								int bytesRead;
							    res.Buffer = false;
                                while ((bytesRead = currentIIS6StreamIn.Read(bytes, 0, 81920)) > 0)
                                {
                                    if (!res.IsClientConnected) break;
                                    currentIIS6StreamOut.Write(bytes, 0, bytesRead);
                                }
								currentIIS6StreamOut.Flush();
							}
							finally
							{
								currentIIS6StreamOut.Close();
								currentIIS6StreamOut.Dispose();
								currentIIS6StreamIn.Close();
								currentIIS6StreamIn.Dispose();
							}
						}
						else
						{
							// TransmitFile lets the server send the file without copying it
							// through managed buffers. End stops any later output for this
							// request.
							res.TransmitFile(externalFile.FullName);
							res.Flush();
							res.End();
						}
					}
					catch (Exception e)
					{
						Log.Error("Error transmitting file", e);
						throw;
					}
					return;
				}
				else
				{
					// Inline files are copied in 80 KB chunks. Unlike the download copy, this loop
					// does not check whether the client is still connected.
					Stream currentOutputStream = res.OutputStream;
					Stream currentInputStream = externalFile.OpenRead();

					try
					{
						byte[] bytes = new byte[81920];
						int bytesRead;
						res.Buffer = false;
						while ((bytesRead = currentInputStream.Read(bytes, 0, 81920)) > 0)
						{
							currentOutputStream.Write(bytes, 0, bytesRead);
						}
						currentOutputStream.Flush();
					}
					finally
					{
						currentOutputStream.Close();
						currentOutputStream.Dispose();
			
						currentInputStream.Close();
						currentInputStream.Dispose();
					}
				}
			}
			else
			{
				// The caller's stream, such as a zip entry extracted to memory, is closed and
				// disposed here, so PostFile takes ownership of it.
				Stream currentOutputStream = res.OutputStream;
				Stream currentInputStream = stream;

				try
				{
					byte[] bytes = new byte[81920];
					int bytesRead;
					res.Buffer = false;
					while ((bytesRead = stream.Read(bytes, 0, 81920)) > 0)
					{
						currentOutputStream.Write(bytes, 0, bytesRead);
					}
					currentOutputStream.Flush();
				}
				finally
				{
					currentOutputStream.Close();
					currentOutputStream.Dispose();

					currentInputStream.Close();
					currentInputStream.Dispose();
				}
			}

			res.Flush();
		}

		/// <summary>
		/// Adds indexing headers when the user agent is in the configured crawler list and the
		/// object is a DataObject in a real album (AlbumId &gt; 0). The headers are categories,
		/// title, metadata, id, size, an ACL and the original URL. Returns true only when it
		/// redirects, which tells PostFile to stop.
		/// </summary>
		private static bool SendCrawlerHeaders(HttpContext context, DataObjectBase dataObject)
		{
			if (context != null && context.Request != null && context.Response != null && dataObject != null)
			{
				string userAgent = context.Request.UserAgent;
				
				if (userAgent != null)
				{
					userAgent = userAgent.Trim();
					// The user agent is trimmed, and the whole string must be found in the list.
					// Partial matches do not count.
					if (userAgent.Length > 0 && DataFactory.Instance.CrawlerUserAgents.GetIndex(userAgent) > -1)
					{
						var io = dataObject as DataObject;
						if (io != null)
						{
							if (io.AlbumId > 0)
							{
								try
								{
									// The response and header encoding are set to ISO-8859-1,
									// presumably for the non-ASCII metadata values in the headers.
									// A failure is only logged at debug level.
									context.Response.ContentEncoding = Encoding.GetEncoding("ISO-8859-1");
									context.Response.AppendHeader("Content-Encoding", "ISO-8859-1");
								}
								catch (Exception ex)
								{
									Log.Debug("Error setting Content-Encoding", ex);
								}

								for (int i = 0; i < io.Categories.Count; i++)
									context.Response.AppendHeader("X-EPi.Category", io.Categories[i].TranslatedName);

								context.Response.AppendHeader("X-EPi.Title", io.MetaDataDefaultValue);

								for (int i = 0; i < io.MetaData.Count; i++)
									context.Response.AppendHeader("X-ImageVault." + io.MetaData[i].Name, io.MetaData[i].Value);

								context.Response.AppendHeader("X-ImageVault.ID", io.Id.ToString());
								context.Response.AppendHeader("X-ImageVault.FileSize", io.FormatInfo.FileSize.ToString());

								AlbumRightsList albumRights = DataFactory.Instance.GetAlbumRights(io.AlbumId);
								if (albumRights != null)
								{
									var names = new List<string>();
									// Only rights entries that include every View bit are listed.
									// Names are lowercased and apostrophes removed so the quoted
									// list stays parseable, e.g. "Group'A" becomes 'groupa'.
									for (int i = 0; i < albumRights.Count; i++)
										if ((albumRights[i].Rights & (int)EffectiveAlbumRights.View) == (int)EffectiveAlbumRights.View)
											names.Add(albumRights[i].Username.ToLower().Replace("'", ""));

									if (names.Count > 0)
										context.Response.AppendHeader("X-EPi.ACL", "'" + string.Join("', '", names.ToArray()) + "'");
								}

								UrlBuilder ub = new LegacyUrlBuilder();
								ub.Id = io.Id;

								context.Response.AppendHeader("X-ImageVault.OriginalUrl", ub.ToString());

								if (io.IsImage && context.Request.Url != null && context.Request.Url.AbsoluteUri != null)
								{
									string absUrl = context.Request.Url.AbsoluteUri;
									// The index must be above 0, so the prefix must follow a
									// scheme and host. Everything before it becomes the base of
									// the thumbnail URL.
									if (absUrl.IndexOf(LegacyUrlBuilder.PreUrl) > 0)
									{
										absUrl = absUrl.Substring(0, absUrl.IndexOf(LegacyUrlBuilder.PreUrl));
										ub.Width = DataFactory.Instance.BigThumbnailWidth;
										ub.Height = DataFactory.Instance.BigThumbnailHeight;
										ub.ConversionFormatType = ConversionFormatTypes.Jpeg;
										absUrl += ub.ToString();

										if (!context.Request.Url.AbsoluteUri.Equals(absUrl))
										{
											// The redirect happens only when the thumbnail URL
											// differs from the current one. A crawler already on
											// the thumbnail URL gets the file, so there is no
											// redirect loop.
											context.Response.Redirect(absUrl, true);
											return true;
										}
									}
								}
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Takes the storage type from the parsed URL so both call paths share one rule.
		/// </summary>
		private static void CheckPermissions(DataObjectBase dataObject, UrlBuilder ub)
		{
			CheckPermissions(dataObject, ub.StorageType);
		}

		/// <summary>
		/// When the view check is enabled and an object is known, an AlbumId of -1 needs any
		/// upload-album right, and other albums need bit 16 of the user's direct album rights. With
		/// no object or no check, only Temporary storage is guarded, and then only against
		/// unauthenticated users who hold the KeepLoggedOnUser cookie.
		/// </summary>
		private static void CheckPermissions(DataObjectBase dataObject, ImageStorageTypes storageType)
		{
			if (DataFactory.Instance.EnableFileViewPermissionCheck && dataObject != null)
			{
				User user = CurrentUser;

				var io = (DataObject)dataObject;

				if (io.AlbumId == -1)
				{
					// The two effective rights are ORed, so either one being non-zero is enough.
					int rights = DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, user).Value;
					rights |= DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumAdmin, user).Value;
					if ((rights) == 0)
					{
						// An unauthenticated user with the KeepLoggedOnUser cookie gets 401, so
						// the browser can log in again. Everyone else gets 403 with the user name
						// and the rights value in the message.
						if (!DataFactory.Instance.ISecurity.IsCurrentUserAuthenticated() && KeepLoggedOnUserCookieExists)
							throw new ReAuthenticateRequestException("Access denied");
						throw new AccessDeniedException("Access denied. You (" + user.Name + ") don't have permissions (" + rights + ") to view material from the upload album");
					}
				}
				else
				{
					int rights = DataFactory.Instance.GetDirectUserRights(io.AlbumId, user);
					if ((rights & 16) == 0)
					{
						if (!DataFactory.Instance.ISecurity.IsCurrentUserAuthenticated() && KeepLoggedOnUserCookieExists)
							throw new ReAuthenticateRequestException("Access denied");
						throw new AccessDeniedException("Access denied. You (" + user.Name + ") don't have permissions (" + rights + ") to view material from this album (" + io.AlbumId + ")");
					}
				}
			}
			else if (!DataFactory.Instance.ISecurity.IsCurrentUserAuthenticated() && KeepLoggedOnUserCookieExists && storageType == ImageStorageTypes.Temporary)
				throw new ReAuthenticateRequestException("Access denied");
		}


		/// <summary>
		/// Resolves a request path to a FileWrapper. A URL that does not parse as an image URL is
		/// mapped to a file under the site root. A parsed URL leads to a data object, an order zip,
		/// or a file in some storage area, which may be converted on demand. Data-object results
		/// backed by a file are cached per object id. Returns null when url is null or the site
		/// file does not exist; other failures throw.
		/// </summary>
		public static FileWrapper ParseUrlAndGetImage(string url)
		{
			string originalUrl = url;

			if (url == null)
				return null;

			FileWrapper w = null;

			UrlBuilder ub = UrlBuilder.ParseUrl(url);
			if (ub != null)
			{

				User user = CurrentUser;

				DataObjectBase dataObject = null;

				// A non-positive id means the URL names a file without a data object. The
				// permission check then falls back to the storage-type rule.
				if (ub.Id > 0)
				{
					DataObject image;
					DataFactory.Instance.GetDataObject(ub.Id, out image);
					dataObject = image;
				}

				CheckPermissions(dataObject, ub);

				// Passed as the last argument to GetFile. It holds the order id for orders, or the
				// conversion format id once a conversion has been made.
				int shoppingOrderId = 0;
				if (ub.StorageType != ImageStorageTypes.Temporary)
				{
					if (ub.OrderId > 0)
					{
						shoppingOrderId = ub.OrderId;
						ShoppingOrder order;
						DataFactory.Instance.GetOrder(ub.OrderId, out order);
						if (order == null)
							throw new ApplicationException("Order does not exist");

						// An order without a zip path gets no wrapper here. It then falls through
						// to the generic file lookup below, and only when a filename is given.
						if (order.ZipPath != null)
						{
							FileInfo fi = DataFactory.Instance.GetFile(order.ZipPath, ImageStorageTypes.ShoppingOrder, ub.OrderId);
							// With no filename the whole zip is served, named after the order id,
							// e.g. order 42 gives "ShoppingOrder42.zip".
							if (ub.Filename == null)
								w = new FileWrapper(fi, ("ShoppingOrder" + order.Id + ".zip"), ub.Download);
							else
							{
								var zf = new ZipFile(fi.FullName);
								try
								{
									ZipEntry ze = zf.GetEntry(ub.Filename);
									if (ze == null)
										throw new ApplicationException("File " + ub.Filename + " is not part of the zip file " + zf.Name);

									Stream stream = zf.GetInputStream(ze);
									// The entry is copied into memory so the zip file can be
									// closed in the finally block before PostFile reads the
									// stream. The position is reset so reading starts at the first
									// byte.
									MemoryStream ms = new MemoryStream();
									byte[] buffer = new byte[81920];
									int read;
									while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
										ms.Write(buffer, 0, read);
									stream.Close();
									ms.Position = 0;

									w = new FileWrapper(ms, ub.Filename, ub.Download, fi);
								}
								finally
								{
									zf.Close();
								}
							}
							// Marks order files so PostFile applies the order rule for downloads
							// over the size limit.
							w.IsOrder = (ub.StorageType == ImageStorageTypes.ShoppingOrder);
						}
						else
						{
							if (ub.Filename == null)
								throw new ApplicationException("Can't request order file without specifying filename");
						}
						
					}
					else if (ub.HasScope(ImageScopes.LinkIconImage))
					{
                        // Link icons need a DataObject to take the file name from. The wrapper is
                        // then built by the generic conversion path below.
                        if (dataObject == null || !(dataObject is DataObject))
                            throw new ApplicationException("No dataObject with the id " + ub.Id + " was found");
						ub.Filename = dataObject.Filename;
					}
					else if (ub.StorageType == ImageStorageTypes.Undefined || ub.Filename == null)
					{
                        if (dataObject == null || !(dataObject is DataObject))
                            throw new ApplicationException("No dataObject with the id " + ub.Id + " was found");
						
						ub.Filename = dataObject.Filename;

						// A history request serves that earlier version's file with no conversion.
						// The wrapper is built by the generic path below.
						if (ub.HistoryId > 0)
						{
							dataObject = ((DataObject)dataObject).History.GetByHistoryId(ub.HistoryId);
							ub.Filename = dataObject.Filename;
						}
						else
						{
							if (dataObject.IsImage)
							{
								DataObject image = dataObject as DataObject;
								ConversionFormat cf = GetRequestedConversionFormat(ub);
								// Web-safe requests fall back to the original when nothing else
								// changes. That means width and height are unset or equal to the
								// image's own, with no DPI, ICC profile or aspect ratio. GIFs
								// always fall back; other images do so only if already web safe
								// and no compression quality is set.
								if (!cf.IsOriginal && cf.ConversionFormatType == ConversionFormatTypes.WebSafe)
								{
									if (cf.Width == 0 || cf.Width == image.Width)
									{
										if (cf.Height == 0 || cf.Height == image.Height)
										{
											if (cf.DPI == 0 && cf.ICCProfile == null && cf.AspectRatio == 0)
											{
												if (IsImageGif(image))
													cf = ConversionFormat.Original;
												else if (cf.CompressionQuality == 0 && image.IsWebSafe)
													cf = ConversionFormat.Original;
											}
										}
									}
								}

								// A plain URL with no size, format, free-text or image scope, or a
								// file type listed as not convertible, skips resizing. The only
								// possible conversion is then the web-safe one below.
								if (((ub.Width == 0 && ub.Height == 0 && ub.AspectRatio == 0 && ub.ConversionFormatId == 0 && ub.ConversionFormatType == ConversionFormatTypes.Original && !ub.HasScope(ImageScopes.FreeText) && !ub.HasScope(ImageScopes.FreeTextRestricted) && !IsImageScope(ub.Scope))) || DataFactory.Instance.NoneConvertableFileTypes.GetIndex(image.OriginalFileExtension) > -1)
								{
									if (!ub.Download)
									{
										// Web safe on an object that is not web safe produces a
										// converted file. All other plain requests serve the
										// Original storage file.
										if (ub.ConversionFormatType == ConversionFormatTypes.WebSafe)
										{
											if (dataObject.IsWebSafe)
											{
												cf = ConversionFormat.Original;
											}
											else
											{
												// Conversions are refused while the used image data
												// exceeds a positive MaxImageDataSizeRestriction.
												// The same guard is repeated before every
												// conversion.
												if (DataFactory.Instance.MaxImageDataSizeRestriction > 0 && DataFactory.Instance.SizeRestrictionInstance.ImageDataUsedBytes > DataFactory.Instance.MaxImageDataSizeRestriction)
													throw new ApplicationException("MaxImageDataSizeRestriction exceeded! Image can't be converted");
												cf = DataFactory.Instance.GetMatchingSystemConversionFormat(cf);
												DataObjectWrapper diWrapper = new DataObjectWrapper(image, ub.StorageType);
												FileInfo fileInfo = ImageUtil.ConvertDataObject(cf, diWrapper, ub.Scope);
												// From here GetFile gets the conversion format id,
												// so it can find the converted file in the Converted
												// storage.
												shoppingOrderId = cf.ConversionFormatId;
												ub.StorageType = ImageStorageTypes.Converted;
												ub.Filename = fileInfo.Name;
											}
										}
										else
											ub.StorageType = ImageStorageTypes.Original;
									}
								}
								else if (!cf.IsOriginal)
								{
									if (DataFactory.Instance.MaxImageDataSizeRestriction > 0 && DataFactory.Instance.SizeRestrictionInstance.ImageDataUsedBytes > DataFactory.Instance.MaxImageDataSizeRestriction)
										throw new ApplicationException("MaxImageDataSizeRestriction exceeded! Image can't be converted");
									if (cf.ConversionFormatId <= 0)
										cf = DataFactory.Instance.GetMatchingSystemConversionFormat(cf);
									DataObjectWrapper diWrapper = new DataObjectWrapper(image, ub.StorageType);
									FileInfo fileInfo = ImageUtil.ConvertDataObject(cf, diWrapper, ub.Scope);
									shoppingOrderId = cf.ConversionFormatId;
									ub.StorageType = ImageStorageTypes.Converted;
									ub.Filename = fileInfo.Name;
								}

								// A watermark scope on a file not yet converted forces a JPEG
								// conversion, unless the request is a download. This way
								// watermarked views never serve the unmarked original.
								if (ub.StorageType != ImageStorageTypes.Converted && ub.HasScope(ImageScopes.Watermark) && !ub.HasScope(ImageScopes.Download))
								{
									cf = cf.Clone();
									cf.ConversionFormatType = ConversionFormatTypes.Jpeg;
									if (cf.ConversionFormatId <= 0)
										cf = DataFactory.Instance.GetMatchingSystemConversionFormat(cf);
									DataObjectWrapper diWrapper = new DataObjectWrapper(image, ub.StorageType);
									FileInfo fileInfo = ImageUtil.ConvertDataObject(cf, diWrapper, ub.Scope);
									shoppingOrderId = cf.ConversionFormatId;
									ub.StorageType = ImageStorageTypes.Converted;
									ub.Filename = fileInfo.Name;
								}

								// The visible name is the object's metadata default value plus the
								// served file's extension, e.g. "Harbour" with a .jpg file gives
								// "Harbour.jpg".
								var fi = DataFactory.Instance.GetFile(ub.Filename, ub.StorageType, user, shoppingOrderId);
								w = new FileWrapper(fi, image.MetaDataDefaultValue + fi.Extension, cf.Download) { DataObject = image };
							}
						}
					}
				}

				// The generic path. It serves any case the branches above left without a wrapper,
				// converting images on demand and swapping non-images for icons.
				if (w == null)
				{
					if (Log.IsDebugEnabled)
						Log.Debug("No wrapper available, check if conversion should be made");
						
					DataObjectFormatInformation formatInfo = null;
					// Format information is loaded only for non-downloads; downloads always
					// receive the file itself.
					if (!ub.Download)
					{
						if (dataObject == null)
						{
							FileInfo fi = DataFactory.Instance.GetFile(ub.Filename, ub.StorageType, user, shoppingOrderId);
							formatInfo = (ub.Id > 0 ? new DataObjectFormatInformation(ub.Id) : DataObjectFormatInformation.Load(fi));
						}
						else
							formatInfo = dataObject.FormatInfo;

						if (Log.IsDebugEnabled)
							Log.Debug("formatInfo.IsImage=" + formatInfo.IsImage + ", formatInfo.Format=" + formatInfo.Format);

						// A non-image asked for as a link icon or in an image scope is replaced by
						// an icon image. This changes the builder's filename and possibly its
						// storage type.
						if ((ub.HasScope(ImageScopes.LinkIconImage) && !formatInfo.IsImage) || (!formatInfo.IsImage && IsImageScope(ub.Scope)))
							ub = GetNoneImageRepresentaion(ub, dataObject as DataObject);
					}

					FileInfo file = DataFactory.Instance.GetFile(ub.Filename, ub.StorageType, user, shoppingOrderId);
					ConversionFormat cf = GetRequestedConversionFormat(ub);

					bool isLinkIcon = ub.HasScope(ImageScopes.LinkIconImage);
					bool isImage = false;
					if (dataObject != null)
					{
						isImage = dataObject.IsImage;
						if (QbrickUtil.IsMediaFile(dataObject as DataObject))
							isImage = true;
					}
					else
					{
						if (formatInfo == null)
							formatInfo = DataObjectFormatInformation.Load(file);

						if (formatInfo != null)
							isImage = formatInfo.IsImage;
					}

					// Link icons are always converted; other images only when a non-original
					// format is requested. Media files count as images here, so they can be
					// resized.
					if (isLinkIcon || (isImage && !cf.IsOriginal))
					{
						if (DataFactory.Instance.MaxImageDataSizeRestriction > 0 && DataFactory.Instance.SizeRestrictionInstance.ImageDataUsedBytes > DataFactory.Instance.MaxImageDataSizeRestriction)
							throw new ApplicationException("MaxImageDataSizeRestriction exceeded! Image can't be converted");

						// Conversions outside Temporary storage run as the system user, presumably
						// so the generated file is shared rather than stored per requester.
						if (ub.StorageType != ImageStorageTypes.Temporary)
							user = DataFactory.Instance.SystemUser;

						// Edited and extension files are converted through a data-object wrapper
						// around the existing file. All other files are converted into the user's
						// temporary folder.
						if (ub.StorageType == ImageStorageTypes.Edited || ub.StorageType == ImageStorageTypes.Extensions)
						{
							if (cf.ConversionFormatId <= 0)
								cf = DataFactory.Instance.GetMatchingSystemConversionFormat(cf);
							FileInfo di = ImageUtil.ConvertDataObject(cf, new DataObjectWrapper(dataObject, ub.StorageType, file));
							ub.Filename = di.Name;
							file = di;
						}
						else
						{
							ub.Filename = ImageUtil.ConvertFileToTemp(file.Name, cf, user, ub.StorageType, ub.Scope);
							file = DataFactory.Instance.GetFile(ub.Filename, ImageStorageTypes.Temporary, user);
						}
					}
					ub.Filename = file.Name;
					if (dataObject != null && dataObject is DataObject)
					{
						// For real data objects, the visible name again comes from the metadata
						// default value plus the served file's extension.
						ub.Filename = ((DataObject)dataObject).MetaDataDefaultValue + file.Extension;
					}

					w = new FileWrapper(file, ub.Filename, cf.Download) { DataObject = dataObject };
				}
			}
			else
			{
				try
				{
					// Absolute URLs are reduced to their path so MapPath can resolve them under
					// the site root.
					if (url.IndexOf("://") > -1)
					{
						Uri u = new Uri(url);
						if (u.AbsolutePath != null)
							url = u.AbsolutePath;
					}

					// Any failure here, such as a path outside the application, is only logged.
					// The method then returns null instead of throwing.
					string realPath = HttpContext.Current.Server.MapPath(url);
					FileInfo fi = new FileInfo(realPath);
					if (fi.Exists)
						w = new FileWrapper(fi, fi.Name, false);
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}

            // Only file-backed wrappers of objects with a positive id are cached. Stream wrappers
            // are left out because a stream can be read only once.
            if (w != null && w.Stream == null && !DisableCache && w.DataObject != null && w.DataObject.Id > 0 && HttpContext.Current != null)
			{
                var cacheFrame = CacheUtil.Current["ImageVaultFileCacheKey_" + w.DataObject.Id] as CacheFrame;
				if (cacheFrame == null)
				{
                    cacheFrame = new CacheFrame(w.DataObject.Id);
					try
					{
						// The frame gets a sliding expiration of CacheTimeout hours, so it stays
						// while requests keep touching it. A failed Add is only logged, and the
						// item is still added to the local frame.
						CacheUtil.Current.Add(
							"ImageVaultFileCacheKey_" + w.DataObject.Id,
							cacheFrame,
							null,
							DateTime.MaxValue,
							new TimeSpan(0, CacheTimeout, 0, 0),
							CacheItemPriority.Normal,
							null
						);
					}
					catch (Exception ex)
					{
						Log.Error(ex);
					}
				}

				// The original URL, before any filename rewriting, is the key, so it matches the
				// path looked up in ProcessRequest.
				cacheFrame.Add(originalUrl, w);
			}

			return w;
		}

		public static string CopyUrlToTemp(string url, CMS.Data.User user)
		{
			if (url == null)
				return null;

			FileWrapper urlSourceFile;

			try
			{
				urlSourceFile = ParseUrlAndGetImage(url);
			}
			catch (Exception ex)
			{
				Log.Warn("Could not parse url " + url, ex);
				return null;
			}

			FileInfo fi = urlSourceFile != null ? urlSourceFile.File : null;

			string tempImagePath = DataFactory.Instance.GetFolderPath(ImageStorageTypes.Temporary, user, 0);

			if (fi == null && url.ToLower().StartsWith("http://"))
			{
				try
				{
					WebRequest req = WebRequest.Create(url);
					WebResponse resp = req.GetResponse();
					Stream stream = resp.GetResponseStream();
					String ext = "";
					// The extension is the text after the last dot of the whole URL, e.g. a URL
					// ending in "photo.png" gives "png".
					if (url.IndexOf(".") > -1)
						ext = url.Substring(url.LastIndexOf(".") + 1);

					FileInfo fixedFile = IOUtil.GetNewUniqueFileInfo(tempImagePath, 20, ext);

					FileStream fileStream = fixedFile.OpenWrite();

					byte[] bytes = new byte[8096];
					int bytesRead;
					while ((bytesRead = stream.Read(bytes, 0, 8096)) > 0)
					{
						fileStream.Write(bytes, 0, bytesRead);
					}
					fileStream.Flush();

					fileStream.Close();
					stream.Close();
					resp.Close();

					fixedFile.Refresh();
					fi = fixedFile;
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}


			if (fi == null || !fi.Exists)
				return null;

			// A file already in the temp folder is returned by name and not copied. The
			// case-insensitive compare matches Windows paths.
			FileInfo wanted = new FileInfo(tempImagePath + "/" + fi.Name);
			if (fi.FullName.ToLower().Equals(wanted.FullName.ToLower()))
				return fi.Name;

			// The copy overwrites any existing temp file of the same name for this user.
			FileInfo dest = DataFactory.Instance.GetTempFile(user.Name, fi.Name);
			fi.CopyTo(dest.FullName, true);

			return dest.Name;
		}

		
		/// <summary>
		/// Compares the original extension without case, so "GIF" and "gif" both match. Non-images
		/// are never treated as GIFs.
		/// </summary>
		private static bool IsImageGif(DataObject image)
		{
			if (!image.IsImage)
				return false;

			return image.OriginalFileExtension.ToLower().Equals("gif");
		}

		/// <summary>
		/// True when the scope contains any of the listed image scopes. ParseUrlAndGetImage uses it
		/// to decide on resizing or on an icon for a non-image.
		/// </summary>
		private static bool IsImageScope(ImageScopes scope)
		{
			return ContainsScope(ImageScopes.Big, scope) || ContainsScope(ImageScopes.BigThumbnail, scope) || ContainsScope(ImageScopes.Small, scope) || ContainsScope(ImageScopes.SmallThumbnail, scope) || ContainsScope(ImageScopes.SystemRestricted, scope) || ContainsScope(ImageScopes.Icon, scope) || ContainsScope(ImageScopes.IconThumbnail, scope) || ContainsScope(ImageScopes.Thumbnail, scope) || ContainsScope(ImageScopes.LinkIconImage, scope);
		}

		private static bool ContainsScope(ImageScopes scope1, ImageScopes scope2)
		{
			// True only when every bit of scope1 is set in scope2. Example: with scope1 = 0b0110
			// and scope2 = 0b1110 it is true; with scope2 = 0b0100 it is false.
			bool retVal = ((scope1 & scope2) == scope1);

			return retVal;
		}

		/// <summary>
		/// Chooses the Content-Disposition name. It is the original file name, the metadata default
		/// value or the wrapper name, optionally prefixed with the object id. It always ends with
		/// the served file's extension, is made filename-safe, and is cut near 240 characters.
		/// </summary>
		private static string GetFilename(FileWrapper w)
		{
			string filename = string.Empty;
			
			if (w.DataObject != null)
			{
				if (DataFactory.Instance.UseOriginalFilenameAsContentDisposition)
					filename = w.DataObject.OriginalFilename;
				else if (w.DataObject.GetType() == typeof(DataObject))
					filename = ((DataObject)w.DataObject).MetaDataDefaultValue;
				else
					filename = w.Name;
			}
			if (filename == string.Empty)
				filename = w.Name;

			if (DataFactory.Instance.AddIdToContentDisposition && w.DataObject != null)
			{
				// Example: id 17 and "Harbour" give "17 - Harbour".
				filename = String.Format("{0} - {1}", w.DataObject.Id, filename);
			}

			// Makes the extension match the served file, since a conversion may change the format.
			// Example: "Harbour.png" served as .jpg becomes "Harbour.jpg", and "Harbour" becomes
			// "Harbour.jpg".
			if (!filename.ToLower().EndsWith(w.File.Extension.ToLower()))
			{
				// A dot at index 0 or 1 is not treated as an extension separator, so "a.b" becomes
				// "a.b.jpg" rather than "a.jpg".
				if (filename.IndexOf(".") > -1 && filename.LastIndexOf(".") > 1)
					filename = filename.Substring(0, filename.LastIndexOf(".")) + w.File.Extension;
				else
					filename = filename + w.File.Extension;
			}

			filename = IVStringUtil.MakeValidFileName(filename);

			// When the last dot lies past index 240, the name is cut to 240 characters and the
			// extension is appended again.
			if (filename.LastIndexOf(".") > 240)
			{
				filename = filename.Substring(0, 240) + w.File.Extension;
			}

			// Fix for missing filename when freetexting media files
			if (string.IsNullOrEmpty(filename) && w.File != null)
				filename = w.File.Name;

			return filename;
		}

		/// <summary>
		/// Media files with a positive id use an image representation of the media. Everything else
		/// gets an extension icon.
		/// </summary>
		private static UrlBuilder GetNoneImageRepresentaion(UrlBuilder ub, DataObject dObj)
		{
			if (QbrickUtil.IsMediaFile(dObj) && dObj.Id > 0)
				return GetNoneImageImageRepresentaion(ub, dObj);

			return GetNoneImageExtensionRepresentaion(ub);
		}

		/// <summary>
		/// Only the filename changes. Storage type and scope stay as given, so the normal
		/// conversion path can resize the representation.
		/// </summary>
		private static UrlBuilder GetNoneImageImageRepresentaion(UrlBuilder ub, DataObject dObj)
		{
			if (ub.HasScope(ImageScopes.LinkIconImage))
			{
				ub.Width = DataFactory.Instance.LinkIconWidth;
				ub.Height = DataFactory.Instance.LinkIconHeight;
			}

			ub.Filename = QbrickUtil.GetImageRepresentation(dObj);

			return ub;
		}

		/// <summary>
		/// Looks for an icon named after the file's extension in the Extensions folder. Example:
		/// "report.pdf" searches "pdf.*" and uses the first file found. When nothing matches,
		/// "unknown.gif" is used. A name without a dot searches ".*".
		/// </summary>
		private static UrlBuilder GetNoneImageExtensionRepresentaion(UrlBuilder ub)
		{
			ub.StorageType = ImageStorageTypes.Extensions;
			if (ub.HasScope(ImageScopes.LinkIconImage))
			{
				ub.Width = DataFactory.Instance.LinkIconWidth;
				ub.Height = DataFactory.Instance.LinkIconHeight;
			}

			string ext = "";
			int lastDot = ub.Filename.LastIndexOf(".");
			int len = lastDot;
			if (lastDot != -1 && len < ub.Filename.Length)
				ext = ub.Filename.Substring(len + 1);

			if (Log.IsDebugEnabled)
				Log.Debug("ext=" + ext);

			DirectoryInfo di = new DirectoryInfo(DataFactory.Instance.GetFolderPath(ImageStorageTypes.Extensions, null, 0));

			if (Log.IsDebugEnabled)
				Log.Debug("di.FullName=" + di.FullName);

			FileInfo[] files = di.GetFiles(ext + ".*");
			if (files.Length > 0)
			{
				ub.Filename = files[0].Name;
				if (Log.IsDebugEnabled)
					Log.Debug("Extension found, ub.Filename=" + ub.Filename);
			}
			else
			{
				ub.Filename = "unknown.gif";
				if (Log.IsDebugEnabled)
					Log.Debug("Extension unknown");
			}
			return ub;
		}

		/// <summary>
		/// A positive id drops that object's cache frame, and 0 drops every file frame. Negative
		/// ids do nothing, and failures are only logged.
		/// </summary>
		internal static void ClearCache(int id)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("ClearCache(" + id + ")");

			if(DisableCache)
			{
				return;
			}

			try
			{
				if (id > 0)
				{
					if (Log.IsDebugEnabled)
						Log.Debug("Removing file with id = " + id + " from cache");
					CacheUtil.Current.Remove("ImageVaultFileCacheKey_" + id);
				}
				else if (id == 0)
				{
					if (Log.IsDebugEnabled)
						Log.Debug("Removing all files from cache");

					// Keys are collected first and removed afterwards, because the cache should
					// not be changed while it is being enumerated.
					IDictionaryEnumerator cacheEnumerator = CacheUtil.Current.GetEnumerator();
					var keysToRemove = new StringList();
					while (cacheEnumerator.MoveNext())
					{
						string key = cacheEnumerator.Key as string;
						if (key != null && key.StartsWith("ImageVaultFileCacheKey_"))
							keysToRemove.Add(key);
					}

					for (int i = 0; i < keysToRemove.Count; i++)
						CacheUtil.Current.Remove(keysToRemove[i]);
				}
			}
			catch (Exception ex)
			{
				Log.Debug("ClearCache failed", ex);
			}
		}

		/// <summary>
		/// Holds all cached wrappers of one data object, keyed by request URL. The whole frame is
		/// one ASP.NET cache entry, so removing it forgets every URL variant of that object at
		/// once.
		/// </summary>
		internal class CacheFrame
		{
			internal int ID;

			/// <summary>
			/// Holds CacheItem values keyed by URL string. The lock guards adds and key snapshots;
			/// reads go straight to the table.
			/// </summary>
			private readonly Hashtable _items = new Hashtable();
			private readonly object _cacheFrameLock = new object();

			internal CacheFrame(int id)
			{
				this.ID = id;
			}

			internal CacheItem Get(string url)
			{
				return _items[url] as CacheItem;
			}

			/// <summary>
			/// The first wrapper stored for a URL wins. Later adds for the same URL are ignored.
			/// </summary>
			internal void Add(string url, FileWrapper file)
			{
				if (!_items.Contains(url))
				{
					lock (_cacheFrameLock)
					{
						_items.Add(url, new CacheItem(file, url));
					}
				}
			}

			/// <summary>
			/// Removes items not accessed for CacheTimeout hours, the same unit the frame uses for
			/// its own sliding expiration. Example: with a timeout of 2, an item last read at 09:00
			/// goes on the first prune after 11:00.
			/// </summary>
			internal void ClearOldItems()
			{
				DateTime now = DateTime.Now;
				object[] keys;
				lock (_cacheFrameLock)
				{
					// Keys are copied under the lock so items can be removed while the snapshot is
					// walked.
					keys = new object[_items.Keys.Count];
					_items.Keys.CopyTo(keys, 0);
				}

				foreach (object key in keys)
				{
					try
					{
						CacheItem item = _items[key] as CacheItem;
						if (item != null)
						{
							if (item.LastAccessed.AddHours(CacheTimeout) < now)
							{
								_items.Remove(item.URL);
							}
						}
					}
					catch (Exception ex)
					{
						Log.Debug("ClearOldItems threw an exception", ex);
					}
				}
			}

			/// <summary>
			/// Returns the first cached wrapper's DataObject found while enumerating, or null when
			/// no item holds one. Hashtable order decides which one is returned.
			/// </summary>
			internal DataObject GetAnyDataObject()
			{
				IDictionaryEnumerator enumerator = _items.GetEnumerator();
				while (enumerator.MoveNext())
				{
					CacheItem item = enumerator.Value as CacheItem;
					if (item != null && item.File != null)
					{
						DataObject o = item.File.DataObject as DataObject;
						if (o != null)
							return o;
					}
				}
				return null;
			}
		}

		internal class CacheItem
		{
			internal FileWrapper File;
			internal string URL;
			/// <summary>
			/// Starts at creation time. ProcessRequest updates it on each cache hit, and
			/// ClearOldItems compares it with the timeout.
			/// </summary>
			internal DateTime LastAccessed = DateTime.Now;

			internal CacheItem(FileWrapper file, string url)
			{
				File = file;
				URL = url;
			}
		}

		/// <summary>
		/// The ETag is the Base64 MD5 hash of the file name's UTF-16 bytes. It depends only on the
		/// name, not on content or write time, e.g. the same name in two folders gives the same
		/// tag.
		/// </summary>
		private static string GetEtagFromFile(FileInfo file)
		{
			string ret = file.Name;
			byte[] hash = Encoding.Unicode.GetBytes(ret);
			var provider = new MD5CryptoServiceProvider();
			byte[] hashEnc = provider.ComputeHash(hash);
			ret = Convert.ToBase64String(hashEnc);
			return ret;
		}

		#endregion
	}
}
