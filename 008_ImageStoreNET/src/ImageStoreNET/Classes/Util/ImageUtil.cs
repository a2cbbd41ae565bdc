/*
 * Static helpers for a web image store: converting stored images into conversion formats and
 * caching the results on disk, building and tearing down shopping-order folders and rows,
 * computing target image sizes, and parsing numbers or mapping quality settings. Conversions run
 * either through the remote ImageService, when DataFactory.WebServiceIsOnDedicatedServer is set,
 * or through the local data factory, and land in a temp folder before being moved to their final
 * place. Most data access goes through the replaceable DataFactory property, while some calls use
 * Data.DataFactory.Instance directly. The lazily created static members are shared by every caller
 * in the process.
 */
using System.IO;
using Se.AlteTec;
using System;
using System.Drawing;
using System.Globalization;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.ImageVaultNETServices;
using log4net;

namespace ImageStoreNET.Classes.Util {	
	/// <summary>
	/// Holds only static members; the private constructor keeps it from being instantiated.
	/// </summary>
	public class ImageUtil {
		/// <summary>
		/// Bounding box of the image editor; GetEditorSafeImage shrinks any image larger than this.
		/// </summary>
		protected const int EditorInnerHeight = 340;
		protected const int EditorInnerWidth = 410;

		private static readonly ILog Log = LogManager.GetLogger(typeof (ImageUtil));

		// just a simple default that is ok to use when saving to temp folder
		private static string SystemSessionID {
			// Lazily set to the system user's name. ConvertDataObject converts as
			// DataFactory.SystemUser and then reads the temp file from the folder with this name,
			// so the two must stay the same user.
			get { return _systemSessionID ?? (_systemSessionID = DataFactory.SystemUser.Name); }
		}

		// en datafabrik för enklare testning
		internal static IDataFactory DataFactory {
			// Falls back to the shared Data.DataFactory.Instance on first use. A value set here
			// only affects calls made through this property, not the places that call
			// Data.DataFactory.Instance directly.
			get { return _dataFactory ?? (_dataFactory = Data.DataFactory.Instance); }
			set { _dataFactory = value; }
		}

		private static ImageService ImageService {
			// Created on first use; in this class it is only reached on the branches where
			// WebServiceIsOnDedicatedServer is true.
			get { return _imageService ?? (_imageService = Data.DataFactory.GetImageService()); }
		}
		/// <summary>
		/// Fixed en-US number format so parsing and formatting use a dot as the decimal separator
		/// regardless of the server culture.
		/// </summary>
		private static readonly NumberFormatInfo ParseFormat = new CultureInfo("en-US").NumberFormat;
		private static string _systemSessionID;
		private static ImageService _imageService;
		private static IDataFactory _dataFactory;

		private ImageUtil() { }

		/// <summary>
		/// Loads the data object and the conversion format by id, wraps the object and converts
		/// with no scope. A missing id is not checked here and surfaces inside the three-argument
		/// overload.
		/// </summary>
		public static FileInfo ConvertDataObject(int conversionFormatId, int imageId) {
			DataObject dataObject;
			DataFactory.GetDataObject(imageId, out dataObject);
			ConversionFormat cf = DataFactory.AllConversionFormats.GetConversionFormatByConversionFormatId(conversionFormatId);
			return ConvertDataObject(cf, new Handlers.DataObjectWrapper(dataObject), ImageScopes.None);
		}
		
		public static FileInfo ConvertDataObject(ConversionFormat conversionFormat, DataObjectWrapper image) {
			return ConvertDataObject(conversionFormat, image, ImageScopes.None);
		}
		
