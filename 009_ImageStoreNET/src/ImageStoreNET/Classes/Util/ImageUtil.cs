using System;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.ImageVaultNETServices;

using System.Web.UI;
using System.Web;
using System.Security.AccessControl;
using Se.AlteTec.IO;

namespace ImageStoreNET.Classes.Util {
    /// <summary>
    /// Summary description for ImageUtil.
    /// </summary>
    public class ImageUtil {
        /// <summary>
        /// Created once, when ImageUtil is first used, and shared by all threads. If
        /// GetImageService throws, every later use of ImageUtil throws TypeInitializationException.
        /// </summary>
        private static ImageStoreNET.Classes.ImageVaultNETServices.ImageService imageService = DataFactory.GetImageService();

        /// <summary>
        /// The id of the system account (that's used for system tasks)
        /// </summary>
        private const string SYSTEM_SESSION_ID = "SYSTEM";

        /// <summary>
        /// Private constructor. This is a utility class with static methods. 
        /// Don't create instances.
        /// </summary>
        private ImageUtil(){
        }

    #region Tasks

        /// <summary>
        /// Converts the DataObject using the given conversion format object.
        /// The method returns a FileInfo object for the new file. 
        /// The new file will be in an imagelibrary file for the conversion format
        /// </summary>
        /// <param name="conversionFormatId">the conversion format that should be applied to the image</param>
        /// <param name="imageId">the image to convert</param>
        /// <returns>A fileinfo object pointing to the converted file</returns>
        public static FileInfo ConvertDataObject(int conversionFormatId, int imageId){
            DataObject image;
            DataFactory.Instance.GetDataObject(imageId, out image);
            ConversionFormat conversionFormat = DataFactory.Instance.AllConversionFormats.GetConversionFormatByConversionFormatId(conversionFormatId);
            // The lookup result from GetDataObject is not checked here. The wrapper exposes the
            // DataObject as Original storage.
            return ConvertDataObject(conversionFormat, new DataObjectWrapper(image));
        }

        /// <summary>
        /// Converts the DataObject using the given conversion format object.
        /// The method returns a FileInfo object for the new file. 
        /// The new file will be in an imagelibrary file for the conversion format
        /// </summary>
        /// <param name="conversionFormat">the conversion format that should be applied to the image</param>
        /// <param name="image">the image to convert</param>
        /// <returns>A fileinfo object pointing to the converted file</returns>
        public static FileInfo ConvertDataObject(ConversionFormat conversionFormat, DataObjectWrapper image){
            // Originals are cached per format under a name recorded in the database. Edited images
            // get a path built from the original name and are never recorded.
            string fileName;
            bool forceRecreate = false;
            string filePath = null;
            string folder = null;
            bool useNormalFilename = true;
            if(image.StorageType == ImageStorageTypes.Original) {
                if(image.DataObject == null) {
                    throw new ArgumentNullException("image.DataObject");
                }
                // Gives the stored file name and whether the cached copy must be rebuilt.
                DataFactory.Instance.GetConvertedImage(image.DataObject.Id, conversionFormat.ConversionFormatId, out fileName, out forceRecreate);

                folder = DataFactory.Instance.ConversionFormatImageFolder+"/"+conversionFormat.ConversionFormatId;
                filePath = folder+"/"+fileName;
            } else if(image.StorageType == ImageStorageTypes.Edited) { 
                //we aren't interested in the existing image if it is in EditedImageStore
                string suffix = ConversionFormatTypeFactory.GetFormatExtension(conversionFormat.ConversionFormatType, image.OriginalFile);
                // A null suffix means this format cannot be produced from this file.
                if(suffix == null) {
                    throw new NotSupportedException("Can not convert to format "+conversionFormat.ConversionFormatType+". Operation aborted.");
                }
                folder = DataFactory.Instance.EditedConversionFormatImageFolder+"/"+conversionFormat.ConversionFormatId;
                // The suffix goes directly after the full original name, extension included.
                filePath = folder+"/"+image.OriginalFile.Name + suffix;
                // The edited path is fixed, so an existing file is reused instead of getting a
                // unique name.
                useNormalFilename = false;
            } else {
                throw new NotImplementedException("Conversion of images of storageType "+image.StorageType+" is not implemented");
            }

            
            FileInfo file = new FileInfo(filePath);

            // Regenerate when the file is missing or the database flags it for rebuild.
            if(!file.Exists || forceRecreate) {
                if(file.Exists) { 
                    //remove it
                    file.Delete();
                    // FileInfo caches its state. Without Refresh, Exists would still report the
                    // deleted file.
                    file.Refresh();
                }
                //create a new image and move the resulting file to the imagelibrary.
                string result = ConvertFileToTemp(image.FileName, conversionFormat, Identity.SystemUser, image.StorageType);

                DirectoryInfo dir = new DirectoryInfo(folder);
                if(!dir.Exists) {
                    // Also creates any missing parent folders.
                    System.IO.Directory.CreateDirectory(dir.FullName);
                }
                if(useNormalFilename) {
                    // The new name takes the converted file's extension. A result without a dot
                    // makes Substring(-1) throw ArgumentOutOfRangeException.
                    file = IOUtil.GetNewUniqueFileInfo(dir, 20, result.Substring(result.LastIndexOf("."))); //get a new file, a bit different from the filename according to dedupl
                }
                string renameCommand = DataFactory.Instance.TempImageFolder.FullName + "\\SYSTEM\\" + result;
                // File.Move throws if the target exists. For edited images the target was deleted
                // above or never existed.
                File.Move(renameCommand, file.FullName);//filename stored in database
                //remember that this image has been converted, using this conversion format and this file
                if(image.StorageType == ImageStorageTypes.Original) {
                    DataFactory.Instance.SetConvertedImage(image.DataObject.Id, conversionFormat.ConversionFormatId, file.Name);
                }
            }
            // Picks up the size and timestamps of the file just moved in.
            file.Refresh();

            return file;
        }


