using System;
using System.IO;

using System.Web;
using System.Web.UI;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;


namespace ImageStoreNET.Classes.Util {
    /// <summary>
    /// Summary description for UploadUtil.
    /// </summary>
    public class UploadUtil {

        public UploadUtil () {
        }

        /// <summary>
        /// Method to begin uploading an image
        /// This method returns the file name to use when uploading the file.
        /// Use UploadUtil.UploadChunk to upload the file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string BeginUpload(string filename, Identity user) {           
            FileInfo file = DataFactory.Instance.GetUploadFile(user, null, filename);
            try {
                System.Web.HttpRuntime.Cache.Add(user.EPiUsername+"_upload_" + file.Name, filename, null, DateTime.Now.AddDays(1), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Normal, null);
                //persist the file on disk
                FileStream fs = new FileStream(file.FullName, FileMode.CreateNew);
                fs.Close();
            } catch (Exception e) {
                throw new ApplicationException("Can't write to file "+file.FullName, e);
            }

			return file.Name;
        }

        public static void UploadChunk(string uploadID, byte[] dataBuffer, ImageStoreNET.Classes.Data.Identity user) {
            BinaryWriter writer = null;
            try {
                FileInfo file = DataFactory.Instance.GetUploadFile(user, uploadID, null);
                FileStream fileStream = new FileStream(file.FullName, FileMode.Append, FileAccess.Write, FileShare.Write);
                writer = new BinaryWriter(fileStream);
                writer.Write(dataBuffer);
            }
            finally {
                if(writer != null) {
                    writer.Close();
                }
            }
        }
    }
}
