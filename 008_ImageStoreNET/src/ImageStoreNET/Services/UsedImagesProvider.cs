/*
 * Keeps the IS_UsedImages table, which records which image URLs each page uses under a site
 * prefix, in step with page content, and deletes stored image files once no row refers to them.
 * Incoming URL lists are parsed into UsedImage entries by BuildUsedImagesList, then compared with
 * the stored rows by InnerUpdateUsedImagesInfo, which inserts new rows and can delete stale ones.
 * Every removal goes through InnerRemoveUsedImagesInfo, which deletes files before rows.
 * Synchronized methods lock on the instance, and their nested calls re-enter the same lock.
 */
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using Se.AlteTec.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Services
{

	public class UsedImagesProvider
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(UsedImagesProvider));
		
		/// <summary>
		/// Each page key is handled even after an earlier key fails; with removeOldRecord false,
		/// existing rows are only added to and never deleted.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool AddUsedImagesInfo(string sitePrefix, Dictionary<string, IEnumerable<string>> usedImagesInfo)
		{
			bool result = true;
			foreach (string key in usedImagesInfo.Keys)
			{
				IEnumerable<string> images = usedImagesInfo[key];
				var list = BuildUsedImagesList(sitePrefix, key, images);

				// An unparsable URL is dropped by BuildUsedImagesList, so a shorter list signals
				// that not every image was recorded.
				bool allImagesSaved = (list.Count == images.Count());

				bool ok = InnerUpdateUsedImagesInfo(sitePrefix, key, list, false);

				if (!allImagesSaved || !ok)
				{
					result = false;
				}
			}

			return result;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool UpdateUsedImagesInfo(string sitePrefix, string pageIdentity, IEnumerable<string> usedImagesUrls)
		{
			// The database update still runs when some URLs could not be parsed; the method then
			// reports false even if the update succeeded.
			var currentRecord = BuildUsedImagesList(sitePrefix, pageIdentity, usedImagesUrls);

			bool allImagesSaved = (currentRecord.Count == usedImagesUrls.Count());

			bool ok = InnerUpdateUsedImagesInfo(sitePrefix, pageIdentity, currentRecord, true);

			if (allImagesSaved)
			{
				return ok;
			}

			return false;
		}

		/// <summary>
		/// The given list is passed straight through, so entries that match stored rows are removed
		/// from the caller's list during the diff.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool UpdateUsedImagesInfo(string sitePrefix, string pageIdentity, UsedImageList usedImages)
		{
			return InnerUpdateUsedImagesInfo(sitePrefix, pageIdentity, usedImages, true);
		}

		/// <summary>
		/// A null list tells InnerRemoveUsedImagesInfo to remove every row and eligible file whose
		/// PageIdentity starts with pageIdentity.
		/// </summary>
		public bool ClearUsedImagesInfo(string sitePrefix, string pageIdentity)
		{
			return InnerRemoveUsedImagesInfo(sitePrefix, pageIdentity, null);
		}

		/// <summary>
		/// Deletes rows by original image id only, without touching files; errors are logged and
		/// rethrown, so the result is never false.
		/// </summary>
		public bool RemoveUsedImagesInfo(int dataObjectId)
		{
			string sql = "DELETE FROM IS_UsedImages WHERE OriginalId = " + dataObjectId;
			try
			{
				DataFactory.Instance.ExecuteSql(sql);
				return true;
			}
			catch (Exception ex)
			{
				ErrorHandler.Log(ex);
				throw;
			}
		}

		/// <summary>
		/// Entries for other site prefixes are skipped; entries whose page is deleted, and is not a
		/// system page, have their page data cleared and are pruned from the list.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void TryRemoveUsedImagesInfo(UsedImageList usedImages)
		{
			for (int i = 0; i < usedImages.Count; i++)
			{
				if (usedImages[i].SitePrefix != DataFactory.Instance.SitePrefix)
					continue;

				string pageIdentity = usedImages[i].PageIdentity;

				if (!DataFactory.Instance.IPage.IsSystemPage(pageIdentity) && DataFactory.Instance.IPage.IsPageDeleted(pageIdentity))
				{
					ClearUsedImagesInfo(DataFactory.Instance.ISecurity.SitePrefix(), pageIdentity);
					// After removing index i, later entries for the same page are removed too, and
					// i is stepped back so the element that slid into position i is checked next.
					usedImages.RemoveAt(i);

					// Remove all duplicates turned up now
					for (int j = i; j < usedImages.Count; j++)
					{
						if (usedImages[j].PageIdentity == pageIdentity && usedImages[j].SitePrefix == DataFactory.Instance.ISecurity.SitePrefix())
						{
							usedImages.RemoveAt(j);
							j--;
						}
					}
					i--;
				}
			}
		}

		/// <summary>
		/// Because the page match is a prefix match, several page identities can come back, each
		/// with its own list of URLs.
		/// </summary>
		public Dictionary<string, List<string>> GetUsedImages(string sitePrefix, string pageIdentity)
		{
			if (string.IsNullOrEmpty(sitePrefix))
			{
				throw new Exception("Site Prefix is missing");
			}

			var usedImages = InnerGetUsedImages(sitePrefix, pageIdentity);

			var returnValue = new Dictionary<string, List<string>>();

			foreach (UsedImage item in usedImages)
			{
				if (!returnValue.ContainsKey(item.PageIdentity))
				{
					returnValue.Add(item.PageIdentity, new List<string>());
				}

				returnValue[item.PageIdentity].Add(item.Url);
			}

			return returnValue;
		}
		
		/// <summary>
		/// Only stored rows whose Url equals one of imageUrls exactly are removed; if none match,
		/// the empty list makes the removal return true without deleting anything.
		/// </summary>
		public bool RemoveUsedImagesInfo(string sitePrefix, string pageIdentity, IEnumerable<string> imageUrls)
		{
			var savedImages = InnerGetUsedImages(sitePrefix, pageIdentity);
			var imagesToRemove = new UsedImageList();

			foreach (UsedImage image in savedImages)
			{
				if (imageUrls.Contains(image.Url))
				{
					imagesToRemove.Add(image);
				}
			}

			return InnerRemoveUsedImagesInfo(sitePrefix, pageIdentity, imagesToRemove);
		}

		
		/// <summary>
		/// Parses the URL and writes it back with the new dimensions.
		/// </summary>
		public string GetNewUrl(string url, int width, int height)
		{
			var urlBuilder = UrlBuilder.ParseUrl(url);

			urlBuilder.Width = width;
			urlBuilder.Height = height;

			return urlBuilder.ToString();
		}

		#region GetUsageOfImage functions

		/// <summary>
		/// Defaults to rows whose current OriginalId equals the image id.
		/// </summary>
		public bool GetUsageOfImage(int dataObjectID, UsedImageList usedImages)
		{
			return GetUsageOfImage(dataObjectID, usedImages, UsedImageType.Original);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetUsageOfImage(int dataObjectID, UsedImageList usedImages, UsedImageType usedImageType)
		{
			bool retVal;
			// The "1=1" lets every case append an "AND" clause; a type not listed in the switch
			// returns all rows.
			string sqlQuery = "SELECT UsedImageId, PageIdentity, Url, SiteId FROM IS_UsedImages WHERE 1=1 ";

			switch (usedImageType)
			{
				case UsedImageType.NotOriginalUsed:
					sqlQuery += "AND OriginalId != " + dataObjectID + " AND OldOriginalId=" + dataObjectID + " ";
					break;
				case UsedImageType.Original:
					sqlQuery += "AND OriginalId = " + dataObjectID + " ";
					break;
				case UsedImageType.OriginalNotUsed:
					sqlQuery += "AND OriginalId = " + dataObjectID + " AND OldOriginalId != " + dataObjectID + " ";
					break;
				case UsedImageType.OriginalUsed:
					sqlQuery += "AND OriginalId = " + dataObjectID + " AND OldOriginalId = " + dataObjectID + " ";
					break;
				case UsedImageType.Used:
					sqlQuery += "AND OldOriginalId = " + dataObjectID + " ";
					break;
			}

			try
			{
				DataFactory.Instance.PrepareSqlUtil(sqlQuery, true, delegate(SqlUtil sqlUtil)
				{
					while (sqlUtil.Read())
					{
						// Each row is stored with dataObjectID as its original id, even in cases
						// where the stored OriginalId differs. Rows are appended to the caller's
						// list, which is not cleared first.
						usedImages.Add(new UsedImage(sqlUtil.GetInt32("UsedImageId"),
																					sqlUtil.GetString("PageIdentity"),
																					dataObjectID,
																					sqlUtil.GetString("Url"),
																					sqlUtil.GetString("SiteId")));
					}
				});
				retVal = true;
			}
			catch (Exception ex)
			{
				ErrorHandler.Log(ex);
				throw;
			}
			return retVal;
		}


		/// <summary>
		/// Stale entries for deleted pages are pruned, and their rows cleared, before counting, so
		/// usage from deleted pages does not count.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool IsImageInUse(int dataObjectID)
		{
			UsedImageList f = new UsedImageList();
			GetUsageOfImage(dataObjectID, f);

			TryRemoveUsedImagesInfo(f);

			bool hasUsage = f.Count > 0;

			return hasUsage;
		}
		#endregion


		/// <summary>
		/// Every entry gets UsedImageId -1 and the id parsed from its URL; URLs that cannot be
		/// parsed are logged and left out.
		/// </summary>
		internal virtual UsedImageList BuildUsedImagesList(string sitePrefix, string pageIdentity, IEnumerable<string> usedImagesUrls)
		{
			var result = new UsedImageList();

			foreach (string url in usedImagesUrls)
			{
				var urlBuilder = UrlBuilder.ParseUrl(url);

				if (urlBuilder == null)
				{
					ErrorHandler.Log(String.Format("The image url \"{0}\" could not be parsed.", url));
				}
				else
				{
					result.Add(new UsedImage(-1, pageIdentity, urlBuilder.Id, url, sitePrefix));
				}
			}

			return result;
		}

		/// <summary>
		/// Diffs the new list against the stored rows for the page. For example, with stored A,B
		/// and new B,C, B drops from both lists, C is inserted, and A is deleted only when
		/// removeOldRecord is true. A read failure returns false rather than throwing.
		/// </summary>
		private bool InnerUpdateUsedImagesInfo(string sitePrefix, string pageIdentity, UsedImageList usedImages, bool removeOldRecord)
		{
			UsedImageList dbUsedImages;

			try
			{
				dbUsedImages = InnerGetUsedImages(sitePrefix, pageIdentity);
			}
			catch
			{
				return false;
			}

			// First, remove matching ones from both lists
			for (int i = 0; i < dbUsedImages.Count; i++)
			{
				// For each db image, see if it corresponds to any of the new images
				UsedImage del = dbUsedImages[i];
				// The lookup receives the stored row's original id and url together with -1 as the
				// id, since new entries have no id yet.
				UsedImage que = usedImages.GetMatchingImage(-1, pageIdentity, del.OriginalId, del.Url);
				if (que != null)
				{
					// If it does, remove that and the new one as well
					usedImages.Remove(que);
					dbUsedImages.RemoveAt(i);
					i--;
				}
			}
			// Then add what is left
			if (!InnerAddUsedImagesInfo(usedImages))
			{
				return false;
			}
			// Finally, remove what was in the DB, but not used anymore
			if (removeOldRecord)
			{
				if (!InnerRemoveUsedImagesInfo(sitePrefix, pageIdentity, dbUsedImages))
				{
					return false;
				}
			}
			// Done
			return true;
		}

		/// <summary>
		/// Stops at the first failed insert, leaving earlier inserts in place.
		/// </summary>
		private bool InnerAddUsedImagesInfo(UsedImageList images)
		{
			for (int i = 0; i < images.Count; i++)
			{
				if (!InnerAddUsedImageInfo(images[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The procedure gets -1 as UsedImageId for a new row; failures are logged and rethrown, so
		/// false is never returned.
		/// </summary>
		internal virtual bool InnerAddUsedImageInfo(UsedImage image)
		{
			try
			{
				DataFactory.Instance.PrepareProcedure("spUpdateUsedImages", delegate(SqlCommand cmd)
				{
					cmd.Parameters.AddWithValue("@UsedImageId", -1);
					cmd.Parameters.AddWithValue("@SiteId", image.SitePrefix);
					cmd.Parameters.AddWithValue("@PageIdentity", image.PageIdentity);
					cmd.Parameters.AddWithValue("@OriginalId", image.OriginalId);
					cmd.Parameters.AddWithValue("@Url", image.Url);
					cmd.ExecuteNonQuery();
				});
				return true;
			}
			catch (Exception ex)
			{
				ErrorHandler.Log(ex);
				throw;
			}
		}

		/// <summary>
		/// Files are handled first because their check counts rows that still include the ones
		/// about to be deleted. A null list means remove all rows for the page; an empty list means
		/// remove nothing.
		/// </summary>
		private bool InnerRemoveUsedImagesInfo(string sitePrefix, string pageIdentity, UsedImageList unusedImages)
		{
			//first remove the files
			InnerRemoveUsedImageFiles(sitePrefix, pageIdentity, unusedImages);

			bool removeAll = false;
			if (unusedImages == null)
			{
				removeAll = true;
			}
			else if (unusedImages.Count < 1)
			{
				return true;
			}

			// The condition limits the delete to the given UsedImageId values, for example " AND
			// UsedImageId IN(3,7)".
			string condition = "";
			if (!removeAll)
			{
				string ids = "";
				foreach (UsedImage dbi in unusedImages)
				{
					if (ids.Length > 0)
					{
						ids += ",";
					}

					ids += dbi.UsedImageId;
				}

				condition = " AND UsedImageId IN(" + ids + ")";
			}

			return InnerRemoveUsedImagesInfoFromDatabase(sitePrefix, pageIdentity, condition);
		}

		/// <summary>
		/// PageIdentity is matched as a prefix, and an empty site prefix drops the site filter
		/// altogether.
		/// </summary>
		private bool InnerRemoveUsedImagesInfoFromDatabase(string sitePrefix, string pageIdentity, string condition)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("DELETE FROM IS_UsedImages WHERE PageIdentity like @PageIdentity + '%'");
			if (sitePrefix != "")
			{
				sb.Append(" AND SiteID = @SiteID");
			}
			sb.Append(condition);

			try
			{
				DataFactory.Instance.PrepareConnection((con) =>
					{
						using (SqlCommand cmd = new SqlCommand(sb.ToString(), con))
						{
							cmd.Parameters.AddWithValue("@PageIdentity", pageIdentity ?? "");
							if (sitePrefix != "")
							{
								cmd.Parameters.AddWithValue("@SiteID", sitePrefix ?? "");
							}
							cmd.ExecuteNonQuery();
						}
					});
			}
			catch (Exception ex)
			{
				ErrorHandler.Log(ex);
				throw;
			}

			return true;
		}

		/// <summary>
		/// Selects the URLs of the rows being removed, using the same filters as the delete, and
		/// decides for each one whether its stored file can go.
		/// </summary>
		private bool InnerRemoveUsedImageFiles(string sitePrefix, string pageIdentity, UsedImageList unusedImages)
		{
			bool removeAll = false;
			if (unusedImages == null)
			{
				removeAll = true;
			}
			else if (unusedImages.Count < 1)
			{
				return true;
			}

			string sql = "SELECT Url FROM IS_UsedImages WHERE PageIdentity like @PageIdentity + '%'";
			if (sitePrefix != "")
			{
				sql += " AND SiteID = @SiteID";
			}

			if (!removeAll)
			{
				string ids = "";
				foreach (UsedImage dbi in unusedImages)
				{
					if (ids.Length > 0)
					{
						ids += ",";
					}

					ids += dbi.UsedImageId;
				}

				sql += " AND UsedImageId IN(" + ids + ")";
			}

			try
			{
				DataFactory.Instance.PrepareConnection( (con) => 
					{
						using (SqlCommand cmd = new SqlCommand(sql, con))
						{
							cmd.Parameters.AddWithValue("@PageIdentity", pageIdentity ?? "");
							if (sitePrefix != "")
							{
								cmd.Parameters.AddWithValue("@SiteID", sitePrefix ?? "");
							}

							using (SqlUtil sqlUtil = new SqlUtil(cmd, true))
							{
								while (sqlUtil.Read())
								{
									string url = sqlUtil.GetString("Url");
									UrlBuilder ub = UrlBuilder.ParseUrl(url);
									if (ub != null)
									{
										#region Filepath and name have to be found.
										// Temporary storage and a zero storage type are skipped,
										// so those files are never deleted here.
										if (ub.StorageType != ImageStorageTypes.Temporary && ub.StorageType != 0)
										{
											FileInfo file = null;
											try
											{
												file = DataFactory.Instance.GetFile(ub.Filename, ub.StorageType, null, ub.ConversionFormatId);
											}
											catch (ArgumentException ae)
											{
												// A missing file is only logged at info level, and
												// the row is then skipped.
												if (Log.IsInfoEnabled)
													Log.Info("Could not find file before deleting it (" + ae.Message + ")");
											}

											if (file != null && file.Exists)
											{
												// Counts rows for the same original id whose Url
												// contains this file name; because these rows have
												// not been deleted yet, a count of one means the row
												// being removed is the file's only user.
												string updateQuery = "select COUNT(usedimageid) FROM IS_UsedImages where originalid = " + ub.Id + " AND Url LIKE '%' + @Filename + '%'";
												using (SqlCommand sc = new SqlCommand(updateQuery, con))
												{
													sc.Parameters.AddWithValue("@Filename", ub.Filename ?? "");
													using (SqlUtil sqluInner = new SqlUtil(sc, true))
													{
														if (sqluInner.Read())
														{
															// Är det bara den aktuella sidan använda filen? I så fall radera den!
															int usageCount = sqluInner.GetInt(0, 999);

															if (usageCount == 1)
															{
																if (Log.IsInfoEnabled)
																	Log.Info("Page " + pageIdentity + " is removed, hence the edited file " + file.FullName + " is deleted");

																DataFactory.DeleteFile(file, "InnerRemoveUsedImageFiles(" + sitePrefix + "," + pageIdentity + "), url=" + url);
															}
														}
													}
												}
											}
										}
										#endregion
									}
								}
							}
						}
					});
				return true;
			}
			catch (Exception ex)
			{
				ErrorHandler.Log(ex);
				throw;
			}
		}

		internal virtual UsedImageList InnerGetUsedImages(string sitePrefix, string pageIdentity)
		{
			var usedImages = new UsedImageList();
			var q = new Queue<string>(new []{"WHERE", "AND"});
			var sqlQuery = new StringBuilder("SELECT UsedImageId, PageIdentity, OriginalId, Url FROM IS_UsedImages");

			if (!string.IsNullOrEmpty(pageIdentity))
				sqlQuery.AppendFormat(" {0} PageIdentity like @PageIdentity + '%'", q.Dequeue());

			if (!string.IsNullOrEmpty(sitePrefix))
				sqlQuery.AppendFormat(" {0} SiteID = @SiteID", q.Dequeue());

			try
			{
				DataFactory.Instance.PrepareConnection((con) =>
				{
					using (SqlCommand cmd = new SqlCommand(sqlQuery.ToString(), con))
					{
						if (!string.IsNullOrEmpty(pageIdentity))
							cmd.Parameters.AddWithValue("@PageIdentity", pageIdentity);

						if (!string.IsNullOrEmpty(sitePrefix))
							cmd.Parameters.AddWithValue("@SiteID", sitePrefix);

						using (SqlUtil sqlUtil = new SqlUtil(cmd, true))
						{
							while (sqlUtil.Read())
							{
								// These entries carry no site prefix, because SiteId is not
								// selected.
								usedImages.Add(new UsedImage(sqlUtil.GetInt32("UsedImageId"),
																										sqlUtil.GetString("PageIdentity"),
																										sqlUtil.GetInt32("OriginalId"),
																										sqlUtil.GetString("Url")));
							}
						}
					}
				});
			}
			catch (Exception ex)
			{
				ErrorHandler.Log(ex);
				throw;
			}

			return usedImages;
		}
	}
}
