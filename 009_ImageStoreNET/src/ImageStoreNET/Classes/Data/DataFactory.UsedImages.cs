/*
 * Records which pages use which images, decides whether an image is still in use, and also handles
 * global settings, user logon and group links, mail, temp and upload files, and file locations.
 * Most database methods open the ImageVaultConnection (EpiServerConnection for the CMS tables),
 * run one query or stored procedure, and close the connection in finally. Errors go through
 * ReportError, which logs when configured and then rethrows. Methods marked Synchronized lock the
 * instance, so those calls on one DataFactory run one at a time. IsDataObjectInUse reads
 * used-image rows, then passes them through CheckUsedImagesForRemovedVersions, which asks the CMS
 * whether each page version still exists and purges rows of versions that are gone.
 */
using Se.Beldavia.EPiServer.Data;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Se.AlteTec;
using Se.AlteTec.Data;
using Se.AlteTec.IO;
using Se.AlteTec.Diagnostics;
using ImageStoreNET.Classes.ImageVaultNETServices;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// This class handles all the specific database operations for this project.
	/// This is the central point when communicating with the database making it easier
	/// to change MDAC version etc.
	/// </summary>
	public partial class DataFactory
	{
        /// <summary>
        /// Deletes a history entry's file from ImageFolder, then its database row through
        /// spDeleteDataObjectHistoryItem. A missing file is skipped and a failed file delete is
        /// ignored, so the row is removed even when the file stays. A database error goes to
        /// ReportError.
        /// </summary>
        private bool DeleteDataObjectHistoryFile(DataObjectHistory history)
        {
            string filename = ImageFolder.FullName + "/" + history.Filename;
            bool deleted = false;

            if (File.Exists(filename))
            {
                try { File.Delete(filename); }
                catch { }
            }
            SqlConnection con = ImageVaultConnection;
            SqlCommand del = new SqlCommand("spDeleteDataObjectHistoryItem", con);
            del.CommandType = CommandType.StoredProcedure;
            del.Parameters.Add("@dataObjectHistory_id", history.HistoryID);
            del.Parameters.Add("@dataObject_id", history.Id);
            try
            {
                con.Open();
                del.ExecuteNonQuery();
                deleted = true;
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
            finally
            {
                con.Close();
            }
            deleted = true;
            return deleted;
        }


		#region used images

		/// <summary>
		/// Rows are matched by prefix: the LIKE pattern is the version's page identity prefix
		/// followed by %, limited to this site when SitePrefix is set. A null list deletes every
		/// row of the version. An empty list returns true without touching the database. Otherwise
		/// only the listed UsedImageIds are deleted.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool ClearUsedImages(int pageId, int workPageId, UsedImageList unusedImages)
		{
			bool done=false;
			bool allImages=false;
			if(unusedImages==null)allImages=true;
			else if(unusedImages.Count<1)return true;

			string sql = "DELETE FROM IS_UsedImages WHERE PageIdentity LIKE '" + SqlUtil.SqlEncode(GetPageIdentityPrefix(pageId, workPageId)) + "%'";
			if (!string.IsNullOrEmpty(SitePrefix))
				sql += " AND SiteId = '" + SqlUtil.SqlEncode(SitePrefix) + "'";
			if(!allImages)
			{
				// Builds a comma list of ids; for example, images 5 and 7 give " AND UsedImageId
				// IN(5,7)".
				string unused ="";
				foreach(UsedImage i in unusedImages)
				{
					if(unused.Length>0)unused+=",";
					unused+=i.UsedImageId;
				}
				sql+=  " AND UsedImageId IN(" + unused +")";
			}
			
			SqlConnection con = ImageVaultConnection;
			SqlCommand clear = new SqlCommand(sql, con);
            // ReportError rethrows, so a failure reaches the caller as an exception after finally
            // has closed the connection.
            try
            {
                con.Open();
                clear.ExecuteNonQuery();
                done = true;
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
            finally
			{
				con.Close();
			}
			return done;
		}
		/// <summary>
		/// Appends each row whose PageIdentity starts with the version's prefix, and whose SiteId
		/// matches SitePrefix when one is set. The list isn't cleared first, so entries already in
		/// it stay, and repeated calls add duplicates.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetUsedImages(int pageId, int workPageId, UsedImageList usedImages)
		{
			bool done=false;
			string sql="SELECT UsedImageId, PageIdentity, OriginalId, Url, SiteId FROM IS_UsedImages WHERE PageIdentity LIKE '" + SqlUtil.SqlEncode(GetPageIdentityPrefix(pageId, workPageId)) + "%'";
			if (!string.IsNullOrEmpty(SitePrefix))
				sql += " AND SiteId = '" + SqlUtil.SqlEncode(SitePrefix) + "'";
			try
			{
				SqlUtil sqlUtil = new SqlUtil(sql, ImageVaultConnection, true);
				while(sqlUtil.Read())
				{
					usedImages.Add(new UsedImage(
						sqlUtil.GetInt32("UsedImageId"), 
						sqlUtil.GetString("PageIdentity"), 
						sqlUtil.GetInt32("OriginalId"),
						sqlUtil.GetString("Url"),
						sqlUtil.GetString("SiteId")
						));
				}
				done=true;
			}
            catch (Exception ex)
            {
                ReportError(ex);
            }
			return done;
		}
		/// <summary>
		/// Defaults to UsedImageType.Original: rows whose current OriginalId is the data object.
		/// </summary>
		public bool GetUsedImages(int dataObject_id, UsedImageList usedImages)
		{
			return GetUsedImages(dataObject_id, usedImages, UsedImageType.Original);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetUsedImages(int dataObject_id, UsedImageList usedImages, UsedImageType usedImageType)
		{
			bool done=false;
			// WHERE 1=1 lets every case simply append an AND clause. A type outside the switch
			// adds no clause, so every row in the table is read.
			string sql="SELECT UsedImageId, PageIdentity, Url, SiteId FROM IS_UsedImages WHERE 1=1 ";
			
			switch(usedImageType)
			{
				// After ChangeOriginalId(12, 30), rows that had OriginalId 12 keep OldOriginalId
				// 12 but now carry OriginalId 30. They therefore match NotOriginalUsed and Used
				// for 12, but no longer Original, OriginalUsed or OriginalNotUsed.
				case UsedImageType.NotOriginalUsed:
					sql+="AND OriginalId != "+dataObject_id +" AND OldOriginalId=" + dataObject_id +" ";
					break;
				case UsedImageType.Original:
					sql+="AND OriginalId = "+dataObject_id +" ";
					break;
				case UsedImageType.OriginalNotUsed:
					sql+="AND OriginalId = "+dataObject_id +" AND OldOriginalId != "+dataObject_id +" ";
					break;
				case UsedImageType.OriginalUsed:
					sql+="AND OriginalId = "+dataObject_id +" AND OldOriginalId = "+dataObject_id +" ";
					break;
				case UsedImageType.Used:
					sql+="AND OldOriginalId = "+dataObject_id +" ";
					break;
			}

			try
			{
				SqlUtil sqlUtil = new SqlUtil(sql, ImageVaultConnection, true);
				while(sqlUtil.Read())
				{
					// OriginalId isn't selected, so each entry gets the passed id as its original
					// id, even for types where the row's OriginalId differs.
					usedImages.Add(new UsedImage(
						sqlUtil.GetInt32("UsedImageId"), 
						sqlUtil.GetString("PageIdentity"), 
						dataObject_id,
						sqlUtil.GetString("Url"),
						sqlUtil.GetString("SiteId")
						));
				}
				done=true;
			}
            catch (Exception ex)
            {
                ReportError(ex);
            }
			return done;
		}
		/// <summary>
		/// Stores a list of used images in the database
		/// </summary>
		/// <param name="images">The list to store</param>
		/// <returns>True if save successful</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool UpdateUsedImages(UsedImageList images)
		{
			// Saves in list order and stops at the first image not reported as saved; earlier
			// images stay stored and later ones aren't tried.
			for (int i=0;i<images.Count;i++)
			{
				if (!UpdateUsedImage(images[i]))
					return false;
			}
			return true;				
		}
		/// <summary>
		/// Stores one used image in the database
		/// </summary>
		/// <param name="image">The used image to store</param>
		/// <returns>True if save successful</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool UpdateUsedImage(UsedImage image)
		{
			bool done=false;

			SqlConnection con = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand("spUpdateUsedImages", con);
			cmd.CommandType=CommandType.StoredProcedure;
			// The image's own UsedImageId isn't sent; -1 is passed every time.
			cmd.Parameters.Add("@UsedImageId", -1);
			// A parameter holding a C# null is treated by ADO.NET as not supplied, so nulls are
			// sent as DBNull.Value to store a database NULL.
			cmd.Parameters.Add("@SiteId", (object)image.SitePrefix ?? DBNull.Value);
			cmd.Parameters.Add("@PageIdentity", image.PageIdentity);
			cmd.Parameters.Add("@OriginalId", image.OriginalId);
			cmd.Parameters.Add("@Url", (object)image.Url ?? DBNull.Value);

			try
			{
				con.Open();
				cmd.ExecuteNonQuery();
				done=true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				con.Close();
			}
			return done;
		}
		/// <summary>
		/// True when at least one row still names the object as its OriginalId after rows of
		/// deleted page versions are dropped. Those dropped rows are also deleted from the database
		/// along the way.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool IsDataObjectInUse(int dataObject_id)
		{
			UsedImageList images = new UsedImageList();
			GetUsedImages(dataObject_id, images);
			CheckUsedImagesForRemovedVersions(images);
			return images.Count > 0;
		}
		/// <summary>
		/// For each entry of this site whose page version no longer exists in the CMS, deletes all
		/// database rows of that version and removes every list entry of it. The list is edited in
		/// place while it is walked.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void CheckUsedImagesForRemovedVersions(UsedImageList usedImages)
		{
			for (int i=0;i<usedImages.Count;i++)
			{
				// the page version is the start of PageIdentity (UsedImage.GetPageIdentity); only this site's pages are known
				NameValueCollection page = HttpUtility.ParseQueryString(usedImages[i].PageIdentity);
				// A missing or unparsable id or workid falls back to 0.
				int pageId=StringUtil.ToInt32(page["id"], 0);
				int workPageId=StringUtil.ToInt32(page["workid"], 0);
				// Entries of other sites are left untouched.
				if(usedImages[i].SitePrefix==SitePrefix && IsWorkPageDeleted(pageId, workPageId))
				{
					ClearUsedImages(pageId, workPageId, null);
					usedImages.RemoveAt(i);

					//remove all other used images stored for this workPage
					for (int j=i;j<usedImages.Count;j++)
					{
						if(usedImages[j].PageIdentity.StartsWith(GetPageIdentityPrefix(pageId, workPageId)) && usedImages[j].SitePrefix==SitePrefix)
						{
							usedImages.RemoveAt(j);j--;
						}
					}
					// Steps back so the outer loop re-reads index i, which now holds the next
					// unchecked entry. In the example, i becomes -1 and B at index 0 is checked
					// next.
					i--;
				}
			}
		}

		#endregion

		#region Epi methods
		/// <summary>
		/// A version counts as deleted when GetPage returns null. Any exception from GetPage is
		/// swallowed and also counts as deleted.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool IsWorkPageDeleted(int pageId, int workPageId)
		{
            EPiServer.Core.PageReference pageRef = new EPiServer.Core.PageReference(pageId, workPageId);
            EPiServer.Core.PageData pageData = null;
            try
            {
                pageData = EPiServer.Global.EPDataFactory.GetPage(pageRef);
            }
            catch
            {
            }
            return (pageData == null);
		}
		/// <summary>
		/// Repoints every row with OriginalId oldId to newId while leaving OldOriginalId as it was.
		/// GetUsedImages compares the two columns to tell moved rows from unmoved ones. Equal ids
		/// return true without a query.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool ChangeOriginalId(int oldId, int newId)
		{
			bool changed=false;
			if(oldId==newId)
			{
				return true;
			}

			string sql="Update IS_UsedImages Set OriginalId="+newId+" WHERE OriginalId = " + oldId;
			SqlConnection con = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(sql, con);

			try
			{
				con.Open();
				cmd.ExecuteNonQuery();
				changed=true;
			}
			catch (Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				con.Close();
			}
			return changed;
		}

		/// <summary>
		/// Runs the installation scripts found in folder against the ImageVault database through
		/// SqlUtil.
		/// </summary>
		public void UpdateDatbase(DirectoryInfo folder)
		{
			SqlUtil.RunInstallationScript(ImageVaultConnection, folder);
		}
		/// <summary>
		/// Reads the page's PublishedVersion from the CMS table tblPage. When no row matches,
		/// workPageId stays 0 and the result is false.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetPublishedWorkPageId(int PageId, out int workPageId)
		{
			bool gotId=false;
			workPageId=0;

			SqlConnection con = EpiServerConnection;
			string sql = "SELECT PublishedVersion FROM tblPage WHERE pkID = "+PageId;
			SqlCommand cmd= new SqlCommand(sql, con);
			
			try
			{
				con.Open();
				SqlUtil sqlHelper = new SqlUtil(cmd.ExecuteReader());
				if(sqlHelper.Read())
				{
					workPageId=sqlHelper.GetInt32("PublishedVersion");
					gotId=true;
				}
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				con.Close();
			}
			return gotId;
		}

		/// <summary>
		/// Stores a number property for one page version through the CMS procedure
		/// editSavePropertyNumber, with Override false. The reader from ExecuteReader isn't read;
		/// closing the connection in finally ends it.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool StorePropertyNumber(int pageId, int workPageId, int pageDefinitionId, int number)
		{
			bool done=false;

			SqlConnection con = EpiServerConnection;
			SqlCommand cmd= new SqlCommand("editSavePropertyNumber", con);
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add("@PageID", pageId);
			cmd.Parameters.Add("@WorkPageID", workPageId);
			cmd.Parameters.Add("@PageDefinitionID", pageDefinitionId);
			cmd.Parameters.Add("@Override", false);
			cmd.Parameters.Add("@Number", number);

			try
			{
				con.Open();
				cmd.ExecuteReader();
				done=true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				con.Close();
			}
			return done;
		}
		#endregion

		/// <summary>
		/// Defaults to not loading metadata.
		/// </summary>
		public bool GetImageListImages(int ImageListId, DataObjectList images)
		{
			return GetImageListImages(ImageListId, images, false);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetImageListImages(int ImageListId, DataObjectList images, bool populateMetaData )
		{
			bool ok=false;
			// The INNER JOIN on metadata 1 leaves out images with no row for that metadata, and
			// the INNER JOIN on albums leaves out images without a matching album. The LEFT JOIN
			// keeps images that lack format information. Rows come ordered by album name, then
			// metadata 1 value, then id.
			string sql="SELECT IS_MetaDataLinkDataObjects.MetaDataValue AS MetaDataDefaultValue, IS_Albums.AlbumName, IS_DataObjects.Type_id, IS_DataObjects.Flag, IS_DataObjects.DataObject_id, IS_DataObjects.Album_id, IS_DataObjects.Username, IS_DataObjects.DateAdded, IS_DataObjects.Name, IS_DataObjects.Path, " +
                       "f.Format, f.Width, f.Height, f.FileSize, f.Depth, f.Resolution, f.ColorSpace, f.Extension, f.Drawable, f.ContainsColorProfile " +
                       "FROM IS_ImageListImages " +
                       "INNER JOIN IS_DataObjects ON IS_ImageListImages.DataObjectId = IS_DataObjects.DataObject_id " +
                       "LEFT JOIN IS_FormatInformations f ON f.DataObject_id = IS_DataObjects.DataObject_id " +
                       "INNER JOIN IS_MetaDataLinkDataObjects ON IS_MetaDataLinkDataObjects.DataObject_id = IS_DataObjects.DataObject_id AND IS_MetaDataLinkDataObjects.MetaData_id = 1 " +
                       "INNER JOIN IS_Albums ON IS_DataObjects.Album_id = IS_Albums.Album_id " +
                       "WHERE IS_ImageListImages.ImageListId=" + ImageListId +
                       " ORDER BY IS_Albums.AlbumName,IS_MetaDataLinkDataObjects.MetaDataValue, IS_DataObjects.DataObject_id";

			SqlConnection con = ImageVaultConnection;
			SqlCommand cmd= new SqlCommand(sql, con);

			try
			{
				con.Open();
				SqlUtil sqlHelper = new SqlUtil(cmd.ExecuteReader());
				while(sqlHelper.Read())
				{
                    DataObject temp = ReadDataObject(sqlHelper, -1);

					images.Add(temp);
				}
				
				// The reader is closed before PopulateMetaData runs, so the connection holds no
				// open reader during that step.
				sqlHelper.Close();
				
				if(populateMetaData)
				{
					PopulateMetaData(images, false);
				}
				ok=true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				con.Close();
			}
			return ok;
		}

		/// <summary>
		/// Gets all metdata for the choosen page
		/// </summary>
		/// <param name="pageId">The page, can be >0 otherwise the results will be wrong</param>
		/// <param name="metaData">The list to store the metadata in</param>
		/// <returns>True if successful</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetSelectedMetaData(int pageId, int workPageId, int pageDefinitionId, MetaDataList metaData)
		{
			bool ok=false;

			// Collects the metadata ids chosen for the image list of one page version and property
			// definition, ordered by metadata name.
			string sql=	"SELECT IS_ImageListMetaData.MetaDataId " +
						"FROM IS_ImageListMetaData " +
							"INNER JOIN IS_MetaData ON IS_MetaData.MetaData_Id = IS_ImageListMetaData.MetaDataid " +
							"INNER JOIN IS_ImageLists ON IS_ImageLists.ImageListId = IS_ImageListMetaData.ImageListId " +
						"WHERE IS_ImageLists.PageId=" + pageId + 
						" AND IS_ImageLists.WorkPageId = " + workPageId + 
                        " AND IS_ImageLists.PageDefinitionId=" + pageDefinitionId +
						" ORDER BY IS_MetaData.MetaData";

			SqlConnection con = ImageVaultConnection;
			SqlCommand cmd= new SqlCommand(sql, con);

			try
			{
				con.Open();
				SqlUtil sqlHelper = new SqlUtil(cmd.ExecuteReader());
				while(sqlHelper.Read())
				{
					//to get databound in the template we need the meta with values
					//so we get it from the MDL list instead of from the db
					int metaDataId=sqlHelper.GetInt32("MetaDataId");
					// Ids not found in this.MetaData are skipped, so the result can be shorter
					// than the query's row count.
					MetaData temp = this.MetaData.GetMetaDataByMetaDataId(metaDataId);
					if(temp!=null)
					{
						metaData.Add(temp);
					}
				}
				ok=true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				con.Close();
			}
			return ok;
		}

		#region Global Settings

		/// <summary>
		/// Settings is cleared before the query, so a failure leaves it empty or partly filled. The
		/// ref parameter itself is never reassigned.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetGlobalSettings(ref GlobalSettings settings)
		{
			bool done = false;
			settings.Clear();
			string sql = "SELECT [Key],[Value] FROM IS_GlobalSettings";
			SqlConnection con = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(sql, con);
            try
            {
                con.Open();
                SqlUtil sqlHelper = new SqlUtil(cmd.ExecuteReader());
                while (sqlHelper.Read())
                {
                    settings[sqlHelper.GetString("key")] = sqlHelper.GetString("value");
                }
                sqlHelper.Close();
                done = true;
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
			finally
			{
				con.Close();
			}
			return done;
		}

		/// <summary>
		/// Writes one key through spUpdateGlobalSettings.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool SetGlobalSetting(string key, string value)
		{
			bool done=false;

			SqlConnection con = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand("spUpdateGlobalSettings", con);
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add("@key", key);
			if (value == null)
			{
				// A null value needs an explicit type and DBNull.Value; a parameter holding a C#
				// null would count as not supplied.
				cmd.Parameters.Add("@value", SqlDbType.VarChar).Value = DBNull.Value;
			}
			else
			{
				cmd.Parameters.Add("@value", value);
			}

			try
			{
				con.Open();
				cmd.ExecuteNonQuery();
				done=true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				con.Close();
			}
			return done;
		}

		#endregion

        #region error handling

		private void ReportError(Exception ex)
		{
			ReportError(ex, null);
		}
		/// <summary>
		/// When LogErrorInEventLog is set, writes an error entry under the "ImageVault" source: the
		/// message line first, then the exception's message and stack trace. Afterwards it throws
		/// whenever it has something to report. With message set it throws a new Exception wrapping
		/// ex; otherwise it rethrows ex. With both null it returns quietly.
		/// </summary>
		private void ReportError(Exception ex, string message)
		{
			if(LogErrorInEventLog)
			{
				string msg="";
				if(message!=null)msg+=message+"\n";
				if(ex!=null)msg+=ex.Message +"\n" +ex.StackTrace;
				if(msg.Length>0)
				{
					using(EventLogUtil eventLog = new EventLogUtil("ImageVault"))
						eventLog.WriteEntry(msg, System.Diagnostics.EventLogEntryType.Error);
				}
			}

			if(message!=null)
			{
				throw new Exception(message, ex);
			}
			else if(ex!=null)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// Appends one line only when EnableFileLogg is set. StreamWriter with append true creates
		/// the file if needed, and any IO error is swallowed.
		/// </summary>
		private void WriteToFileLogg(string filename, string message)
		{
			if(EnableFileLogg)
			{
				try
				{
					StreamWriter sw=new StreamWriter(filename, true);
					sw.WriteLine(message);
					sw.Close();
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// This method is more or less for debugging purpouses.
		/// Be careful when using this method because it will throw away any exceptions if the file can't be accessed!!
		/// </summary>
		/// <param name="filename">A full path to the file to store the string in</param>
		/// <param name="message">A human readble message</param>
		[Obsolete("This method is not obsolete, but should be used with extreme precaution since it will always try writing information to the specified file! Use ONLY for temporary debugging, and remove all calls ASAP!",false)]
		public void WriteStuffToFile(string filename, string message)
		{
			// Writes whether or not EnableFileLogg is set. AppendText creates the file when
			// missing, and errors are swallowed.
			try
			{
				FileInfo fi = new FileInfo(filename);
				StreamWriter sw = fi.AppendText();
				sw.WriteLine(message);
				sw.Close();
			}
			catch
			{}
		}
		#endregion

		#region Send Mail

		/// <summary>
		/// Users for whom GetEPiUserData returns null are skipped, and GetEPiUserData is called
		/// twice for each kept user. With no recipients left, &amp;&amp; short-circuits and false
		/// is returned without sending.
		/// </summary>
		public bool SendMail(UserList users, string mailSubject, string mailBody)
		{
			ArrayList arr=new ArrayList();
			foreach (User id in users)
			{
				if(GetEPiUserData(id)!=null)
				{
					arr.Add(GetEPiUserData(id));
				}
			}
			return arr.Count>0 && EPiUtil.SendMail((EPiServer.Personalization.PersonalizedData[])arr.ToArray(typeof(EPiServer.Personalization.PersonalizedData)),  EmailFromAdress, mailSubject, mailBody);
		}

		
		/// <summary>
		/// The user data is passed on as returned, without a null check.
		/// </summary>
		public bool SendMail(User user, string mailSubject, string mailBody)
		{
			return EPiUtil.SendMail(GetEPiUserData(user),  EmailFromAdress, mailSubject, mailBody);
		}

		#endregion

		#region ImageService
		/// <summary>
		/// Builds a new proxy on every call, pointed at ImageService.asmx under Instance.WS. It
		/// uses the credentials of the current security context.
		/// </summary>
		public static ImageService GetImageService()
		{
			ImageService ws=null;
            ws = new ImageService();
			ws.Url=Instance.WS + "/ImageService.asmx";
			ws.Credentials=CredentialCache.DefaultCredentials;
			return ws;
		}
		#endregion

		#region Temp

		/// <summary>
		/// Returns the number of files deleted; removed folders aren't counted.
		/// </summary>
		public int CleanUpTempFiles()
		{
			return CleanUpTempFiles(TempImageFolder);
		}

		private int CleanUpTempFiles(DirectoryInfo di)
		{
			int deleted=0;
			// The StartsWith check keeps the recursion inside TempImageFolder; a folder outside it
			// returns 0.
			if(di.Exists && di.FullName.StartsWith(TempImageFolder.FullName))
			{
				FileInfo[] files = di.GetFiles();
				foreach (FileInfo file in files)
				{
				    // Goes by creation time: at noon, a file created at 11:59 the previous day is
				    // deleted and one created at 12:01 is kept. A file that can't be deleted is
				    // skipped and not counted.
				    if(file.CreationTime <DateTime.Now.AddDays(-1))
                    {
                        try
                        {
                            file.Delete();
                            deleted++;
                        }
                        catch
                        {
                        }
                    }
				}
				DirectoryInfo[] folders = di.GetDirectories();
				foreach (DirectoryInfo folder in folders)
				{
					deleted+=CleanUpTempFiles(folder);
				}
				// A subfolder that ends up with no files and no folders is deleted too; a failure
				// there is ignored.
				if(di!=TempImageFolder && DirectoryIsEmpty(di))
				{
					try{di.Delete();}
					catch{}
				}
			}
			return deleted;
		}

		/// <summary>
		/// A missing directory counts as not empty, so no delete is tried on it.
		/// </summary>
		private bool DirectoryIsEmpty(DirectoryInfo directory)
		{
			if(directory.Exists)
			{
				FileInfo[] files = directory.GetFiles();
				DirectoryInfo[] dirs = directory.GetDirectories();
				return ((files==null || files.Length==0) && (dirs==null || dirs.Length==0));
			}
			return false;
		}


		/// <summary>
		/// Deletes the user's folder under TempImageFolder, with all its contents, once
		/// IsReadyToDeleteTempFolder agrees. Read-only flags are cleared first on files directly in
		/// the folder, because a recursive delete fails on read-only files; files in subfolders
		/// keep their flags. Errors are rethrown wrapped, with a message, by ReportError.
		/// </summary>
		public void CleanUpTemp(User user)
		{
			DirectoryInfo fi = new DirectoryInfo(Path.Combine(TempImageFolder.FullName, user.Name));
			if(IsReadyToDeleteTempFolder(user))
			{
				fi.Refresh();
				if(fi.Exists)
				{
					try
					{
						foreach (FileInfo file in fi.GetFiles())
						{
							if ((file.Attributes & FileAttributes.ReadOnly) > 0)
							{
								file.Attributes &= ~FileAttributes.ReadOnly;
							}
						}
						fi.Delete(true);
					}
					catch(Exception ex)
					{
						ReportError(ex, "Exception in DataFactory.CleanUpTemp: " + ex.Message);
					}
				}
			}
		}

		private bool IsReadyToDeleteTempFolder(User user)
		{
			// MAX over no matching rows still returns one row of NULLs, so a user without sessions
			// gets true. The name is used as a LIKE pattern, so % or _ in it also matches other
			// ids.
			string sql = "SELECT MAX(LastLogon) AS MaxLastLogon, MAX(LastAccessed) AS MaxLastAccessed " + 
					     "FROM IS_Users INNER JOIN IS_UserSessions ON IS_Users.[User_ID] = IS_UserSessions.[User_ID] " + 
						 "WHERE IS_Users.[ID] LIKE @ID";

			SqlConnection con = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(sql, con);
			cmd.Parameters.Add("@ID", user.Name);

			// There is no catch here: a database error reaches CleanUpTemp's caller unchanged
			// after the connection is closed.
			try
			{
				con.Open();
				SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());

				if(sqlUtil.Read())
				{
					NullableDateTime ldt = sqlUtil.GetNullableDateTime("MaxLastAccessed");
					if(ldt.IsNull)return true;
					else
					{
						//Check if the temp timeout has passed since the user's last access
						TimeSpan ts = DateTime.Now.Subtract(ldt.DateTime);
						// TempTimeout is in minutes: with 30 and a last access 45 minutes ago, the
						// folder may be deleted; with a last access 20 minutes ago, it stays.
						return (ts.TotalMinutes >= TempTimeout);
					}
				}
			}
			finally
			{
				con.Close();
			}
			return true;
		}
		#endregion

		#region Logon/Logoff
		/// <summary>
		/// spLogon records the session and returns the user's identity id. The id is checked by
		/// resolving its name, then the user's group links are rebuilt. Errors are rethrown by
		/// ReportError.
		/// </summary>
		public bool Logon(User currentUser, string SessionID)
		{
			//Update/add user
			SqlCommand cmd= new SqlCommand("spLogon", ImageVaultConnection);
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add("@ID", currentUser.Name);
			cmd.Parameters.Add("@SessionID", SessionID);

			try
			{
				int id = SqlUtil.GetScalarIntValue(cmd);

				// A missing name for the returned id becomes an ApplicationException, which the
				// catch passes to ReportError.
				string id2 = GetIdentityName(id);
				if(id2==null)
				{
					throw new ApplicationException("User with id " + id +" couldn't be found in the db.");
				}

				//Clear & add user groups
				AddUserGroups(currentUser);
				return true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			return false;
		}

		/// <summary>
		/// spClearUsersGroups first removes all of the user's group links, then spAddUserGroup runs
		/// once per role from ISecurity.GetUserRoles. A failure midway leaves the links cleared and
		/// only partly re-added, and is rethrown wrapped with a message.
		/// </summary>
		private void AddUserGroups(User currentUser)
		{
			SqlConnection con = ImageVaultConnection;
			try
			{
				SqlCommand cmd= con.CreateCommand();
				cmd.CommandType=CommandType.StoredProcedure;

				cmd.CommandText="spClearUsersGroups";
				cmd.Parameters.Add("@UserID", GetIdentityId(currentUser));

				con.Open();

				cmd.ExecuteNonQuery();
				// The same command is reused, so the first procedure's parameters are cleared
				// before the second is set up. @GroupID is then given a new value for each role.
				cmd.Parameters.Clear();

				cmd.CommandText="spAddUserGroup";
				cmd.Parameters.Add("@UserID", GetIdentityId(currentUser));
				SqlParameter groupId = cmd.Parameters.Add("@GroupID", SqlDbType.Int);


				UserList ids = ISecurity.GetUserRoles(currentUser.Name);
				for (int i=0;i<ids.Count;i++)
				{
					User group = (User)ids[i];
					//Group didn't exist when user was added, get or add it now
					groupId.Value=GetIdentityFromEPiID(0, group.Name,Se.Beldavia.EPiServer.Data.IdentityType.Group).SID;
					cmd.ExecuteNonQuery();
				}
				cmd.Dispose();
				cmd=null;
			}
			catch(Exception ex)
			{
				ReportError(ex, "Exception updating users groups");
			}
			finally
			{
				//Save and release the connection
				con.Close();
				con.Dispose();
				con=null;
			}
		}
		
		/// <summary>
		/// Maps the session to an identity id through spIsLoggedOn, then to a name through
		/// GetIdentityName.
		/// </summary>
		public string GetLoggedOnUserId(string sessionId)
		{
			SqlCommand cmd= new SqlCommand("spIsLoggedOn", ImageVaultConnection);
			cmd.CommandType=CommandType.StoredProcedure;

			cmd.Parameters.Add("@SessionID", sessionId);
				 
			try
			{
				return GetIdentityName(SqlUtil.GetScalarIntValue(cmd));
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			return null;
		}
		#endregion

		#region Files

		/// <summary>
		/// A temp file is a new unique name in the user's upload folder that keeps the original
		/// file's extension.
		/// </summary>
		public FileInfo GetTempFile(User user, string originalFilename)
		{
			return GetUploadFile(user, null, originalFilename);
		}

		/// <summary>
		/// GetUploadFileLock serializes callers, so two of them don't race when creating the folder
		/// or picking a new name. The user's folder is TempImageFolder plus the user name and is
		/// created if missing.
		/// </summary>
		public FileInfo GetUploadFile(User user, string uploadId, string filename)
		{
			lock(GetUploadFileLock)
			{
				DirectoryInfo di = new DirectoryInfo(Path.Combine(TempImageFolder.FullName, user.Name));
				FileInfo fi=null;
                if (!di.Exists)
                {
                    di.Create();
                }

				if(uploadId==null)
				{
					//Create a new temp file
					string extention=null;
					if(filename!=null)
					{
						// The extension runs from the last dot: "photo.jpg" gives ".jpg",
						// "a.tar.gz" gives ".gz", and a name without a dot gives null.
						int i = filename.LastIndexOf(".");
						if(i>=0)
						{
							extention = filename.Substring(i);
						}
					}
					fi = IOUtil.GetNewUniqueFileInfo(di, 20, extention);
				}
				else
				{
					//Upload file (or actully an old temp file)
					fi = new FileInfo(di.FullName+"/"+uploadId);
					// The trailing separator makes the prefix test exact. For folder ...\bob, a
					// path resolving into ...\bob2 fails the test, and an uploadId such as "..\x"
					// that resolves out of the folder throws ArgumentException.
					string uploadFolder = di.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
					if(!fi.FullName.StartsWith(uploadFolder, StringComparison.OrdinalIgnoreCase))
					{
						throw new ArgumentException("Upload file " + uploadId + " is not located in the upload folder");
					}
					if(!fi.Exists)
					{
						throw new System.IO.IOException("Upload file " + fi.FullName + " doesn't exist");
					}
				}
				return fi;
			}
		}
		/// <summary>
		/// Folders sit under ImagePath, except ShoppingOrder, which uses ShoppingOrderPath. The id
		/// is used only for Converted and ShoppingOrder, and the user only for Temporary.
		/// </summary>
		public string GetFolderPath(ImageStorageTypes type, User user, int id)
		{
			switch (type)
			{
				case ImageStorageTypes.Original:
					return ImagePath;
				case ImageStorageTypes.Converted:
					return Path.Combine(Path.Combine(ImagePath, "ConversionFormats"), id.ToString());
				case ImageStorageTypes.Edited:
					return Path.Combine(ImagePath, "Edited");
				case ImageStorageTypes.External:
					return Path.Combine(ImagePath, "External");
				case ImageStorageTypes.Temporary:
					return Path.Combine(Path.Combine(ImagePath, "Temp"), user.Name);
				case ImageStorageTypes.ShoppingOrder:
					return Path.Combine(ShoppingOrderPath, id.ToString());
                case ImageStorageTypes.Extensions:
                    return Path.Combine(ImagePath, "Extensions");
                default:
					throw new System.NotSupportedException("ImageStorageType " + type + " is not supported");
			}
		}
		/// <summary>
		/// These overloads fill in a null user and id 0 for the full GetFile.
		/// </summary>
		internal FileInfo GetFile(string filename, ImageStorageTypes type)
		{
			return GetFile(filename, type, null, 0);
		}

		public FileInfo GetFile(string filename, ImageStorageTypes type, User user)
		{
			return GetFile(filename, type, user, 0);
		}

		internal FileInfo GetFile(string filename, ImageStorageTypes type, int id)
		{
			return GetFile(filename, type, null, id);
		}

		/// <summary>
		/// A filename that already exists as a path is used as is. Otherwise it is joined to the
		/// type's folder and checked by ValidatePath first. Either way, a file that doesn't exist
		/// throws ArgumentException instead of returning null.
		/// </summary>
		public FileInfo GetFile(string filename, ImageStorageTypes type, User user, int id)
		{
			FileInfo fi;
			if(System.IO.File.Exists(filename))
			{
				fi=new FileInfo(filename);
			}
			else
			{
				string folder = GetFolderPath(type, user, id);
				ValidatePath(folder, Path.Combine(folder, filename));
				fi=new FileInfo(Path.Combine(folder, filename));
			}

			if(!fi.Exists) throw new ArgumentException("File " + fi.FullName + " does not exist");
			return fi;
		}
		/// <summary>
		/// Returns null when the history id is unknown. Otherwise it returns the entry's file from
		/// the originals folder, and GetFile throws if that file is absent.
		/// </summary>
		internal FileInfo GetHistoryFile(DataObject original, int historyId)
		{
			DataObjectHistory dh = original.History.GetByHistoryId(historyId);
			if(dh==null)
			{
				return null;
			}
			FileInfo fi = GetFile(dh.Filename, ImageStorageTypes.Original);
			return fi;
		}
		#endregion
	}
}
