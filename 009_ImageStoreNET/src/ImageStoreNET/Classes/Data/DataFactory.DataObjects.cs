/*
 * Handles the data objects (image files with their format, category and metadata rows) kept in the
 * SQL Server database: it checks a user's rights under an album, searches and loads objects, and
 * deletes them. Queries are built as SQL text by appending AND conditions to a base SELECT.
 * Free-text search values are passed as SqlParameters collected by AddQueryParameter, while
 * numeric ids and id lists are concatenated into the text. GetImages runs its main query and then
 * reuses the same query text, wrapped as a derived table, to load categories and metadata on the
 * same open connection. Methods marked Synchronized lock on the DataFactory instance, so those
 * calls run one at a time per instance.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;


using Se.Beldavia.EPiServer.Data;
using Se.AlteTec.Data;
using ImageStoreNET.CMS.Data;


namespace ImageStoreNET.Classes.Data
{
public partial class DataFactory
{
	/// <summary>
	/// Returns true when the user's own or group rights give a non-zero value on any album inside
	/// the subtree of any direct child of albumID. It returns false when there is no such row or
	/// every CombinedRights value is null or zero.
	/// </summary>
	public bool HaveRightsBelowAlbum(User user, int albumID)
	{
		bool haveRights = false;

		// Nested-set self-join: t1 matches t2 itself and every album whose lft/rgt range lies
		// inside t2's range, so t1 covers the whole subtree under t2.
		string retValue = @"SELECT DISTINCT 
				ISNULL(userRights.Rights,0)|ISNULL(groupRights.[Rights],0) as CombinedRights 
			FROM IS_Albums as t1 INNER JOIN IS_Albums as t2 ON 
				t1.lft>=t2.lft AND t1.rgt<=t2.rgt ";

		// Get all groups of user.
		string groupList = "";
		// Role names are turned into identity ids, and ids of zero or less are dropped. For
		// example, roles resolving to 3, 0 and 7 keep only 3 and 7.
		ArrayList groups = new ArrayList();
		UserList userGroups = ISecurity.GetUserRoles(user.Name);
		for (int i = 0; i < userGroups.Count; i++)
		{
			int groupId = GetIdentityId(userGroups[i]);
			if (groupId > 0)
			{
				groups.Add(groupId);
			}
		}

		// SQL Server rejects an empty IN() list, so a single placeholder id is needed when no
		// group resolved.
		if (groups.Count == 0)
		{
			groupList = "0"; // Set to zero to get no rows.
		}
		else //Create comma separated list of all group id's.
		{
			// Builds the IN list without a trailing comma; for example, groups 3 and 7 give "3,7".
			for (int i = 0; i < groups.Count; i++)
			{
				groupList += groups[i];
				if (i + 1 < groups.Count)
				{
					groupList += ",";
				}
			}
		}


		// User rights and group rights are left-joined per subtree album t1, and ORed in the
		// SELECT. Only subtrees whose root t2 has albumID as its direct parent are considered.
		retValue += @"	left join (SELECT Album_id, Rights FROM IS_ImageStoreUsers 
							WHERE User_ID = " + GetIdentityId(user) + @") as userRights 
						on userRights.Album_id = t1.Album_id 
					left join (SELECT Album_id, Rights FROM IS_ImageStoreGroups 
							WHERE Group_id IN(" + groupList + @")) as groupRights
						on groupRights.Album_ID = t1.Album_id 
			 WHERE t2.ParentAlbumID = " + albumID;

		// The ORed rights are masked with 31, so only rows with at least one of the five lowest
		// bits set pass.
		retValue += "AND ((ISNULL(userRights.Rights,0)|ISNULL(groupRights.[Rights],0)&" + 31 + @")>0) ";

		SqlConnection conn = this.ImageVaultConnection;
		System.Data.SqlClient.SqlDataReader reader = null;

		try
		{
			SqlCommand command = conn.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = retValue;

			conn.Open();
			reader = command.ExecuteReader();

			while (reader.Read())
			{
				// The column is read as a byte. Reading stops at the first non-null positive
				// value, because one match is enough.
				if (!reader.IsDBNull(0) && reader.GetByte(0) > 0)
				{
					haveRights = true;
					break;
				}
			}
		}
		catch (Exception e)
		{
			throw e;
		}
		finally
		{
			// The reader is closed before the connection, and the connection is closed and
			// disposed whether or not the query failed.
			if (reader != null)
			{
				reader.Close();
				reader = null;
			}

			conn.Close();
			conn.Dispose();
			conn = null;
		}

		return haveRights;
	}

	/// <summary>
	/// Turns a single category id into a one-element CategoryList. An id that GetCategoryById does
	/// not find leaves the list null, which means no category filter rather than no results.
	/// </summary>
	public DataObjectList GetImages(int albumId, ArchiveSearchOptions archivedOption, int categoryId, bool populateCategories, bool populateMetadata, int userId, User searchingUser, bool recursive)
	{
		Category category = this.Categories.GetCategoryById(categoryId);
		CategoryList categoryList = null;
		if (category != null)
		{
			categoryList = new CategoryList(category);
		}
		return GetImages(albumId, archivedOption, null, categoryList, SearchConditions.None, null, null, populateCategories, populateMetadata, userId, searchingUser, recursive);
	}

	/// <summary>
	/// Passes a null added-by string with AddedBySearchOptions.Invalid, which switches off the
	/// added-by block in the full overload.
	/// </summary>
	public DataObjectList GetImages(int albumId, ArchiveSearchOptions archivedOption, string searchString, CategoryList categories, SearchConditions categorySearchCondition, MetaDataList metaData, IptcKeyList iptcOptions, bool populateCategories, bool populateMetadata, int userId, User searchingUser, bool recursive)
	{
		return GetImages(albumId, archivedOption, searchString, categories, categorySearchCondition, metaData, iptcOptions, null, AddedBySearchOptions.Invalid, populateCategories, populateMetadata, userId, searchingUser, recursive);
	}

	/// <summary>
	/// Returns null when no album condition applies to the searching user, or when an added-by
	/// search resolves to no users. It returns an empty list when nothing matches. On a database
	/// error it reports the error and returns whatever was built so far: null if the failure came
	/// before the list existed, otherwise a possibly partial list.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public DataObjectList GetImages(int albumId, ArchiveSearchOptions archivedOption, string searchString, CategoryList categories, SearchConditions categorySearchCondition, MetaDataList metaData, IptcKeyList iptcOptions, string addedBySearchString, AddedBySearchOptions addedBySearchOption, bool populateCategories, bool populateMetadata, int userId, User searchingUser, bool recursive)
	{
		DataObjectList retValue = null;
		
		string addedByConditions = null;
		string albumCondition = null;
		ArrayList queryParameters = new ArrayList();
		
		// For albumId -1, a system user or a user with UploadAlbumAdmin rights sees every object
		// with a NULL album. A user with only UploadAlbumRight sees just their own, because userId
		// is overwritten. Anyone else leaves albumCondition null, and the method returns null.
		if (albumId == -1)
		{
			if (IsSystemUserName(searchingUser.Name) || GetEffectiveRights(RightsType.UploadAlbumAdmin, searchingUser).Value > 0)
			{
				albumCondition = " IS NULL ";
			}
			else if (GetEffectiveRights(RightsType.UploadAlbumRight, searchingUser).Value > 0)
			{
				albumCondition = " IS NULL ";
				userId = GetIdentityId(searchingUser);
			}
		}
		else
		{
			// System users skip rights checks: any albumId of zero or less except -1 matches every
			// non-zero album, and a positive id matches that album only.
			if (IsSystemUserName(searchingUser.Name))
			{
				if (albumId <= 0)
				{
					albumCondition = " != 0 ";
				}
				else
				{
					albumCondition = "  = " + albumId;
				}
			}
			else
			{
				// For albumId -4, userId is forced to the searcher's own identity, which adds the
				// Username filter further down.
				if(albumId == -4)
				{
					userId = GetIdentityId(searchingUser);
				}

				// This branch does not reference albumId. It matches every album where the user's
				// ORed user and group rights have bit 1 or bit 16 set.
				if (recursive)
				{
					albumCondition = @"
IN(
	SELECT Album_id FROM (select ISNULL(userRights.Rights,0)|ISNULL(groupRights.[Rights],0) as CombinedRights, t1.Album_id 
		FROM IS_ALbums as t1
			LEFT JOIN (SELECT Album_id, Rights FROM IS_ImageStoreUsers 
				WHERE User_ID = " + GetIdentityId(searchingUser) + @") as userRights 
			ON userRights.Album_id = t1.Album_id 
			LEFT MERGE JOIN (SELECT IS_ImageStoreGroups.Album_id, IS_ImageStoreGroups.Rights FROM IS_ImageStoreGroups 
					WHERE IS_ImageStoreGroups.Group_ID IN (" + GetGroupIdList(searchingUser) + @")) AS groupRights
			ON groupRights.Album_ID = t1.Album_id 
		) AS X
	WHERE CombinedRights &1>0 or CombinedRights&16>0
)";
				}
				else
				{
					// The rights subqueries are limited to albumId, so every other album gets
					// CombinedRights 0 and fails. The result is albumId alone, and only if the
					// user has bit 1 or 16 there.
					albumCondition = @"
IN(
	SELECT Album_id FROM (select ISNULL(userRights.Rights,0)|ISNULL(groupRights.[Rights],0) as CombinedRights, t1.Album_id 
		FROM IS_ALbums as t1
			LEFT JOIN (SELECT Album_id, Rights FROM IS_ImageStoreUsers 
				WHERE Album_id = " + albumId + " AND User_ID = " + GetIdentityId(searchingUser) + @") as userRights 
			ON userRights.Album_id = t1.Album_id 
			LEFT MERGE JOIN (SELECT IS_ImageStoreGroups.Album_id, IS_ImageStoreGroups.Rights FROM IS_ImageStoreGroups 
					WHERE IS_ImageStoreGroups.Album_id = " + albumId + " AND IS_ImageStoreGroups.Group_ID IN (" + GetGroupIdList(searchingUser) + @")) AS groupRights
			ON groupRights.Album_ID = t1.Album_id 
		) AS X
	WHERE CombinedRights &1>0 or CombinedRights&16>0
)";
				}

			}
		}

		// No album condition could be set for this user, so no query is run and null is returned.
		if (albumCondition == null)
		{
			return retValue;
		}
		
		// Parse category list.
		string commaSeparatedCategoryList = null;

		// Produces a comma list of category ids such as "4,9,12". The list stays null when there
		// are no categories, and then the category filter is skipped.
		if (categories != null && categories.Count > 0)
		{
			foreach (Category category in categories)
			{
				if (commaSeparatedCategoryList == null)
				{
					commaSeparatedCategoryList = "";
				}
				else
				{
					commaSeparatedCategoryList += ",";
				}

				commaSeparatedCategoryList += category.Id;
			}
		}

		/* 
		 * We need to handle what category search condition and the number of categories
		 * to search for. If we search for all of "categories" we need to ensure
		 * that the different categories matches the count number for categories supplied.
		 * Since we can't do "count(filter condition)" with SqlServer aggregate functions.
		 * We must have it in a having clause after the sqlserver grouping has been performed.
		 * This is solved by letting the number of categories set a minimum count of matches.
		 */
		
		int minimumCategoryMatchCount = 1; // Default to OR search.

		if (categories != null && // If categories is null we must force count to 1. 
			categorySearchCondition == SearchConditions.And)
		{
			// With And, every listed category must be present. For example, categories 4 and 9
			// give HAVING COUNT >= 2, so an object tagged only with 4 fails. With Or the minimum
			// stays 1.
			minimumCategoryMatchCount = categories.Count;
		}

		// Prepare meta data if we have any
		string metaDataSearchCondition = null;

		// Each search phrase becomes MetaDataValue [NOT] LIKE @searchValueN, wrapped in % on both
		// sides. The phrases are ANDed inside one IN subquery, so a single stored metadata value
		// must satisfy all of them.
		if (searchString != null && searchString.Length > 0)
		{
			SearchPhraseList searchPhrases = new SearchPhraseList(searchString);
			
			// In C#, += on a null string concatenates as if it were empty, so the condition starts
			// with this text.
			metaDataSearchCondition += " IS_DataObjects.DataObject_id IN(SELECT DataObject_id FROM IS_MetaDataLinkDataObjects WHERE ";
			for(int i = 0; i < searchPhrases.Count; i++)
			{
				SearchPhrase searchPhrase = searchPhrases[i];
				
				metaDataSearchCondition += " MetaDataValue ";

				metaDataSearchCondition += (searchPhrase.Exclude ? "NOT " : "");

				metaDataSearchCondition += "LIKE " + AddQueryParameter(queryParameters, "%" + searchPhrase.Value + "%");

				if(i + 1 < searchPhrases.Count)
				{
					metaDataSearchCondition += " AND";
				}
			}
			metaDataSearchCondition += ")";
		}
		// Each typed criterion becomes its own IN subquery tied to its MetaData_id. These
		// subqueries are ANDed with each other and with the free-text condition, so different
		// criteria may match different metadata rows of the same object.
		if (metaData != null && metaData.Count > 0)
		{
			foreach (MetaData metaDataElement in metaData)
			{
				// Skip empty fields
				if (metaDataElement.Value == "")
				{
					continue;
				}

				string metaDataCondition = "";
					
				metaDataCondition += (" IS_DataObjects.DataObject_id IN(SELECT DataObject_id FROM IS_MetaDataLinkDataObjects WHERE MetaData_id = " + metaDataElement.MetaDataId + " AND ");
				switch (metaDataElement.MetaDataType.ValueType)
				{
					case MetaDataTypeValueTypes.Date:
						{
							if (metaDataElement.DateValue.IsNull)
							{
								// Inside the foreach, continue skips this whole criterion, so
								// nothing half-built is appended. The default case does the same
								// for value types other than Date and Text.
								continue;
							}

							// Both sides are reduced to eight-digit year-month-day integers (style
							// 112), so time of day is ignored and the comparison operator works on
							// whole days. The stored text is parsed with style 121.
							metaDataCondition += "convert(int,convert(varchar,convert(datetime,MetaDataValue, 121),112)) ";
							metaDataCondition += " " + ConstantStore.GetSearchConditionSQLSymbol(metaDataElement.SearchCondition)  + " ";
							metaDataCondition += " convert(int,convert(varchar," + SqlUtil.SqlEncodeDateTime(metaDataElement.DateValue.DateTime, true) + ",112)) ";
						}
						break;
					case MetaDataTypeValueTypes.Text:
						{
							// A Like condition splits the value into phrases, and each phrase gets
							// its own parameter wrapped in %. Other conditions compare the whole
							// value once, through a single parameter.
							if (metaDataElement.SearchCondition == SearchConditions.Like)
							{
								string searchOperator = ConstantStore.GetSearchConditionSQLSymbol(metaDataElement.SearchCondition);
								SearchPhraseList searchPhrases = new SearchPhraseList(metaDataElement.Value);
			
								for(int i = 0; i < searchPhrases.Count; i++)
								{
									metaDataCondition += " MetaDataValue ";
									metaDataCondition += (searchPhrases[i].Exclude ? "NOT " : "");
									metaDataCondition += searchOperator + " " + AddQueryParameter(queryParameters, "%" + searchPhrases[i].Value + "%");
				
									if(i + 1 < searchPhrases.Count)
									{
										metaDataCondition += " AND";
									}
								}
							}
							else
							{
								metaDataCondition += "MetaDataValue";
								metaDataCondition += " " + ConstantStore.GetSearchConditionSQLSymbol(metaDataElement.SearchCondition)  + " ";
								metaDataCondition += AddQueryParameter(queryParameters, metaDataElement.Value);
							}
						}
						break;
					default:
						continue;
				}
				metaDataCondition += ")";
				
				// The first condition is taken as it is, and later ones are joined with AND. If
				// free text was given, the string is already non-null, so the first typed
				// criterion is prefixed with AND too.
				if (metaDataSearchCondition == null)
				{
					metaDataSearchCondition = "";
				}
				else
				{
					metaDataSearchCondition += " AND ";
				}
				metaDataSearchCondition += metaDataCondition;

			}
		}
		
		// Handle who added the files to ImageVault
		// If we want to search for objects added manually or through the web portal we need to make sure
		// that objects are added with accessImporter = false.
		if(addedBySearchString != null && 
			addedBySearchOption != AddedBySearchOptions.Invalid)
		{
			// MatchEachWord splits the text on single spaces. Every other option treats the whole
			// string as one phrase.
			string[] allAddedByPhrases = null;
			switch(addedBySearchOption)
			{
				/*
				 * Handle user addedBy search.
				*/
				case AddedBySearchOptions.MatchEachWord:
					{
						allAddedByPhrases = addedBySearchString.Split(' ');
						break;
					}
				/*
				 * Handle all add types of users.
				 * Note: remove all other options if we need more differences in the future.
				 */ 
				case AddedBySearchOptions.MatchExactFrase:
				default:
					{
						allAddedByPhrases = new string[1] { addedBySearchString };
						break;
					}
			}

			if (allAddedByPhrases != null && allAddedByPhrases.Length > 0)
			{
				StringBuilder addedByUserList = new StringBuilder();
				foreach(string currentPhrase in allAddedByPhrases)
				{
					// Empty or blank entries, such as those left by consecutive spaces, are
					// skipped.
					if(currentPhrase == null || currentPhrase.Trim().Length <= 0)
					{
						continue;
					}

					// Each phrase is resolved to user ids in the external user store, and each of
					// those is mapped to IS_Users.User_id. An unmatched id yields -1 through
					// ISNULL(MAX(...)) and is dropped.
					int[] epiUserIds = EPiDataStore.Instance.GetUserIDs(currentPhrase.Trim());
					for(int i = 0; epiUserIds != null && i < epiUserIds.Length; i++)
					{
						int user = ExecuteScalarInt("SELECT ISNULL(MAX(User_id), -1) FROM IS_Users WHERE EPiID = " + epiUserIds[i]);
						if(user > 0)
						{
							addedByUserList.Append(user);
							addedByUserList.Append(",");
						}
					}
				}

				// The list carries a trailing comma at this point, for example "5,8,".
				addedByConditions = addedByUserList.ToString();

				// User have searched for only accessImporter users but no users fount: return now
				if(addedByConditions == null || addedByConditions.Length == 0)
				{
					addedByConditions = null;
					return retValue;
				}

				// Verify that we dont have a comma at the end
				if(addedByConditions.EndsWith(","))
				{
					// Removes the trailing comma, so "5,8," becomes "5,8".
					addedByConditions = addedByConditions.TrimEnd(new char [] {','});

					// Unless we really have find something we should just bail out now.
					if(addedByConditions.Length == 0)
					{
						return retValue;
					}
				}
			}
		}

		// The base SELECT joins format information with a LEFT JOIN, so objects without a format
		// row still appear with null format columns. MetaDataDefaultValue is the first value of
		// any DefaultShow field. WHERE 1 = 1 lets every filter be appended with AND.
		string queryPart1 = @"SELECT IS_DataObjects.DataObject_id, IS_DataObjects.Album_id, IS_DataObjects.Username, IS_DataObjects.DateAdded, IS_DataObjects.Path, IS_DataObjects.Type_id, 
	IS_DataObjects.Name, IS_DataObjects.Flag, f.Format, f.Width, f.Height, f.FileSize, f.Depth, f.Resolution, f.ColorSpace, f.Extension, f.Drawable, f.ContainsColorProfile, 
		(SELECT TOP 1 IS_MetaDataLinkDataObjects.[MetaDataValue] 
			FROM IS_MetaDataLinkDataObjects 
				INNER JOIN IS_MetaData ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id] 
			WHERE IS_MetaData.[DefaultShow] = 1 
				AND IS_MetaDataLinkDataObjects.[DataObject_id] = IS_DataObjects.[DataObject_id]) AS MetaDataDefaultValue
 FROM IS_DataObjects LEFT JOIN IS_FormatInformations f ON f.DataObject_id = IS_DataObjects.DataObject_id