		/// <summary>
		/// Returns the file for the image in the given format, creating it when needed. The target
		/// path depends on storage type, and the file is regenerated when it is missing or marked
		/// as changed. For originals the generated name is random and is stored in the database so
		/// the next call finds it; for edited and extension images the name is derived from the
		/// original file and needs no record.
		/// </summary>
		public static FileInfo ConvertDataObject(
			ConversionFormat conversionFormat,
			DataObjectWrapper image,
			ImageScopes scope) {
			bool changed = false;
			if (Log.IsDebugEnabled) {
				Log.Debug("Converting conversionFormat=" + conversionFormat.Name + " image=" + image.FileName);
			}
			string file;
			string dir;
			bool randomizeName = true;

			if(image.StorageType == ImageStorageTypes.Original) {
				if(image.DataObject == null) {
					throw new ArgumentException("image.DataObject is null");
				}
				string convertedImage = string.Empty;
				// A null record leaves convertedImage empty, so the path below names the folder
				// itself; FileInfo.Exists is false for a directory, which forces a conversion.
				ConvertedDataObject cDataObject = DataFactory.GetConvertedDataObject(image.DataObject.Id, conversionFormat.ConversionFormatId);
				if (cDataObject != null) {
					convertedImage = cDataObject.Path;
					changed = cDataObject.Changed;
				}
				dir = DataFactory.ConversionFormatImageFolder + "/" + conversionFormat.ConversionFormatId;
				file = dir + "/" + convertedImage;
			}
			else if(image.StorageType == ImageStorageTypes.Edited || image.StorageType == ImageStorageTypes.Extensions) {
				// A null extension means the format type has no output for this source file, so
				// the conversion is refused.
				string ext = ConversionFormatTypeFactory.GetFormatExtension(conversionFormat.ConversionFormatType, image.OriginalFile);
				if(ext == null) {
					throw new NotSupportedException("Can not convert to format " + conversionFormat.ConversionFormatType + ". Operation aborted.");
				}
				else {
					if(image.StorageType == ImageStorageTypes.Edited) {
						dir = DataFactory.EditedConversionFormatImageFolder + "/" + conversionFormat.ConversionFormatId;
					}
					else {
						dir = DataFactory.ExtensionConversionFormatImageFolder + "/" + conversionFormat.ConversionFormatId;
					}
					// Deterministic name, e.g. original "pic.tif" with extension ".jpg" gives
					// "pic.tif.jpg", so it can be found again without a database lookup.
					file = dir + "/" + image.OriginalFile.Name + ext;
					randomizeName = false;
				}
			}
			else {
				throw new NotImplementedException("Conversion of images of storageType " + image.StorageType + " is not implemented");
			}

			// Refresh re-reads the file state so Exists reflects the disk now, not a cached value.
			FileInfo result = new FileInfo(file);
			result.Refresh();
			if(!result.Exists || changed) {
				if(Log.IsDebugEnabled) {
					Log.Debug("File doesn't exist: " + result.FullName + ", " + image.FileName);
				}
				// A changed file is removed first so the new conversion can take its name or
				// place.
				if (result.Exists) {
					result.Delete();
					result.Refresh();
				}
				// ok, file dont exist, so we create it!
				string tempFilename = ConvertFileToTemp(image.FileName, conversionFormat, DataFactory.SystemUser, image.StorageType, scope);
				if(Log.IsDebugEnabled) {
					Log.Debug("tempImage created! tempImage =  '" + tempFilename + "'");
				}
				// ensure that the dir exists
				DirectoryInfo di = new DirectoryInfo(dir);
				if(!di.Exists) {
					if(Log.IsDebugEnabled) {
						Log.Debug("Folder '" + di.FullName + "' not found. Create!");
					}
					Directory.CreateDirectory(di.FullName);
				}
				// Picks a fresh unique name in the target folder, keeping the extension of the
				// temp file from its last dot.
				if(randomizeName) {
					result = Se.AlteTec.IO.IOUtil.GetNewUniqueFileInfo(
						di,
						20,
						tempFilename.Substring(tempFilename.LastIndexOf(".")));
					if(Log.IsDebugEnabled) {
						Log.Debug("Name randomized '" + result.FullName + "'");
					}					
				}
				string sourceFilePath = DataFactory.TempImageFolder.FullName + "/" + SystemSessionID + "/" + tempFilename;
				// The move is skipped when the target already exists, leaving the temp file in
				// place.
				if (!File.Exists(result.FullName)) {
					File.Move(sourceFilePath, result.FullName);
				}
				// Only originals are tracked in the database; the stored value is the file name
				// without its folder.
				if (image.StorageType == ImageStorageTypes.Original) {
					if (Log.IsDebugEnabled) {
							Log.Debug(
								"Adding file to IS_ConvertedDataObjects id=" +
								image.DataObject.Id +
								", conversionformat=" +
								conversionFormat.ConversionFormatId +
								", file=" +
								result.Name);
					}
					Data.DataFactory.Instance.SetConvertedImage(
						image.DataObject.Id,
						conversionFormat.ConversionFormatId,
						result.Name);
				}
			}
			else if(Log.IsDebugEnabled) {
				Log.Debug("File already exists: " + result.FullName);
			}
			// Refreshed again so the returned FileInfo reports the size and existence of the moved
			// file.
			result.Refresh();
			return result;
		}

		/// <summary>
		/// Converts a file into the temp area and returns the temp file name. This overload always
		/// uses ImageScopes.None; the web service branch passes the user's name and the scope as
		/// text.
		/// </summary>
		internal static string ConvertFileToTemp(
			string name,
			ConversionFormat format,
			ImageStoreNET.CMS.Data.User user,
			Classes.Data.ImageStorageTypes type) {
			if(Data.DataFactory.WebServiceIsOnDedicatedServer) {
				return ImageService.ConvertImageToFormat(name, format, type, user.Name, ImageScopes.None.ToString());
			}
			return Data.DataFactory.Instance.ConvertImage(name, format, type, user, ImageScopes.None);
		}

		/// <summary>
		/// Same as the overload above but forwards the given scope, used by ConvertDataObject.
		/// </summary>
		internal static string ConvertFileToTemp(
			string name,
			ConversionFormat format,
			ImageStoreNET.CMS.Data.User user,
			ImageStorageTypes type,
			ImageScopes scope) {
			if (Data.DataFactory.WebServiceIsOnDedicatedServer) {
				return ImageService.ConvertImageToFormat(name, format, type, user.Name, scope.ToString());
			}
			return Data.DataFactory.Instance.ConvertImage(name, format, type, user, scope);
		}
		