        internal static string ConvertFileToTemp(string name, ConversionFormat format, ImageStoreNET.Classes.Data.Identity user, ImageStoreNET.Classes.Data.ImageStorageTypes type) {
            // The remote service receives the user's ID as its session id. The local path receives
            // the Identity itself.
            if(DataFactory.WebServiceIsOnDedicatedServer) {
                return imageService.ConvertImageToFormat(name, format, type, user.ID, ImageScopes.None.ToString());
            } else {
                return DataFactory.Instance.ConvertImage(name, format, type, user, ImageScopes.None);
            }
        }


        /// <summary>
        /// Marks the given image as unconverted, the cached image will be deleted!
        /// </summary>
        /// <param name="conversionFormatId">the format that sould be stripped from the image</param>
        /// <param name="imageId">the image to be stripped of the format</param>
        /// <returns>True</returns>
        public static bool RemoveConvertedDataObject(int conversionFormatId, int imageId){
            string path = "";
            bool forceRecreate;
            // An empty or null path means there is no cached file to delete. The database entry is
            // cleared either way.
            DataFactory.Instance.GetConvertedImage(imageId, conversionFormatId, out path, out forceRecreate);
            string folder = DataFactory.Instance.ConversionFormatImageFolder+"/"+conversionFormatId;
            //check if path is set:
            if (path != null && path.Length > 0 ) {
                if (System.IO.File.Exists(folder+"/"+path)) {
                    System.IO.File.Delete(folder+"/"+path);
                }
            }
            // Returns whatever SetConvertedImage returns, and "" marks the image as unconverted.
            return DataFactory.Instance.SetConvertedImage(imageId, conversionFormatId, "");        
        }

        /// <summary>
        /// Gets info about the supplied image
        /// </summary>
        /// <param name="conversionFormatId">the conversion format to use on the image</param>
        /// <param name="imageId">the image to get the data from</param>
        /// <returns>A string with comma separated image values, (width, height, filesize, etc)</returns>
        public static string GetImageInformation(int conversionFormatId, int imageId) {
            // Converts first, so this may create the cached file before reading its information.
            FileInfo file = ConvertDataObject(conversionFormatId, imageId);
            return GetImageInformation(file);
        }

        /// <summary>
        /// Gets info about the supplied image
        /// </summary>
        /// <param name="file">the image to get the data from</param>
        /// <returns>A string with comma separated image values, (width, height, filesize, etc)</returns>
        public static string GetImageInformation(FileInfo file) {
            return DataFactory.Instance.GetImageInformation(file);
        }

        #endregion

        #region Shopping cart

        /// <summary>
        /// Adds an order for an user.
        /// </summary>
        /// <param name="iUser">user the "cart" belongs to</param>
        /// <param name="orderId">new order ID</param>
        /// <returns>boolean</returns>
        public static bool AddShoppingOrder(Identity iUser, out int orderId) {
            bool returnValue = DataFactory.Instance.AddOrder(iUser, out orderId);
            // If AddOrder fails, no active order is set and no folder is looked up.
            if (!returnValue)
                return returnValue;

            // The caller gets the SetActiveOrderId result, not the AddOrder result.
            returnValue = DataFactory.Instance.SetActiveOrderId(iUser, orderId);

            // Create a new shopping order folder in the file system for the new order
            DirectoryInfo newOrderDir = DataFactory.Instance.GetShoppingOrderFolder(orderId);

            return returnValue;
        }

