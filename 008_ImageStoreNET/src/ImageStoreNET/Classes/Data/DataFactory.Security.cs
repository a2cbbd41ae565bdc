using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using EPiServer.Personalization;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.CMS.EPiServerInterfaces;
using Se.AlteTec.Data;
using Se.Beldavia.EPiServer.Data;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Users, groups and their rights: the users and groups come from the CMS (ISecurity), their rights
    /// from the ImageVault database.
    /// </summary>
    public partial class DataFactory
    {
        /// <summary>
        /// Created on first use by CreateCmsImplementation and kept for the life of this
        /// DataFactory. The same applies to the two users below, which are fetched once and never
        /// refreshed.
        /// </summary>
        private ISecurity _iSecurity;
        private User _systemUser;
        private User _importUser;

        /// <summary>
        /// The users and groups of the CMS
        /// </summary>
        public ISecurity ISecurity
        {
            get
            {
                if ( _iSecurity == null )
                {
                    _iSecurity = CreateCmsImplementation<ISecurity>( "SecurityImpl" );
                }
                return _iSecurity;
            }
        }

        /// <summary>
        /// The user ImageVault acts as when no user is logged on (scheduled jobs, ignored access)
        /// </summary>
        public User SystemUser
        {
            get
            {
                if ( _systemUser == null )
                {
                    _systemUser = ISecurity.SystemUser();
                }
                return _systemUser;
            }
        }

        /// <summary>
        /// The user the import job acts as
        /// </summary>
        public User ImportUser
        {
            get
            {
                if ( _importUser == null )
                {
                    _importUser = ISecurity.ImportUser();
                }
                return _importUser;
            }
        }

        /// <summary>
        /// The user name that files of removed users are given, empty when removed users are to be kept
        /// </summary>
        public string UserAccountReplacementUsername
        {
            get { return GetStringSetting( "UserAccountReplacementUsername" ); }
        }

        /// <summary>
        /// Adds the users of the CMS to the list
        /// </summary>
        public bool GetUsers( UserList users )
        {
            try
            {
                // A failure in the CMS is logged and reported as false instead of being thrown, so
                // callers must check the result.
                users.AddRange( ISecurity.GetAll( UserType.AnyUserSid ) );
                return true;
            }
            catch ( Exception ex )
            {
                Log.Error( "GetUsers failed", ex );
                return false;
            }
        }

        /// <summary>
        /// The right of the given type the user has, given to the user or to any of the user's groups
        /// (Value is the values of IS_UserRights and IS_GroupRights or'ed together)
        /// </summary>
        public Rights GetEffectiveRights( RightsType rightsType, User user )
        {
            Rights rights = null;
            // Starts from the IS_Rights row of the type. When that row is missing, a Rights built
            // from the type alone is used, so the result is never null.
            PrepareSqlUtil( "SELECT RightsId, Name, TypeId FROM IS_Rights WHERE RightsId = " + (int)rightsType, delegate( SqlUtil sqlUtil )
            {
                if ( sqlUtil.Read() )
                {
                    rights = new Rights( sqlUtil.GetInt32( "RightsId" ), sqlUtil.GetString( "Name" ), sqlUtil.GetInt32( "TypeId" ) );
                }
            } );
            if ( rights == null )
            {
                rights = new Rights( rightsType );
            }
            // Without a user, the rights come back with no user or group values or'ed in.
            if ( user == null )
            {
                return rights;
            }

            // The group names come from the CMS, not from IS_UsersGroups, so membership follows
            // the CMS at the time of the call.
            List<string> groupNames = new List<string>();
            foreach ( User role in ISecurity.GetUserRoles( user.Name ) )
            {
                groupNames.Add( role.Name );
            }

            PrepareConnection( delegate( SqlConnection connection )
            {
                using ( SqlCommand cmd = new SqlCommand() )
                {
                    cmd.Connection = connection;
                    // The "1 = 0" seed keeps the WHERE clause valid and matching nothing when the
                    // user has no groups. Each group then adds " OR g.ID = @GroupN" with its own
                    // parameter.
                    string groupCondition = "1 = 0";
                    for ( int i = 0; i < groupNames.Count; i++ )
                    {
                        groupCondition += " OR g.ID = @Group" + i;
                        cmd.Parameters.AddWithValue( "@Group" + i, groupNames[i] );
                    }
                    cmd.Parameters.AddWithValue( "@RightsId", (int)rightsType );
                    cmd.Parameters.AddWithValue( "@UserName", user.Name );
                    // UNION ALL can return the same value more than once. That is harmless,
                    // because or-ing a bit twice changes nothing.
                    cmd.CommandText = @"
SELECT ur.Value FROM IS_UserRights ur INNER JOIN IS_Users u ON u.User_id = ur.User_Id
WHERE ur.RightsId = @RightsId AND u.ID = @UserName
UNION ALL
SELECT gr.Value FROM IS_GroupRights gr INNER JOIN IS_Groups g ON g.Group_id = gr.Group_Id
WHERE gr.RightsId = @RightsId AND ( " + groupCondition + " )";
                    using ( SqlUtil sqlUtil = new SqlUtil( cmd, false ) )
                    {
                        while ( sqlUtil.Read() )
                        {
                            // Example: a user row of 1 and a group row of 4 give a Value of 5. A
                            // NULL Value counts as 0.
                            rights.Value |= sqlUtil.GetInt32( "Value", 0 );
                        }
                    }
                }
            } );
            return rights;
        }

        /// <summary>
        /// The id of a user (IS_Users) or group (IS_Groups) in the ImageVault database, -1 when it has none there
        /// </summary>
        internal int GetIdentityId( User identity )
        {
            int id = -1;
            PrepareConnection( delegate( SqlConnection connection )
            {
                // ISNULL(MAX(...), -1) always yields exactly one row. It gives -1 when the name is
                // absent, and one id even if the name occurs more than once.
                id = ExecuteScalarInt( connection, identity.IsGroup ? "SELECT ISNULL( MAX( Group_id ), -1 ) FROM IS_Groups WHERE ID = @Name" : "SELECT ISNULL( MAX( User_id ), -1 ) FROM IS_Users WHERE ID = @Name", identity.Name, null );
            } );
            return id;
        }

        /// <summary>
        /// Adds the rights of a type (IS_Rights.TypeId, the id of a special album) to the list
        /// </summary>
        public void GetRightsOfType( int typeId, RightsList rights )
        {
            PrepareSqlUtil( "SELECT RightsId, Name, TypeId FROM IS_Rights WHERE TypeId = " + typeId + " ORDER BY RightsId", delegate( SqlUtil sqlUtil )
            {
                while ( sqlUtil.Read() )
                {
                    rights.Add( new Rights( sqlUtil.GetInt32( "RightsId" ), sqlUtil.GetString( "Name" ), sqlUtil.GetInt32( "TypeId" ) ) );
                }
            } );
        }

        /// <summary>
        /// The id (IS_Users or IS_Groups) of the identity of album rights, which callers give by its name or its id
        /// </summary>
        private int GetIdentityId( AlbumRights albumRights )
        {
            // Uses the overload that takes a connection. That overload returns SID unchanged when
            // the rights carry no Username, and otherwise looks up or adds the identity and stores
            // its id in SID.
            int id = albumRights.SID;
            PrepareConnection( delegate( SqlConnection connection )
            {
                id = GetIdentityId( connection, albumRights );
            } );
            return id;
        }

        /// <summary>
        /// The name of the user with an id (IS_Users), null when there is none
        /// </summary>
        internal string GetIdentityName( int userId )
        {
            string name = null;
            PrepareSqlUtil( "SELECT ID FROM IS_Users WHERE User_id = " + userId, delegate( SqlUtil sqlUtil )
            {
                if ( sqlUtil.Read() )
                {
                    name = sqlUtil.GetString( "ID" );
                }
            } );
            return name;
        }

        /// <summary>
        /// The users (or the groups) of a list of identities with their rights
        /// </summary>
        private static AlbumRightsList GetIdentitiesByIdentityType( AlbumRightsList identities, bool users )
        {
            AlbumRightsList list = new AlbumRightsList();
            foreach ( AlbumRights identity in identities )
            {
                if ( identity.IsUser == users )
                {
                    list.Add( identity );
                }
            }
            return list;
        }

        /// <summary>
        /// The identity of a list with a name, null when there is none
        /// </summary>
        private static AlbumRights GetIdentityById( AlbumRightsList identities, string name )
        {
            foreach ( AlbumRights identity in identities )
            {
                // Compares names with ordinal, case-sensitive equality, and returns the first
                // match.
                if ( identity.Username == name )
                {
                    return identity;
                }
            }
            return null;
        }

        /// <summary>
        /// The identity of a list with an id (IS_Users or IS_Groups), null when there is none
        /// </summary>
        private static AlbumRights GetIdentityByIdentityId( AlbumRightsList identities, int identityId )
        {
            foreach ( AlbumRights identity in identities )
            {
                if ( identity.SID == identityId )
                {
                    return identity;
                }
            }
            return null;
        }

        /// <summary>
        /// A select of the ids (IS_Groups) of the groups the CMS puts a user in, for SQL's IN ( )
        /// </summary>
        internal string GetGroupIdList( User user )
        {
            // Seeds the list with N'' so the IN list is never empty, since "IN ()" is a syntax
            // error. Example: roles A and B give "ID IN (N'', N'A', N'B')". Names are SqlEncode'd
            // inside N'...' literals.
            StringBuilder names = new StringBuilder( "N''" );
            foreach ( User role in ISecurity.GetUserRoles( user.Name ) )
            {
                names.Append( ", N'" + SqlUtil.SqlEncode( role.Name ) + "'" );
            }
            return "SELECT Group_id FROM IS_Groups WHERE ID IN (" + names + ")";
        }

        /// <summary>
        /// The names of the users and groups that ImageVault's data refers to: users with rights or files,
        /// groups with rights
        /// </summary>
        public void GetDistinctUserAndGroupIDs( out string[] userNames, out string[] groupNames )
        {
            List<string> users = new List<string>();
            List<string> groups = new List<string>();
            // IdentityTypeId 1 marks users and 2 marks groups, the same values RemoveViewRights
            // takes.
            PrepareSqlUtil( @"
SELECT ID AS Name FROM IS_Users
UNION SELECT Username FROM IS_DataObjects
UNION SELECT IdentityName FROM IS_AlbumIdentityViewRights WHERE IdentityTypeId = 1", true, delegate( SqlUtil sqlUtil )
            {
                while ( sqlUtil.Read() )
                {
                    string name = sqlUtil.GetString( 0 );
                    // Empty names and the system and import users are never returned.
                    // List.Contains compares ordinally, so names differing only in case are both
                    // kept.
                    if ( !string.IsNullOrEmpty( name ) && name != SystemUser.Name && name != ImportUser.Name && !users.Contains( name ) )
                    {
                        users.Add( name );
                    }
                }
            } );
            PrepareSqlUtil( @"
SELECT ID AS Name FROM IS_Groups
UNION SELECT IdentityName FROM IS_AlbumIdentityViewRights WHERE IdentityTypeId = 2", true, delegate( SqlUtil sqlUtil )
            {
                while ( sqlUtil.Read() )
                {
                    string name = sqlUtil.GetString( 0 );
                    if ( !string.IsNullOrEmpty( name ) && !groups.Contains( name ) )
                    {
                        groups.Add( name );
                    }
                }
            } );
            userNames = users.ToArray();
            groupNames = groups.ToArray();
        }

        /// <summary>
        /// Removes a user that the CMS no longer has: its rights, sessions and view rights go, its files and
        /// orders pass to UserAccountReplacementUsername
        /// </summary>
        public bool RemoveUser( string username )
        {
            string replacement = UserAccountReplacementUsername;
            // Without a replacement name, nothing is changed and false is returned, so the user's
            // files never lose their owner.
            if ( string.IsNullOrEmpty( replacement ) )
            {
                Log.Warn( "User " + username + " was not removed: no UserAccountReplacementUsername is set" );
                return false;
            }
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    // Files are re-owned first and by name, so this happens even when the user has
                    // no IS_Users row (userId -1).
                    ExecuteNonQuery( connection, "UPDATE IS_DataObjects SET Username = @Replacement WHERE Username = @Name", username, replacement );
                    int userId = ExecuteScalarInt( connection, "SELECT ISNULL( MAX( User_id ), -1 ) FROM IS_Users WHERE ID = @Name", username, null );
                    if ( userId > 0 )
                    {
                        // The query uses only @Replacement; @Name is bound as well because
                        // NewCommand always adds both.
                        int replacementId = ExecuteScalarInt( connection, "SELECT ISNULL( MAX( User_id ), -1 ) FROM IS_Users WHERE ID = @Replacement", username, replacement );
                        // The replacement gets an IS_Users row through spAddUser when it has none,
                        // so the orders below have a user to pass to.
                        if ( replacementId < 0 )
                        {
                            using ( SqlCommand cmd = new SqlCommand( "spAddUser", connection ) )
                            {
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Parameters.AddWithValue( "@name", replacement );
                                SqlParameter id = cmd.Parameters.Add( "@ID", SqlDbType.Int );
                                id.Direction = ParameterDirection.Output;
                                cmd.ExecuteNonQuery();
                                replacementId = (int)id.Value;
                            }
                        }
                        // Orders are moved before the user's rows are deleted. After that, userId
                        // no longer exists in IS_Users.
                        ExecuteNonQuery( connection, "UPDATE IS_Orders SET UserId = " + replacementId + " WHERE UserId = " + userId, username, replacement );
                        ExecuteNonQuery( connection, "DELETE FROM IS_ImageStoreUsers WHERE User_id = " + userId, username, replacement );
                        ExecuteNonQuery( connection, "DELETE FROM IS_UserRights WHERE User_Id = " + userId, username, replacement );
                        ExecuteNonQuery( connection, "DELETE FROM IS_UsersGroups WHERE UserID = " + userId, username, replacement );
                        ExecuteNonQuery( connection, "DELETE FROM IS_UserSessions WHERE User_ID = " + userId, username, replacement );
                        // Rows that refer to the user are removed before the IS_Users row itself.
                        ExecuteNonQuery( connection, "DELETE FROM IS_Users WHERE User_id = " + userId, username, replacement );
                    }
                    // View rights are keyed by name, not by id, so they are removed even when the
                    // user had no IS_Users row.
                    RemoveViewRights( connection, 1, username );
                } );
                // Also true when the name matched nothing.
                return true;
            }
            catch ( Exception ex )
            {
                Log.Error( "RemoveUser(" + username + ") failed", ex );
                return false;
            }
        }

        /// <summary>
        /// Removes a group that the CMS no longer has, with its rights and view rights
        /// </summary>
        public bool RemoveGroup( string groupname )
        {
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    // -1 when the group is absent. In that case only its view rights by name are
                    // removed.
                    int groupId = ExecuteScalarInt( connection, "SELECT ISNULL( MAX( Group_id ), -1 ) FROM IS_Groups WHERE ID = @Name", groupname, null );
                    if ( groupId > 0 )
                    {
                        ExecuteNonQuery( connection, "DELETE FROM IS_ImageStoreGroups WHERE Group_id = " + groupId, groupname, null );
                        ExecuteNonQuery( connection, "DELETE FROM IS_GroupRights WHERE Group_Id = " + groupId, groupname, null );
                        ExecuteNonQuery( connection, "DELETE FROM IS_UsersGroups WHERE GroupID = " + groupId, groupname, null );
                        ExecuteNonQuery( connection, "DELETE FROM IS_Groups WHERE Group_id = " + groupId, groupname, null );
                    }
                    RemoveViewRights( connection, 2, groupname );
                } );
                return true;
            }
            catch ( Exception ex )
            {
                Log.Error( "RemoveGroup(" + groupname + ") failed", ex );
                return false;
            }
        }

        /// <summary>
        /// Removes the album view rights of a user (identityTypeId 1) or group (2)
        /// </summary>
        private static void RemoveViewRights( SqlConnection connection, int identityTypeId, string name )
        {
            // The conversion format rows are deleted first. They are found through the view rights
            // rows, which the next statement removes.
            ExecuteNonQuery( connection, "DELETE FROM IS_AlbumIdentityConversionFormatsViewRights WHERE AlbumIdentityViewRights_id IN ( SELECT AlbumIdentityViewRights_id FROM IS_AlbumIdentityViewRights WHERE IdentityTypeId = " + identityTypeId + " AND IdentityName = @Name )", name, null );
            ExecuteNonQuery( connection, "DELETE FROM IS_AlbumIdentityViewRights WHERE IdentityTypeId = " + identityTypeId + " AND IdentityName = @Name", name, null );
        }

        private static SqlCommand NewCommand( SqlConnection connection, string sql, string name, string replacement )
        {
            SqlCommand cmd = new SqlCommand( sql, connection );
            cmd.Parameters.AddWithValue( "@Name", name );
            // Null becomes an empty string because a SqlParameter whose Value is null counts as
            // not supplied, and the command would then fail.
            cmd.Parameters.AddWithValue( "@Replacement", replacement ?? string.Empty );
            return cmd;
        }

        private static int ExecuteScalarInt( SqlConnection connection, string sql, string name, string replacement )
        {
            using ( SqlCommand cmd = NewCommand( connection, sql, name, replacement ) )
            {
                // Convert.ToInt32 gives 0 for a null result. The queries passed here always return
                // a row through ISNULL(MAX(...), -1).
                return Convert.ToInt32( cmd.ExecuteScalar() );
            }
        }

        private static void ExecuteNonQuery( SqlConnection connection, string sql, string name, string replacement )
        {
            using ( SqlCommand cmd = NewCommand( connection, sql, name, replacement ) )
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The CMS user's data that EPiServer mails to (EPiIdentity.EPiUserData in 2.x), null when the user has no e-mail address
        /// </summary>
        private static PersonalizedData GetEPiUserData( User user )
        {
            // Returns null when there is no user or the user has no e-mail address.
            if ( user == null || string.IsNullOrEmpty( user.Email ) )
            {
                return null;
            }
            PersonalizedData data = new PersonalizedData();
            data.Email = user.Email;
            data.FirstName = user.FirstName;
            data.LastName = user.LastName;
            return data;
        }
    }
}
