using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using ImageStoreNET.Classes.Data.Cache;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.CMS.Data;
using Se.AlteTec;
using Se.AlteTec.Data;
using Se.AlteTec.IO;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// What the web services and handlers ask of DataFactory (and the screens with them): sessions of the
    /// uploader and the Office add-in, the album tree with its counts and rights, the image editor's files,
    /// deleting, the administration of categories, metadata fields and conversion formats, album rights, and
    /// the caches that changes clear here and on the remote sites.
    /// </summary>
    public partial class DataFactory
    {
        private readonly object _albumCountLock = new object();
        private CountDictionary<int> _albumCount;
        private SizeRestrictionHandler _sizeRestrictionHandler;

        #region Settings

        /// <summary>
        /// True when files that are used on pages may be deleted all the same (AllowForcedDeletion)
        /// </summary>
        public bool AllowForcedDeletion
        {
            // Settings are read on every access, not cached here. A change made through the
            // settings cache takes effect the next time a property is read.
            get { return GetBoolSetting( "AllowForcedDeletion", false ); }
        }

        /// <summary>
        /// True when the file list may not be dragged and dropped (DisableDragAndDrop)
        /// </summary>
        public bool DisableDragAndDrop
        {
            get { return GetBoolSetting( "DisableDragAndDrop", false ); }
        }

        /// <summary>
        /// True when the old image handler checks the view rights of the files it sends (EnableFileViewPermissionCheck)
        /// </summary>
        public bool EnableFileViewPermissionCheck
        {
            get { return GetBoolSetting( "EnableFileViewPermissionCheck", false ); }
        }

        /// <summary>
        /// True when the original of every file may be downloaded, whatever its album allows (EnableGlobalOriginalFormatDownload)
        /// </summary>
        public bool EnableGlobalOriginalFormatDownload
        {
            get { return GetBoolSetting( "EnableGlobalOriginalFormatDownload", false ); }
        }

        /// <summary>
        /// True when the albums choose whether their originals may be downloaded (EnableOriginalFormatPerAlbum)
        /// </summary>
        public bool EnableOriginalFormatPerAlbum
        {
            get { return GetBoolSetting( "EnableOriginalFormatPerAlbum", false ); }
        }

        /// <summary>
        /// True when conversion formats may convert to an ICC profile (EnableICCProfiles)
        /// </summary>
        public bool EnableICCProfiles
        {
            get { return GetBoolSetting( "EnableICCProfiles", false ); }
        }

        /// <summary>
        /// True when the album tree shows the user's own files as an album (EnableMyPicturesAlbum)
        /// </summary>
        public bool EnableMyPicturesAlbum
        {
            get { return GetBoolSetting( "EnableMyPicturesAlbum", false ); }
        }

        /// <summary>
        /// True when images smaller than a conversion format may be cropped and zoomed to it (UseCropZoomOption)
        /// </summary>
        public bool UseCropZoomOption
        {
            get { return GetBoolSetting( "UseCropZoomOption", false ); }
        }

        /// <summary>
        /// Hours the old image handler keeps converted files (CacheTimeout)
        /// </summary>
        public int CacheTimeout
        {
            get { return ConfigReader.GetInt( "CacheTimeout", 24 ); }
        }

        /// <summary>
        /// The largest file that may be downloaded in bytes, 0 for no limit (MaxDownloadSize)
        /// </summary>
        public long MaxDownloadSize
        {
            get { return StringUtil.ToLong( GetStringSetting( "MaxDownloadSize" ), 0 ); }
        }

        /// <summary>
        /// The bytes the image folder may hold before no more images are converted, 0 for no limit (MaxImageDataSizeRestriction)
        /// </summary>
        public long MaxImageDataSizeRestriction
        {
            get { return StringUtil.ToLong( GetStringSetting( "MaxImageDataSizeRestriction" ), 0 ); }
        }

        /// <summary>
        /// The user agents of crawlers, which the old image handler sends no converted copies (CrawlerUserAgents, comma separated)
        /// </summary>
        public StringList CrawlerUserAgents
        {
            get { return SplitSetting( "CrawlerUserAgents" ); }
        }

        /// <summary>
        /// The names of the groups that administer ImageVault (AdminGroups)
        /// </summary>
        public StringList ImageVaultAdminGroups
        {
            get { return SplitSetting( "AdminGroups" ); }
        }

        /// <summary>
        /// The names of the groups that edit in ImageVault (EditorGroups)
        /// </summary>
        public StringList ImageVaultEditorGroups
        {
            get { return SplitSetting( "EditorGroups" ); }
        }

        /// <summary>
        /// The address of the image converter service as this site reaches it: WebServiceURL, else the service of the site
        /// </summary>
        public string RealWebServiceURL
        {
            get
            {
                string url = GetStringSetting( "WebServiceURL" );
                // The trailing '/' is trimmed so a HostUrl ending in '/' doesn't produce
                // "//ImageStoreNET".
                return string.IsNullOrEmpty( url ) ? IConfig.HostUrl().TrimEnd( '/' ) + "/ImageStoreNET/WS/ImageConverterService.asmx" : url;
            }
        }

        /// <summary>
        /// The settings kept in the database (IS_SystemSettings)
        /// </summary>
        public ImageVaultConfigurationSettingList WebSettings
        {
            get { return ConfigReader.DatabaseSettings; }
        }

        /// <summary>
        /// The settings the image editor's effects start with (UnsharpMaskSettings, ContrastSettings, BrightnessSettings,
        /// AutoLevelsSettings: name=value pairs separated by |)
        /// </summary>
        public ImageEffectSettings ImageEffectSettings
        {
            get
            {
                return new ImageEffectSettings( GetStringSetting( "UnsharpMaskSettings" ), GetStringSetting( "ContrastSettings" ),
                    GetStringSetting( "BrightnessSettings" ), GetStringSetting( "AutoLevelsSettings" ) );
            }
        }

        /// <summary>
        /// The full path of the folder of the originals
        /// </summary>
        public string ImagePath
        {
            get { return ImageFolder.FullName; }
        }

        /// <summary>
        /// The width of the big thumbnails
        /// </summary>
        public int BigThumbnailWidth
        {
            get { return BigThumbnailFormat.Width; }
        }

        /// <summary>
        /// The height of the big thumbnails
        /// </summary>
        public int BigThumbnailHeight
        {
            get { return BigThumbnailFormat.Height; }
        }

        /// <summary>
        /// The folder of the ICC profiles, ICCProfiles beside the originals
        /// </summary>
        public DirectoryInfo ICCProfileFolder
        {
            get { return GetFolder( Path.Combine( ImageFolderPath, "ICCProfiles" ) ); }
        }

        /// <summary>
        /// The ICC profiles conversion formats may convert to: the files of ICCProfileFolder
        /// </summary>
        public ICCProfileList ICCProfiles
        {
            get
            {
                ICCProfileList list = new ICCProfileList();
                // The list is rebuilt from the folder's files on every read, so a profile dropped
                // into the folder shows up without a cache reset.
                foreach ( FileInfo file in ICCProfileFolder.GetFiles() )
                {
                    list.Add( new ICCProfile( file ) );
                }
                return list;
            }
        }

        /// <summary>
        /// Keeps count of the bytes the image folder holds (for MaxImageDataSizeRestriction)
        /// </summary>
        public SizeRestrictionHandler SizeRestrictionInstance
        {
            get
            {
                // Created on first use and kept for the life of this DataFactory.
                if ( _sizeRestrictionHandler == null )
                {
                    _sizeRestrictionHandler = new SizeRestrictionHandler();
                }
                return _sizeRestrictionHandler;
            }
        }

        private static StringList SplitSetting( string key )
        {
            StringList list = new StringList();
            // Splits on both ',' and ';'. RemoveEmptyEntries drops only empty strings, so the Trim
            // check below also drops entries made only of blanks. Example: "Admins; Editors, ,"
            // gives ["Admins", "Editors"].
            foreach ( string item in GetStringSetting( key ).Split( new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries ) )
            {
                if ( item.Trim().Length > 0 )
                {
                    list.Add( item.Trim() );
                }
            }
            return list;
        }

        #endregion

        #region Users and sessions

        /// <summary>
        /// The user of the request
        /// </summary>
        public User CurrentUser
        {
            get { return ISecurity.CurrentUser(); }
        }

        /// <summary>
        /// True when one of the roles is an administrator or editor group of ImageVault
        /// </summary>
        public bool IsUserEditorOrAdmin( UserList roles )
        {
            if ( roles == null )
            {
                return false;
            }
            foreach ( User role in roles )
            {
                // Group names are compared ignoring case (ordinal). Null roles are skipped.
                if ( role != null && ( ContainsName( ImageVaultAdminGroups, role.Name ) || ContainsName( ImageVaultEditorGroups, role.Name ) ) )
                {
                    return true;
                }
            }
            return false;
        }

        private static bool ContainsName( StringList names, string name )
        {
            foreach ( string item in names )
            {
                if ( string.Compare( item, name, StringComparison.OrdinalIgnoreCase ) == 0 )
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Album tree

        /// <summary>
        /// True when the user has one of the rights (EffectiveAlbumRights bits; 0 asks for none) on the album
        /// </summary>
        public bool HasAccess( int albumId, byte rights, User user )
        {
            // Asking for no right at all is always granted, without looking up the user's rights.
            if ( rights == 0 )
            {
                return true;
            }
            // Any one of the asked bits is enough. Example: asking 0x06 when the user has 0x02
            // gives true.
            return ( GetDirectUserRights( albumId, user ) & rights ) > 0;
        }

        /// <summary>
        /// True when the user has one of the rights on the albums of all the files; for files in the upload album the
        /// upload album's rights count (UploadAlbumAdmin, or UploadAlbumRight to the user's own files)
        /// </summary>
        public bool HasAccess( int[] dataObjectIds, byte rights, User user )
        {
            // An empty or null list gives false rather than a vacuous true.
            if ( dataObjectIds == null || dataObjectIds.Length == 0 )
            {
                return false;
            }
            foreach ( int dataObjectId in dataObjectIds )
            {
                DataObject dataObject;
                // A file that can't be found denies the whole request.
                if ( !GetDataObject( dataObjectId, out dataObject ) )
                {
                    return false;
                }
                // An AlbumId of 0 or less means the file is in the upload album, where rights come
                // from the upload album rights instead.
                if ( dataObject.AlbumId > 0 ? !HasAccess( dataObject.AlbumId, rights, user ) : !HasUploadAlbumAccess( dataObject, user ) )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The number of files that are not archived in each album, kept until a change of files or albums
        /// (CheckAndUpdateAlbumCount mends a count an image list found otherwise)
        /// </summary>
        public IDictionary<int, int> AlbumCount
        {
            get
            {
                // Built under the lock on first use. UpdateCache sets it back to null on every
                // change, and the next read recounts.
                lock ( _albumCountLock )
                {
                    if ( _albumCount == null )
                    {
                        _albumCount = CountFilesPerAlbum( false );
                    }
                    return _albumCount;
                }
            }
        }

        /// <summary>
        /// The number of archived files in each album
        /// </summary>
        public IDictionary<int, int> ArchivedAlbumCount
        {
            get { return CountFilesPerAlbum( true ); }
        }

        /// <summary>
        /// The number of files each user has in the upload album
        /// </summary>
        public IDictionary<string, int> UploadedAlbumCount
        {
            get
            {
                CountDictionary<string> counts = new CountDictionary<string>();
                PrepareSqlUtil( "SELECT Username, COUNT(*) AS NrOfFiles FROM IS_DataObjects WHERE Album_id IS NULL GROUP BY Username", delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        counts[sqlUtil.GetString( "Username" )] = sqlUtil.GetInt32( "NrOfFiles" );
                    }
                } );
                return counts;
            }
        }

        /// <summary>
        /// Sets the kept number of files of an album (AlbumCount) to what an image list counted
        /// </summary>
        public void CheckAndUpdateAlbumCount( int albumId, int count )
        {
            lock ( _albumCountLock )
            {
                // Changes the count only when it has already been built. When it hasn't, the next
                // read recounts from the database anyway. CountDictionary gives 0 for an album it
                // doesn't hold, so unknown ids don't throw.
                if ( _albumCount != null && _albumCount[albumId] != count )
                {
                    _albumCount[albumId] = count;
                }
            }
        }

        /// <summary>
        /// The users' albums in the upload album (one per user with files there, named after the user): all of them for
        /// the upload album's administrators, the user's own for users with the upload album right
        /// </summary>
        public bool GetUploadAlbums( User user, AlbumList uploadAlbums )
        {
            string username = UploadAlbumOwner( user );
            // Null means the user has neither upload album right. Nothing is added and false is
            // returned.
            if ( username == null )
            {
                return false;
            }
            // An empty owner means everyone's files. A name limits the count to that user's files
            // and is SqlEncode'd into an N'...' literal.
            string sql = "SELECT Username, COUNT(*) AS NrOfFiles FROM IS_DataObjects WHERE Album_id IS NULL" +
                ( username.Length > 0 ? " AND Username = N'" + SqlUtil.SqlEncode( username ) + "'" : "" ) + " GROUP BY Username ORDER BY Username";
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        Album album = new Album( sqlUtil.GetString( "Username" ), Album.UploadAlbumIndex, sqlUtil.GetInt32( "NrOfFiles" ), Album.UploadAlbumIndex );
                        // Each per-user album is named after the user and owned by that user.
                        album.Username = album.Name;
                        uploadAlbums.Add( album );
                    }
                } );
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }

        /// <summary>
        /// The number of users' albums in the upload album the user sees (GetUploadAlbums)
        /// </summary>
        public int GetUploadAlbumsCount( User user )
        {
            // Gives 0 both when the user may see none and when the query failed.
            AlbumList uploadAlbums = new AlbumList();
            GetUploadAlbums( user, uploadAlbums );
            return uploadAlbums.Count;
        }

        /// <summary>
        /// The condition on IS_DataObjects that keeps the archived files (archived) or the others
        /// </summary>
        private static string ArchivedCondition( bool archived )
        {
            // Uses the web server's local time. Style 121 in CONVERT reads the same "yyyy-mm-dd
            // hh:mi:ss" text this format string writes.
            string now = DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" );
            // A file is not archived while now is strictly between ArchivedBeforeDate and
            // ArchivedAfterDate. A missing bound is replaced by the largest or smallest DATETIME
            // value, so it never restricts.
            string notArchived = "(CONVERT(DATETIME,'" + now + "',121) < ISNULL( IS_DataObjects.ArchivedAfterDate, CONVERT(DATETIME,'9999-12-31',121)) " +
                "AND CONVERT(DATETIME,'" + now + "',121) > ISNULL( IS_DataObjects.ArchivedBeforeDate, CONVERT(DATETIME,'1753-01-01',121)))";
            // The ISNULL defaults mean the inner condition is never NULL. That makes "NOT" its
            // exact complement, and every file falls on exactly one side.
            return archived ? "NOT " + notArchived : notArchived;
        }

        private CountDictionary<int> CountFilesPerAlbum( bool archived )
        {
            CountDictionary<int> counts = new CountDictionary<int>();
            // "Album_id IS NOT NULL" leaves out the upload album, which UploadedAlbumCount counts
            // per user instead.
            string sql = "SELECT Album_id, COUNT(*) AS NrOfFiles FROM IS_DataObjects WHERE Album_id IS NOT NULL AND " + ArchivedCondition( archived ) + " GROUP BY Album_id";
            PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
            {
                while ( sqlUtil.Read() )
                {
                    counts[sqlUtil.GetInt32( "Album_id" )] = sqlUtil.GetInt32( "NrOfFiles" );
                }
            } );
            return counts;
        }

        /// <summary>
        /// Whose files in the upload album the user sees: "" for everyone's (UploadAlbumAdmin, the system user), the
        /// user's name (UploadAlbumRight), null for none
        /// </summary>
        private string UploadAlbumOwner( User user )
        {
            // With no user, or the system user, files of everyone are returned.
            if ( user == null || IsSystemUserName( user.Name ) )
            {
                return string.Empty;
            }
            // The admin right is checked before the plain upload right, so an administrator sees
            // all users' files and not only their own.
            Rights admin = GetEffectiveRights( RightsType.UploadAlbumAdmin, user );
            if ( admin != null && admin.Value > 0 )
            {
                return string.Empty;
            }
            Rights right = GetEffectiveRights( RightsType.UploadAlbumRight, user );
            return right != null && right.Value > 0 ? user.Name : null;
        }

        private bool HasUploadAlbumAccess( DataObject dataObject, User user )
        {
            string owner = UploadAlbumOwner( user );
            // An empty owner allows any file. Otherwise the file's UserName must equal the user's
            // name exactly, case included.
            return owner != null && ( owner.Length == 0 || owner == dataObject.UserName );
        }

        private int ExecuteScalarInt( string sql )
        {
            int result = 0;
            PrepareConnection( delegate( SqlConnection connection )
            {
                using ( SqlCommand cmd = new SqlCommand( sql, connection ) )
                {
                    // Convert.ToInt32 gives 0 when the query returns no row.
                    result = Convert.ToInt32( cmd.ExecuteScalar() );
                }
            } );
            return result;
        }

        /// <summary>
        /// A dictionary of counts that gives 0 for the keys it doesn't hold
        /// </summary>
        private class CountDictionary<TKey> : Dictionary<TKey, int>, IDictionary<TKey, int>
        {
            /// <summary>
            /// "new" hides Dictionary's indexer, so reading a key that isn't held gives 0 instead
            /// of throwing KeyNotFoundException.
            /// </summary>
            public new int this[TKey key]
            {
                get
                {
                    int count;
                    return TryGetValue( key, out count ) ? count : 0;
                }
                set { base[key] = value; }
            }

            /// <summary>
            /// The interface is implemented again so that callers holding an IDictionary&lt;TKey,
            /// int&gt; also get 0 for unknown keys. Without this, they would reach Dictionary's
            /// indexer and throw.
            /// </summary>
            int IDictionary<TKey, int>.this[TKey key]
            {
                get { return this[key]; }
                set { this[key] = value; }
            }
        }

        #endregion

        #region Album administration

        /// <summary>
        /// Deletes an album with its sub albums and their files. Files that are used on pages are deleted only when
        /// forceDelete (their usage is removed), else they and their albums stay and false is returned.
        /// </summary>
        public bool DeleteAlbumAndEverythingInIt( int albumId, bool forceDelete )
        {
            Album album = RootAlbum.GetIndexedAlbum( albumId );
            // The root album and unknown ids are refused.
            if ( album == null || album.Id == RootAlbum.Id )
            {
                return false;
            }

            bool allDeleted = true;
            // Reads as the system user and includes archived files, so the user's rights and
            // archive dates hide none of the album's files.
            foreach ( DataObject dataObject in GetImages( albumId, ArchiveSearchOptions.Both, SystemUser, true ) )
            {
                if ( IsDataObjectInUse( dataObject.Id ) )
                {
                    // A file in use is deleted only when forceDelete is set. Otherwise it stays
                    // and keeps the album from being deleted.
                    if ( !forceDelete || !ForceDeleteDataObject( dataObject ) )
                    {
                        allDeleted = false;
                    }
                }
                else if ( !DeleteDataObject( dataObject.Id ) )
                {
                    allDeleted = false;
                }
            }
            // Albums are deleted only when every file went. A partial failure leaves the album
            // with the files that remain.
            if ( !allDeleted )
            {
                return false;
            }
            bool deleted = DeleteAlbum( albumId );
            // Clears the album tree here even when DeleteAlbum fails, because files may already be
            // gone.
            UpdateCache( CachUpdateTypes.Album, albumId );
            return deleted;
        }

        /// <summary>
        /// True when the original format (the system format of type Original) is one of the album's conversion formats
        /// </summary>
        public bool AlbumHasOriginalFormat( int albumId )
        {
            ConversionFormat original = GetMatchingSystemConversionFormat( ConversionFormat.Original );
            return ExecuteScalarInt( "SELECT COUNT(*) FROM IS_AlbumConversionFormats WHERE Album_id = " + albumId + " AND ConversionFormatId = " + original.ConversionFormatId ) > 0;
        }

        /// <summary>
        /// Adds all metadata fields to the list, with the choices of the album (must be entered, alt text) for its fields
        /// </summary>
        public bool GetMetaDataWithAlbumOptions( int albumId, MetaDataList metaDataList )
        {
            // The LEFT JOIN keeps fields the album has no link to. Their album options then come
            // back as false and 0. MustBeEntered is cast to int because it is read with GetInt32.
            string sql = @"SELECT IS_MetaData.MetaData_id, IS_MetaData.MetaData, IS_MetaData.Description, IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, 
	IS_MetaData.MetaDataTypeId, IS_MetaData.IptcKey_id, ISNULL(IS_MetaData.UseAsAltText, CAST(0 AS bit)) AS UseAsSystemAltText, 
	CAST(ISNULL(IS_MetaDataLinkAlbums.MustBeEntered, 0) AS int) AS AlbumMustBeEntered, ISNULL(IS_MetaDataLinkAlbums.UseAsAltText, CAST(0 AS bit)) AS UseAsAlbumAltText 
	FROM IS_MetaData LEFT OUTER JOIN IS_MetaDataLinkAlbums ON IS_MetaDataLinkAlbums.MetaData_id = IS_MetaData.MetaData_id AND IS_MetaDataLinkAlbums.Album_id = " + albumId + @" 
	ORDER BY IS_MetaData.MetaData_id";
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        metaDataList.Add( new MetaData( sqlUtil.GetInt32( "MetaData_id" ), sqlUtil.GetString( "MetaData" ), sqlUtil.GetString( "Description" ),
                            sqlUtil.GetBit( "MustBeEntered" ), sqlUtil.GetInt32( "AlbumMustBeEntered" ) > 0, sqlUtil.GetBit( "UseAsAlbumAltText" ),
                            sqlUtil.GetBit( "UseAsSystemAltText" ), sqlUtil.GetBit( "DefaultShow" ), sqlUtil.GetInt32( "MetaDataTypeId" ),
                            sqlUtil.GetInt32( "IptcKey_id", 0 ) ) );
                    }
                } );
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }

        /// <summary>
        /// The IS_Users or IS_Groups id of the user or group of an AlbumRights (by its name; added when new)
        /// </summary>
        private static int GetIdentityId( SqlConnection connection, AlbumRights albumRights )
        {
            // Without a name the stored SID is used as it is, and nothing is written to the
            // database.
            if ( string.IsNullOrEmpty( albumRights.Username ) )
            {
                return albumRights.SID;
            }
            using ( SqlCommand cmd = CreateProcedure( albumRights.IsUser ? "spAddUser" : "spAddGroup", connection ) )
            {
                cmd.Parameters.AddWithValue( "@name", albumRights.Username );
                // @EPiID is passed only when it is above 0, and left out of the call otherwise.
                if ( albumRights.EPiID > 0 )
                {
                    cmd.Parameters.AddWithValue( "@EPiID", albumRights.EPiID );
                }
                SqlParameter id = cmd.Parameters.Add( "@ID", SqlDbType.Int );
                id.Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                // The id the procedure returns overwrites SID on the caller's object.
                albumRights.SID = (int)id.Value;
            }
            return albumRights.SID;
        }

        private static void ExecuteNonQuery( SqlConnection connection, string sql )
        {
            using ( SqlCommand cmd = new SqlCommand( sql, connection ) )
            {
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Deletes a file although it may be used on pages: its usage goes with it
        /// </summary>
        public bool ForceDeleteDataObject( DataObject dataObject )
        {
            if ( dataObject == null )
            {
                return false;
            }
            // The usage is removed before the file, since IsDataObjectInUse would otherwise keep
            // the file in place.
            UsedImagesProvider.RemoveUsedImagesInfo( dataObject.Id );
            bool deleted = DeleteDataObject( dataObject.Id );
            // Caches here and on the remote sites are cleared only when the file was deleted.
            if ( deleted )
            {
                NotifyListeners( CachUpdateTypes.File, dataObject.Id );
            }
            return deleted;
        }

        /// <summary>
        /// Gets a new file name in the temp folder of the user of that name, with the extension of a file name
        /// </summary>
        public FileInfo GetTempFile( string username, string originalFilename )
        {
            return GetUploadFile( username, null, originalFilename );
        }

        /// <summary>
        /// Gets an upload file in the temp folder of the user of that name: a new one (uploadId null) or the one uploaded before
        /// </summary>
        public FileInfo GetUploadFile( string username, string uploadId, string filename )
        {
            DirectoryInfo folder = GetUserTempFolder( username );
            if ( uploadId == null )
            {
                // A new name keeps the extension of the given file name, or has none when that
                // name is null.
                return IOUtil.GetNewUniqueFileInfo( folder, 20, filename != null ? Path.GetExtension( filename ) : null );
            }

            FileInfo file = new FileInfo( Path.Combine( folder.FullName, uploadId ) );
            // Refuses an uploadId that resolves outside the user's temp folder. The separator is
            // appended so that a sibling folder whose name starts with the same text doesn't pass.
            if ( !file.FullName.StartsWith( folder.FullName + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase ) )
            {
                throw new ArgumentException( "Upload file " + uploadId + " is not located in the upload folder" );
            }
            if ( !file.Exists )
            {
                throw new IOException( "Upload file " + file.FullName + " doesn't exist" );
            }
            return file;
        }

        /// <summary>
        /// Applies an image effect (unsharp mask, blur, contrast, auto levels, brightness) to a file of the user's temp
        /// folder; returns the name of the new file there
        /// </summary>
        public string ApplyImageEffect( string filename, string effect, string parameters, User user )
        {
            FileInfo imageFile = GetFile( filename, ImageStorageTypes.Temporary, user );
            FileInfo tempFile = GetTempFile( user, imageFile.Name );
            return ResultName( ImageConverter.ApplyImageEffect( effect, parameters, imageFile.FullName, tempFile.FullName ), tempFile );
        }

        private static string ResultName( string result, FileInfo tempFile )
        {
            // An empty result from the converter means the output is the temp file. Otherwise only
            // the file name of the returned path is kept.
            return string.IsNullOrEmpty( result ) ? tempFile.Name : Path.GetFileName( result );
        }

        /// <summary>
        /// The numbers of files, albums and conversion formats
        /// </summary>
        public void GetItemCounts( out int dataObjectCount, out int albumCount, out int conversionFormatCount )
        {
            dataObjectCount = ExecuteScalarInt( "SELECT COUNT(*) FROM IS_DataObjects" );
            albumCount = ExecuteScalarInt( "SELECT COUNT(*) FROM IS_Albums" );
            conversionFormatCount = ExecuteScalarInt( "SELECT COUNT(*) FROM IS_ConversionFormats" );
        }

        /// <summary>
        /// Deletes a folder (with what it holds when recursive) and logs why
        /// </summary>
        public static void DeleteDirectory( DirectoryInfo directory, bool recursive, string caller )
        {
            try
            {
                // Refresh is needed because DirectoryInfo keeps the Exists it read earlier.
                directory.Refresh();
                if ( directory.Exists )
                {
                    directory.Delete( recursive );
                    Log.Info( "Deleted folder " + directory.FullName + " (" + caller + ")" );
                }
            }
            catch ( Exception ex )
            {
                // Failures are logged and not thrown, so the caller carries on.
                Log.Error( "Could not delete folder " + directory.FullName + " (" + caller + ")", ex );
            }
        }

        #endregion

        #region Categories, metadata fields, conversion formats and effects

        /// <summary>
        /// Renames a category, or adds it when it is new (an id of 0 or less, as the category administration saves it)
        /// </summary>
        public bool UpdateCategory( int categoryId, string name )
        {
            try
            {
                // Ids of 0 or less add a category, and @ID is then an output parameter of
                // spAddCategory.
                PrepareProcedure( categoryId > 0 ? "spUpdateCategory" : "spAddCategory", delegate( SqlCommand cmd )
                {
                    SqlParameter id = cmd.Parameters.AddWithValue( "@ID", categoryId );
                    if ( categoryId <= 0 )
                    {
                        id.Direction = ParameterDirection.Output;
                    }
                    cmd.Parameters.AddWithValue( "@Name", name );
                    cmd.ExecuteNonQuery();
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
            // The category list is cleared only on success.
            Categories = null;
            return true;
        }

        /// <summary>
        /// True when a file has the category
        /// </summary>
        public bool IsCategoryUsed( int categoryId )
        {
            return ExecuteScalarInt( "SELECT COUNT(*) FROM IS_DataObjectCategories WHERE Category_id = " + categoryId ) > 0;
        }

        /// <summary>
        /// Deletes a category (the files lose it)
        /// </summary>
        public bool DeleteCategory( int categoryId )
        {
            try
            {
                PrepareProcedure( "spDeleteCategory", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@CategoryID", categoryId );
                    cmd.ExecuteNonQuery();
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
            Categories = null;
            return true;
        }

        /// <summary>
        /// The files that have the category
        /// </summary>
        public DataObjectList GetDataObjectsUsingCategory( int categoryId )
        {
            return GetDataObjects( "SELECT DataObject_id FROM IS_DataObjectCategories WHERE Category_id = " + categoryId );
        }

        /// <summary>
        /// The files that have a value in the metadata field
        /// </summary>
        public DataObjectList GetDataObjectsUsingMetaData( MetaData metaData )
        {
            if ( metaData == null )
            {
                return new DataObjectList();
            }
            return GetDataObjects( "SELECT DISTINCT DataObject_id FROM IS_MetaDataLinkDataObjects WHERE MetaData_id = " + metaData.MetaDataId +
                " AND MetaDataValue IS NOT NULL AND MetaDataValue <> ''" );
        }

        /// <summary>
        /// True when a file has a value in the metadata field
        /// </summary>
        public bool IsMetaDataUsed( int metaDataId )
        {
            return ExecuteScalarInt( "SELECT COUNT(*) FROM IS_MetaDataLinkDataObjects WHERE MetaData_id = " + metaDataId +
                " AND MetaDataValue IS NOT NULL AND MetaDataValue <> ''" ) > 0;
        }

        /// <summary>
        /// Adds (id 0 or less) or updates a metadata field
        /// </summary>
        public bool UpdateMetaData( MetaData metaData )
        {
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    // A new field's id comes back from SCOPE_IDENTITY and is stored on metaData.
                    string sql = metaData.MetaDataId > 0
                        ? @"UPDATE IS_MetaData SET MetaData = @Name, Description = @Description, MustBeEntered = @MustBeEntered, DefaultShow = @DefaultShow, 
	MetaDataTypeId = @MetaDataTypeId, IptcKey_id = @IptcKeyId, UseAsAltText = @UseAsAltText WHERE MetaData_id = @Id"
                        : @"INSERT INTO IS_MetaData (MetaData, Description, MustBeEntered, DefaultShow, MetaDataTypeId, IptcKey_id, UseAsAltText) 
	VALUES (@Name, @Description, @MustBeEntered, @DefaultShow, @MetaDataTypeId, @IptcKeyId, @UseAsAltText); 
SELECT CAST(SCOPE_IDENTITY() AS int)";
                    using ( SqlCommand cmd = new SqlCommand( sql, connection ) )
                    {
                        // @Id is bound for both statements but only the UPDATE uses it.
                        cmd.Parameters.AddWithValue( "@Id", metaData.MetaDataId );
                        cmd.Parameters.AddWithValue( "@Name", metaData.Name ?? string.Empty );
                        cmd.Parameters.AddWithValue( "@Description", metaData.Description ?? string.Empty );
                        cmd.Parameters.AddWithValue( "@MustBeEntered", metaData.MustBeEntered );
                        cmd.Parameters.AddWithValue( "@DefaultShow", metaData.DefaultShow );
                        cmd.Parameters.AddWithValue( "@MetaDataTypeId", metaData.MetaDataType.MetaDataTypeId );
                        // An IptcKeyID of 0 or less is stored as NULL.
                        cmd.Parameters.AddWithValue( "@IptcKeyId", metaData.IptcKeyID > 0 ? (object)metaData.IptcKeyID : DBNull.Value );
                        cmd.Parameters.AddWithValue( "@UseAsAltText", metaData.UseAsSystemAltText );
                        if ( metaData.MetaDataId > 0 )
                        {
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            metaData.MetaDataId = Convert.ToInt32( cmd.ExecuteScalar() );
                        }
                    }
                    // At most one field is the system alt text. Running this after the save means
                    // a new field already has its id here. If it ran earlier, an id of 0 would
                    // make "<> 0" clear the new field too.
                    if ( metaData.UseAsSystemAltText )
                    {
                        ExecuteNonQuery( connection, "UPDATE IS_MetaData SET UseAsAltText = 0 WHERE MetaData_id <> " + metaData.MetaDataId );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
            finally
            {
                // The field list is cleared in finally, so it is reset even when the save failed.
                MetaData = null;
            }
            return true;
        }

        /// <summary>
        /// Deletes a metadata field with its values and album links
        /// </summary>
        public bool DeleteMetaData( int metaDataId )
        {
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    // Values, album links and image list links are removed before the field
                    // itself.
                    ExecuteNonQuery( connection, "DELETE FROM IS_MetaDataLinkDataObjects WHERE MetaData_id = " + metaDataId );
                    ExecuteNonQuery( connection, "DELETE FROM IS_MetaDataLinkAlbums WHERE MetaData_id = " + metaDataId );
                    ExecuteNonQuery( connection, "DELETE FROM IS_ImageListMetaData WHERE MetaData_id = " + metaDataId );
                    ExecuteNonQuery( connection, "DELETE FROM IS_MetaData WHERE MetaData_id = " + metaDataId );
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
            finally
            {
                MetaData = null;
                // Albums carry their field links, so the album tree is rebuilt as well.
                RootAlbum = null;
            }
            return true;
        }

        /// <summary>
        /// A conversion format by its id (null when there is none)
        /// </summary>
        public ConversionFormat GetConversionFormat( int conversionFormatId )
        {
            return AllConversionFormats.GetConversionFormatByConversionFormatId( conversionFormatId );
        }

        /// <summary>
        /// True when the format leaves the original as it is (no size, resolution, compression, aspect ratio, profile or effects)
        /// </summary>
        public bool IsOriginalConversionFormat( ConversionFormat conversionFormat )
        {
            if ( conversionFormat == null )
            {
                // A missing format counts as the original.
                return true;
            }
            return conversionFormat.IsOriginal && conversionFormat.Width <= 0 && conversionFormat.Height <= 0 && conversionFormat.DPI <= 0
                && conversionFormat.CompressionQuality <= 0 && conversionFormat.AspectRatio == 0 && string.IsNullOrEmpty( conversionFormat.ICCProfile )
                && ( conversionFormat.ImageEffects == null || conversionFormat.ImageEffects.Count == 0 );
        }

        /// <summary>
        /// An image effect by its id (null when there is none)
        /// </summary>
        public ImageEffect GetImageEffectById( int imageEffectId )
        {
            foreach ( ImageEffect imageEffect in AllImageEffects )
            {
                if ( imageEffect.EffectId == imageEffectId )
                {
                    return imageEffect;
                }
            }
            return null;
        }

        private DataObjectList GetDataObjects( string idSql )
        {
            // All ids are read before any file is fetched, so no lookups run while the reader is
            // open. Ids that no longer resolve are skipped.
            List<int> ids = new List<int>();
            PrepareSqlUtil( idSql, delegate( SqlUtil sqlUtil )
            {
                while ( sqlUtil.Read() )
                {
                    ids.Add( sqlUtil.GetInt32( 0 ) );
                }
            } );
            DataObjectList list = new DataObjectList();
            foreach ( int id in ids )
            {
                DataObject dataObject;
                if ( GetDataObject( id, out dataObject ) )
                {
                    list.Add( dataObject );
                }
            }
            return list;
        }

        #endregion

        #region Caches

        /// <summary>
        /// Clears the cached data of a kind here and tells the remote sites to (their AuthenticationService)
        /// </summary>
        public void NotifyListeners( CachUpdateTypes type, int id )
        {
            // The local cache is cleared first. A remote failure is only logged, so the local
            // change still stands.
            UpdateCache( type, id );
            try
            {
                IConfig.NotifyListeners( type, id );
            }
            catch ( Exception ex )
            {
                Log.Error( "The remote sites could not be told of the change of " + type + " " + id, ex );
            }
        }

        /// <summary>
        /// Clears the cached data of a kind (a remote site's change)
        /// </summary>
        public void UpdateCache( CachUpdateTypes type, int id )
        {
            UpdateCache( type, id, null );
        }

        /// <summary>
        /// Clears the cached data of a kind (a remote site's change): albums and rights the album tree, files their
        /// converted images and counts, categories, metadata fields, conversion formats and settings their lists
        /// </summary>
        public void UpdateCache( CachUpdateTypes type, int id, string data )
        {
            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "UpdateCache(" + type + ", " + id + ", " + data + ")" );
            }
            switch ( type )
            {
                // Security changes rebuild the album tree like album changes do, because the tree
                // carries the rights.
                case CachUpdateTypes.Security:
                case CachUpdateTypes.Album:
                    RootAlbum = null;
                    ClearFileCache( 0 );
                    break;
                case CachUpdateTypes.File:
                case CachUpdateTypes.Upload:
                    // An id of 0 or less leaves converted images alone here but clears all file
                    // paths.
                    if ( id > 0 )
                    {
                        ConvertedDataObjectCache.RemoveCacheBasedOnDataObjectId( id );
                    }
                    ClearFileCache( id );
                    break;
                case CachUpdateTypes.ConvertedDataObject:
                    if ( id > 0 )
                    {
                        ConvertedDataObjectCache.RemoveCacheBasedOnDataObjectId( id );
                    }
                    else
                    {
                        ConvertedDataObjectCache.RemoveAll();
                    }
                    ClearFileCache( id );
                    break;
                case CachUpdateTypes.Category:
                    Categories = null;
                    break;
                case CachUpdateTypes.Metadata:
                    MetaData = null;
                    RootAlbum = null;
                    break;
                case CachUpdateTypes.Settings:
                    // Each cache is reset under its own lock, the same lock its getter builds it
                    // under.
                    lock ( _configLock )
                    {
                        _configReader = null;
                    }
                    lock ( ConversionFormatsLock )
                    {
                        _allConversionFormats = null;
                    }
                    RootAlbum = null;
                    break;
            }
            // The album counts are reset for every kind of change.
            lock ( _albumCountLock )
            {
                _albumCount = null;
            }
        }

        /// <summary>
        /// Forgets the paths of the files the file handler sent of a file (all files for id 0 or less)
        /// </summary>
        private static void ClearFileCache( int id )
        {
            // The trailing "_" keeps file 1 from matching the keys of file 12: prefix
            // "ImageVaultFileCacheKey_1_". An id of 0 or less gives "ImageVaultFileCacheKey_",
            // which matches every file.
            string keyPrefix = "ImageVaultFileCacheKey_" + ( id > 0 ? id + "_" : "" );
            List<string> keys = new List<string>();
            System.Collections.IDictionaryEnumerator cacheEnumerator = CacheUtil.Current.GetEnumerator();
            while ( cacheEnumerator.MoveNext() )
            {
                string key = cacheEnumerator.Key as string;
                if ( key != null && key.StartsWith( keyPrefix ) )
                {
                    keys.Add( key );
                }
            }
            // Keys are collected first and removed after the walk, so the cache isn't changed
            // while it is being enumerated.
            foreach ( string key in keys )
            {
                CacheUtil.Current.Remove( key );
            }
        }

        #endregion
    }
}