        /// <summary>
        /// Deletes an order.
        /// </summary>
        /// <param name="orderId">order ID</param>
        /// <returns>boolean</returns>
        public static bool DeleteShoppingOrder(int orderId) {
            // The folder is removed whatever DeleteOrder returned. Delete(true) throws if the
            // folder does not exist.
            bool returnValue = DataFactory.Instance.DeleteOrder(orderId);

            DirectoryInfo orderDir = DataFactory.Instance.GetShoppingOrderFolder(orderId);
            orderDir.Delete(true); //delete all files!

            return returnValue;
        }

        /// <summary>
        /// Adds an image and conversion format to a shopping order
        /// </summary>
        /// <param name="image">the image</param>
        /// <param name="conversionFormatId">conversion format to apply to the image</param>
        /// <param name="orderId">order id</param>
        /// <param name="filename">the image filename</param>
        /// <param name="type">the storage type of the image</param>
        /// <param name="user">the user that wants to checkout the image</param>
        /// <param name="sessionId">the current one-off session id</param>
        /// <returns>boolean</returns>
        private static bool AddShoppingOrderRow(DataObject image, int conversionFormatId, int orderId, string filename, ImageStorageTypes type, Identity user, string sessionId) {
            // Copies the file, plus a thumbnail for images, into the order folder under free
            // names, then records the row.
            string imageFilename;
            string thumbFilename;
            // Resolved before image.Filename is overwritten below, so the copy reads from the
            // original source.
            FileInfo imageFile = DataFactory.Instance.GetFile(image.Filename, type, user);
            FileInfo thumbFile;
            string convertedFilename;
            DirectoryInfo orderDir = DataFactory.Instance.GetShoppingOrderFolder(orderId);

            if(image.IsImage) {
                //make the thumbnails, for copyrighted images watermark them.
                if(DataFactory.WebServiceIsOnDedicatedServer) {
                    convertedFilename = imageService.ConvertImageToFormat(image.Filename, DataFactory.Instance.SmallThumbnailFormat, type, sessionId, ImageScopes.Thumbnail.ToString());
                } else {
                    convertedFilename = DataFactory.Instance.ConvertImage(image.Filename, DataFactory.Instance.SmallThumbnailFormat, type, user, ImageScopes.Thumbnail);
                }
                // The converted thumbnail is in this user's temporary storage.
                thumbFile = DataFactory.Instance.GetFile(convertedFilename, ImageStorageTypes.Temporary, user);

                //--just check if file already exists in cart
                string filenamePart = image.MetaDataDefaultValue;
                // Without a metadata name, the base is the file name cut at its first dot. For
                // example, "a.b.jpg" gives "a".
                if (filenamePart == null) {
                    filenamePart = image.Filename;
                    if (filenamePart != null && filenamePart.IndexOf(".") > -1 ) {
                        filenamePart = filenamePart.Substring(0,filenamePart.IndexOf("."));//avoid having the file extension in there!
                    }
                }

                string postFix = "";
                int itemNo = 0;
                // Tries no suffix first, then "_1", "_2" and so on. The image and its thumbnail
                // share one suffix, so both names must be free. For example, if "Wife.gif" exists,
                // the next pair is "Wife_1.gif" and "Wife_1_thumbnail.gif".
                do {
                    imageFilename = filenamePart+postFix+imageFile.Extension;//"Wife.gif"
                    thumbFilename = filenamePart+postFix+"_thumbnail"+thumbFile.Extension;//"Wife_thumbnail.gif"
                
                    itemNo++;
                    postFix = "_"+itemNo;
                } while (File.Exists(orderDir.FullName+"/"+imageFilename)|| File.Exists(orderDir.FullName+"/"+thumbFilename));
                // Overwrites the caller's DataObject. AddOrderRow stores these names.
                image.Filename = imageFilename;
                image.ShoppingThumbPath = thumbFilename;
                // With overwrite false, Copy throws IOException if another caller took the name
                // after the check.
                File.Copy(thumbFile.FullName, orderDir.FullName+"/"+image.ShoppingThumbPath, false);//thumbnail is only created for images that can be thumbs

            } else {
                //--except don't make a thumb for the file!
                conversionFormatId = ConversionFormat.Original.ConversionFormatId;
                string postFix = "";
                int itemNo = 0;
                string filenamePart = image.MetaDataDefaultValue;
                if (filenamePart == null) {
                    // The extension is not stripped here, so imageFile.Extension is appended after
                    // the full name.
                    filenamePart = image.Filename;
                }
                do {
                    imageFilename = filenamePart+postFix+imageFile.Extension;//"Wife.gif"
                    itemNo++;
                    postFix = "_"+itemNo;
                } while (File.Exists(orderDir.FullName+"/"+imageFilename));
                image.Filename = imageFilename;
            }
            File.Copy(imageFile.FullName, orderDir.FullName+"/"+image.Filename, false);//image itself

            //now save it into database
            bool returnValue = DataFactory.Instance.AddOrderRow(image, conversionFormatId, orderId);
            return returnValue;
        }

