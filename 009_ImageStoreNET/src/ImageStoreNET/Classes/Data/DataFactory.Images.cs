/*
 * Holds the file-path helpers and the database side of sessions, album rights and image records.
 * Most database methods open ImageVaultConnection, run SQL or stored procedures, close the
 * connection in finally, and rethrow failures as ApplicationException prefixed with the method
 * name. An album id above zero means per-album rights rows; zero or below is treated as a rights
 * type id with itemised rights. Uploads run FinalizeUpload → AddNewImageToDatabase → format info,
 * default metadata and IPTC mapping. The recursive rights methods close their own connection
 * before walking child albums from RootAlbum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using Se.AlteTec;
using Se.AlteTec.Data;
using Se.AlteTec.IO;
using Se.AlteTec.Xml;
using WebSupergoo.ImageGlue5;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
	public partial class DataFactory
    {
        #region Utility functions

        /// <summary>
        /// Throws unless fileName's directory is parentPath itself or lies somewhere beneath it;
        /// the file itself does not have to exist. Both sides are lower-cased, so the check ignores
        /// case.
        /// </summary>
        private void ValidatePath(string parentPath, string fileName)
        {
            var parent = new DirectoryInfo(parentPath);
            var f = new FileInfo(fileName);

            // Trimming the trailing separator lets "C:\img\" and "C:\img" compare equal; appending
            // it again before StartsWith stops "C:\img2\a.jpg" from passing as inside "C:\img".
            var parentDir = parent.FullName.TrimEnd(Path.DirectorySeparatorChar).ToLower();
            var fileDir = f.DirectoryName.ToLower();
            if (fileDir != parentDir && !fileDir.StartsWith(parentDir + Path.DirectorySeparatorChar))
                throw new ApplicationException("Security exception! File " + f.FullName + " is not in the " + parent.FullName + " folder");
        }

        /// <summary>
        /// Uses 1024 for the Kb step but 1024000 for the Mb step. For example, 500 gives "500
        /// bytes", 1536 gives "1 Kb" after integer division, 1023999 gives "999 Kb" and 1500000
        /// gives "1.46 Mb". The decimal separator follows the current culture.
        /// </summary>
        public static string ConvertFileSize(long FileSize)
        {
            if (FileSize < 1024)
                return FileSize + " bytes";
            else if (FileSize >= 1024 && FileSize < 1024000)
                return Convert.ToInt16(FileSize/1024) + " Kb";
            else
                return Math.Round((1.0*FileSize)/1024000, 2) + " Mb";
        }

        /// <summary>
        /// Maps a file under TempImageFolder to a virtual path by removing the folder prefix and
        /// turning backslashes into slashes. For example, temp folder C:\data\temp and file
        /// C:\data\temp\a\b.jpg give VirtualTemp + "/a/b.jpg". Files outside the folder throw
        /// ArgumentException.
        /// </summary>
        public string GetTempFileVirtual(FileInfo tempFile)
        {
            // The prefix test ignores case, but Substring cuts by the folder's length, so whatever
            // separator follows the prefix stays at the front of the result.
            if (tempFile.FullName.ToLower().StartsWith(TempImageFolder.FullName.ToLower()))
            {
                string file =
                    tempFile.FullName.Substring(TempImageFolder.FullName.Length).
                        Replace("\\", "/");
                return VirtualTemp + file;
            }
            else
                throw
                    new ArgumentException("File " + tempFile + " doesn't reside in the temp folder");
        }

        #endregion

        #region Public functions

        #region Security

        #region Authentication

        /// <summary>
        /// Returns true only when the session id matches a row in IS_UserSessions that joins an
        /// existing IS_Users row. A null id returns false without touching the database.
        /// </summary>
        public bool IsAuthenticated(string sessionID)
        {
            if(sessionID == null)
                return false;


            string sql = "SELECT count(*) as c FROM IS_Users INNER JOIN IS_UserSessions ON IS_Users.[User_ID] = IS_UserSessions.[User_ID] " +
						 "WHERE IS_UserSessions.[SessionID] = @SessionID";

            var result = false;
            SqlConnection connection = ImageVaultConnection;
            try
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand(sql, connection);
                // The session id goes in as a parameter, not as concatenated SQL text.
                cmd.Parameters.Add("@SessionID", sessionID);

                SqlDataReader r = cmd.ExecuteReader();

                if (r.Read())
                    result = r.GetInt32(0) > 0;
            }
            catch
            {
                result = false;
            }
            finally
            {
                connection.Close();
            }

            return result;
        }
        #endregion

        #region Authorization
        
        /// <summary>
        /// Has two modes. With albumId above zero it reads one rights byte per user or group for
        /// that album. Otherwise albumId is used as a rights type id: it loads the rights available
        /// for that type and groups each principal's itemised rights under one AlbumRights entry.
        /// The identity name may be null in both modes.
        /// </summary>
        public AlbumRightsList GetAlbumRights(int albumId) {
            var list = new AlbumRightsList();

            if (albumId > 0) {
                // The union labels user rows isUser 1 and group rows isUser 0; ordering by isUser
                // puts groups before users.
                var sql = @"select * from (
							select user_id as sid, rights, 1 as isUser, album_id, (select ID from IS_Users where IS_Users.User_id = is_imagestoreusers.User_id) as identityName from is_imagestoreusers
							union
							select group_id as sid, rights, 0 as isUser, album_id, (select ID from IS_Groups where IS_Groups.Group_id = is_imagestoregroups.Group_id) as identityName from is_imagestoregroups
							) as apa where album_id = " + albumId + " order by isUser";

                SqlConnection connection = ImageVaultConnection;
                SqlDataReader r = null;
                try {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand(sql, connection);

                    r = cmd.ExecuteReader();
                    while (r.Read()) {
                        // Columns are read by position: 0 sid, 1 rights as a byte, 2 isUser, 4
                        // identity name. The select list must keep this order.
                        list.Add(new AlbumRights(r.GetByte(1), r.GetInt32(0), r.GetInt32(2) == 1));
                        list[list.Count - 1].Username = r.IsDBNull(4) ? null : r.GetString(4);
                    }
                } catch (Exception ex) {
                    var errmsg = ex.Message;
                    throw new ApplicationException("Exception in DataFactory.GetAlbumRights: " + errmsg, ex);
                } finally {
                    if (r != null)
                        r.Close();
                    connection.Close();
                }
            } else {
                // Filled before the query so each row's rights id can be resolved against the
                // type's available rights.
                var availableRights = new RightsList();
                GetRightsOfType(albumId, availableRights);
                list.AvailableRights = availableRights;

                var sql = @"select sid, value, isUser, rightsid, identityName from (
								select user_id as sid, 1 as isUser, is_userrights.rightsid as rightsid, name, typeid, value, (select ID from IS_Users where IS_Users.User_id = is_userrights.User_id) as identityName from is_rights 
								inner join is_userrights on is_userrights.rightsid = is_rights.rightsid
								union
								select group_id as sid, 0 as isUser, is_grouprights.rightsid as rightsid, name, typeid, value, (select ID from IS_Groups where IS_Groups.Group_id = is_grouprights.Group_id) as identityName from is_rights 
								inner join is_grouprights on is_grouprights.rightsid = is_rights.rightsid
								) as apa where typeid = " + albumId + " order by isUser, sid desc";

                SqlDataReader r = null;
                SqlConnection connection = ImageVaultConnection;
                try {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand(sql, connection);

                    r = cmd.ExecuteReader();

                    // The loop starts a new AlbumRights each time sid changes and otherwise
                    // appends to the last entry. For example, rows (7, right A), (7, right B), (3,
                    // right A) give two entries: sid 7 with A and B, and sid 3 with A. An entry's
                    // Rights comes from its first row's value.
                    int lastSid = 0;
                    while (r.Read()) {
                        int sid = r.GetInt32(0);
                        int value = r.GetInt32(1);
                        bool isUser = r.GetInt32(2) > 0;
                        int rid = r.GetInt32(3);

                        if (sid != lastSid) {
                            list.Add(new AlbumRights(value, sid, isUser));
                            list[list.Count - 1].Username = r.IsDBNull(4) ? null : r.GetString(4);
                            // Takes the entry for this rights id from availableRights, stamps this
                            // row's value on it and adds it to the principal's list.
                            var rights = availableRights.GetRightsByRightsId(rid);
                            rights.Value = value;
                            list[list.Count - 1].RightsList.Add(rights);
                            lastSid = sid;
                        } else {
                            var rights = availableRights.GetRightsByRightsId(rid);
                            rights.Value = value;
                            list[list.Count - 1].RightsList.Add(rights);
                        }
                    }
                } catch (Exception ex) {
                    var errmsg = ex.Message;
                    throw new ApplicationException("Exception in DataFactory.GetAlbumRights: " + errmsg, ex);
                } finally {
                    if (r != null)
                        r.Close();
                    connection.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the Rights of the album that GetAlbum returns for this user with View as the
        /// required effective right, or 0 when GetAlbum returns null.
        /// </summary>
        public int GetAlbumRightsForUser(User user, int albumId) {
            var album = GetAlbum(albumId, user, EffectiveAlbumRights.View, false);
            if (album != null)
                return album.Rights;

            return 0;
        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call. The recursive calls for child
        /// albums re-enter that lock on the same thread, and the lock is held until the whole
        /// subtree is done.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetAlbumRights(int albumId, AlbumRightsList albumRightsList, bool recursive, bool removeNotSetRights) {
            SqlConnection connection = ImageVaultConnection;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.StoredProcedure;

            StringList userids = new StringList();
            StringList groupids = new StringList();

            try
            {
                connection.Open();
                cmd.Connection = connection;

                // For albums, each entry is written through spAddImageStoreUser or
                // spAddImageStoreGroup with the identity id resolved on the open connection. The
                // entry's SID is collected for the optional clean-up below.
                if (albumId > 0) {
                    for (int i = 0; i < albumRightsList.Count; i++) {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@AlbumID", albumId);

                        if (albumRightsList[i].IsUser) {
                            cmd.CommandText = "spAddImageStoreUser";
                            cmd.Parameters.Add("@UserID", GetIdentityId(connection, albumRightsList[i]));
                            userids.Add("" + albumRightsList[i].SID);
                        } else {
                            cmd.CommandText = "spAddImageStoreGroup";
                            cmd.Parameters.Add("@GroupID", GetIdentityId(connection, albumRightsList[i]));
                            groupids.Add("" + albumRightsList[i].SID);
                        }

                        cmd.Parameters.Add("@Rights", albumRightsList[i].Rights);
                        cmd.ExecuteNonQuery();
                    }

                    // Deletes this album's user and group rows whose ids are not among the
                    // collected SIDs. For example, album 12 with users 4 and 9 gives "delete from
                    // IS_ImageStoreUsers where Album_id = 12 and [User_id] not in(4,9)". With no
                    // users submitted, every user row of the album is deleted; groups work the
                    // same way.
                    if (removeNotSetRights) {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();

                        string sql = "delete from IS_ImageStoreUsers where Album_id = " + albumId;
                        if (userids.Count > 0) {
                            sql += " and [User_id] not in(";
                            for (int i = 0; i < userids.Count; i++) {
                                sql += userids[i];
                                if ((i + 1) < userids.Count)
                                    sql += ",";
                            }
                            sql += ")";
                        }
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();

                        sql = "delete from IS_ImageStoreGroups where Album_id = " + albumId;
                        if (groupids.Count > 0) {
                            sql += " and [Group_id] not in(";
                            for (int i = 0; i < groupids.Count; i++) {
                                sql += groupids[i];
                                if ((i + 1) < groupids.Count)
                                    sql += ",";
                            }
                            sql += ")";
                        }
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                } else {
                    // For a rights type, existing rights are cleared first. Each entry then writes
                    // one spSetRightsForUser or spSetRightsForGroup call per right in its
                    // RightsList, with that right's id and value.
                    ClearRightsForType(albumId);   

                    for (int i = 0; i < albumRightsList.Count; i++) {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@AlbumID", albumId);

                        if (albumRightsList[i].IsUser) {
                            cmd.CommandText = "spSetRightsForUser";
                            for (int j = 0; j < albumRightsList[i].RightsList.Count; j++) {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add("@User_Id", GetIdentityId(connection, albumRightsList[i]));
                                cmd.Parameters.Add("@RightsId", albumRightsList[i].RightsList[j].RightsId);
                                cmd.Parameters.Add("@Value", albumRightsList[i].RightsList[j].Value);
                                cmd.ExecuteNonQuery();
                            }
                            userids.Add("" + albumRightsList[i].SID);
                        } else {
                            cmd.CommandText = "spSetRightsForGroup";

                            for (int j = 0; j < albumRightsList[i].RightsList.Count; j++) {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add("@Group_Id", GetIdentityId(connection, albumRightsList[i]));
                                cmd.Parameters.Add("@RightsId", albumRightsList[i].RightsList[j].RightsId);
                                cmd.Parameters.Add("@Value", albumRightsList[i].RightsList[j].Value);
                                cmd.ExecuteNonQuery();
                            }
                            groupids.Add("" + albumRightsList[i].SID);
                        }
                    }
                }
            }
            catch (Exception ex) {
                var errmsg = ex.Message;
                throw new ApplicationException("Exception in DataFactory.SetAlbumRights: " + errmsg, ex);
            }
            finally {
                cmd.Dispose();
                connection.Close();
            }

            // Runs after the connection is closed. Each child album of the indexed album gets the
            // same list with the same flags, and each child call opens its own connection. When no
            // indexed album is found, nothing further happens.
            if (recursive) {
                Album album = RootAlbum.GetIndexedAlbum(albumId);
                if (album != null) {
                    for (int i = 0; i < album.ChildAlbums.Count; i++)
                        SetAlbumRights(album.ChildAlbums[i].Id, albumRightsList, true, removeNotSetRights);
                }
            }
        }

        /// <summary>
        /// Deletes the listed users' and groups' rows for this album. An empty list returns at
        /// once, so no child albums are visited either.
        /// </summary>
        public void RemoveRightsFromAlbum(int albumId, AlbumRightsList list, bool recursive) {
            if (list.Count == 0)
                return;

            StringList userids = new StringList();
            StringList groupids = new StringList();

            for (int i = 0; i < list.Count; i++) {
                if (list[i].IsUser)
                    userids.Add("" + GetIdentityId(list[i]));
                else
                    groupids.Add("" + GetIdentityId(list[i]));
            }

            SqlConnection connection = ImageVaultConnection;
            SqlCommand cmd = new SqlCommand("", connection);
            try {
                connection.Open();

                // Builds one "in(...)" delete per principal kind. For example, users 4 and 9 on
                // album 12 give "delete from IS_ImageStoreUsers where Album_id = 12 and [User_id]
                // in(4,9)". A kind with no ids runs no statement.
                if (userids.Count > 0) {
                    string sql = "delete from IS_ImageStoreUsers where Album_id = " + albumId;
                    sql += " and [User_id] in(";
                    for (int i = 0; i < userids.Count; i++) {
                        sql += userids[i];
                        if ((i + 1) < userids.Count)
                            sql += ",";
                    }
                    sql += ")";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                if (groupids.Count > 0) {
                    string sql = "delete from IS_ImageStoreGroups where Album_id = " + albumId +
                                 " and [Group_id] in(";
                    for (int i = 0; i < groupids.Count; i++) {
                        sql += groupids[i];
                        if ((i + 1) < groupids.Count)
                            sql += ",";
                    }
                    sql += ")";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            } catch (Exception ex) {
                var errmsg = ex.Message;
                throw new ApplicationException("Exception in DataFactory.RemoveRightsFromAlbum: " + errmsg, ex);
            } finally {
                cmd.Dispose();
                connection.Close();
            }

            if (recursive) {
                Album album = RootAlbum.GetIndexedAlbum(albumId);
                if (album != null) {
                    for (int i = 0; i < album.ChildAlbums.Count; i++)
                        RemoveRightsFromAlbum(album.ChildAlbums[i].Id, list, true);
                }
            }
        }


        /// <summary>
        /// Adjusts the existing album rights of each listed user or group through stored procedures
        /// instead of replacing them. The increase flag chooses between the Increase and Decrease
        /// procedures. With recursive set, the same change is applied to every indexed child album.
        /// </summary>
        public void ModifyAlbumRights(int albumId, AlbumRightsList list, bool recursive, bool increase)
        {
            SqlConnection connection = ImageVaultConnection;
            SqlCommand cmd = new SqlCommand("", connection);
            cmd.CommandType = CommandType.StoredProcedure;
            try
            {
                connection.Open();

                if (!increase)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        if (list[i].IsUser)
                        {
                            cmd.CommandText = "spDecreaseUserAlbumRights";
                            cmd.Parameters.Add("@user_id", GetIdentityId(connection, list[i]));
                        } else
                        {
                            cmd.CommandText = "spDecreaseGroupAlbumRights";
                            cmd.Parameters.Add("@group_id", GetIdentityId(connection, list[i]));
                        }
                        cmd.Parameters.Add("@album_id", albumId);
                        // The decrease procedures receive the rights passed through
                        // MathUtil.InvertBits with width 5; the increase procedures below receive
                        // the rights unchanged.
                        cmd.Parameters.Add("@rights", MathUtil.InvertBits(list[i].Rights, 5));
                        cmd.ExecuteNonQuery();
                    }
                } else
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        if (list[i].IsUser)
                        {
                            cmd.CommandText = "spIncreaseUserAlbumRights";
                            cmd.Parameters.Add("@user_id", GetIdentityId(connection, list[i]));
                        } else
                        {
                            cmd.CommandText = "spIncreaseGroupAlbumRights";
                            cmd.Parameters.Add("@group_id", GetIdentityId(connection, list[i]));
                        }
                        cmd.Parameters.Add("@album_id", albumId);
                        cmd.Parameters.Add("@rights", list[i].Rights);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                string errmsg = ex.Message;
                throw new ApplicationException("Exception in DataFactory.ModifyAlbumRights: " + errmsg, ex);
            }
            finally
            {
                cmd.Dispose();
                connection.Close();
            }

            if (recursive)
            {
                Album album = RootAlbum.GetIndexedAlbum(albumId);
                if (album != null)
                {
                    for (int i = 0; i < album.ChildAlbums.Count; i++)
                        ModifyAlbumRights(album.ChildAlbums[i].Id, list, true, increase);
                }
            }
        }
        #endregion
        #endregion

        #region Image Databse

        #region Addnewimages
        /// <summary>
        /// Registers a stored image file and returns the new data object id, or 0 when
        /// spAddDataObject leaves the output at its seed. A positive id then gets its format
        /// information, a default metadata value built from the original name, and any IPTC values.
        /// </summary>
        public int AddNewImageToDatabase(string filename, string originalFilename, DataObjectFormatInformation formatInfo, string username, XMLSerializableDictionary iptcData)
        {
            var returnInt = 0;
            SqlConnection connection = ImageVaultConnection;
            try
            {
                SqlCommand cmd = connection.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spAddDataObject";

                // InputOutput seeded with 0, so the stored procedure writes the new id back into
                // this parameter.
                SqlParameter p = cmd.Parameters.Add("@DataObject_id", SqlDbType.Int);
                p.Direction = ParameterDirection.InputOutput;
                p.Value = 0;
                cmd.Parameters.Add("@Username", username);
                cmd.Parameters.Add("@path", filename);
                cmd.Parameters.Add("@Type_id", 1); //Image
                // A null album means the new image does not belong to any album yet.
                cmd.Parameters.Add("@Album_id", DBNull.Value);
                cmd.Parameters.Add("@Name", originalFilename);

                connection.Open();
                cmd.ExecuteNonQuery();

                // A DBNull output would make this cast throw, which is reported as an
                // ApplicationException.
                returnInt = (int)p.Value;

                if (returnInt > 0)
                {
                    formatInfo.DataObjectID = returnInt;
                    // Called while this method's connection is still open, after the format info
                    // has been given the new id.
                    StoreFormatInformation(connection, formatInfo);

                    //Add default metadata
                    cmd.Parameters.Clear();
                    cmd.CommandText = "spAddMetaDataForDataObjects";
                    cmd.Parameters.Add("@DataObject_id", returnInt);
                    cmd.Parameters.Add("@MetaData_id", 1);
                    // Strips only the last extension: "beach.photo.jpg" becomes "beach.photo",
                    // ".jpg" becomes "", and a name without a dot or a null name is passed as it
                    // is.
                    if (originalFilename != null && originalFilename.IndexOf(".") > -1)
                    {
                        originalFilename = originalFilename.Substring(0, originalFilename.LastIndexOf("."));
                    }
                    cmd.Parameters.Add("@MetaDataValue", originalFilename);
                    cmd.ExecuteNonQuery();

                    if (iptcData != null)
                    {
                        AddIptcDataToImage(returnInt, iptcData);
                        MatchIptcDataToMetaData(returnInt, iptcData);
                    }
                }
            }
            catch (Exception ex)
            {
                string errmsg = ex.Message;
                throw new ApplicationException("Exception in DataFactory.AddNewImageToDatabase: " + errmsg, ex);
            }
            finally
            {
                connection.Close();
            }
            return returnInt;
        }

        /// <summary>
        /// Turns IPTC items into metadata values for an image. Items whose key name is not a known
        /// IptcKey are skipped. One item can fill several metadata fields when several share its
        /// IPTC key id. Each value is stored under the null language indexer. Nothing is written
        /// when no item matches.
        /// </summary>
        public void MatchIptcDataToMetaData(int imageId, XMLSerializableDictionary iptcData)
        {
            MetaDataList mdList = new MetaDataList();
            foreach (XMLSerializableDictionaryItem item in iptcData)
            {
                IptcKey iptcKey = IptcKeys.GetByName(item.Key);
                if (iptcKey != null)
                {
                    MetaDataList mdl = MetaData.GetMetaDataByIptcKeyId(iptcKey.ID); // Get ALL metadata with this iptc keyid
                    foreach (MetaData md in mdl)
                    {
                        MetaData md2 = new MetaData();
                        md2.MetaDataId = md.MetaDataId;
                        md2[null] = item.Value;
                        mdList.Add(md2);
                    }
                }
            }

            if (mdList.Count > 0)
                UpdateImageMetadata(imageId, mdList);
        }

        /// <summary>
        /// Stores a thumbnail path and type through spUpdateThumbnail and returns the id that the
        /// procedure writes back into the InputOutput parameter, which is seeded with 0.
        /// </summary>
        public int AddThumbnailToDatase(string thumbnail, int type)
        {
            SqlConnection connection = ImageVaultConnection;
            var returnInt = 0;
            try
            {
                SqlCommand cmd = connection.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spUpdateThumbnail";

                SqlParameter p = cmd.Parameters.Add("@Thumbnail_id", SqlDbType.Int);
                p.Direction = ParameterDirection.InputOutput;
                p.Value = 0;
                cmd.Parameters.Add("@Path", thumbnail);
                cmd.Parameters.Add("@Type_id", type);

                connection.Open();
                cmd.ExecuteNonQuery();
                returnInt = (int)p.Value;
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                string errmsg = ex.Message;
                throw new ApplicationException("Exception in DataFactory.AddThumbnailToDatase: " + errmsg, ex);
            }
            finally
            {
                connection.Close();
            }

            return returnInt;
        }

        #endregion

        #region Updateimages
        /// <summary>
        /// Runs the album move, the metadata update and the category replace in that order. Each
        /// step uses its own connection and there is no shared transaction, so a failure in a later
        /// step leaves the earlier changes in place.
        /// </summary>
        public void UpdateImage(int imageId, int albumId, MetaDataList metaData, CategoryList categories)
        {
            MoveImage(imageId, albumId);
            UpdateImageMetadata(imageId, metaData);
            UpdateImageCategories(imageId, categories);
        }

        /// <summary>
        /// Replaces the image's categories: first deletes all of them, then adds each listed one.
        /// An empty list leaves the image with no categories.
        /// </summary>
        public void UpdateImageCategories(int imageId, CategoryList categories)
        {
            SqlConnection connection = ImageVaultConnection;
            SqlCommand cmd = connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            try
            {
                connection.Open();

                cmd.CommandText = "spDeleteDataObjectCategories";
                // The delete procedure takes @DataObjectID while spAddCategories takes
                // @DataObject_id; each name must match its own procedure.
                cmd.Parameters.Add("@DataObjectID", imageId);
                cmd.ExecuteNonQuery();

                cmd.CommandText = "spAddCategories";
                foreach (Category category in categories)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@DataObject_id", imageId);
                    cmd.Parameters.Add("@Category_id", category.Id);

                    cmd.ExecuteNonQuery();
                }

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                string errmsg = ex.Message;
                throw new ApplicationException("Exception in DataFactory.UpdateImageCategories: " + errmsg, ex);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Makes one spAddMetaDataForDataObjects call per metadata item and per language it
        /// defines. For example, an item with "en" and "sv" values gives two calls. An item with no
        /// languages gives one call with language "". Null values are sent as "".
        /// </summary>
        public void UpdateImageMetadata(int imageId, MetaDataList metaData)
        {
            SqlConnection connection = ImageVaultConnection;
            SqlCommand cmd = connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "spAddMetaDataForDataObjects";
            try
            {
                connection.Open();

                foreach (MetaData md in metaData)
                {
                    // the value of each language the metadata holds
                    List<string> languages = md.GetDefinedLanguages();
                    if (languages.Count == 0)
                        languages.Add("");
                    foreach (string language in languages)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@DataObject_id", imageId);
                        cmd.Parameters.Add("@MetaData_id", md.MetaDataId);
                        cmd.Parameters.Add("@MetaDataValue", (md[language] == null ? "" : md[language]));
                        cmd.Parameters.Add("@Language", language);

                        cmd.ExecuteNonQuery();
                    }
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                string errmsg = ex.Message;
                throw new ApplicationException("Exception in DataFactory.UpdateImageMetadata: " + errmsg, ex);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Sets the image's album through spUpdateDataObject. An albumId of zero or below stores
        /// NULL, which detaches the image from any album.
        /// </summary>
        public void MoveImage(int imageId, int albumId)
        {
            SqlConnection connection = ImageVaultConnection;
            SqlCommand cmd = connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "spUpdateDataObject";
            cmd.Parameters.Add("@DataObjectID", imageId);
            if (albumId <= 0)
                cmd.Parameters.Add("@AlbumID", DBNull.Value);
            else
                cmd.Parameters.Add("@AlbumID", albumId);
            try
            {
                connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                string errmsg = ex.Message;
                throw new ApplicationException("Exception in DataFactory.MoveImage: " + errmsg, ex);
            }
            finally
            {
                connection.Close();
            }
        }

		#endregion

		#region Migration

		/// <summary>
		/// Copies an uploaded file into ImageFolder under a new unique name and registers it.
		/// Returns 0 when the file no longer exists; otherwise returns whatever
		/// AddNewImageToDatabase returns. The uploaded file itself is left in place.
		/// </summary>
		public int FinalizeUpload(FileInfo uploadFile, string username, string originalFilename)
        {           
            // Refresh makes Exists reflect the disk now, not when the FileInfo was created.
            uploadFile.Refresh();

            if (!uploadFile.Exists)
                return 0;

            var extension = uploadFile.Extension;

            // The extension follows the detected format's conversion type when that gives one;
            // otherwise the upload's own extension is kept.
            var formatType = GetImageGlueFormat(uploadFile.FullName);
            ConversionFormatTypes type = ConversionFormatTypeFactory.GetConversionFormatType(formatType);
            string newExtension = ConversionFormatTypeFactory.GetFormatExtension(type, uploadFile);
            if(newExtension != null)
                extension = newExtension;

            FileInfo newFile = IOUtil.GetNewUniqueFileInfo(ImageFolder, 20, extension);

            uploadFile.CopyTo(newFile.FullName, true);

            XMLSerializableDictionary iptcData = null;
            DataObjectFormatInformation formatInfo = GetImageInformation(newFile);
            // IPTC data is read only when GetImageGlueFormat recognised a format; otherwise the
            // image is added without it.
            if (formatType != null)
            {
                iptcData = GetImageIPTCData(newFile.Name, ImageStorageTypes.Original, null);
            }

            // Only the new file's name, not its full path, goes into the database.
            var returnInt = AddNewImageToDatabase(newFile.Name, originalFilename, formatInfo, username, iptcData);

            return returnInt;
        }

        /// <summary>
        /// Finds the upload file for this user and upload id, then registers it under the user's
        /// Name.
        /// </summary>
        public int FinalizeUpload(string uploadId, User user, string originalFilename)
        {
            FileInfo uploadFile = GetUploadFile(user, uploadId, null);
            return FinalizeUpload(uploadFile, user.Name, originalFilename);
        }

        /// <summary>
        /// Reads every converted data object row whose Path ends in ".jpg" and passes each
        /// DataObject_id and ConversionFormatId pair to DeleteConvertedDataObject while the reader
        /// is still open.
        /// </summary>
        public void RemoveCompressableConvertedImages()
        {
            string sql = @"select DataObject_id, ConversionFormatId, Path from IS_ConvertedDataObjects where Path like '%.jpg'";
            SqlUtil sqlUtil = null;
            SqlConnection connection = ImageVaultConnection;
            try
            {
                connection.Open();
                sqlUtil = new SqlUtil(sql, connection, true);
                while (sqlUtil.Read())
                {
                    DeleteConvertedDataObject(sqlUtil.GetInt32("DataObject_id"), sqlUtil.GetInt32("ConversionFormatId"));
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Exception in DataFactory.RemoveCompressableConvertedImages: " + ex.Message, ex);
            }
            finally
            {
                if (sqlUtil != null)
                    sqlUtil.Close();
                connection.Close();
            }
        }

        #endregion

        #region Imageinformation
        /// <summary>
        /// Locates the file by name, storage type and user through GetFile, then reads its format
        /// information.
        /// </summary>
        public DataObjectFormatInformation ImageServiceGetImageInformation(string filename, ImageStorageTypes type, User user)
        {
            FileInfo file = GetFile(filename, type, user);

            return GetImageInformation(file);
        }

        internal DataObjectFormatInformation GetImageInformation(FileInfo file)
        {
            // Refresh first so LoadDataObjectFormatInformation sees the current file state, not
            // cached attributes.
            file.Refresh();

            return LoadDataObjectFormatInformation(file);
        }

        /// <summary>
        /// Returns null for a missing file. Otherwise it returns XML with the upper-cased extension
        /// without its dot and the ConvertFileSize text. For example, photo.jpg of 1500000 bytes
        /// gives &lt;Image&gt;&lt;Format&gt;JPG&lt;/Format&gt;&lt;Filesize&gt;1.46
        /// Mb&lt;/Filesize&gt;&lt;/Image&gt;. A file with no extension gives an empty Format
        /// element.
        /// </summary>
        public string GetPhysicalFileInformation(FileInfo file)
        {
            file.Refresh();

            if (!file.Exists)
                return null;

            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<Image></Image>");
            XmlNode node = xml.CreateNode(XmlNodeType.Element, "Format", "");
            node.InnerText = (file.Extension != null ? file.Extension.ToUpper() : "");
            if(node.InnerText.StartsWith("."))
                node.InnerText = node.InnerText.Substring(1);
            xml.DocumentElement.AppendChild(node);
            
            //Size
            node = xml.CreateNode(XmlNodeType.Element, "Filesize", "");
            node.InnerText = ConvertFileSize(file.Length);
            xml.DocumentElement.AppendChild(node);

            return xml.OuterXml.ToString();
        }

        #endregion
        #endregion

        #endregion

    }
}
