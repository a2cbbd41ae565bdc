using System;
using System.IO;

using System.Web;
using System.Web.UI;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS.Data;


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
        public static string BeginUpload(string filename, User user) {           
            FileInfo file = DataFactory.Instance.GetUploadFile(user, null, filename);
            // CreateNew throws when the file already exists. That error, and any cache error,
            // surfaces as ApplicationException naming the path.
            try {
                // Maps user name + "_upload_" + stored name to the client's filename for one day,
                // with absolute expiry. Cache.Add leaves an existing entry unchanged.
                System.Web.HttpRuntime.Cache.Add(user.Name+"_upload_" + file.Name, filename, null, DateTime.Now.AddDays(1), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Normal, null);
                //persist the file on disk
                FileStream fs = new FileStream(file.FullName, FileMode.CreateNew);
                fs.Close();
            } catch (Exception e) {
                throw new ApplicationException("Can't write to file "+file.FullName, e);
            }

			return file.Name;
        }

        /// <summary>
        /// Each call appends to the end of the file, so chunks must arrive in order and only once.
        /// A repeated chunk is written twice.
        /// </summary>
        public static void UploadChunk(string uploadID, byte[] dataBuffer, User user) {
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

        /// <summary>
        /// Ends an upload begun with BeginUpload: stores the uploaded file under the name it was begun with.
        /// Returns the id of the new data object.
        /// </summary>
        /// <param name="uploadID"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int FinalizeUpload(string uploadID, User user) {
            FileInfo file = DataFactory.Instance.GetUploadFile(user, uploadID, null);
            string key = user.Name + "_upload_" + file.Name;
            string originalFilename = System.Web.HttpRuntime.Cache[key] as string;
            // If the entry expired after a day or was evicted, the stored file name is used
            // instead.
            if (originalFilename == null) {
                originalFilename = file.Name;
            }
            // GetFileName drops any directory part sent by the client.
            int id = DataFactory.Instance.FinalizeUpload(file, user.Name, Path.GetFileName(originalFilename));
            // The entry is removed only after finalizing succeeds. If finalizing throws, the entry
            // stays until it expires.
            System.Web.HttpRuntime.Cache.Remove(key);
            return id;
        }
    }
}