        /// <summary>
        /// Adds an image and conversion format to a shopping order
        /// </summary>
        /// <param name="image">the image</param>
        /// <param name="conversionFormatId">conversion format to apply to the image</param>
        /// <param name="orderId">order id</param>
        /// <param name="currentUser">the user that wants to checkout the image</param>
        /// <param name="sessionId">the current one-off session id</param>
        /// <returns>boolean</returns>
        public static bool AddShoppingOrderRow(Data.DataObject image, int conversionFormatId, int orderId, ImageStoreNET.Classes.Data.Identity currentUser, string sessionId) {
                        
            // Any positive format id means Converted. Zero or negative falls back to Temporary or
            // Original.
            ImageStorageTypes type = ImageStorageTypes.Original; //legacy..
            if(conversionFormatId > 0) {
                type = ImageStorageTypes.Converted;
            } else if(image.IsTempImage) {
                type = ImageStorageTypes.Temporary;
            }
            return AddShoppingOrderRow(image, conversionFormatId, orderId, image.Filename, type, currentUser, sessionId);
        }

        /// <summary>
        /// -1 means no format. With a temporary image, the public overload above would also pick
        /// Temporary storage.
        /// </summary>
        public static bool AddShoppingOrderRowFromTempImage (Data.DataObject image, int orderId, ImageStoreNET.Classes.Data.Identity currentUser, string sessionId) {
            // add the image, no conversion format for temp images..
            return AddShoppingOrderRow(image, -1, orderId, image.Filename, ImageStorageTypes.Temporary, currentUser, sessionId);
        }

        /// <summary>
        /// Removes an image and format from a shopping order.
        /// </summary>
        /// <param name="orderRowId">order row ID</param>
        /// <param name="orderId">order ID</param>
        /// <returns>boolean</returns>
        public static bool DeleteShoppingOrderRow(int orderRowId, int orderId) {
            ShoppingOrder order;
            bool returnValue = DataFactory.Instance.GetOrder(orderId, out order);
            if (returnValue) {
                // If the row is not in this order, nothing is deleted and the GetOrder result is
                // returned.
                ShoppingOrderRow row = order.OrderRows.GetShoppingOrderRowByShoppingOrderRowId(orderRowId);
                if(row != null) {
                    // Files are deleted even when the database delete returns false.
                    returnValue = DataFactory.Instance.DeleteOrderRow(orderRowId);


                    // Delete image and thumbnail file
                    DirectoryInfo orderDir = DataFactory.Instance.GetShoppingOrderFolder(order.Id);
                    
                    //both premium and normal images
                    var file = new FileInfo(orderDir.FullName + "/" + row.ImagePath);
                    if (file.Exists)
                    {
                        // File.Delete throws UnauthorizedAccessException on read-only files, so
                        // the flag is cleared first.
                        if ((file.Attributes & FileAttributes.ReadOnly) > 0)
                        {
                            file.Attributes &= ~FileAttributes.ReadOnly;
                        } 
                        File.Delete(orderDir.FullName + "/" + row.ImagePath);
                    }
                    var thumbFile = new FileInfo(orderDir.FullName + "/" + row.ThumbNailPath);
                    if (thumbFile.Exists)
                    { 
                        if ((thumbFile.Attributes & FileAttributes.ReadOnly) > 0)
                        {
                            thumbFile.Attributes &= ~FileAttributes.ReadOnly;
                        }    
                    File.Delete(orderDir.FullName+"/"+row.ThumbNailPath);
                    }
                }
            }

            return returnValue;
        }
        #endregion

    }

}
