using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Se.AlteTec.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Services;
using log4net;
using System.Text;
using System.Runtime.CompilerServices;
using System.Web;
using System.IO;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Service class for handling LB4x IDataObjects using the ImageVault DataBase.
    /// </summary>
    public class UsedImagesService : IUsedImagesService
    {

        #region fields
        /// <summary>
        /// The Used Images Service .NET Log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(UsedImagesService));
        #endregion fields

        #region properties


        private static SqlConnection ImageVaultConnection
        {
            get
            {
                return new SqlConnection(DataFactory.ImageVaultConnStr);
            }
        }
        #endregion properties

        #region public functions and methods

        /// <summary>
        /// Inserts new used images in the IS_UsedImages table, preserving the links between the
        /// DataObjects and the Links, if such a link already exist. Also deletes old links not in the <code>imageUrls</code>
        /// parameter for the DataObject.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        /// <returns>Can return false if one or more of the urls can't be parsed to a <code>UrlBuilder</code> object.
        /// But will try to add the other images if possible.
        /// </returns>
        /// <seealso cref="UpdateUsedImagesInfo(string,string,UsedImageList)"/>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UpdateUsedImagesInfo(string sitePrefix, string pageIdentity, IEnumerable<string> usedImagesUrls)
        {
            Boolean somethingWentWrong = false;

            UsedImageList usedImages = new UsedImageList();
            foreach (string url in usedImagesUrls)
            {
                var urlBuilder = UrlBuilder.ParseUrl(url);
                if (urlBuilder == null)
                {
                    somethingWentWrong = true;
                    ErrorHandler.Log(String.Format("The image url \"{0}\" could not be parsed.", url));
                }
                else
                {
                    usedImages.Add(new UsedImage(-1, pageIdentity, urlBuilder.Id, url, sitePrefix));
                }

            }

            if (UpdateUsedImagesInfo(sitePrefix, pageIdentity, usedImages))
            {
                return !somethingWentWrong;
            }
            return false;

        }
        /// <summary>
        /// Inserts new used images in the IS_UsedImages table, preserving the links between the
        /// DataObjects and the Links, if such a link already exist. Also deletes old links not in the <code>imageUrls</code>
        /// parameter for the DataObject.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        /// <seealso cref="UpdateUsedImagesInfo(string,string,IEnumerable&lt;string&gt;)"/>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UpdateUsedImagesInfo(string sitePrefix, string pageIdentity, UsedImageList usedImages)
        {
            UsedImageList origUsedImages = new UsedImageList();
            if (!GetUsedImagesOnPage(sitePrefix, pageIdentity, origUsedImages))
            {
                return false;
            }

            //Checks if a stored image exist in the not handled imageurls and in the currently used image list,
            //and removes them from both.
            for (int i = 0; i < origUsedImages.Count; i++)
            {
                UsedImage origImage = origUsedImages[i];
                UsedImage inUseImage = usedImages.GetMatchingImage(-1, pageIdentity, origImage.OriginalId, origImage.Url);

                if (inUseImage != null)
                {
                    usedImages.Remove(inUseImage);
                    origUsedImages.RemoveAt(i);
                    i--;
                }
            }

            //Add the not handled urls in the imageUrls parameter which are still in use:
            if (!AddUsedImagesInfo(usedImages))
            {
                return false;
            }

            //delete all the imageUrls which are not in use any more:
            if (!RemoveUsedImagesInfo(sitePrefix, pageIdentity, origUsedImages))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Remove all the used images registered for the DataObject from the IS_UsedImages table.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        public bool ClearUsedImagesInfo(string sitePrefix, string pageIdentity)
        {
            return RemoveUsedImagesInfo(sitePrefix, pageIdentity, null);

        }

        /// <summary>
        /// Removes the data object from the IS_UsedImages database table
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        public bool RemoveUsedImagesInfo(int dataObjectId)
        {
            string sql = "DELETE FROM IS_UsedImages WHERE OriginalId = " + dataObjectId;

            SqlConnection connection = ImageVaultConnection;

            SqlCommand sqlCommand = new SqlCommand(sql, connection);
            try
            {
                connection.Open();
                sqlCommand.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                ErrorHandler.LogAndThrowException(e);
            }
            finally
            {
                connection.Close();
            }
            return false;
        }

        /// <summary>
        /// Used to determienand remove "old" usedimages
        /// </summary>
        /// <param name="usedImages"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void TryRemoveUsedImagesInfo(UsedImageList usedImages)
        {
            for (int i = 0; i < usedImages.Count; i++)
            {

                if (DataFactory.Instance.SitePrefix != ""
                    && usedImages[i].SitePrefix != DataFactory.Instance.SitePrefix)
                {
                    continue;
                }
                String usedImagesPageIdentity = usedImages[i].PageIdentity;
                 
                if (DataFactory.Instance.IPage.IsPageDeleted( usedImagesPageIdentity))
                {
                    this.ClearUsedImagesInfo(DataFactory.Instance.ISecurity.SitePrefix(), usedImagesPageIdentity);
                    usedImages.RemoveAt(i);

                    //another loop to remove ALL used images for that DataObject
                    for (int j = i; j < usedImages.Count; j++)
                    {
                        if (usedImages[j].PageIdentity == usedImagesPageIdentity
                            && usedImages[j].SitePrefix == DataFactory.Instance.ISecurity.SitePrefix())
                        {
                            usedImages.RemoveAt(j);
                            j--;
                        }
                    }

                    i--;
                    continue;
                }
            }
        }

        /// <summary>
        /// Gets all the info about images on any page or news articles, that has the DataObject with id=dataObject_id, 
        /// compiled in UsedImage objects in the UsedImageList object usedImages.
        /// 
        /// <para>This function uses a database using the IS_UsedImages table.</para>
        /// </summary>
        /// <seealso cref="GetUsedImagesOnPage(string,string,UsedImageList)"/>
        /// <seealso cref="GetUsageOfImage(int,UsedImageList,UsedImageType)"/>
        /// <param name="dataObjectId"></param>
        /// <param name="usedImages"></param>
        /// <returns></returns>
        public bool GetUsageOfImage(int dataObjectID, UsedImageList usedImages)
        {
            return GetUsageOfImage(dataObjectID, usedImages, UsedImageType.Original);
        }

        /// <summary>
        /// Gets all the info about images on any page or news articles, that has the DataObject with id=dataObject_id, 
        /// compiled in UsedImage objects in the UsedImageList object usedImages.
        /// 
        /// <para>This function uses a database using the IS_UsedImages table.</para>
        /// </summary>
        /// <seealso cref="GetUsedImagesOnPage(string,string,UsedImageList)"/>
        /// <seealso cref="GetUsageOfImage(int,UsedImageList)"/>
        /// <param name="dataObjectId"></param>
        /// <param name="usedImages"></param>
        /// <param name="usedImageType"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool GetUsageOfImage(int dataObjectID, UsedImageList usedImages, UsedImageType usedImageType)
        {
            bool successful = false;
            string cmdText = "SELECT UsedImageId, PageIdentity, Url, SiteId FROM IS_UsedImages WHERE 1=1 ";

            switch (usedImageType)
            {
                case UsedImageType.NotOriginalUsed:
                    cmdText += "AND OriginalId != " + dataObjectID + " AND OldOriginalId=" + dataObjectID + " ";
                    break;

                case UsedImageType.Original:
                    cmdText += "AND OriginalId = " + dataObjectID + " ";
                    break;

                case UsedImageType.OriginalNotUsed:
                    cmdText += "AND OriginalId = " + dataObjectID + " AND OldOriginalId != " + dataObjectID + " ";
                    break;

                case UsedImageType.OriginalUsed:
                    cmdText += "AND OriginalId = " + dataObjectID + " AND OldOriginalId = " + dataObjectID + " ";
                    break;

                case UsedImageType.Used:
                    cmdText += "AND OldOriginalId = " + dataObjectID + " ";
                    break;
            }

            try
            {
                SqlUtil sqlUtil = new SqlUtil(cmdText, ImageVaultConnection, true);
                while (sqlUtil.Read())
                {
                    usedImages.Add(new UsedImage(
                                       sqlUtil.GetInt32("UsedImageId"),
                                       sqlUtil.GetString("PageIdentity"),
                                       dataObjectID,
                                       sqlUtil.GetString("Url"),
                                       sqlUtil.GetString("SiteId")));
                }
                successful = true;

            }
            catch (Exception e)
            {
                ErrorHandler.LogAndThrowException(e);
            }
            return successful;
        }

        /// <summary>
        /// Checks compares the url built form the image id with the ones regestered in the IS_UsedImages database table.
        /// The <code>GetDataObject</code> will return null for <param name="dataObject_id"></param> if image is not used.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        /// <seealso cref="GetUsageOfImage(int,UsedImageList,UsedImageType)"/>
        /// <param name="dataObjectId"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsImageInUse(int dataObjectID)
        {
            UsedImageList unusedList = new UsedImageList();
            GetUsageOfImage(dataObjectID, unusedList);
            TryRemoveUsedImagesInfo(unusedList);

            return unusedList.Count > 0;

        }

        #endregion public functions and methods

        #region private functions
        /// <summary>
        /// Escapes single quotes in a value that is written into an SQL string literal.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Escapes the LIKE wildcard characters in a value so that it is matched literally.
        /// </summary>
        private static string EscapeLikeWildcards(string value)
        {
            return value == null ? null : value.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
        }

        /// <summary>
        /// Adds the images in the usedImages list to the database table IS_UsedImages, and relates all
        /// the images to the data_object_id.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool AddUsedImagesInfo(UsedImageList images)
        {
            for (int i = 0; i < images.Count; i++)
            {
                if (!AddUsedImageInfo(images[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the image in the database table IS_UsedImages, and relates all
        /// the images to the data_object_id.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool AddUsedImageInfo(UsedImage image)
        {
            bool successful = false;


            SqlConnection connection = ImageVaultConnection;

            SqlCommand sqlCommand = new SqlCommand("spUpdateUsedImages", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            sqlCommand.Parameters.AddWithValue("@UsedImageId", -1);
            sqlCommand.Parameters.AddWithValue("@SiteId", image.SitePrefix);
            sqlCommand.Parameters.AddWithValue("@PageIdentity", image.PageIdentity);
            sqlCommand.Parameters.AddWithValue("@OriginalId", image.OriginalId);
            sqlCommand.Parameters.AddWithValue("@Url", image.Url);

            try
            {
                connection.Open();
                sqlCommand.ExecuteNonQuery();
                successful = true;
            }
            catch (Exception e)
            {
                ErrorHandler.LogAndThrowException(e);
            }
            finally
            {
                connection.Close();
            }
            return successful;
        }

        /// <summary>
        /// Removes all usedimages on the page.
        /// null can be used as <code>unusedImages</code> to remove all used image on the page.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool RemoveUsedImagesInfo(string sitePrefix, string pageIdentity, UsedImageList unusedImages)
        {
            // first, delete any edited files which are not registered anywhere else:
            RemoveUsedImageFiles(sitePrefix, pageIdentity, unusedImages);

            bool successful = false;

            bool removeAll = false;
            if (unusedImages == null)
            {
                removeAll = true;
            }
            else if (unusedImages.Count < 1)
            {
                return true;
            }

            string cmdText = "DELETE FROM IS_UsedImages WHERE PageIdentity like @PageIdentity";

            if (sitePrefix != "")
            {
                cmdText += " AND SiteID = @SiteID";
            }

            if (!removeAll)
            {
                string removeIds = "";
                foreach (UsedImage usedImage in unusedImages)
                {
                    if (removeIds.Length > 0)
                    {
                        removeIds += ",";
                    }
                    removeIds += usedImage.UsedImageId;
                }
                cmdText += " AND UsedImageId IN(" + removeIds + ")";
            }

            SqlConnection connection = ImageVaultConnection;

            SqlCommand sqlCommand = new SqlCommand(cmdText, connection);
            sqlCommand.Parameters.AddWithValue("@PageIdentity", EscapeLikeWildcards(pageIdentity) + "%");
            if (sitePrefix != "")
            {
                sqlCommand.Parameters.AddWithValue("@SiteID", sitePrefix ?? "");
            }
            try
            {
                connection.Open();
                sqlCommand.ExecuteNonQuery();
                successful = true;
            }
            catch (Exception e)
            {
                ErrorHandler.LogAndThrowException(e);
            }
            finally
            {
                connection.Close();
            }
            return successful;
        }

        private static bool RemoveUsedImageFiles(string sitePrefix, string pageIdentity,
            UsedImageList unusedImages)
        {
            bool successful = false;

            bool removeAll = false;
            if (unusedImages == null)
            {
                removeAll = true;
            }
            else if (unusedImages.Count < 1)
            {
                return true;
            }

            string cmdText = "SELECT Url FROM IS_UsedImages WHERE PageIdentity like '" + EscapeSqlString(EscapeLikeWildcards(pageIdentity)) + "%'";

            if (sitePrefix != "")
            {
                cmdText += String.Format(" AND SiteID = '{0}'", EscapeSqlString(sitePrefix));
            }

            if (!removeAll)
            {
                string removeIds = "";
                foreach (UsedImage usedImage in unusedImages)
                {
                    if (removeIds.Length > 0)
                    {
                        removeIds += ",";
                    }
                    removeIds += usedImage.UsedImageId;
                }
                cmdText += " AND UsedImageId IN(" + removeIds + ")";
            }

            SqlUtil sqlUtil = null;
            SqlUtil sqlUtilItemsFound = null;


            try
            {
                sqlUtil = new SqlUtil(cmdText, ImageVaultConnection, true);
                while (sqlUtil.Read())
                {
                    string url = sqlUtil.GetString("Url");

                    UrlBuilder urlBuilder = UrlBuilder.ParseUrl(url);

                    if (urlBuilder == null || urlBuilder.StorageType == ImageStorageTypes.Temporary)
                    {
                        continue;
                    }
                    FileInfo file = null;
                    try
                    {
                        file = DataFactory.Instance.GetFile(urlBuilder.Filename, urlBuilder.StorageType, null, urlBuilder.ConversionFormatId);
                    }
                    catch (ArgumentException e)
                    {
                        if(Log.IsInfoEnabled)Log.Info("Could not find file before deleteing it (" + e.Message + ")");
                    }

                    if (file == null || !file.Exists)
                    {
                        continue;
                    }

                    // The file is only deleted if exactly one used image references it.
                    string sqlItemsFound = "select COUNT(usedimageid) FROM IS_UsedImages where originalid = " + urlBuilder.Id + " AND Url LIKE '%" + EscapeSqlString(EscapeLikeWildcards(urlBuilder.Filename)) + "%'";
                    if (sqlUtilItemsFound != null)
                    {
                        sqlUtilItemsFound.Close();
                    }
                    sqlUtilItemsFound = new SqlUtil(sqlItemsFound, ImageVaultConnection, true);
                    if (!sqlUtilItemsFound.Read())
                    {
                        continue;
                    }
                    int count = sqlUtilItemsFound.GetInt(0, 999);
                    if (count != 1)
                    {
                        //another page also reference this file
                        continue;
                    }
                    if(Log.IsInfoEnabled)Log.Info("Page " + pageIdentity + " is removed, hence the edited file " + file.FullName + " is deleted");
                    file.Delete();
                }
                successful = true;
            }
            catch (Exception e)
            {
                ErrorHandler.LogAndThrowException(e);
            }
            finally
            {
                if (sqlUtil != null)
                {
                    sqlUtil.Close();
                }
                if (sqlUtilItemsFound != null)
                {
                    sqlUtilItemsFound.Close();
                }
            }
            return successful;
        }

        /// <summary>
        /// Gets all the info about the images on the pages, compiled in UsedImage objects in
        /// the UsedImageList object usedImages.
        /// 
        /// <para>This function uses the ImageVault database.</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool GetUsedImagesOnPage(string sitePrefix, string pageIdentity, UsedImageList usedImages)
        {
            bool successful = false;

            var cmdText = "SELECT UsedImageId, PageIdentity, OriginalId, Url FROM IS_UsedImages WHERE PageIdentity like '" + EscapeSqlString(EscapeLikeWildcards(pageIdentity)) + "%'";

            if (sitePrefix != "")
            {
                cmdText += String.Format(" AND SiteID = '{0}'", EscapeSqlString(sitePrefix));
            }
            try
            {
                SqlUtil sqlUtil = new SqlUtil(cmdText, ImageVaultConnection, true);
                while (sqlUtil.Read())
                {
                    usedImages.Add(new UsedImage(
                                           sqlUtil.GetInt32("UsedImageId"),
                                           sqlUtil.GetString("PageIdentity"),
                                           sqlUtil.GetInt32("OriginalId"),
                                           sqlUtil.GetString("Url")));
                }
                successful = true;
            }
            catch (Exception e)
            {
                ErrorHandler.LogAndThrowException(e);
            }
            return successful;
        }
        #endregion private functions
    }
}
