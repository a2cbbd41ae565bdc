/*
 * Reads and writes the rights of users and groups, category names, and image conversion formats
 * through SQL Server commands on the factory's connection. Most methods carry
 * MethodImplOptions.Synchronized, which locks on the instance, so those calls on one factory run
 * one at a time and do not share the connection concurrently. The database methods open the
 * connection, run a query or stored procedure and close it in finally; most report exceptions
 * through ReportError and return a flag, while GetIdentityFromEPiID wraps and rethrows.
 * PopulateRights first resolves the database ids of identities, then loads their rights, and
 * SetsRightsForIdentities writes them back. Conversion formats are loaded lazily into
 * _allConversionFormats, which writes update or reset along with the root album's cached formats.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using Se.AlteTec.Data;
using ImageStoreNET.Classes.Data.Cache;
using Se.Beldavia.EPiServer.Data;
using ImageStoreNET.CMS.Data;



namespace ImageStoreNET.Classes.Data
{
	public partial class DataFactory
	{
		#region Rights
		/// <summary>
		/// Rebuilds each identity's RightsList in four steps: look up unresolved user ids in
		/// IS_Users, unresolved group ids in IS_Groups, then load user rights and group rights.
		/// Each step runs its own query and closes the connection before the next one opens it. The
		/// returned flag is set by each query block in turn, so it is the outcome of the last block
		/// that ran, and true when none ran.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool PopulateRights(AlbumRightsList identities)
		{
			bool result = true;
			int i;
			for(i=0;i < identities.Count;i++)
			{
				// Rights are appended further down, so clearing first keeps repeated calls from
				// piling up duplicate entries.
				identities[i].RightsList.Clear();
			}
			
			AlbumRightsList users = GetIdentitiesByIdentityType(identities, true);
			AlbumRightsList groups = GetIdentitiesByIdentityType(identities, false);

			
			//Check if we need to get the Database id of the users
			bool getUserId = false;
			// One SID still at -1 is enough to run the lookup, and the lookup then covers every
			// user in the list. An empty list never gets here, so the IN clause is never empty.
			for(i=0;i < users.Count;i++)
			{
				if(users[i].SID == -1)
				{
					getUserId = true;
					break;
				}
			}
			if(getUserId)
			{
				string CommandText = "SELECT * FROM IS_Users where ID ";
				// The command text is built from placeholders only. One user gives "where ID =
				// @ID0"; three give "where ID in (@ID0,@ID1,@ID2)".
				if(users.Count == 1)
				{
					CommandText += "= @ID0";
				}
				else
				{
					CommandText += "in (";
					for(i=0;i < users.Count;i++)
					{
						CommandText += "@ID" + i;
						if(i+1 < users.Count)
						{
							CommandText += ",";
						}
					}
					CommandText += ")";
				}
				
				SqlConnection conn = this.ImageVaultConnection;
				SqlCommand cmd = new SqlCommand(CommandText, conn);
				for(i=0;i < users.Count;i++)
				{
					// Each placeholder gets the identity's Username, which is compared with the ID
					// column of the table.
					cmd.Parameters.AddWithValue("@ID" + i, users[i].Username);
				}

				try
				{
					conn.Open();
					SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
					
					while(sqlUtil.Read())
					{
						int user_Id = sqlUtil.GetInt32("user_id");
						string ID = sqlUtil.GetString("ID");
						// Rows are matched back to identities by the ID string; a row without a
						// matching identity is ignored.
						AlbumRights user = GetIdentityById(users, ID);
						if(user != null)
						{
							user.SID = user_Id;
						}
					}
					result = true;
					
				}
				catch(Exception ex)
				{
					result = false;
					ReportError(ex,"PopulateRights.1");
				}
				finally
				{
					// Closing here lets the next block open the same connection object again.
					conn.Close();
				}
			}
			
			//Check if we need to get the Database id of the groups
			bool getGroupId = false;
			// The same check as for users: one group with SID -1 triggers a lookup for all groups.
			for(i=0;i < groups.Count;i++)
			{
				if(groups[i].SID == -1)
				{
					getGroupId = true;
					break;
				}
			}
			
			
			if(getGroupId)
			{
				// Built like the user lookup, against IS_Groups, with group_id as the resolved
				// SID.
				string CommandText = "SELECT * FROM IS_Groups where ID ";
				if(groups.Count == 1)
				{
					CommandText += "= @ID0";
				}
				else
				{
					CommandText += "in (";
					for(i=0;i < groups.Count;i++)
					{
						CommandText += "@ID" + i;
						if(i+1 < groups.Count)
						{
							CommandText += ",";
						}
					}
					CommandText += ")";
				}

				SqlConnection conn = this.ImageVaultConnection;
				SqlCommand cmd = new SqlCommand(CommandText, conn);
				for(i=0;i < groups.Count;i++)
				{
					cmd.Parameters.AddWithValue("@ID" + i, groups[i].Username);
				}

				try
				{
					conn.Open();
					SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
					
					while(sqlUtil.Read())
					{
						int group_Id = sqlUtil.GetInt32("group_id");
						string ID = sqlUtil.GetString("ID");
						AlbumRights group = GetIdentityById(groups, ID);
						if(group != null)
						{
							group.SID = group_Id;
						}
					}
					result = true;
					
				}
				catch(Exception ex)
				{
					result = false;
					ReportError(ex,"PopulateRights.2");
				}
				finally
				{
					conn.Close();
				}
			}

			
			// Get User rights
			if(users.Count > 0)
			{
				// SIDs are written into the text as integers rather than parameters. For SIDs 4
				// and 9 the text ends "where User_Id in (4,9) ORDER BY IS_UserRights.User_Id,
				// IS_Rights.RightsId"; a single user gives "= 4 " with the trailing space before
				// ORDER BY.
				string CommandText = "SELECT IS_Rights.RightsId, IS_Rights.Name, IS_Rights.TypeId, IS_UserRights.Value, IS_UserRights.User_Id FROM IS_Rights INNER JOIN IS_UserRights ON IS_Rights.RightsId = IS_UserRights.RightsId where User_Id ";
				if(users.Count == 1)
				{
					CommandText += "= " + users[0].SID + " ";
				}
				else
				{
					CommandText += "in (";
					for(i=0;i < users.Count;i++)
					{
						CommandText += users[i].SID;
						if(i+1 < users.Count)
						{
							CommandText += ",";
						}
					}
					CommandText += ") ";
				}
				// Sorting by user id puts each identity's rows next to each other, which the
				// cached lookup in the loop below relies on.
				CommandText += "ORDER BY IS_UserRights.User_Id, IS_Rights.RightsId";

				SqlConnection conn = this.ImageVaultConnection;
				SqlCommand cmd = new SqlCommand(CommandText, conn);

				AlbumRights identity = null;
				try
				{
					conn.Open();
					SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
					
					while(sqlUtil.Read())
					{
						Rights rights = new Rights(sqlUtil.GetInt32("RightsId"), sqlUtil.GetString("Name"), sqlUtil.GetInt32("TypeId"));
						rights.Value = sqlUtil.GetInt32("Value");
						int User_Id = sqlUtil.GetInt32("User_Id");
						// The identity is looked up again only when the user id changes. With rows
						// for users 4, 4, 9 the search runs twice, not three times.
						if (identity == null || identity.SID != User_Id)
						{
							identity = GetIdentityByIdentityId(users, User_Id);
						}
						// Rows whose user id matches no identity in the list are dropped.
						if (identity != null)
						{
							identity.RightsList.Add(rights);
						}
					}
					result = true;
					
				}
				catch(Exception ex)
				{
					result = false;
					ReportError(ex,"PopulateRights.3");
				}
				finally
				{
					conn.Close();
				}
			}


			// Group rights
			if(groups.Count > 0)
			{
				// Group counterpart of the user rights query, with SIDs inlined the same way and
				// rows ordered by Group_Id.
				string CommandText = "SELECT IS_Rights.RightsId, IS_Rights.Name, IS_Rights.TypeId, IS_GroupRights.Value, IS_GroupRights.Group_Id FROM IS_Rights INNER JOIN IS_GroupRights ON IS_Rights.RightsId = IS_GroupRights.RightsId where Group_Id ";
				if(groups.Count == 1)
				{
					CommandText += "= " + groups[0].SID + " ";
				}
				else
				{
					CommandText += "in (";
					for(i=0;i < groups.Count;i++)
					{
						CommandText += groups[i].SID;
						if(i+1 < groups.Count)
						{
							CommandText += ",";
						}
					}
					CommandText += ") ";
				}
				CommandText += "ORDER BY IS_GroupRights.Group_Id, IS_Rights.RightsId";

				SqlConnection conn = this.ImageVaultConnection;
				SqlCommand cmd = new SqlCommand(CommandText, conn);

				AlbumRights identity = null;
				try
				{
					conn.Open();
					SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
					
					while(sqlUtil.Read())
					{
						Rights rights = new Rights(sqlUtil.GetInt32("RightsId"), sqlUtil.GetString("Name"), sqlUtil.GetInt32("TypeId"));
						rights.Value = sqlUtil.GetInt32("Value");
						int Group_Id = sqlUtil.GetInt32("Group_Id");
						// As with users, a new lookup happens only when Group_Id differs from the
						// previous row's.
						if (identity == null || identity.SID != Group_Id)
						{
							identity = GetIdentityByIdentityId(groups, Group_Id);
						}
						if (identity != null)
						{
							identity.RightsList.Add(rights);
						}
					}
					result = true;
					
				}
				catch(Exception ex)
				{
					result = false;
					ReportError(ex,"PopulateRights.4");
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		}


		/// <summary>
		/// Runs spAddGroupToRights with the group name and rights type. The procedure's result rows
		/// are not read; true means only that it ran without an exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool AddGroupToRightsType(string ID, int rightsType)
		{
			bool result = false;

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand("spAddGroupToRights", conn);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;
			cmd.Parameters.Add("@GroupName", ID);
			cmd.Parameters.Add("@RightsTypeId", rightsType);


			try
			{
				conn.Open();
				cmd.ExecuteReader();
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}
			
			return result;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool AddUserToRightsType(string ID, int rightsType)
		{
			bool result = false;

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand("spAddUserToRights", conn);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;
			cmd.Parameters.Add("@UserName", ID);
			cmd.Parameters.Add("@RightsTypeId", rightsType);

			try
			{
				conn.Open();
				cmd.ExecuteReader();
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}
			return result;
		}

		/// <summary>
		/// Prepares one command for users and one for groups on a single open connection, then runs
		/// one call per right of each identity. The parameters are set by position, so their
		/// declared order (id, RightsId, Value) must stay as it is. The first exception ends the
		/// loop; calls already run are not undone, since no transaction is used.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool SetsRightsForIdentities(AlbumRightsList identities)
		{
			bool result = true;

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmdUpdateUser = new SqlCommand("spSetRightsForUser", conn);
			cmdUpdateUser.CommandType = System.Data.CommandType.StoredProcedure;
			cmdUpdateUser.Parameters.Add("@User_Id", System.Data.SqlDbType.Int);
			cmdUpdateUser.Parameters.Add("@RightsId", System.Data.SqlDbType.Int);
			cmdUpdateUser.Parameters.Add("@Value", System.Data.SqlDbType.Int);

			SqlCommand cmdUpdateGroup = new SqlCommand("spSetRightsForGroup", conn);
			cmdUpdateGroup.CommandType = System.Data.CommandType.StoredProcedure;
			cmdUpdateGroup.Parameters.Add("@Group_Id", System.Data.SqlDbType.Int);
			cmdUpdateGroup.Parameters.Add("@RightsId", System.Data.SqlDbType.Int);
			cmdUpdateGroup.Parameters.Add("@Value", System.Data.SqlDbType.Int);

			try
			{
				conn.Open();
				
				int i;
				int j;
				for(i=0;i < identities.Count;i++)
				{
					// IsUser selects the procedure; every identity that is not a user is written
					// as a group.
					SqlCommand cmd = !identities[i].IsUser ? cmdUpdateGroup : cmdUpdateUser;
						
					// Position 0 is @User_Id or @Group_Id, depending on which command was picked.
					cmd.Parameters[0].Value = identities[i].SID;
					for(j=0;j < identities[i].RightsList.Count;j++)
					{
						cmd.Parameters[1].Value = identities[i].RightsList[j].RightsId;
						cmd.Parameters[2].Value = identities[i].RightsList[j].Value;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch(Exception ex)
			{
				result = false;
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}
			
			return result;
		}

		/// <summary>
		/// Runs spClearRightsForType for one rights type; true when the procedure ran without an
		/// exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool ClearRightsForType(int typeId)
		{
			bool result = false;
			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand("spClearRightsForType", conn);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;
			cmd.Parameters.Add("@TypeId", typeId);

			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}
			
			return result;
		}

		/// <summary>
		/// Gets or creates the database identity for the principal's name, with 0 as the id passed
		/// to GetIdentityFromEPiID, and then loads its rights through PopulateRights on a one-item
		/// list. Exceptions from GetIdentityFromEPiID reach the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetUserIdentity(IPrincipal user, out AlbumRights iUser)
		{
			iUser = GetIdentityFromEPiID(0, user.Identity.Name, Se.Beldavia.EPiServer.Data.IdentityType.User);
			AlbumRightsList iUsers = new AlbumRightsList();
			iUsers.Add(iUser);
			return PopulateRights(iUsers);
		}
		#endregion

		#region Categories
		/// <summary>
		/// Returns true whenever the query ran, even when no category has that id; category then
		/// stays null.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetCategory(int CategoryID, out Category category)
		{
			bool result = false;
			category = null;

			string CommandText = "SELECT name FROM IS_Categories WHERE Category_ID =" + CategoryID;

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(CommandText, conn);

			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
				
				if (sqlUtil.Read())
				{
					category = new Category(sqlUtil.GetString("name"), CategoryID);
				}
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}

			return result;
		}
		
		/// <summary>
		/// Appends every row of IS_Categories to the caller's list without clearing it first.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetCategories(CategoryList categories)
		{
			bool result = false;
			
			string CommandText = "SELECT Category_id, name FROM IS_Categories ";
			
			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(CommandText, conn);
			
			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
				
				while(sqlUtil.Read())
				{
					categories.Add(new Category(sqlUtil.GetString("name"), sqlUtil.GetInt32("Category_id")));
				}
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}
			
			return result;
		}
		#endregion
		public AlbumRights GetIdentityFromEPiID(int epiId, string name, Se.Beldavia.EPiServer.Data.IdentityType type)
		{
			// The CMS keeps the users and groups: the procedures add the identity unless the database knows it
			AlbumRights identity = null;

			if(identity == null)
			{
				// Doesn't know user, need to add it to DB and retrieve its id. Then create an Identity-object
				SqlConnection conn = this.ImageVaultConnection;
				SqlCommand cmd = new SqlCommand(type == Se.Beldavia.EPiServer.Data.IdentityType.Group ? "spAddGroup" : "spAddUser", conn);

				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.Parameters.Add("@name", name);
				cmd.Parameters.Add("@EPiID", epiId);
				SqlParameter resultParameter = cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int);
				// The output parameter starts at 0, so if the procedure leaves it unchanged, no
				// identity is created.
				resultParameter.Value = 0;
				resultParameter.Direction = System.Data.ParameterDirection.Output;

				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
					int user_Id = Convert.ToInt32(resultParameter.Value);
					if(user_Id > 0)
					{
						identity = new AlbumRights(0, user_Id, epiId, type != Se.Beldavia.EPiServer.Data.IdentityType.Group);
						identity.Username = name;
					}
				}
				catch(Exception ex)
				{
					string message = ex.Message;
					// Unlike the other methods here, failures are not reported and swallowed but
					// rethrown as ApplicationException, with the original exception kept as inner
					// exception.
					throw new ApplicationException("Exception in DataFactory.GetIdentityFromEPiID: " + message, ex);
				}
				finally
				{
					conn.Close();
				}
			}
			return identity;
		}
		
		#region Users and groups
		/// <summary>
		/// A null or empty session id throws. "system" in any casing returns SystemUser, and an
		/// unknown session returns null. Otherwise the user is fetched up to two times.
		/// </summary>
		public User GetIdentityBySession(string sessionId)
		{
			if (sessionId == null || (sessionId.Length == 0))
			{
				throw new ArgumentNullException("sessionId", "must have a valid value");
			}

			if (sessionId.ToLower() == "system")
			{
				return SystemUser;
			}

			string userid = GetLoggedOnUserId(sessionId);
			if (userid == null)
			{
				return null;
			}
			
			// reset the users cache if something does not match
			int countUsersCacheReset = 0;
			User retIdentity;
			do
			{
				// Example: the first call returns null and the count becomes 1; a second null
				// makes it 2, the loop ends and the exception below is thrown.
				retIdentity = ISecurity.GetUser(userid);
				if (retIdentity != null)
				{
					return retIdentity;
				}
				else 
				{
					countUsersCacheReset++;
				}
			}
			while (countUsersCacheReset < 2);

			throw new ApplicationException("Mismatch in database, User collection cannot retrieve user with userid " + userid);
		}
		#endregion

		#region Conversionformats


		/// <summary>
		/// Loaded on first read. The list is assigned before it is filled, so a failed load leaves
		/// an empty list cached. Setting null, as the error paths below do, makes the next read
		/// load it again.
		/// </summary>
		public ConversionFormatList AllConversionFormats
		{
			get
			{
				if(_allConversionFormats == null)
				{
					_allConversionFormats = new ConversionFormatList();
					GetConversionFormats(_allConversionFormats);
				}
				return _allConversionFormats;
			}
			set { _allConversionFormats = value; }
		}


		/// <summary>
		/// Loads every format ordered by Name. ISNULL turns missing Height, Width, DPI and
		/// SystemFormat into 0, and tinyint flags above 0 become true.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool GetConversionFormats(ConversionFormatList conversionFormats)
		{
			bool result = false;

			string CommandText = string.Format(@"
				SELECT ConversionFormatId, Name, Format, 
						ISNULL(Height,0) As Height, ISNULL(Width,0) AS Width, ISNULL(DPI,0) AS DPI, 
						KeepAspectRatio, ISNULL(SystemFormat,0) AS SystemFormat, ICCProfile, UnsharpMask, CompressionQuality, AspectRatio, ImageEffects
					FROM IS_ConversionFormats 
					ORDER BY Name");

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(CommandText, conn);
			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());

				while(sqlUtil.Read())
				{
					ConversionFormat conversionFormat = new ConversionFormat(
						sqlUtil.GetInt32("ConversionFormatId"),
						sqlUtil.GetString("Name"),
						ConversionFormatTypeFactory.GetConversionFormatType(sqlUtil.GetString("Format")),
						sqlUtil.GetInt32("Height"),
						sqlUtil.GetInt32("Width"),
						sqlUtil.GetInt32("DPI"),
						sqlUtil.GetTinyInt("KeepAspectRatio") > 0,
						sqlUtil.GetBit("UnsharpMask"),
						sqlUtil.GetTinyInt("SystemFormat") > 0,
						sqlUtil.GetString("ICCProfile"),
						sqlUtil.GetInt32("CompressionQuality"),
						sqlUtil.GetDecimal("AspectRatio")
						);
					// ImageEffects is kept as a string column; SetConversionFormat writes it with
					// SerializeImageEffects, the counterpart of this call.
					conversionFormat.ImageEffects = DeserializeImageEffects(sqlUtil.GetString("ImageEffects"));
					conversionFormats.Add(conversionFormat);
				}
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}

			return result;
		}

		/// <summary>
		/// Finds the format ids linked to the album and adds a Clone() of each cached entry from
		/// AllConversionFormats rather than the cached object itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetConversionFormats(ConversionFormatList conversionFormats, int albumId)
		{
			bool result = false;

			string CommandText =  string.Format(@"
					SELECT IS_ConversionFormats.ConversionFormatId
						FROM IS_ConversionFormats 
							INNER JOIN IS_AlbumConversionFormats ON IS_AlbumConversionFormats.ConversionFormatId = IS_ConversionFormats.ConversionFormatId
						WHERE IS_AlbumConversionFormats.Album_id = {0}
						ORDER BY Name", 
				albumId);
		

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(CommandText, conn);
			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());

				while(sqlUtil.Read())
				{
					int conversionFormatId = sqlUtil.GetInt32("ConversionFormatId");
					ConversionFormat conversionFormat = AllConversionFormats.GetConversionFormatByConversionFormatId(conversionFormatId).Clone() as ConversionFormat;
					conversionFormats.Add(conversionFormat);
				}
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}

			return result;
		}

		/// <summary>
		/// When no row exists, the path stays "" and changed stays false, yet the result is still
		/// true; only a value of exactly 1 counts as changed.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		internal bool GetConvertedImage(int imageId, int conversionFormatId, out string convertedImagePath, out bool changed)
		{			
			bool result = false;
			convertedImagePath = "";
			changed = false;
			string CommandText = "SELECT Path, Changed FROM IS_ConvertedDataObjects WHERE DataObject_id = " + imageId + " AND ConversionFormatId =" + conversionFormatId;

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(CommandText, conn);
			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());

				if (sqlUtil.Read())
				{
					convertedImagePath = sqlUtil.GetString("Path");
					changed = (sqlUtil.GetTinyInt("Changed") == 1);
				}
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}

			return result;
		}

		/// <summary>
		/// A null or empty path deletes the stored conversion through spDeleteConvertedImage; any
		/// other path adds it with spAddConvertedImage, encoded by SqlUtil.SqlEncode.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		internal bool SetConvertedImage(int imageId, int conversionFormatId, string convertedImagePath)
		{			
			bool result = false;

			SqlCommand cmd;

			SqlConnection conn = this.ImageVaultConnection;
			if (convertedImagePath == null || convertedImagePath == "")
			{
				cmd = new SqlCommand("spDeleteConvertedImage", conn);
				// Turning null into "" lets the cache check after the call treat null and empty
				// the same way.
				convertedImagePath = "";
			}
			else
			{
				cmd = new SqlCommand("spAddConvertedImage", conn);
			}

			cmd.CommandType = System.Data.CommandType.StoredProcedure;

			SqlParameter paramImageId = cmd.Parameters.Add("@imageId", System.Data.SqlDbType.Int);
			SqlParameter paramConversionFormatId = cmd.Parameters.Add("@conversionFormatId", System.Data.SqlDbType.Int);
			SqlParameter paramConvertedImagePath = cmd.Parameters.Add("@path", System.Data.SqlDbType.VarChar);

			paramImageId.Direction = System.Data.ParameterDirection.Input;
			paramConversionFormatId.Direction = System.Data.ParameterDirection.Input;
			paramConvertedImagePath.Direction = System.Data.ParameterDirection.Input;

			paramImageId.Value = imageId;
			paramConversionFormatId.Value = conversionFormatId;
			paramConvertedImagePath.Value = SqlUtil.SqlEncode(convertedImagePath);

			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				result = true;
				// The cache is only touched for positive ids and only after the procedure
				// succeeded. A delete removes the entry; an add inserts one unless DisableCache is
				// set.
				if (imageId > 0 && conversionFormatId > 0 && convertedImagePath == "")
				{
					ConvertedDataObjectCache.RemoveCache(imageId, conversionFormatId);
				}
				else if (imageId > 0 && conversionFormatId > 0 && !DisableCache)
				{
					ConvertedDataObjectCache.Insert(new ConvertedDataObject(imageId, conversionFormatId, convertedImagePath));
				}
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}

			return result;
		}

		/// <summary>
		/// Saves a format through spUpdateConversionFormat. The id parameter is InputOutput, and
		/// the value the procedure returns is written back onto the object. On success the cached
		/// list is updated in place; on failure the whole list is dropped so it reloads.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool SetConversionFormat(ConversionFormat conversionFormat)
		{
			bool result = true;

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand("spUpdateConversionFormat", conn);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;
			SqlParameter paramOutput = cmd.Parameters.Add("@ConversionFormatId", System.Data.SqlDbType.Int);
			paramOutput.Direction = System.Data.ParameterDirection.InputOutput;
			paramOutput.Value = conversionFormat.ConversionFormatId;

			cmd.Parameters.Add("@Name", conversionFormat.Name);
			
			// Values below 1 are sent as NULL, and the ISNULL reads load them back as 0. Width 0
			// stays 0, and a negative width also comes back as 0.
			if(conversionFormat.Width < 1)
			{
				cmd.Parameters.Add("@Width", System.DBNull.Value);
			}
			else
			{
				cmd.Parameters.Add("@Width", conversionFormat.Width);
			}

			if(conversionFormat.Height < 1)
			{
				cmd.Parameters.Add("@Height", System.DBNull.Value);
			}
			else
			{
				cmd.Parameters.Add("@Height", conversionFormat.Height);
			}

			if(conversionFormat.DPI < 1)
			{
				cmd.Parameters.Add("@DPI", System.DBNull.Value);
			}
			else
			{
				cmd.Parameters.Add("@DPI", conversionFormat.DPI);
			}

			cmd.Parameters.Add("@Format", conversionFormat.ConversionFormatType.ToString());
			cmd.Parameters.Add("@KeepAspectRatio", conversionFormat.KeepAspectRatio);
			cmd.Parameters.Add("@SystemFormat",conversionFormat.SystemFormat);
			// When ICCProfile is null the parameter is left out completely instead of being sent
			// as NULL.
			if(conversionFormat.ICCProfile != null)
			{
				cmd.Parameters.Add("@ICCProfile", conversionFormat.ICCProfile);
			}
			cmd.Parameters.Add("@UnsharpMask", conversionFormat.UnsharpMask);
			cmd.Parameters.Add("@CompressionQuality", conversionFormat.CompressionQuality);
			cmd.Parameters.Add("@AspectRatio", conversionFormat.AspectRatio);
			cmd.Parameters.Add("@ImageEffects", (object)SerializeImageEffects(conversionFormat.ImageEffects) ?? DBNull.Value);


			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				// The output value is parsed from its string form to get the id that was saved.
				conversionFormat.ConversionFormatId = System.Int32.Parse(paramOutput.Value.ToString());
				this.AllConversionFormats.Update(conversionFormat);
			}
			catch(Exception ex)
			{
				//reset cached formats
				_allConversionFormats = null;
				result = false;
				ReportError(ex);
			}
			finally
			{
				conn.Close();
				
				//reset cached formats on album
				if(this._rootAlbum != null)
				{
					this._rootAlbum.ClearCachedConversionFormats();
				}
			}
			
			return result;
		}

		/// <summary>
		/// Counts album links to the format. The result starts true and becomes false only when a
		/// count of 0 is read, so a failed query reports the format as in use.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool IsConversionFormatUsed(int conversionFormatId)
		{			
			bool result = true;
			string CommandText = "SELECT COUNT(*) FROM IS_AlbumConversionFormats WHERE ConversionFormatId = " + conversionFormatId ;

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(CommandText, conn);
			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());

				if (sqlUtil.Read())
				{
					if(sqlUtil.GetInt32(0) == 0)
					{
						result = false;
					}
				}
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}

			return result;
		}

		/// <summary>
		/// Removes the format's converted objects, then the format row, then its entry in the
		/// cached list. The first step runs outside the try, so it does not affect the returned
		/// flag.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool DeleteConversionFormat(int conversionFormatId)
		{			
			bool result = false;

			//first delete any converted DataObject with this format
			DeleteConvertedDataObject(-1, conversionFormatId);

			string CommandText = "DELETE FROM IS_ConversionFormats WHERE ConversionFormatId = " + conversionFormatId ;

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(CommandText, conn);
			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				this.AllConversionFormats.RemoveById(conversionFormatId);
				result = true;
			}
			catch(Exception ex)
			{
				//reset cached formats
				_allConversionFormats = null;
				ReportError(ex);
			}
			finally
			{
				conn.Close();

				//reset cached formats on album
				if(this._rootAlbum != null)
				{
					this._rootAlbum.ClearCachedConversionFormats();
				}
			}

			return result;
		}

		/// <summary>
		/// Clears Selected on every format in the list, then sets it on those linked to the album.
		/// Linked ids that are not in the list are ignored, and after a failed query every format
		/// stays unselected.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool PopulateConversionFormatsWithAlbumSelection(ConversionFormatList conversionFormats, int AlbumId)
		{
			bool result = false;

			string CommandText = "SELECT ConversionFormatId FROM IS_AlbumConversionFormats WHERE Album_Id = " + AlbumId ;

			for(int i=0;i < conversionFormats.Count;i++)
			{
				conversionFormats[i].Selected = false;
			}

			SqlConnection conn = this.ImageVaultConnection;
			SqlCommand cmd = new SqlCommand(CommandText, conn);
			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());

				while(sqlUtil.Read())
				{
					int conversionFormatId = sqlUtil.GetInt32("ConversionFormatId");
					ConversionFormat cf = conversionFormats.GetConversionFormatByConversionFormatId(conversionFormatId);
					if(cf != null)
					{
						cf.Selected = true;
					}
				}
				result = true;
			}
			catch(Exception ex)
			{
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}

			return result;
		}

		/// <summary>
		/// Runs spUpdateAlbumConversionFormat once for every format in the list, with Enabled 1 for
		/// selected and 0 for unselected ones, so unselected formats are written as well. The first
		/// exception stops the loop, and calls already made stay in effect.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool SetAlbumConversionFormats(int albumId, ConversionFormatList conversionFormats)
		{
			bool result = true;

			SqlConnection conn = this.ImageVaultConnection;

			SqlCommand cmd = new SqlCommand("spUpdateAlbumConversionFormat", conn);
			cmd.CommandType = System.Data.CommandType.StoredProcedure;
			cmd.Parameters.Add("@Album_id", albumId);
			SqlParameter paramConversionFormatId = cmd.Parameters.Add("@ConversionFormatId", System.Data.SqlDbType.Int);
			SqlParameter paramEnabled = cmd.Parameters.Add("@Enabled", System.Data.SqlDbType.Int);


			try
			{
				conn.Open();
				for(int i=0;i < conversionFormats.Count;i++)
				{
					paramConversionFormatId.Value = conversionFormats[i].ConversionFormatId;
					paramEnabled.Value = (conversionFormats[i].Selected ? 1 : 0);
					cmd.ExecuteNonQuery();
					
				}
			}
			catch(Exception ex)
			{
				result = false;
				ReportError(ex);
			}
			finally
			{
				conn.Close();
			}
			return result;
		}

		#endregion
	}
}
