using System;
using System.Security.Principal;
using System.Web;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using Se.AlteTec.Data;
using Se.Beldavia.EPiServer.Data;



namespace ImageStoreNET.Classes.Data
{
	public partial class DataFactory
	{
		#region Rights
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool PopulateRights(IdentityList identities)
		{
			bool result = true;
			int i;
			for(i=0;i < identities.Count;i++)
			{
				identities[i].Rights.Clear();
			}
			
			IdentityList users = identities.GetIdentitiesByIdentityType(IdentityType.User);
			IdentityList groups = identities.GetIdentitiesByIdentityType(IdentityType.Group);

			
			//Check if we need to get the Database id of the users
			bool getUserId = false;
			for(i=0;i < users.Count;i++)
			{
				if(users[i].IdentityId == -1)
				{
					getUserId = true;
					break;
				}
			}
			if(getUserId)
			{
				string CommandText = "SELECT * FROM IS_Users where ID ";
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
					cmd.Parameters.AddWithValue("@ID" + i, users[i].ID);
				}

				try
				{
					conn.Open();
					SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
					
					while(sqlUtil.Read())
					{
						int user_Id = sqlUtil.GetInt32("user_id");
						string ID = sqlUtil.GetString("ID");
						Identity user = users.GetIdentityById(ID, false);
						if(user != null)
						{
							user.IdentityId = user_Id;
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
					conn.Close();
				}
			}
			
			//Check if we need to get the Database id of the groups
			bool getGroupId = false;
			for(i=0;i < groups.Count;i++)
			{
				if(groups[i].IdentityId == -1)
				{
					getGroupId = true;
					break;
				}
			}
			
			
			if(getGroupId)
			{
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
					cmd.Parameters.AddWithValue("@ID" + i, groups[i].ID);
				}

				try
				{
					conn.Open();
					SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
					
					while(sqlUtil.Read())
					{
						int group_Id = sqlUtil.GetInt32("group_id");
						string ID = sqlUtil.GetString("ID");
						Identity group = groups.GetIdentityById(ID, false);
						if(group != null)
						{
							group.IdentityId = group_Id;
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
				string CommandText = "SELECT IS_Rights.RightsId, IS_Rights.Name, IS_Rights.TypeId, IS_UserRights.Value, IS_UserRights.User_Id FROM IS_Rights INNER JOIN IS_UserRights ON IS_Rights.RightsId = IS_UserRights.RightsId where User_Id ";
				if(users.Count == 1)
				{
					CommandText += "= " + users[0].IdentityId + " ";
				}
				else
				{
					CommandText += "in (";
					for(i=0;i < users.Count;i++)
					{
						CommandText += users[i].IdentityId;
						if(i+1 < users.Count)
						{
							CommandText += ",";
						}
					}
					CommandText += ") ";
				}
				CommandText += "ORDER BY IS_UserRights.User_Id, IS_Rights.RightsId";

				SqlConnection conn = this.ImageVaultConnection;
				SqlCommand cmd = new SqlCommand(CommandText, conn);

				Identity identity = null;
				try
				{
					conn.Open();
					SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
					
					while(sqlUtil.Read())
					{
						Rights rights = new Rights(sqlUtil.GetInt32("RightsId"), sqlUtil.GetString("Name"), sqlUtil.GetInt32("TypeId"));
						rights.Value = sqlUtil.GetInt32("Value");
						int User_Id = sqlUtil.GetInt32("User_Id");
						if (identity == null || identity.IdentityId != User_Id)
						{
							identity = users.GetIdentityByIdentityId(User_Id);
						}
						if (identity != null)
						{
							identity.Rights.Add(rights);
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
				string CommandText = "SELECT IS_Rights.RightsId, IS_Rights.Name, IS_Rights.TypeId, IS_GroupRights.Value, IS_GroupRights.Group_Id FROM IS_Rights INNER JOIN IS_GroupRights ON IS_Rights.RightsId = IS_GroupRights.RightsId where Group_Id ";
				if(groups.Count == 1)
				{
					CommandText += "= " + groups[0].IdentityId + " ";
				}
				else
				{
					CommandText += "in (";
					for(i=0;i < groups.Count;i++)
					{
						CommandText += groups[i].IdentityId;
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

				Identity identity = null;
				try
				{
					conn.Open();
					SqlUtil sqlUtil = new SqlUtil(cmd.ExecuteReader());
					
					while(sqlUtil.Read())
					{
						Rights rights = new Rights(sqlUtil.GetInt32("RightsId"), sqlUtil.GetString("Name"), sqlUtil.GetInt32("TypeId"));
						rights.Value = sqlUtil.GetInt32("Value");
						int Group_Id = sqlUtil.GetInt32("Group_Id");
						if (identity == null || identity.IdentityId != Group_Id)
						{
							identity = groups.GetIdentityByIdentityId(Group_Id);
						}
						if (identity != null)
						{
							identity.Rights.Add(rights);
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
				this.Groups = null;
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
				this.Users = null;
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
		public bool SetsRightsForIdentities(IdentityList identities)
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
					SqlCommand cmd = identities[i].IdentityType == IdentityType.Group ? cmdUpdateGroup : cmdUpdateUser;
						
					cmd.Parameters[0].Value = identities[i].IdentityId;
					for(j=0;j < identities[i].Rights.Count;j++)
					{
						cmd.Parameters[1].Value = identities[i].Rights[j].RightsId;
						cmd.Parameters[2].Value = identities[i].Rights[j].Value;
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
				this.Users = null;
				this.Groups = null;
			}
			
			return result;
		}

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
				this.Users = null;
				this.Groups = null;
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
		public bool GetUserIdentity(IPrincipal user, out Identity iUser)
		{
			iUser = new Identity(user.Identity.Name, IdentityType.User, user);
			IdentityList iUsers = new IdentityList();
			iUsers.Add(iUser);
			return PopulateRights(iUsers);
		}
		#endregion

		#region Categories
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
		public Identity GetIdentityFromEPiID(int epiId, string name, IdentityType type)
		{
			// Check if we already know user
			Identity identity = null;
			IdentityList identities = null;
			switch(type)
			{
				case IdentityType.Group:
					identities = this.Groups;
					break;
				case IdentityType.User:
					identities = this.Users;
					break;
			}

			if(identities != null)
			{
				for(int i=0;i < identities.Count;i++)
				{
					if(identities[i].EPiID == epiId)
					{
						identity = identities[i];
					}
				}
			}

			if(identity == null)
			{
				// Doesn't know user, need to add it to DB and retrieve its id. Then create an Identity-object
				SqlConnection conn = this.ImageVaultConnection;
				SqlCommand cmd = new SqlCommand(type == IdentityType.Group ? "spAddGroup" : "spAddUser", conn);

				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.Parameters.Add("@name", name);
				cmd.Parameters.Add("@EPiID", epiId);
				SqlParameter resultParameter = cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int);
				resultParameter.Value = 0;
				resultParameter.Direction = System.Data.ParameterDirection.Output;

				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
					int user_Id = Convert.ToInt32(resultParameter.Value);
					if(user_Id > 0)
					{
						identity = new Identity(user_Id, epiId, name, type, null);
					}
					switch(type)
					{
						case IdentityType.Group:
							this.Groups = null;
							break;
						case IdentityType.User:
							this.Users = null;
							break;
					}
				}
				catch(Exception ex)
				{
					string message = ex.Message;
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
		public Identity GetIdentityBySession(string sessionId)
		{
			if (sessionId == null || (sessionId.Length == 0))
			{
				throw new ArgumentNullException("sessionId", "must have a valid value");
			}

			if (sessionId.ToLower() == "system")
			{
				return Identity.SystemUser;
			}

			int userid = GetLoggedOnUserId(sessionId);
			if (userid <= 0)
			{
				return null;
			}
			
			// reset the users cache if something does not match
			int countUsersCacheReset = 0;
			Identity retIdentity;
			do
			{
				retIdentity = this.Users.GetIdentityByIdentityId(userid);
				if (retIdentity != null)
				{
					return retIdentity;
				}
				else 
				{
					if(countUsersCacheReset == 0)
					{
						this.Users = null;
					}
					countUsersCacheReset++;
				}
			}
			while (countUsersCacheReset < 2);

			throw new ApplicationException("Mismatch in database, User collection cannot retrieve user with userid " + userid);
		}
		#endregion

		#region Conversionformats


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


		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool GetConversionFormats(ConversionFormatList conversionFormats)
		{
			bool result = false;

			string CommandText = string.Format(@"
				SELECT ConversionFormatId, Name, Format, 
						ISNULL(Height,0) As Height, ISNULL(Width,0) AS Width, ISNULL(DPI,0) AS DPI, 
						KeepAspectRatio, ISNULL(SystemFormat,0) AS SystemFormat, ICCProfile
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
					conversionFormats.Add(new ConversionFormat(
						sqlUtil.GetInt32("ConversionFormatId"),
						sqlUtil.GetString("Name"),
						ConversionFormatTypeFactory.GetConversionFormatType(sqlUtil.GetString("Format")),
						sqlUtil.GetInt32("Height"),
						sqlUtil.GetInt32("Width"),
						sqlUtil.GetInt32("DPI"),
						sqlUtil.GetTinyInt("KeepAspectRatio") > 0,
						sqlUtil.GetTinyInt("SystemFormat") > 0,
						sqlUtil.GetString("ICCProfile")
						));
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

		[MethodImpl(MethodImplOptions.Synchronized)]
		internal bool SetConvertedImage(int imageId, int conversionFormatId, string convertedImagePath)
		{			
			bool result = false;

			SqlCommand cmd;

			SqlConnection conn = this.ImageVaultConnection;
			if (convertedImagePath == null || convertedImagePath == "")
			{
				cmd = new SqlCommand("spDeleteConvertedImage", conn);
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
			if(conversionFormat.ICCProfile != null)
			{
				cmd.Parameters.Add("@ICCProfile", conversionFormat.ICCProfile);
			}


			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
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