		/// <summary>
		/// Deletes the cached converted file of an original image and clears its database path.
		/// Returns false when no record exists or its path is empty; otherwise returns the result
		/// of the database update, even when the file was already gone from disk.
		/// </summary>
		public static bool RemoveConvertedDataObject(int conversionFormatId, int imageId) {
			bool result = false;
			ConvertedDataObject cDataObject = DataFactory.GetConvertedDataObject(imageId, conversionFormatId);
			if(cDataObject == null) {
				return false;
			}
			string fileName = cDataObject.Path;
			string dir = DataFactory.ConversionFormatImageFolder + "/" + conversionFormatId;
			if(Log.IsDebugEnabled) {
				Log.Debug("Remove cf=" + conversionFormatId + ", imageId=" + imageId + ", file=" + dir + "/" + fileName);
			}
			if(!String.IsNullOrEmpty(fileName) && File.Exists(dir + "/" + fileName)) {
				File.Delete(dir + "/" + fileName);
				if(Log.IsDebugEnabled) {
					Log.Debug("File deleted " + dir + "/" + fileName);
				}
			}
			if(!string.IsNullOrEmpty(fileName)) {
				result = Data.DataFactory.Instance.SetConvertedImage(imageId, conversionFormatId, "");
				if(Log.IsDebugEnabled) {
					Log.Debug("File removed from datbase imageId=" + imageId + ", conversionFormatId=" + conversionFormatId);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Ensures the converted file exists, creating it if needed, before reading its format
		/// information.
		/// </summary>
		public static DataObjectFormatInformation GetImageInformation(int conversionFormatId, int imageId) {
			FileInfo file = ConvertDataObject(conversionFormatId, imageId);
			return Data.DataFactory.Instance.GetImageInformation(file);
		}

		public static DataObjectFormatInformation GetImageInformation(FileInfo file) {
			return Data.DataFactory.Instance.GetImageInformation(file);
		}
		
		/// <summary>
		/// Creates an order for the user and makes it that user's active order. Returns false when
		/// the order cannot be added; otherwise returns whether setting it active succeeded, with
		/// orderId already filled in either way.
		/// </summary>
		public static bool AddShoppingOrder(ImageStoreNET.CMS.Data.User iUser, out int orderId) {
			bool result = Data.DataFactory.Instance.AddOrder(iUser, out orderId);
			if(!result) {
				return false;
			}
			result = Data.DataFactory.Instance.SetActiveOrderId(iUser.Name, orderId);
			DirectoryInfo di = Data.DataFactory.Instance.GetShoppingOrderFolder(orderId); 
			return result;
		}

		/// <summary>
		/// Removes the order record, then deletes its folder and all files in it recursively. The
		/// return value reflects only the database step.
		/// </summary>
		public static bool DeleteShoppingOrder(int orderId) {
			bool result = Data.DataFactory.Instance.DeleteOrder(orderId);
			DirectoryInfo folder = Data.DataFactory.Instance.GetShoppingOrderFolder(orderId);
			folder.Delete(true);
			return result;
		}

		/// <summary>
		/// Copies an item into the order folder and records it as an order row. Images also get a
		/// small thumbnail copied next to them. The caller's image object is changed: Filename is
		/// set to the name chosen in the order folder and, for images, ShoppingThumbPath is set as
		/// well, and AddOrderRow stores those values. The filename argument is overwritten before
		/// use.
		/// </summary>
		private static bool AddShoppingOrderRow(DataObject image, int conversionFormatId, int orderId, string filename, ImageStorageTypes type, ImageStoreNET.CMS.Data.User user, string sessionId) {
			string originalFilename;
			FileInfo originalImage = DataFactory.GetFile(image.Filename, type, user);
			FileInfo thumb;
			DirectoryInfo dir = Data.DataFactory.Instance.GetShoppingOrderFolder(orderId);
			if(image.IsImage) {
				// The remote service is called with the session id while the local path uses the
				// user object; both produce a temp thumbnail read back below.
				string tempFile = Data.DataFactory.WebServiceIsOnDedicatedServer ?
					ImageService.ConvertImageToFormat(
					image.Filename,
					DataFactory.SmallThumbnailFormat,
					type,
					sessionId,
					ImageScopes.Thumbnail.ToString()) : Data.DataFactory.Instance.ConvertImage(
					image.Filename,
					DataFactory.SmallThumbnailFormat,
					type,
					user,
					ImageScopes.Thumbnail
					);
				thumb = DataFactory.GetFile(tempFile, ImageStorageTypes.Temporary, user);
				string metaDataDefaultValue = image.MetaDataDefaultValue;
				if(metaDataDefaultValue != null) {
					// Replaces the characters Windows forbids in file names, e.g. "a/b:c" becomes
					// "a_b_c".
					metaDataDefaultValue = metaDataDefaultValue.Replace("\\", "_")
						.Replace("/", "_")
						.Replace(":", "_")
						.Replace("*", "_")
						.Replace("?", "_")
						.Replace("\"", "_")
						.Replace("<", "_")
						.Replace(">", "_")
						.Replace("|", "_");
				}
				// Without a metadata value the stored file name up to its first dot is used, e.g.
				// "beach.photo.jpg" gives "beach".
				if(metaDataDefaultValue == null) {
					metaDataDefaultValue = image.Filename;
					if(metaDataDefaultValue !=null && metaDataDefaultValue.IndexOf(".") > -1) {
						metaDataDefaultValue = metaDataDefaultValue.Substring(0, metaDataDefaultValue.IndexOf("."));
					}
				}
				string append = "";
				int nr = 0;
				// Adds a numeric suffix until neither the file nor its thumbnail name is taken,
				// e.g. with "Beach.jpg" present the pair becomes "Beach_1.jpg" and
				// "Beach_1_thumbnail.jpg".
				do {
					originalFilename = metaDataDefaultValue + append + originalImage.Extension;
					filename = metaDataDefaultValue + append + "_thumbnail" + thumb.Extension;
					nr++;
					append = "_" + nr;
				} while(File.Exists(dir.FullName+"/"+originalFilename) || File.Exists(dir.FullName+"/"+filename));
				image.Filename = originalFilename;
				image.ShoppingThumbPath = filename;
				File.Copy(thumb.FullName, dir.FullName + "/" + image.ShoppingThumbPath);  //copy to shoppingorderdir
			} else {
				// Non-image items are always recorded with the original conversion format,
				// whatever id was passed in.
				conversionFormatId = ConversionFormat.Original.ConversionFormatId;
				string append = "";
				int nr = 0;
				string metaDataDefaultValue = image.MetaDataDefaultValue;
				if(metaDataDefaultValue != null) {
					foreach(char invalidChar in "\\/:*?\"<>|") {
						metaDataDefaultValue = metaDataDefaultValue.Replace(invalidChar, '_');
					}
				}
				// Unlike the image branch, the fallback uses image.Filename as it stands, without
				// cutting at the first dot.
				metaDataDefaultValue = metaDataDefaultValue ?? image.Filename;
				// Only the main file name is checked for collisions since no thumbnail is made
				// here, e.g. "Report.pdf", then "Report_1.pdf".
				do {
					originalFilename = metaDataDefaultValue + append + originalImage.Extension;
					nr++;
					append = "_" + nr;
				} while(File.Exists(dir.FullName + "/" + originalFilename));
				image.Filename = originalFilename;
			}
			// File.Copy throws if the target exists, which the suffix loops above prevent at the
			// time of the check.
			File.Copy(originalImage.FullName, dir.FullName + "/" + image.Filename);      //copy to shoppingorderdir
			bool orderRowResult = Data.DataFactory.Instance.AddOrderRow(image, conversionFormatId, orderId);
			return orderRowResult;
		}

		/// <summary>
		/// Chooses the source storage: a positive conversion format id wins and means Converted,
		/// else a temp image means Temporary, else Original.
		/// </summary>
		public static bool AddShoppingOrderRow(DataObject image, int conversionFormatId, int orderId, ImageStoreNET.CMS.Data.User currentUser, string sessionId) {
			ImageStorageTypes type = ImageStorageTypes.Original;
			if(conversionFormatId > 0) {
				type = ImageStorageTypes.Converted;
			} else if (image.IsTempImage) {
				type = ImageStorageTypes.Temporary;
			}
			return AddShoppingOrderRow(image, conversionFormatId, orderId, image.Filename, type, currentUser, sessionId);
		}

		public static bool AddShoppingOrderRowFromTempImage(DataObject image, int orderId, ImageStoreNET.CMS.Data.User currentUser, string sessionId) {
			// A conversion format id of -1 together with Temporary storage marks the row as coming
			// from the temp area.
			return AddShoppingOrderRow(image, -1, orderId, image.Filename, ImageStorageTypes.Temporary, currentUser, sessionId);
		}
		
		/// <summary>
		/// Returns false when the order cannot be loaded. If the order loads but has no row with
		/// that id, it returns true without deleting anything. Otherwise it returns the result of
		/// the database delete, and removes the row's image and thumbnail files from the order
		/// folder whatever that result was.
		/// </summary>
		public static bool DeleteShoppingOrderRow(int orderRowId, int orderId) {
			ShoppingOrder order;
			bool deleted = Data.DataFactory.Instance.GetOrder(orderId, out order);
			if(deleted) {
				ShoppingOrderRow orderRow = order.OrderRows.GetShoppingOrderRowByShoppingOrderRowId(orderRowId);
				if(orderRow != null) {
					deleted = Data.DataFactory.Instance.DeleteOrderRow(orderRowId);
					DirectoryInfo dir = Data.DataFactory.Instance.GetShoppingOrderFolder(order.Id);
					FileInfo orgImage = new FileInfo(dir.FullName + "/" + orderRow.ImagePath);
					if(orgImage.Exists) {
						// Bit 1 is FileAttributes.ReadOnly; it is cleared because deleting a
						// read-only file throws.
						if(((int) orgImage.Attributes & 1) > 0) {
							orgImage.Attributes = orgImage.Attributes & ~FileAttributes.ReadOnly; 
						}
						File.Delete(dir.FullName + "/" + orderRow.ImagePath);
					}
					FileInfo thumb = new FileInfo(dir.FullName + "/" + orderRow.ThumbNailPath);
					if(thumb.Exists) {
						if(((int) thumb.Attributes & 1) > 0) {
							thumb.Attributes = thumb.Attributes & ~FileAttributes.ReadOnly; 
						}
						File.Delete(dir.FullName + "/" + orderRow.ThumbNailPath);
					}
				}
			}			
			return deleted;
		}

		/// <summary>
		/// Returns format information for a version the editor can display. An image larger than
		/// 410x340, or whose extension is not exactly "jpg", "jpeg", "png" or "gif", is converted
		/// to fit the editor box and its temp copy is described instead; otherwise the input is
		/// returned unchanged.
		/// </summary>
		public static DataObjectFormatInformation GetEditorSafeImage(DataObjectFormatInformation formatInfo, ImageStorageTypes type) {
			DataObjectFormatInformation ret = formatInfo;
			if(EditorInnerHeight < formatInfo.Height || EditorInnerWidth < formatInfo.Width || (
				!"jpg".Equals(formatInfo.Extension) &&
				!"jpeg".Equals(formatInfo.Extension) &&
				!"png".Equals(formatInfo.Extension) &&
				!"gif".Equals(formatInfo.Extension)
			)) {
				// Each side is capped on its own, e.g. 1200x800 becomes width 410 and height 340;
				// the conversion format decides how the aspect is kept.
				int width = (EditorInnerWidth < formatInfo.Width) ? EditorInnerWidth : formatInfo.Width;
				int height = (EditorInnerHeight < formatInfo.Height) ? EditorInnerHeight : formatInfo.Height;
				// A missing or zero resolution defaults to 72.
				int resolution = (0 >= formatInfo.Resolution) ? 72 : formatInfo.Resolution;
				ConversionFormat cformat = null;
				string ext = formatInfo.Extension;
				if(!string.IsNullOrEmpty(ext)) {
					ext = ext.ToLower();
					// TIF and PNG sources become PNG, GIF stays GIF, and everything else,
					// including an empty extension, becomes JPEG below.
					if(ext.Contains("tif") || ext.Contains("png")) {
						//Bug #15191 correct bitdepth for tif images
						cformat = new ConversionFormat(0, null, ConversionFormatTypes.Png, height, width, resolution, true, false, true);
					}
					else if(ext.Contains("gif")) {
						cformat = new ConversionFormat(0, null, ConversionFormatTypes.Gif, height, width, resolution, true, false, true);
					}
				}
				if(cformat == null) {
					cformat = new ConversionFormat(0, null, ConversionFormatTypes.Jpeg, height, width, resolution, true, false, true);
				}
				// Swaps the ad hoc format for the matching format known to the system before
				// converting.
				cformat = Data.DataFactory.Instance.GetMatchingSystemConversionFormat(cformat);
				string filename = ConvertImageToFormat(formatInfo.Filename, cformat, type, "ImageProperty");
				ret = GetImageInformation(filename, true);
			}
			return ret;
		}

		#region used by old api, don't remove before it removed
		/// <summary>
		/// Converts for the current user and returns the temp file name. The user is fetched before
		/// the authentication check because its name is used in the error message.
		/// </summary>
		public static string ConvertImageToFormat(string filename, ConversionFormat format, ImageStorageTypes type, string scope) {
			ImageStoreNET.CMS.Data.User user = DataFactory.ISecurity.CurrentUser();
			if(!DataFactory.ISecurity.IsCurrentUserAuthenticated()) {
				throw new ApplicationException(Se.AlteTec.Reflection.ReflectionUtil.GetMethodFullName() + "\nThe user (" + user.Name + ") is not authenticated.");
			}
			return Data.DataFactory.Instance.ConvertImage(filename, format, type, user, UrlBuilder.ParseImageScopes(scope));
		}

		/// <summary>
		/// Reads format information of a file as the current user; temp selects the temp area
		/// instead of original storage.
		/// </summary>
		public static DataObjectFormatInformation GetImageInformation(string filename, bool temp) {
			ImageStoreNET.CMS.Data.User user = DataFactory.ISecurity.CurrentUser();
			if(!DataFactory.ISecurity.IsCurrentUserAuthenticated()) {
				throw new ApplicationException(Se.AlteTec.Reflection.ReflectionUtil.GetMethodFullName() + "\nThe user (" + user.Name + ") is not authenticated.");
			}
			ImageStorageTypes type = ImageStorageTypes.Original;
			if(temp) {
				type = ImageStorageTypes.Temporary;
			}
			DataObjectFormatInformation formatInfo = Data.DataFactory.Instance.ImageServiceGetImageInformation(
				filename,
				type,
				user);
			return formatInfo;
		}

		/// <summary>
		/// Resolves the file in this order: the path as given, the path mapped through the web
		/// server, then a name inside the image folder. If none exists the last candidate is still
		/// passed on, and the temp copy's name is returned.
		/// </summary>
		public static string CopyToTempFile(string filename, string scope, System.Web.HttpServerUtility server) {
			ImageStoreNET.CMS.Data.User user = DataFactory.ISecurity.CurrentUser();
			if(!DataFactory.ISecurity.IsCurrentUserAuthenticated()) {
				throw new ApplicationException(Se.AlteTec.Reflection.ReflectionUtil.GetMethodFullName() + "\nThe user (" + user.Name + ") is not authenticated.");
			}
			FileInfo file = new FileInfo(filename);
			if(!file.Exists) {
				file = new FileInfo(server.MapPath(filename));
			}
			if(!file.Exists) {
				file = new FileInfo(DataFactory.ImageFolder.FullName + "/" + filename);
			}
			return Data.DataFactory.Instance.CopyToTemp(file, user.Name, UrlBuilder.ParseImageScopes(scope)).Name;
		}

		/// <summary>
		/// Returns the stored file name of the data object, or null when it is not found; an
		/// unauthenticated caller gets an exception.
		/// </summary>
		public static string GetImagePaths(int imageId) {
			if(!DataFactory.ISecurity.IsCurrentUserAuthenticated()) {
				throw new ApplicationException(Se.AlteTec.Reflection.ReflectionUtil.GetMethodFullName() + "\nThe user (" + DataFactory.ISecurity.CurrentUser().Name + ") is not authenticated.");
			}
			DataObject dataObject;
			DataFactory.GetDataObject(imageId, out dataObject);
			if(dataObject == null) {
				return null;
			}
			return dataObject.Filename;
		}
		#endregion

		#region Bug #12051
		/// <summary>
		/// Calculates the new size of an image, taking a conversion format and an original image size into account. (Bug #12051)
		/// </summary>
		/// <param name="conversionFormat">The conversion format.</param>
		/// <param name="imageId">The image id to use when finding the original image size (</param>
		/// <returns>The new width and height of the image.</returns>
		public static System.Drawing.Size CalculateCropSize(ConversionFormat conversionFormat, int imageId) {
			int maxWidth = 0;
			int maxHeight = 0;
			decimal aspectRatio = -1;
			if (conversionFormat!=null) {
				maxWidth = conversionFormat.Width;
				maxHeight = conversionFormat.Height;
				aspectRatio = conversionFormat.AspectRatio;
			}
			DataObject dataObject;
			bool isOk = DataFactory.GetDataObject(imageId, out dataObject);
			if (!isOk) {
				throw new ApplicationException("Cannot find an image with id " + imageId);
			}
			if (maxWidth==0 || maxHeight==0) {
				if (maxWidth == 0 && maxHeight > 0 && aspectRatio > 0) {
					maxWidth = (int)(maxHeight*aspectRatio);
				}
				else if (maxHeight == 0 && maxWidth > 0 && aspectRatio > 0) {
					maxHeight = (int)(maxWidth/aspectRatio);
				}
			}
			// calculate aspectRatio if inside following bounds
			if ((maxWidth == 0 || maxHeight == 0) && conversionFormat!=null && conversionFormat.KeepAspectRatio) {
				// Converted through double so integer division does not truncate, e.g. 1000/800
				// gives 1.25.
				aspectRatio = (decimal)(1d * dataObject.Width / dataObject.Height);
			}
			else {
				aspectRatio = 0;
			}
			return GetImageSize(dataObject.Width, dataObject.Height, maxWidth, maxHeight, aspectRatio);
		}
		#endregion
		#region Bug #12051
		/// <summary>
		/// Calculates the new size of an image, taking a conversion format into account.
		/// </summary>
		/// <param name="width">Returns the new width.</param>
		/// <param name="height">Returns the new height.</param>
		/// <param name="orgWidth">The original image width.</param>
		/// <param name="orgHeight">The original image height.</param>
		/// <param name="format">The conversion format.</param>
		[Obsolete("Use Size GetImageSize(int orgWidth, int orgHeight, ConversionFormat format) instead.")]
		public static void GetImageSize(out int width, out int height, int orgWidth, int orgHeight, ConversionFormat format)
		{
			// Delegates to the Size-returning overload and splits the result into the out
			// parameters.
			Size size = GetImageSize(orgWidth, orgHeight, format);
			width = size.Width;
			height = size.Height;
		}

		/// <summary>
		/// Calculates the new size of an image, taking a conversion format into account.
		/// </summary>
		/// <param name="orgWidth">The original image width.</param>
		/// <param name="orgHeight">The original image height.</param>
		/// <param name="format">The conversion format.</param>
		/// <returns>New image size.</returns>
		public static Size GetImageSize(int orgWidth, int orgHeight, ConversionFormat format)
		{
			// The format's fixed ratio is used unless it keeps the aspect ratio and both original
			// sides are positive, in which case the image's own ratio wins.
			decimal aspectratio = format.AspectRatio;
			if (format.KeepAspectRatio && orgWidth > 0 && orgHeight > 0)
			{
				aspectratio = orgWidth/(decimal)orgHeight;
			}
			return GetImageSize(orgWidth, orgHeight, format.Width, format.Height, aspectratio);
		}
		
		#endregion
		#region Bug #12051
		/// <summary>
		/// Calculates the new size of an image, taking a conversion format into account.
		/// </summary>
		/// <param name="width">Returns the new width.</param>
		/// <param name="height">Returns the new height.</param>
		/// <param name="orgWidth">The original image width.</param>
		/// <param name="orgHeight">The original image height.</param>
		/// <param name="maxWidth">The max image width.</param>
		/// <param name="maxHeight">The max image height.</param>
		/// <param name="aspectratio">The image aspectratio, use zero (0) to let the width and height determine the aspectratio.</param>
		[Obsolete("Use Size GetImageSize(int orgWidth, int orgHeight, int maxWidth, int maxHeight, decimal aspectratio) instead.")]
		public static void GetImageSize(out int width, out int height, int orgWidth, int orgHeight, int maxWidth, int maxHeight, decimal aspectratio)
		{
			// Delegates to the Size-returning overload and splits the result into the out
			// parameters.
			Size size = GetImageSize(orgWidth, orgHeight, maxWidth, maxHeight, aspectratio);
			width = size.Width;
			height = size.Height;
		}

		/// <summary>
		/// Calculates the new size of an image.
		/// </summary>
		/// <param name="orgWidth">The original image width.</param>
		/// <param name="orgHeight">The original image height.</param>
		/// <param name="maxWidth">The max image width.</param>
		/// <param name="maxHeight">The max image height.</param>
		/// <param name="aspectratio">The image aspectratio, use zero (0) to let the width and height determine the aspectratio.</param>
		/// <returns>New image size</returns>
		public static Size GetImageSize(int orgWidth, int orgHeight, int maxWidth, int maxHeight, decimal aspectratio) {
			int width = (maxWidth > 0) ? Math.Min(orgWidth, maxWidth) : orgWidth;
			int height = (maxHeight > 0) ? Math.Min(orgHeight, maxHeight) : orgHeight;
			if (aspectratio > 0) {
				Rect orgSize = new Rect(width, height, false);
				// A Rectangle with a huge fixed width and the proper aspectratio. 
				// By setting the width the height will be set to ensure proper aspectratio
				Rect aspectHelper = new Rect(10000, (int)Math.Round(10000/aspectratio), true);
				// Fit the aspectHelper Rect into the orgSize rect to get a proper size using the aspectratio
				aspectHelper = aspectHelper.FitInside(orgSize);
				width = aspectHelper.Width;
				height = aspectHelper.Height;
			}
			return new Size(width, height);
		}

		/// <summary>
		/// Rectangle with two modes: with a retained ratio, setting one side recomputes the other
		/// from the fixed ratio; otherwise setting a side recomputes the ratio from both sides.
		/// </summary>
		private class Rect {
			private readonly bool _retainAspectratio;
			private double _aspectratio;
			private int _width;
			private int _height;

			public int Width {
				get { return _width; }
				set {
					_width = value;
					if (_retainAspectratio) {
						// Rounded to the nearest pixel, e.g. width 400 with ratio 4/3 gives height
						// 300.
						_height = (int)Math.Round(_width/_aspectratio);
					}
					else {
						_aspectratio = _width/(double)_height;
					}
				}
			}

			public int Height {
				get { return _height; }
				set {
					_height = value;
					if (_retainAspectratio) {
						_width = (int)Math.Round(_height*_aspectratio);
					}
					else {
						_aspectratio = _width/(double)_height;
					}
				}
			}

			public Rect(int width, int height, bool retainAspectratio) {
				_width = width;
				_height = height;
				_retainAspectratio = retainAspectratio;
				// The ratio is computed in double so e.g. 10000 by 7500 gives about 1.333 rather
				// than 1.
				_aspectratio = _width/(double)_height;
			}
			/// <summary>
			/// Fits this rect into a bounding rect by fixing either height or width.
			/// </summary>
			/// <param name="boundingRect">Rect to fit inside</param>
			/// <returns>This rect</returns>
			public Rect FitInside(Rect boundingRect) {
				Width = boundingRect.Width;
				if (Height > boundingRect.Height || Width > boundingRect.Width) {
					Height = boundingRect.Height;
				}
				return this;
			}
		}
		#endregion
		#region Misc Parse stuff

		/// <summary>
		/// Accepts either a comma or a dot as decimal separator, e.g. "1,5" and "1.5" both give
		/// 1.5. Null throws ArgumentNullException; other bad input throws from double.Parse.
		/// </summary>
		public static double ParseDouble(string value) {
			if (value==null) {
				throw new ArgumentNullException("value");
			}
			value = value.Replace(",", ".");
			return double.Parse(value, ParseFormat);
		}

		/// <summary>
		/// Any failure, null included, yields defaultValue.
		/// </summary>
		public static double ParseDouble(string value, double defaultValue) {
			try {
				return ParseDouble(value);
			}
			catch (Exception) {
				return defaultValue;
			}
		}

		/// <summary>
		/// Same comma-to-dot handling as ParseDouble, but parsed as decimal.
		/// </summary>
		public static decimal ParseDecimal(string value) {
			if (value==null) {
				throw new ArgumentNullException("value");
			}
			value = value.Replace(",", ".");
			return decimal.Parse(value, ParseFormat);
		}

		/// <summary>
		/// Uses TryParse with NumberStyles.Number, so null or text that does not parse returns
		/// defaultValue instead of throwing.
		/// </summary>
		public static decimal ParseDecimal(string value, decimal defaultValue) {
			if (value==null) {
				return defaultValue;
			}
			value = value.Replace(",", ".");
			decimal result;
			if (!decimal.TryParse(value, System.Globalization.NumberStyles.Number, ParseFormat, out result)) {
				return defaultValue;
			}
			return result;
		}

		/// <summary>
		/// Formats with the same en-US format, so the output uses a dot and can be read back by
		/// ParseDecimal.
		/// </summary>
		public static string DecimalToString(decimal value) {
			return value.ToString("G", ParseFormat);
		}

		#region PNG quality stuff

		/// <summary>
		/// Translates quality 0-100 to PNG compression level/speed 9-0.
		/// </summary>
		/// <param name="quality">Quality 0-100.</param>
		/// <returns>PNG compression level/speed 0-9.</returns>
		public static int GetPngQuality(int quality) {
			// Divides 0-100 into ten steps and inverts them, e.g. 50 gives 4 then 5, 100 gives 9
			// then 0, and 0 gives 9. Out-of-range input is clamped first.
			int result = (int) (quality/11.11); // result now 0-9
			if (result < 0) {
				result = 0;
			}
			else if (result > 9) {
				result = 9;
			}
			result = Math.Abs(result - 9);
			return result;
		}
		#endregion
		#region JPG quality stuff
		/// <summary>
		/// Translates quality 0-100 to JPEG compression level 255-0.
		/// </summary>
		/// <param name="quality">Quality 0-100.</param>
		/// <returns>JPEG compression level 2-255.</returns>
		//Bug #15185, Bug #12355
		//tif and png still uses compression where higher number means smaller image size, but if quality is set to zero the image is completely white.
		public static int GetJpegQuality(int quality) {
			// Scales to 0-255, clamps at 253 and inverts, so the result runs from 255 for quality
			// 0 down to 2 for quality 100; e.g. 50 gives 127, then 128.
			int result = (int) (quality * 2.55); // first translate 0-100 to 0-255
			if (result < 0) {
				result = 0;
			}
			else if (result > 253) {
				result = 253;
			}
			result = Math.Abs(result - 255);
			return result;
		}
		#endregion
		#endregion
		#region Bug #15322
		/// <summary>
		/// An image is web safe only when its extension matches the web-safe extension for the
		/// file, ignoring case, and its color space is known and not CMYK. A null extension or a
		/// file with no web-safe format is not safe.
		/// </summary>
		public static bool IsImageWebSafe(string originalFilename, string originalFileExtension, string colorSpace) {
			bool safe;
			string safeExt = ConversionFormatTypeFactory.GetFormatExtension(ConversionFormatTypes.WebSafe, new FileInfo(originalFilename));
			if (safeExt == null) {
				safe = false;
			}
			else {
				safeExt = safeExt.ToLower();
				// When the given extension has no dot, dots are stripped from the web-safe one, so
				// "jpg" and ".jpg" compare equal.
				if (originalFileExtension != null && originalFileExtension.IndexOf(".") == -1) {
					// fix if no "." exists
					safeExt = safeExt.Replace(".", "");
				}
				if (originalFileExtension == null || !safeExt.Equals(originalFileExtension.ToLower())) {
					safe = false;
				}
				else {
					safe = (colorSpace != null && colorSpace.ToLower() != "cmyk");
				}
			}
			return safe;
		}
		#endregion
		
		#region Bug #16270 aspect ratio wasn't calculated correctly
		/// <summary>
		/// translates mime-type or file extension to file extension.
		/// </summary>
		public static string GetFormatExtension(string type) {
			type = type.ToLower();
			if (type.Contains("gif")) {
				return "gif";
			}
			if (type.Contains("png")) {
				return "png";
			}
			if (type.Contains("j2k") || type.Contains("jpg") || type.Contains("jpeg")) {
				return "jpg";
			}
			if (type.Contains("tif") || type.Equals("exif")) {
				return "tif";
			}
			if (type.Contains("eps")) {
				return "eps";
			}
			return type;
		}
		#endregion
	}
} 