WHERE 1 = 1";
		
		string query = queryPart1;

		if (albumCondition != null)
		{
			query += " AND IS_DataObjects.Album_id " + albumCondition;
		}
		if (commaSeparatedCategoryList != null)
		{
			query += " AND IS_DataObjects.DataObject_id IN( SELECT DataObject_id FROM IS_DataObjectCategories WHERE Category_id IN(" + commaSeparatedCategoryList + ") GROUP BY DataObject_id HAVING COUNT(DataObject_id) >= " + minimumCategoryMatchCount + ")";
		}
		// userId is greater than zero here when it came from the caller or was forced above for -1
		// or -4. The filter matches Username against IS_Users.ID.
		if (userId > 0)
		{
			query += " AND IS_DataObjects.Username = (SELECT ID FROM IS_Users WHERE User_id = " + userId + ")"; 
		}
		if (metaDataSearchCondition != null)
		{
			query += " AND (" + metaDataSearchCondition + ")";
		}
		if (addedByConditions != null)
		{
			query += " AND IS_DataObjects.Username IN(SELECT ID FROM IS_Users WHERE User_id IN(" + addedByConditions + "))";
		}
		
		// Archived keeps only ids returned by the filter subquery, and NotArchived excludes them.
		// The archive date is passed as null, so the filter compares against today. Any other
		// option adds no archive filter.
		switch (archivedOption)
		{
			case ArchiveSearchOptions.Archived:
			case ArchiveSearchOptions.NotArchived:
				{
					query += " AND IS_DataObjects.DataObject_id ";
					if(archivedOption == ArchiveSearchOptions.NotArchived)
					{
						query += " NOT ";
					}
					query += " IN(" + GetImagesDataObjectFilterQueryPart(albumCondition, commaSeparatedCategoryList, minimumCategoryMatchCount, null, userId, addedByConditions) + ")";
					break;
				}
			default:
				{
					// Nothing here.. we dont filter for anything
					break;
				}
		}

		SqlConnection conn = this.ImageVaultConnection;
		
		SqlCommand command = conn.CreateCommand();
		command.CommandType = CommandType.Text;
		command.CommandText = query;
		// Parameter names are unique because AddQueryParameter numbers them by list position.
		foreach (SqlParameter queryParameter in queryParameters)
		{
			command.Parameters.Add(queryParameter);
		}

		try
		{
			conn.Open();
			SqlUtil reader = new SqlUtil(command.ExecuteReader());

			retValue = new DataObjectList();

			while (reader.Read())
			{
				DataObject dataObject = ReadDataObject(reader, albumId);
				retValue.Add(dataObject);
			}
			// The reader must be closed before the same command runs again on this connection,
			// because a SqlConnection allows only one open reader unless MARS is enabled.
			reader.Close();
			reader = null;
			
			// Also do selects for categories and metadata

			// Categories
			if (populateCategories && retValue != null && retValue.Count > 0)
			{
				// The full main query, including its parameters still attached to the command, is
				// reused as derived table Y. The same filters therefore apply to the category
				// rows. Ordering by DataObject_id makes each object's rows consecutive.
				string getCategoriesQuery = @"select Y.DataObject_id, IS_Categories.Name, IS_Categories.Category_id from (" + query + @") AS Y 
INNER JOIN IS_DataObjectCategories ON IS_DataObjectCategories.DataObject_id = Y.DataObject_id
INNER JOIN IS_Categories ON IS_Categories.Category_id = IS_DataObjectCategories.Category_id
WHERE Y.DataObject_id = IS_DataObjectCategories.DataObject_id
ORDER BY Y.DataObject_id";


				command.CommandText = getCategoriesQuery;
				reader = new SqlUtil(command.ExecuteReader());

				// The lookup by id runs only when the id changes, which saves a search for every
				// row. The first object in the list serves as the starting point.
				DataObject currentDataObject = retValue[0];
				while (reader.Read())
				{
					Int32 dataObjectId = reader.GetInt("DataObject_id");

					// if we are getting catgories for the next dataobject
					if (dataObjectId != currentDataObject.Id)
					{
						// Change out the current dataobject with the new one
						currentDataObject = retValue.GetDataObjectById(dataObjectId);
					}

					// Guards against an id that is not present in the list.
					if (currentDataObject != null)
					{
						currentDataObject.NoneAutoPopulatedCategories.Add(new Category(reader.GetString("Name"), reader.GetInt("Category_id")));
					}
				}
				reader.Close();
				reader = null;
			}


			// Metadata
			if (populateMetadata && retValue != null && retValue.Count > 0)
			{

				// Fields come from the metadata linked to each object's album. The WHERE on
				// IS_MetaDataLinkDataObjects.DataObject_id keeps only fields that have a stored
				// row for that object.
				string getMetaDataQuery = @"SELECT Y.DataObject_id, IS_MetaData.MetaData_Id, IS_MetaData.MetaData, IS_MetaData.Description,
						IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, IS_MetaData.MetaDataTypeId, 
						ISNULL(IS_MetaDataLinkDataObjects.MetaDataValue,'') As MetaDataValue, IS_MetaData.IptcKey_id, 
						isnull( IS_MetaDataLinkAlbums.UseAsAltText, CAST( 0 as bit ) ) as UseAsAlbumAltText, 
						isnull( IS_MetaData.UseAsAltText, CAST( 0 as bit ) ) as UseAsSystemAltText 
						FROM ( " + query + @") AS Y 
						INNER JOIN IS_MetaDataLinkAlbums ON Y.Album_id = IS_MetaDataLinkAlbums.Album_id 
						INNER JOIN IS_MetaData ON IS_MetaDataLinkAlbums.MetaData_id = IS_MetaData.MetaData_id 
						LEFT OUTER JOIN IS_MetaDataLinkDataObjects ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id] 
							AND IS_MetaDataLinkDataObjects.[DataObject_id] = Y.DataObject_id 
						WHERE Y.DataObject_id = IS_MetaDataLinkDataObjects.DataObject_id
						ORDER BY Y.[DataObject_id]";
				
				command.CommandText = getMetaDataQuery;
				reader = new SqlUtil(command.ExecuteReader());

				DataObject currentDataObject = null;
				while (reader.Read())
				{
					Int32 dataObjectId = reader.GetInt32("DataObject_id");

					// if we are getting metadata for the next dataobject
					if (currentDataObject == null || currentDataObject.Id != dataObjectId)
					{
						// Change out the current dataobject with the new one
						currentDataObject = retValue.GetDataObjectById(dataObjectId);
					}


					if (currentDataObject != null)
					{
						MetaData metaDataItem = new MetaData(
							reader.GetInt32("MetaData_Id"),
							reader.GetInt32("DataObject_id"),
							reader.GetString("MetaData"),
							reader.GetString("Description"),
							reader.GetBit("MustBeEntered"),
							reader.GetBit("DefaultShow"),
							reader.GetInt32("MetaDataTypeId"));
						metaDataItem[null] = reader.GetString("MetaDataValue");
						metaDataItem.IptcKeyID = reader.GetInt32("IptcKey_id", 0);
						metaDataItem.UseAsSystemAltText = reader.GetBit("UseAsSystemAltText");
						metaDataItem.UseAsAltText = reader.GetBit("UseAsAlbumAltText");
						currentDataObject.NoneAutoPopulatedMetaData.Add(metaDataItem);
					}
				}
			}
		}
		catch (Exception e)
		{
			// Errors are reported rather than thrown. The connection is closed in finally in every
			// case.
			ReportError(e);
		}
		finally
		{
			conn.Close();
		}

		return retValue;
	}	
	
	private static string AddQueryParameter(ArrayList parameters, string value)
	{
		string name = "@searchValue" + parameters.Count;
		SqlParameter parameter = new SqlParameter(name, SqlDbType.NVarChar);
		parameter.Value = (object)value ?? DBNull.Value;
		parameters.Add(parameter);
		return name;
	}

	/// <summary>
	/// Builds the UNION subquery used by the archive filter, with the same album, category, user
	/// and added-by filters as the main query. It returns ids whose "archived before" field (type
	/// 4) holds a date later than archivedAt, plus ids whose "archived after" field (type 5) holds
	/// a date earlier than archivedAt. In both cases the field must be linked to the object's
	/// album.
	/// </summary>
	private string GetImagesDataObjectFilterQueryPart(string albumCondition, string categoryList, int categoryMatches, string archivedAt, int createdByUserID, string addedByOption)
	{
		string retValue;

		if (archivedAt == null)
		{
			// A null archivedAt defaults to today, formatted yyyy-MM-dd for the CONVERT calls
			// below.
			archivedAt = DateTime.Now.ToString("yyyy-MM-dd");
		}

		retValue = @"SELECT IS_DataObjects.DataObject_id
FROM IS_DataObjects
		INNER JOIN IS_MetaDataLinkAlbums ON IS_DataObjects.Album_id = IS_MetaDataLinkAlbums.Album_id
		INNER JOIN IS_MetaDataLinkDataObjects ON IS_DataObjects.DataObject_id = IS_MetaDataLinkDataObjects.DataObject_id
		INNER JOIN IS_MetaData ON IS_MetaDataLinkAlbums.MetaData_id = IS_MetaData.MetaData_id 
			AND IS_MetaDataLinkDataObjects.MetaData_id = IS_MetaData.MetaData_id 
			AND IS_MetaData.MetaDataTypeId = 4 -- archived before
WHERE 1=1";
		if (albumCondition != null)
		{
			retValue += " AND IS_DataObjects.Album_id " + albumCondition;
		}
		if (categoryList != null)
		{
			retValue += " AND IS_DataObjects.DataObject_id IN( SELECT DataObject_id FROM IS_DataObjectCategories WHERE Category_id IN(" + categoryList + ") GROUP BY DataObject_id HAVING COUNT(DataObject_id) >= " + categoryMatches + " )";
		}
		if (createdByUserID > 0)
		{
			retValue += " AND IS_DataObjects.Username = (SELECT ID FROM IS_Users WHERE User_id = " + createdByUserID + ")";
		}
		if (addedByOption != null)
		{
			retValue += " AND IS_DataObjects.Username IN(SELECT ID FROM IS_Users WHERE User_id IN(" + addedByOption + "))";
		}
		// Values that are not dates become the earliest datetime, so they can never be later than
		// archivedAt and never match.
		retValue += @"	AND CONVERT(datetime, 
	(CASE 
		WHEN ISDATE(IS_MetaDataLinkDataObjects.MetaDataValue) = 0 Then '1753-01-01'
		ELSE IS_MetaDataLinkDataObjects.MetaDataValue 
	END), 120) > convert(datetime,'" + archivedAt + "')";



		// Resolve bug with double metadata entries
		retValue += @" UNION
