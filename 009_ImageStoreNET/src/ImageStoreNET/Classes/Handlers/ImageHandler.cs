/*
 * Resolves an HTTP request path to a file or stream and writes it to the response. ProcessRequest
 * passes the path to ParseUrlAndGetImage, which returns a FileWrapper, then hands it to PostFile,
 * which sets the content type, disposition and cache headers and sends the bytes.
 * ParseUrlAndGetImage parses the path with UrlBuilder and chooses a source from the storage type,
 * order id and scope: a user's temporary files, shopping order files or entries inside an order's
 * zip, originals with optional history or conversion, or icon images standing in for link icons
 * and non-images. GetRequestedConversionFormat combines the stored format, thumbnail scopes, size
 * limits and URL values into one ConversionFormat, and that format decides whether a conversion
 * runs. Paths that UrlBuilder cannot parse are mapped into the web root, and CopyUrlToTemp uses
 * the same resolution to put a copy in a user's temporary folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;

using EPiServer.Configuration;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

using Se.AlteTec.IO;
using Se.AlteTec.IO.Compress.Zip;
using ImageStoreNET.Classes;

namespace ImageStoreNET.Classes.Handlers
{
	///<summary>
	///The ImageHandlers task is to create an image based on the url and post it to the client.
	///The ImageHandler also handles page urls which are not recognized as image urls by ParseUrlAndGetImage.
	///</summary>
	public class ImageHandler : IHttpHandler
	{
		/// <summary>
		/// Returning false makes ASP.NET create a new handler instance for each request instead of
		/// pooling one.
		/// </summary>
		public bool IsReusable
		{
			get { return false; }
		}

		/// <summary>
		/// Chunk size used both when streaming to the response and when copying a zip entry into
		/// memory.
		/// </summary>
		private const int StreamBufferSize = 100000;

		///<summary>
		///Takes an url that points to an image, files are posted back to the client in the Response.
		///Urls that are not image urls are mapped to files in the web root.
		///</summary>
		///<param name="context">HttpContext for the request.</param>
		public void ProcessRequest(HttpContext context)
		{
			try
			{
				// For an unparsed path with no matching web-root file, ParseUrlAndGetImage returns
				// null, so fw.File throws and the general catch below answers 404.
				FileWrapper fw = ParseUrlAndGetImage(context.Request.Path);
				PostFile(fw.File, context.Response, fw.Download, fw.Stream, fw.Name, fw.FileDependencies, fw.IsOrder);
			}
			catch (DownloadSizeToBigException e)
			{
				// An oversized download gets status 200 and a small HTML page showing the
				// exception message, with the stylesheet linked from under EPsRootDir.
				context.Response.Clear();
				context.Response.ClearHeaders();
				context.Response.StatusCode = 200;
				context.Response.StatusDescription = e.Message;
				context.Response.ContentType = "text/html";
				context.Response.Write("<html><head><title>File too big to download</title><link rel=\"StyleSheet\" type=\"text/css\" href=\"" +
				                       DataFactory.Instance.EPsRootDir +
				                       "util/styles/system.css\"></head><body> <b>" + e.Message + "</b></body></html>");
			}
			catch (Exception e)
			{
				// Every other failure becomes a 404, with the exception message in the status
				// description; this covers a missing file, order, zip entry or data object.
				// Clearing the headers drops any that PostFile had already set.
				context.Response.Clear();
				context.Response.ClearHeaders();
				context.Response.StatusCode = 404;
				context.Response.StatusDescription = "File not found, " + e.Message;
			}
			finally
			{
				// Ends the response after either outcome, so nothing else in the pipeline adds
				// output.
				context.Response.End();
			}
		}

		/// <summary>
		/// Starts from Original, or from the stored format when a format id is given. It then
		/// merges the icon, small and big thumbnail formats in that order, clamps sizes for
		/// SystemRestricted and adds WebSafe for some scopes, then merges the URL's own values
		/// last. It also changes ub's Width, Height and ConversionFormatType, and callers see those
		/// changes.
		/// </summary>
		private static ConversionFormat GetRequestedConversionFormat(UrlBuilder ub)
		{
			ConversionFormat cfRequest = ConversionFormat.Original;
			if (ub.ConversionFormatId > 0)
			{
				cfRequest = DataFactory.Instance.AllConversionFormats.GetConversionFormatByConversionFormatId(
				    ub.ConversionFormatId);
			}

			if (ub.HasScope(ImageScopes.IconThumbnail))
				cfRequest = cfRequest.Merge(DataFactory.Instance.IconThumbnailFormat);
			if (ub.HasScope(ImageScopes.SmallThumbnail))
				cfRequest = cfRequest.Merge(DataFactory.Instance.SmallThumbnailFormat);
			if (ub.HasScope(ImageScopes.BigThumbnail))
				cfRequest = cfRequest.Merge(DataFactory.Instance.BigThumbnailFormat);

			if (ub.HasScope(ImageScopes.SystemRestricted))
			{
				// Zero means no limit on either side. With maxWidth 800: a requested width of 0
				// becomes 800, and 1200 becomes 800. With maxWidth 0, a requested 1200 stays 1200.
				int maxWidth = DataFactory.Instance.MaxImageWidth;
				int maxHeight = DataFactory.Instance.MaxImageHeight;

				// 0 = unlimited
				ub.Width = (ub.Width == 0 ? maxWidth : (maxWidth == 0 ? ub.Width : Math.Min(ub.Width, maxWidth)));
				ub.Height = (ub.Height == 0 ? maxHeight : (maxHeight == 0 ? ub.Height : Math.Min(ub.Height, maxHeight)));
			}
			// The mask is tested for any overlapping bit, so one matching scope bit adds WebSafe
			// to the requested type.
			if ((((int) ub.Scope & 390) > 0))
			{
				ub.ConversionFormatType = ConversionFormatTypeFactory.MergeFormatTypes(ub.ConversionFormatType,
				    ConversionFormatTypes.WebSafe);
			}

			// Format built from the URL's type, size, dpi and aspect flag with id 0. Its Download
			// flag later decides between attachment and inline in PostFile.
			ConversionFormat cfUrl = new ConversionFormat(0, null, ub.ConversionFormatType, ub.Height, ub.Width, ub.Dpi,
			    ub.PreserveAspectRatio, true);
			cfUrl.Download = ub.Download;

			cfRequest = cfRequest.Merge(cfUrl);

			return cfRequest;
		}

		/// <summary>
		/// Needs either a file or a stream. The size limit is checked only for file downloads. When
		/// downloading, the content type comes from downloadName; otherwise it comes from the file,
		/// or from the name when there is no file.
		/// </summary>
		private void PostFile(FileInfo externalFile, HttpResponse res, bool download, Stream stream, String downloadName,
		                      ArrayList fileDep, bool isOrder)
		{
			if (externalFile != null)
			{
				if (!externalFile.Exists)
				{
					throw new ApplicationException("File " + externalFile.FullName + " doesn't exists");
				}
				// A MaxDownloadSize of 0 turns the check off. With a 20 MB limit, a 50 MB download
				// throws, unless it is an order file and the user's ShoppingAlbumAdmin right is
				// nonzero.
				if (download && DataFactory.Instance.MaxDownloadSize > 0 &&
				    externalFile.Length > DataFactory.Instance.MaxDownloadSize)
				{
					if (isOrder)
					//If file is an order file allow users with right ShoppingAlbumAdmin to download very big files.
					{
						Identity id;
						DataFactory.Instance.GetUserIdentity(HttpContext.Current.User, out id);
						Rights r = id.GetEffectiveRight(RightsType.ShoppingAlbumAdmin);
						if (r == null || r.Value == 0)
						{
							throw new DownloadSizeToBigException(
							    "File size exceeds the allowed size for download.<br>Only administrators can download orders this big",
							    null, externalFile);
						}
					}
					else
					{
						throw new DownloadSizeToBigException("File size exceeds the allowed size for download", null,
						    externalFile);
					}
				}
			}
			else if (stream == null)
			{
				throw new ArgumentNullException("Can't call PostFile without specifying path or stream");
			}

			String contentType = null;
			String contentDisposition = null;
			if (download)
			{
				if (downloadName == null)
				{
					if (externalFile != null)
					{
						downloadName = externalFile.Name;
					}
					else
					{
						throw new ArgumentNullException("Can't call PostFile without specifying path or downloadName");
					}
				}
				contentType = IOUtil.GetContentType(downloadName);
				// UrlEncode turns spaces into '+', which would stay in the saved filename, so they
				// become %20: "my photo.jpg" is sent as "my%20photo.jpg".
				contentDisposition = "Attachment; filename=" + HttpUtility.UrlEncode(downloadName).Replace("+", "%20");
			}
			else
			{
				if (externalFile != null)
				{
					contentType = IOUtil.GetContentType(externalFile);
				}
				else if (downloadName != null)
				{
					contentType = IOUtil.GetContentType(downloadName);
				}
				else
				{
					throw new ArgumentNullException("Can't call PostFile without specifying path or downloadName");
				}
				contentDisposition = "inline; filename=" + HttpUtility.UrlEncode(downloadName).Replace("+", "%20");
			}
			if (contentType == null)
			{
				throw new ApplicationException("Files with extension " + externalFile.Extension +
				                               " has no defined contentType");
			}
			res.Clear();
			// With buffering off, TransmitFile and BinaryWrite output goes to the client as it is
			// written instead of being held in memory.
			res.Buffer = false;
			res.BufferOutput = false;
			// The ETag and Last-Modified calls below are derived from these dependencies, so this
			// call must come first.
			res.AddFileDependencies(fileDep);
			res.Cache.SetETagFromFileDependencies();
			res.Cache.SetLastModifiedFromFileDependencies();
			res.CacheControl = "public";
			res.AppendHeader("Accept-Ranges", "bytes");
			res.ContentType = contentType;
			if (contentDisposition != null)
			{
				res.AddHeader("Content-Disposition", contentDisposition);
			}
			if (externalFile != null)
			{
				// Only files get a Content-Length; streamed output is sent without one.
				res.AppendHeader("Content-Length", "" + externalFile.Length);
				res.TransmitFile(externalFile.FullName);
			}
			else if (stream != null)
			{
				BinaryReader br = new BinaryReader(stream);
				byte[] buffer = new byte[StreamBufferSize];

				// Each pass reads up to 100000 bytes and the loop stops after the first short
				// read. A 250000-byte stream is written as 100000, 100000 and 50000. A 200000-byte
				// stream ends with an empty write.
				do
				{
					buffer = br.ReadBytes(buffer.Length);
					res.BinaryWrite(buffer);
				} while (StreamBufferSize == buffer.Length);
				br.Close();
			}
			else
			{
				throw new ArgumentNullException("Can't call PostFile without specifying path or stream");
			}

			res.Flush();
		}

		/// <summary>
		/// Returns null for a null path or for an unparsed path with no web-root file. Branches are
		/// tried in order: temporary, order, link icon, original. Any case that leaves fw unset
		/// falls through to the shared block further down.
		/// </summary>
		private static FileWrapper ParseUrlAndGetImage(string url)
		{
			if (url == null)
			{
				return null;
			}
			FileWrapper fw = null;

			UrlBuilder ub = UrlBuilder.ParseUrl(url);
			if (ub != null)
			{
				DataObjectBase dataobject = null;
				if (ub.Id > 0)
				{
					DataObject foundObject = null;
					DataFactory.Instance.GetDataObject(ub.Id, out foundObject);
					dataobject = foundObject;
				}

				Identity userId = null;
				int conversionFormatId = 0;

				// Temporary files use the current user's identity in the GetFile calls that
				// follow.
				if (ub.StorageType == ImageStorageTypes.Temporary)
				{
					DataFactory.Instance.GetUserIdentity(HttpContext.Current.User, out userId);
				}
				else if (ub.OrderId > 0)
				{
					//Special treatment of orders
					conversionFormatId = ub.OrderId;
					// The order id is also used as the conversionFormatId passed to GetFile in the
					// shared block.
					ShoppingOrder sOrder;
					DataFactory.Instance.GetOrder(ub.OrderId, out sOrder);
					if (sOrder == null)
					{
						throw new ApplicationException("Order does not exist");
					}
					// With a zip, this returns either the whole archive or one entry. Without one,
					// the request continues in the shared block and must name a file.
					if (sOrder.ZipPath != null)
					{
						//Handle requests on zipped order files
						FileInfo zipFile = DataFactory.Instance.GetFile(sOrder.ZipPath, ImageStorageTypes.ShoppingOrder, ub.OrderId);
						if (ub.Filename == null)
						//Return the zip file if no filename is given
						{
							fw = new FileWrapper(zipFile, "ShoppingOrder" + sOrder.Id + ".zip", ub.Download);
						}
						else
						{
							// The entry is copied fully into memory so the zip can be closed in
							// finally before the response is written. Position is reset to 0 so
							// PostFile reads from the start.
							ZipFile zf = new ZipFile(zipFile.FullName);
							try
							{
								ZipEntry zipEntry = zf.GetEntry(ub.Filename);
								if (zipEntry == null)
								{
									throw new ApplicationException("File " + ub.Filename + " is not part of the zip file " + zf.Name);
								}
								Stream zs = zf.GetInputStream(zipEntry);
								MemoryStream ms = new MemoryStream();
								byte[] zbuf = new byte[StreamBufferSize];
								int read;
								while ((read = zs.Read(zbuf, 0, zbuf.Length)) > 0)
								{
									ms.Write(zbuf, 0, read);
								}
								zs.Close();
								ms.Position = 0;
								fw = new FileWrapper(ms, ub.Filename, ub.Download, zipFile);
							}
							finally
							{
								zf.Close();
							}
						}
						// IsOrder lets PostFile's size check allow big files for
						// ShoppingAlbumAdmin users, and it is set only for ShoppingOrder storage.
						fw.IsOrder = (ub.StorageType == ImageStorageTypes.ShoppingOrder);
					}
					else if (ub.Filename == null)
					{
						throw new ApplicationException("Can't request order file without specifying filename");
					}
				}
				else if (ub.HasScope(ImageScopes.LinkIconImage))
				{
					//Set to original and let it be converted
					if (dataobject == null || !(dataobject is DataObject))
					{
						throw new ApplicationException("No dataObject with the id " + ub.Id + " was found");
					}
					// The object's filename is later swapped for an extension icon in the shared
					// block.
					ub.Filename = dataobject.Filename;
				}
				else if (ub.StorageType == ImageStorageTypes.Original)
				{
					//Get the version
					if (dataobject == null || !(dataobject is DataObject))
					{
						throw new ApplicationException("No dataObject with the id " + ub.Id + " was found");
					}
					ub.Filename = dataobject.Filename;
					// A history request only switches to that version's filename. fw stays null,
					// so the shared block serves it and applies any format.
					if (ub.HistoryId > 0)
					{
						dataobject = ((DataObject) dataobject).History.GetByHistoryId(ub.HistoryId);
						ub.Filename = dataobject.Filename;
					}
					else
						if (dataobject.IsImage)
						{
							//Only change the ConversionFormat if it is an image
							DataObject image = dataobject as DataObject;
							ConversionFormat cf = GetRequestedConversionFormat(ub);
							//Handle original gifs
							if (!cf.IsOriginal && cf.ConversionFormatType == ConversionFormatTypes.WebSafe)
							{
								if (cf.Width == 0 || cf.Width == image.Width)
								{
									if (cf.Height == 0 || cf.Height == image.Height)
									{
										if (cf.DPI == 0 && cf.ICCProfile == null && IsImageGif(image))
										{
											cf = ConversionFormat.Original;
										}
									}
								}
							}

							// A request with no size, format id, free-text or image scope serves
							// the original, provided the extension is in NoneConvertableFileTypes.
							// Otherwise a non-original format triggers a conversion.
							FileInfo fi;
							//If none of these restrictions is true, the file will be served as original
							if (ub.Width == 0 && ub.Height == 0 && ub.ConversionFormatId == 0 && !ub.HasScope(ImageScopes.FreeText) &&
							    !ub.HasScope(ImageScopes.FreeTextRestricted) &&
							    !IsImageScope(ub.Scope) &&
							    DataFactory.Instance.NoneConvertableFileTypes.GetIndex(image.OriginalFileExtension) > -1)
							{
								ub.StorageType = ImageStorageTypes.Original;
							}
							else if (!cf.IsOriginal)
							{
								// An ad-hoc format with id <= 0 is replaced by the matching system
								// format, so the converted file carries a real id for the GetFile
								// lookup.
								if (cf.ConversionFormatId <= 0)
								{
									cf = DataFactory.Instance.GetMatchingSystemConversionFormat(cf);
								}
								fi = ImageUtil.ConvertDataObject(cf, new DataObjectWrapper(image, ub.StorageType));
								conversionFormatId = cf.ConversionFormatId;
								ub.StorageType = ImageStorageTypes.Converted;
								ub.Filename = fi.Name;
							}

							FileInfo file = DataFactory.Instance.GetFile(ub.Filename, ub.StorageType, userId, conversionFormatId);
							// The client-facing name is the metadata default value plus the real
							// extension, for example "Sunset" + ".jpg".
							fw = new FileWrapper(file, image.MetaDataDefaultValue + file.Extension, cf.Download);
						}
				}

				// Shared path for history versions, orders without a zip, link icons, temporary
				// and edited storage, and non-image originals.
				if (fw == null)
				{
					//return the original if it fails
					FileInfo fi = null;

					// Icons replace the content only when not downloading; a download always gets
					// the actual file.
					if (!ub.Download)
					{
						FormatInfo fInfo = null;
						// With no data object, the format info is read from the file itself.
						if (dataobject == null)
						{
							fi = DataFactory.Instance.GetFile(ub.Filename, ub.StorageType, userId, conversionFormatId);
							String retString = ImageUtil.GetImageInformation(fi);
							fInfo = new FormatInfo(retString);
						}
						else
						{
							fInfo = dataobject.FormatInfoHash;
						}

						if (ub.HasScope(ImageScopes.LinkIconImage) || (!fInfo.IsImage && IsImageScope(ub.Scope)))
						{
							ub.StorageType = ImageStorageTypes.Extensions;
							if (ub.HasScope(ImageScopes.LinkIconImage))
							{
								//Set link icons with and height
								ub.Width = DataFactory.Instance.LinkIconWidth;
								ub.Height = DataFactory.Instance.LinkIconHeight;
							}

							string ext = "";
							// "report.pdf" gives "pdf" and a search of the extensions folder for
							// "pdf.*", taking the first entry returned. A name without a dot gives
							// an empty extension and the pattern ".*". No match falls back to
							// unknown.gif.
							int separatorIndex = ub.Filename.LastIndexOf(".");
							if (separatorIndex != -1 && separatorIndex < ub.Filename.Length)
							{
								ext = ub.Filename.Substring(separatorIndex + 1);
							}

							DirectoryInfo dir = new DirectoryInfo(DataFactory.Instance.GetFolderPath(ImageStorageTypes.Extensions, null, 0));
							FileInfo[] files = dir.GetFiles(ext + ".*");
							if (files.Length > 0)
							{
								ub.Filename = files[0].Name;
							}
							else
							{
								ub.Filename = "unknown.gif";
							}
						}
					}

					fi = DataFactory.Instance.GetFile(ub.Filename, ub.StorageType, userId, conversionFormatId);

					// Computed after the icon substitution, so the link-icon width and height are
					// part of the format.
					ConversionFormat remoteFormat = GetRequestedConversionFormat(ub);
					//Do conversion if required
					if (!remoteFormat.IsOriginal)
					{
						//If ub.StorageType is edited use storagetype edited for converted file
						//if it's not use temp for converted files and set the identity to system
						if (ub.StorageType != ImageStorageTypes.Temporary)
						{
							userId = Identity.SystemUser;
						}
						if (userId == null)
						{
							DataFactory.Instance.GetUserIdentity(HttpContext.Current.User, out userId);
						}

						// Edited storage converts through the data object wrapper around the
						// edited file. Other storage is converted into the user's temporary folder
						// and then looked up there.
						if (ub.StorageType == ImageStorageTypes.Edited)
						{
							if (remoteFormat.ConversionFormatId <= 0)
							{
								remoteFormat = DataFactory.Instance.GetMatchingSystemConversionFormat(remoteFormat);
							}
							FileInfo file = ImageUtil.ConvertDataObject(remoteFormat, new DataObjectWrapper(dataobject, ub.StorageType, fi));
							conversionFormatId = remoteFormat.ConversionFormatId;
							ub.Filename = file.Name;
							fi = file;
						}
						else
						{
							ub.Filename = ImageUtil.ConvertFileToTemp(fi.Name, remoteFormat, userId, ub.StorageType);
							fi = DataFactory.Instance.GetFile(ub.Filename, ImageStorageTypes.Temporary, userId);
						}
					}

					//make sure the url refers to the converted file in edited
					ub.Filename = fi.Name;
					// Data objects are named from their metadata default value, and other files
					// keep their file name.
					if (dataobject != null && dataobject is DataObject)
					{
						ub.Filename = ((DataObject) dataobject).MetaDataDefaultValue + fi.Extension;
					}
					fw = new FileWrapper(fi, ub.Filename, remoteFormat.Download);
				}
			}
			else
			{
				//Try using regular ASP.NET and the Web_Root
				try
				{
					//Remove http:// etc to fix relative links
					if (url.IndexOf("://") > -1)
					{
						// An absolute URL is reduced to its path, which MapPath then maps under
						// the web root. Any exception leaves fw null.
						Uri uri = new Uri(url);
						if (uri.AbsolutePath != null)
						{
							url = uri.AbsolutePath;
						}
					}
					if (url != null && url.IndexOf("://") > -1)
					{
						Uri uri = new Uri(url);
						if (uri.AbsolutePath != null)
						{
							url = uri.AbsolutePath;
						}
					}
					String fileName = System.Web.HttpContext.Current.Server.MapPath(url);
					FileInfo file = new FileInfo(fileName);
					if (file.Exists)
					{
						fw = new FileWrapper(file, file.Name, false);
					}
				}
				catch (Exception)
				{
					//Url was not for a file
				}
			}
			return fw;
		}

		///<summary>
		///Copy an image to the temporary directory, used for faster access to the image.
		///</summary>
		///<param name="url">Url to the image.</param>
		///<param name="user">Identity for the current user.</param>
		///<returns>Filename for the image.</returns>
		public static String CopyUrlToTemp(String url, Identity user)
		{
			// Returns null when the path cannot be resolved, when the file is missing, or when the
			// result is only a stream, such as a zip entry, since File is then null.
			FileWrapper fw = ParseUrlAndGetImage(url);
			FileInfo originalFile = ((fw != null) ? fw.File : null);
			if (originalFile == null || !originalFile.Exists)
			{
				//Original file does not exist
				return null;
			}
			else
			{
				String destFolder = DataFactory.Instance.GetFolderPath(ImageStorageTypes.Temporary, user, 0);
				FileInfo copyFile = new FileInfo(destFolder + "/" + originalFile.Name);
				// Is there a need for a temp copy
				if (originalFile.FullName.ToLower() == copyFile.FullName.ToLower())
				{
					return originalFile.Name;
				}

				//Copy it to temp
				FileInfo destFile = DataFactory.Instance.GetTempFile(user, originalFile.Name);
				// Overwrites any existing copy and returns the name GetTempFile chose, which may
				// differ from the original name.
				originalFile.CopyTo(destFile.FullName, true);
				return destFile.Name;
			}
		}

		private static bool IsImageGif(DataObject image)
		{
			if (!image.IsImage)
			{
				return false;
			}
			if (image.OriginalFileExtension == null || image.OriginalFileExtension.Length == 0)
			{
				return false;
			}
			// The extension is compared without case and without a dot, so "GIF" matches but
			// ".gif" does not.
			return (image.OriginalFileExtension.ToLower().Equals("gif"));
		}

		private static bool IsImageScope(ImageScopes scope)
		{
			// True when any of the listed size, thumbnail, icon, restricted or link-icon scopes is
			// present.
			return ContainsScope(ImageScopes.Big, scope) || ContainsScope(ImageScopes.BigThumbnail, scope) || ContainsScope(ImageScopes.Small, scope) || ContainsScope(ImageScopes.SmallThumbnail, scope) || ContainsScope(ImageScopes.SystemRestricted, scope) || ContainsScope(ImageScopes.Icon, scope) || ContainsScope(ImageScopes.IconThumbnail, scope) || ContainsScope(ImageScopes.Thumbnail, scope) || ContainsScope(ImageScopes.LinkIconImage, scope);
		}

		private static bool ContainsScope(ImageScopes scope1, ImageScopes scope2)
		{
			// True only when every bit of scope1 is also set in scope2. For a single-bit flag this
			// is a plain membership test.
			bool b = ((scope1 & scope2) == scope1);
			return b;
		}
	}
}
