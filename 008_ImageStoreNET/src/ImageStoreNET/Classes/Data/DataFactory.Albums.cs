/*
 * Reads the album tree and works out which albums a user or group may see or use, building SQL
 * over the album, user and group rights tables. BuildAlbumRightsTable is the shared core: it
 * produces a derived table with one rights row per album for a user and its roles.
 * GetDirectUserRights, CalculateAlbumCondition and ReadAlbumTree each join that table into their
 * own query. RootAlbum caches the tree read with no user, and setting it to null makes the next
 * get query again. The system user gets all rights everywhere without any rights query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS.Data;
using Se.AlteTec.Data;

namespace ImageStoreNET.Classes.Data
{
    public partial class DataFactory
    {
        /// <summary>
        /// Guards the first load of _rootAlbum and every assignment to it, so two threads never
        /// read the tree at the same time.
        /// </summary>
        private readonly object _rootAlbumLock = new object();
        private Album _rootAlbum;

        /// <summary>
        /// The whole album tree, read once and kept until an album is changed (set to null to read it again)
        /// </summary>
        public Album RootAlbum
        {
            get
            {
                // Read into a local so the value checked against null is the same value returned,
                // even if the setter runs in between.
                Album rootAlbum = _rootAlbum;
                if ( rootAlbum == null )
                {
                    lock ( _rootAlbumLock )
                    {
                        // Checked again inside the lock so only the first waiting thread runs the
                        // query; the others take the tree it stored.
                        if ( _rootAlbum == null )
                        {
                            // Album id 0 selects the album with no parent, and a null user skips
                            // the rights filter, so every album in the tree carries All rights.
                            _rootAlbum = ReadAlbumTree( 0, null, EffectiveAlbumRights.All, true );
                        }
                        rootAlbum = _rootAlbum;
                    }
                }
                return rootAlbum;
            }
            set
            {
                lock ( _rootAlbumLock )
                {
                    _rootAlbum = value;
                }
            }
        }

        /// <summary>
        /// Adds the owners (IdentityType.Owner) or administrators (IdentityType.Admin) of the album to identities
        /// </summary>
        public void GetAlbumIdentities( Album album, UserList identities, int identityType )
        {
            if ( album == null || identities == null )
            {
                return;
            }

            string condition;
            switch ( (IdentityType)identityType )
            {
                case IdentityType.Owner:
                    // Only personal albums have owners; for any other album the list is returned
                    // unchanged.
                    if ( album.Personal == 0 )
                    {
                        return;
                    }
                    // Any nonzero rights value makes a user an owner.
                    condition = "Rights > 0";
                    break;
                case IdentityType.Admin:
                    // Keeps only rows whose Rights has the Administer bit set, for user rows and
                    // for group rows alike.
                    condition = "(Rights & " + (int)EffectiveAlbumRights.Administer + ") > 0";
                    break;
                default:
                    throw new ArgumentException( "Unknown identity type " + identityType, "identityType" );
            }

            // album.Id is an int, so only digits go into the SQL. Names are collected first and
            // resolved to identities only after the query has finished.
            string sql = @"SELECT IS_Users.ID AS Name, 1 AS IsUser FROM IS_ImageStoreUsers 
	INNER JOIN IS_Users ON IS_Users.User_id = IS_ImageStoreUsers.User_id 
	WHERE IS_ImageStoreUsers.Album_id = " + album.Id + " AND " + condition;
            // Groups count only as administrators; owners come from user rows alone.
            if ( identityType == (int)IdentityType.Admin )
            {
                sql += @"
UNION ALL
SELECT IS_Groups.ID AS Name, 0 AS IsUser FROM IS_ImageStoreGroups 
	INNER JOIN IS_Groups ON IS_Groups.Group_id = IS_ImageStoreGroups.Group_id 
	WHERE IS_ImageStoreGroups.Album_id = " + album.Id + " AND " + condition;
            }

            List<string> names = new List<string>();
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        names.Add( sqlUtil.GetString( "Name" ) );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                // The exception is logged and rethrown, and the name loop has not run yet, so
                // identities is still unchanged.
                throw;
            }

            foreach ( string name in names )
            {
                User identity = ISecurity.GetUser( name );
                // A name the CMS no longer knows is skipped with a warning. The Contains check
                // keeps an identity already in the list, for example from an earlier call, from
                // being added again.
                if ( identity == null )
                {
                    Log.Warn( "GetAlbumIdentities: the identity " + name + " of album " + album.Id + " is not known by the CMS" );
                }
                else if ( !identities.Contains( identity ) )
                {
                    identities.Add( identity );
                }
            }
        }

        /// <summary>
        /// Gets the rights (EffectiveAlbumRights bits) a user has on an album, given to the user or to one of its groups
        /// </summary>
        public int GetDirectUserRights( int albumId, User user )
        {
            if ( user == null )
            {
                return 0;
            }
            // Checked before the album id, so the system user gets All even for the upload album
            // or the special negative ids.
            if ( IsSystemUserName( user.Name ) )
            {
                return (int)EffectiveAlbumRights.All;
            }
            // Albums with no positive id have no rows in the rights tables, so they give no rights
            // here.
            if ( albumId <= 0 )
            {
                return 0;
            }

            int rights = 0;
            // The derived table has at most one row per album. One Read is enough, and when no row
            // exists, rights stays 0.
            string sql = "SELECT CAST(userAlbumRights.Rights AS int) AS Rights FROM " + BuildAlbumRightsTable( user ) + " AS userAlbumRights WHERE userAlbumRights.Album_id = " + albumId;
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    if ( sqlUtil.Read() )
                    {
                        rights = sqlUtil.GetInt32( "Rights", 0 );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                throw;
            }
            return rights;
        }

        /// <summary>
        /// Works out which albums a search may look in: albumCondition becomes a derived table albumConditions(album_id)
        /// of the albums the user may view (left null when any album will do), and username the user whose files only
        /// may be found. Returns false when the user may see nothing there.
        /// </summary>
        private bool CalculateAlbumCondition( int albumId, bool recursive, User searchingUser, ref string albumCondition, ref string username )
        {
            // Returns true with both refs untouched, which means no album filter and no owner
            // filter.
            if ( searchingUser == null || IsSystemUserName( searchingUser.Name ) )
            {
                return true;
            }

            // -1 is the upload album (files with no album)
            if ( albumId == -1 )
            {
                // An upload album administrator sees every upload. With only the upload right, the
                // user sees just their own files. With neither, nothing is visible.
                Rights uploadAlbumAdmin = GetEffectiveRights( RightsType.UploadAlbumAdmin, searchingUser );
                if ( uploadAlbumAdmin != null && uploadAlbumAdmin.Value > 0 )
                {
                    return true;
                }
                Rights uploadAlbumRight = GetEffectiveRights( RightsType.UploadAlbumRight, searchingUser );
                if ( uploadAlbumRight != null && uploadAlbumRight.Value > 0 )
                {
                    username = searchingUser.Name;
                    return true;
                }
                return false;
            }

            // -4 is "My pictures": the user's own files in the albums
            if ( albumId == -4 )
            {
                // The code goes on after this: because albumId is not positive, the condition
                // covers every album the user may view, narrowed to the user's own files.
                username = searchingUser.Name;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append( "(SELECT userAlbumRights.Album_id AS album_id FROM " );
            sb.Append( BuildAlbumRightsTable( searchingUser ) );
            // A row passes when either the View or the Use bit is set.
            sb.Append( " AS userAlbumRights WHERE (userAlbumRights.Rights & " + (int)( EffectiveAlbumRights.View | EffectiveAlbumRights.Use ) + ") > 0" );
            if ( albumId > 0 )
            {
                if ( recursive )
                {
                    // Nested-set test, inclusive so the searched album itself counts. Example: for
                    // a searched album with Lft 2 and Rgt 9, an album with Lft 3 and Rgt 4 is
                    // inside, and one with Lft 10 and Rgt 11 is not.
                    sb.Append( " AND userAlbumRights.Album_id IN (SELECT subAlbums.Album_id FROM IS_Albums AS subAlbums INNER JOIN IS_Albums AS searchedAlbum ON subAlbums.Lft >= searchedAlbum.Lft AND subAlbums.Rgt <= searchedAlbum.Rgt WHERE searchedAlbum.Album_id = " + albumId + ")" );
                }
                else
                {
                    sb.Append( " AND userAlbumRights.Album_id = " + albumId );
                }
            }
            // The caller joins on the albumConditions alias and its album_id column.
            sb.Append( ") AS albumConditions" );
            albumCondition = sb.ToString();
            return true;
        }

        /// <summary>
        /// Tells whether the user may view the data object (view or use rights on its album; in the upload album the
        /// upload album rights)
        /// </summary>
        private bool HasViewingRights( DataObject dataObject, User user )
        {
            if ( dataObject == null )
            {
                return false;
            }
            if ( user == null || IsSystemUserName( user.Name ) )
            {
                return true;
            }

            // A file with no positive album id lies in the upload album. There the plain upload
            // right covers only files whose UserName is the user's.
            if ( dataObject.AlbumId <= 0 )
            {
                Rights uploadAlbumAdmin = GetEffectiveRights( RightsType.UploadAlbumAdmin, user );
                if ( uploadAlbumAdmin != null && uploadAlbumAdmin.Value > 0 )
                {
                    return true;
                }
                Rights uploadAlbumRight = GetEffectiveRights( RightsType.UploadAlbumRight, user );
                return uploadAlbumRight != null && uploadAlbumRight.Value > 0 && dataObject.UserName == user.Name;
            }

            // A single rights query for the file's album, masked with View or Use.
            return ( GetDirectUserRights( dataObject.AlbumId, user ) & (int)( EffectiveAlbumRights.View | EffectiveAlbumRights.Use ) ) > 0;
        }

        /// <summary>
        /// Reads an album (with its sub albums when recursive) from the database; with a user (null = all rights)
        /// only the albums the user has any of the rights to, the root album always
        /// </summary>
        private Album ReadAlbumTree( int albumId, User user, EffectiveAlbumRights rights, bool recursive )
        {
            StringBuilder sql = new StringBuilder();
            sql.Append( @"SELECT t1.Album_id, t1.AlbumName, t1.NotifyDaysBeforeArchive, t1.AlbumDescription, t1.CreatedDate, t1.ChangedDate, 
	t1.Personal, t1.ParentAlbumId, t1.Lft, t1.Rgt, t1.FileSizeRestriction" );
            if ( user != null )
            {
                // ISNULL turns albums with no rights row for this user into 0.
                sql.Append( ", CAST(ISNULL(userAlbumRights.Rights, 0) AS int) AS CombinedRights" );
            }
            sql.Append( "\r\nFROM IS_Albums AS t1 INNER JOIN IS_Albums AS t2 ON " );
            // Recursive: t1 ranges over t2 and all its descendants. Otherwise t1 is t2 alone.
            sql.Append( recursive ? "t1.Lft >= t2.Lft AND t1.Rgt <= t2.Rgt" : "t1.Album_id = t2.Album_id" );
            if ( user != null )
            {
                sql.Append( "\r\nLEFT JOIN " + BuildAlbumRightsTable( user ) + " AS userAlbumRights ON userAlbumRights.Album_id = t1.Album_id" );
            }
            sql.Append( "\r\nWHERE " );
            // Any id of 0 or below selects the top album, the one with a null ParentAlbumId.
            sql.Append( albumId <= 0 ? "t2.ParentAlbumId IS NULL" : "t2.Album_id = " + albumId );
            if ( user != null )
            {
                // The top album passes regardless of rights so the tree always has a root. Every
                // other album needs at least one of the requested bits.
                sql.Append( " AND (t1.ParentAlbumId IS NULL OR (ISNULL(userAlbumRights.Rights, 0) & " + (int)rights + ") > 0)" );
            }
            // Ordering by Lft lists each parent before its children, so the first row is the top
            // and every parent has been added before its sub albums.
            sql.Append( "\r\nORDER BY t1.Lft" );

            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "sql = " + sql );
            }

            Album album = null;
            try
            {
                PrepareSqlUtil( sql.ToString(), delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        // With no user, every album gets All. Otherwise the combined rights from
                        // the derived table are stored as a byte.
                        byte albumRights = user == null ? (byte)EffectiveAlbumRights.All : (byte)sqlUtil.GetInt32( "CombinedRights" );
                        Album newAlbum = new Album( sqlUtil.GetString( "AlbumName" ),
                            sqlUtil.GetInt32( "Album_id" ),
                            0,
                            sqlUtil.GetInt32( "NotifyDaysBeforeArchive", -1 ),
                            sqlUtil.GetString( "AlbumDescription" ),
                            sqlUtil.GetNullableDateTime( "CreatedDate" ),
                            sqlUtil.GetNullableDateTime( "ChangedDate" ),
                            sqlUtil.GetByte( "Personal", 0 ),
                            sqlUtil.GetInt32( "ParentAlbumId", 0 ),
                            albumRights,
                            sqlUtil.GetLong( "FileSizeRestriction", 0 ) );
                        newAlbum.Left = sqlUtil.GetInt32( "Lft", 0 );
                        newAlbum.Right = sqlUtil.GetInt32( "Rgt", 0 );
                        // The first row, lowest Lft, becomes the root that later rows are indexed
                        // under.
                        if ( album == null )
                        {
                            album = newAlbum;
                        }
                        else if ( !album.AddIndexedAlbum( newAlbum ) && Log.IsDebugEnabled )
                        {
                            Log.Debug( "Album " + newAlbum.Id + " left out of the tree of album " + album.Id + ": its parent album is not in it" );
                        }
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                throw;
            }
            // Null when no row matched, for example an album id that does not exist.
            return album;
        }

        /// <summary>
        /// A derived table (Album_id, Rights) of the album rights the user has, given to the user or to its groups
        /// </summary>
        private string BuildAlbumRightsTable( User user )
        {
            List<string> groupNames = new List<string>();
            // For a group, its own name is the only group, and the user part below matches an
            // empty ID.
            if ( user.IsGroup )
            {
                groupNames.Add( user.Name );
            }
            else
            {
                // The user's roles, with null entries and repeated names skipped.
                UserList roles = ISecurity.GetUserRoles( user.Name );
                for ( int i = 0; roles != null && i < roles.Count; i++ )
                {
                    if ( roles[i] != null && !groupNames.Contains( roles[i].Name ) )
                    {
                        groupNames.Add( roles[i].Name );
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.Append( "(SELECT identityRights.Album_id, " );
            // ORs the per-bit MAX values so rights from the user and its groups combine bitwise; a
            // plain MAX would keep only the largest value. Example: rows with rights 1 and 2 give
            // MAX(r&1)=1 and MAX(r&2)=2, combined 3. Only bits up to Administer are kept.
            for ( int bit = 1; bit <= (int)EffectiveAlbumRights.Administer; bit <<= 1 )
            {
                sb.Append( bit > 1 ? " | " : "" );
                sb.Append( "MAX(identityRights.Rights & " + bit + ")" );
            }
            sb.Append( " AS Rights FROM (" );
            // Names are encoded with SqlUtil.SqlEncode and written as N'' Unicode literals.
            sb.Append( "SELECT IS_ImageStoreUsers.Album_id, CAST(IS_ImageStoreUsers.Rights AS int) AS Rights FROM IS_ImageStoreUsers INNER JOIN IS_Users ON IS_Users.User_id = IS_ImageStoreUsers.User_id WHERE IS_Users.ID = N'" + SqlUtil.SqlEncode( user.IsGroup ? string.Empty : user.Name ) + "'" );
            // Without any groups, only the user's own rows are read.
            if ( groupNames.Count > 0 )
            {
                sb.Append( " UNION ALL SELECT IS_ImageStoreGroups.Album_id, CAST(IS_ImageStoreGroups.Rights AS int) AS Rights FROM IS_ImageStoreGroups INNER JOIN IS_Groups ON IS_Groups.Group_id = IS_ImageStoreGroups.Group_id WHERE IS_Groups.ID IN (" );
                for ( int i = 0; i < groupNames.Count; i++ )
                {
                    sb.Append( ( i > 0 ? ", " : "" ) + "N'" + SqlUtil.SqlEncode( groupNames[i] ?? string.Empty ) + "'" );
                }
                sb.Append( ")" );
            }
            // Grouping by album leaves one combined rights row per album.
            sb.Append( ") AS identityRights GROUP BY identityRights.Album_id)" );
            return sb.ToString();
        }

        /// <summary>
        /// Tells whether the user name is ImageVault's system user (who has all rights)
        /// </summary>
        private bool IsSystemUserName( string name )
        {
            User systemUser = SystemUser;
            // When SystemUser is null, no name counts as the system user.
            return systemUser != null && name == systemUser.Name;
        }
    }
}