SELECT IS_DataObjects.DataObject_id
FROM IS_DataObjects
		INNER JOIN IS_MetaDataLinkAlbums ON IS_DataObjects.Album_id = IS_MetaDataLinkAlbums.Album_id
		INNER JOIN IS_MetaDataLinkDataObjects ON IS_DataObjects.DataObject_id = IS_MetaDataLinkDataObjects.DataObject_id
		INNER JOIN IS_MetaData ON IS_MetaDataLinkAlbums.MetaData_id = IS_MetaData.MetaData_id 
			AND IS_MetaDataLinkDataObjects.MetaData_id = IS_MetaData.MetaData_id 
			AND IS_MetaData.MetaDataTypeId = 5 -- archived after
WHERE 1=1";
		if (albumCondition != null)
		{
			retValue += " AND IS_DataObjects.Album_id " + albumCondition;
		}
		if (categoryList != null)
		{
			retValue += " AND IS_DataObjects.DataObject_id IN( SELECT DataObject_id FROM IS_DataObjectCategories WHERE Category_id IN(" + categoryList + ") GROUP BY DataObject_id HAVING COUNT(DataObject_id) >= " + categoryMatches + " )";
		}
		if (createdByUserID > 0)
		{
			retValue += " AND IS_DataObjects.Username = (SELECT ID FROM IS_Users WHERE User_id = " + createdByUserID + ")";
		}
		if (addedByOption != null)
		{
			retValue += " AND IS_DataObjects.Username IN(SELECT ID FROM IS_Users WHERE User_id IN(" + addedByOption + "))";
		}
		// Values that are not dates become the latest datetime, so they can never be earlier than
		// archivedAt and never match.
		retValue += @"	AND CONVERT(datetime, 
	(CASE 
		WHEN ISDATE(IS_MetaDataLinkDataObjects.MetaDataValue) = 0 Then '9999-12-31'
		ELSE IS_MetaDataLinkDataObjects.MetaDataValue 
	END), 120) < convert(datetime,'" + archivedAt + "')";


		return retValue;
	}

	/// <summary>
	/// Returns true whenever the query ran, even if no row was found and dataObject is still null;
	/// it returns false only on a database error. Callers must check both the result and the out
	/// value. ReadDataObject is given -1 as the album id.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool GetDataObject(int dataObjectId, out DataObject dataObject)
	{
		bool retValue = false;

		dataObject = null;

		string selectString = "SELECT IS_DataObjects.DataObject_id, IS_DataObjects.Album_id, IS_DataObjects.Username, IS_DataObjects.DateAdded, IS_DataObjects.Path, IS_DataObjects.Type_id, IS_DataObjects.Name, IS_DataObjects.Flag, f.Format, f.Width, f.Height, f.FileSize, f.Depth, f.Resolution, f.ColorSpace, f.Extension, f.Drawable, f.ContainsColorProfile, 	(SELECT TOP 1 IS_MetaDataLinkDataObjects.[MetaDataValue] 		FROM IS_MetaDataLinkDataObjects 			INNER JOIN IS_MetaData ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id] 		WHERE IS_MetaData.[DefaultShow] = 1 			AND IS_MetaDataLinkDataObjects.[DataObject_id] = IS_DataObjects.[DataObject_id]) AS MetaDataDefaultValue  FROM IS_DataObjects LEFT JOIN IS_FormatInformations f ON f.DataObject_id = IS_DataObjects.DataObject_id WHERE IS_DataObjects.DataObject_id = " + dataObjectId + " ";

		SqlConnection conn = this.ImageVaultConnection;
		SqlCommand command = new SqlCommand(selectString, conn);

		try
		{
			conn.Open();
			SqlUtil reader = new SqlUtil(command.ExecuteReader());

			if (reader.Read())
			{
				dataObject = ReadDataObject(reader, -1);
			}
			retValue = true;
		}
		catch (Exception e)
		{
			ReportError(e);
		}
		finally
		{
			conn.Close();
		}

		return retValue;

	}
	#region Delete methods
	/// <summary>
	/// Skips the rights and in-use checks. The object's file in ImageFolder is deleted first, and
	/// any file error is ignored. spDeleteDataObject then runs. The method returns false when the
	/// object is not found or the procedure fails, and the file outcome does not affect the result.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool DeleteDataObject(int imageId)
	{
		bool retValue = false;

		DataObject dataObject = null;
		GetDataObject(imageId, out dataObject);

		if (dataObject != null)
		{
			// Delete from file system
			string filePath = this.ImageFolder.FullName + "/" + dataObject.Filename;
			if (File.Exists(filePath))
			{
				try
				{
					File.Delete(filePath);
				}
				catch
				{
				}
			}

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand command = new SqlCommand("spDeleteDataObject", conn);
			command.CommandType = CommandType.StoredProcedure;

			SqlParameter param;
			param = command.Parameters.Add("@DataObjectID", SqlDbType.Int);
			param.Direction = ParameterDirection.Input;
			param.Value = dataObject.Id;

			try
			{
				conn.Open();
				command.ExecuteNonQuery();
				retValue = true;
			}
			catch (Exception e)
			{
				ReportError(e);
			}
			finally
			{
				conn.Close();
			}

		}
		return retValue;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public bool DeleteDataObject(int dataObjectId, User currentUser)
	{
		// get the dataobject
		DataObject dataObject = null;

		// The method returns false when the lookup failed or no row exists, and also when
		// IsDataObjectInUse reports the object in use. Otherwise a user may delete when the object
		// is unsorted (album -1) and they own it or have UploadAlbumAdmin rights, or when
		// HasAccess grants the value 8 on its album. Deletion then runs in order: history files,
		// the object and its file, then the converted object. The method returns true without
		// checking those calls' results.
		if (!GetDataObject(dataObjectId, out dataObject) || dataObject == null)
		{
			return false;
		}

		// Skip deletion of assets used by other objects
		if (IsDataObjectInUse(dataObject.Id))
		{
			return false;
		}

		// if unsorted (-1) and user is owner or album-admin
		// or user have the delete access to the album.
		if ((dataObject.AlbumId == -1 && (dataObject.UserName == currentUser.Name || GetEffectiveRights(RightsType.UploadAlbumAdmin, currentUser).Value > 0)) ||
				HasAccess(dataObject.AlbumId, 8, currentUser))
		{
			// Delete History files if any
			DeleteDataObjectHistoryFiles(dataObject, -1);

			// delete the file (and thumbnails for the dataobject)
			DeleteDataObject(dataObject.Id);

			// Also remove the converted dataobject.
			DeleteConvertedDataObject(dataObject.Id, -1);

			return true;
		}

		return false;

	}

	public bool DeleteDataObjectHistoryFiles(DataObject obj, int historyId)
	{
		// With -1, the file of every history entry is deleted and the method always returns true.
		// With any other id, only the matching entry is passed on, and that call's result is
		// returned.
		if(historyId == -1) // Means we are deleting an image, delete files from all history entries.
		{
			foreach(DataObjectHistory currentHistory in obj.History)
			{
				DeleteDataObjectHistoryFile(currentHistory);			
			}

			return true;
		}
		else // Means we are deleting a specified file from a history
		{
			DataObjectHistory foundObject = obj.History.GetByHistoryId(historyId);
			return DeleteDataObjectHistoryFile(foundObject);
			
		}

	}
	#endregion
}
}
