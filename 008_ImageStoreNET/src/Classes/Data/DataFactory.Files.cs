using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using ImageStoreNET.Classes.Data.Cache;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Interfaces;
using ImageStoreNET.CMS.Data;
using Se.AlteTec.Data;
using Se.AlteTec.IO;
using Se.AlteTec.Xml;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// The files of DataFactory: data objects, the image folders, versions, the temp folders and upload.
    /// </summary>
    public partial class DataFactory
    {
        /// <summary>
        /// The metadata that a new file gets its original file name in (the title, see IS_MetaData).
        /// </summary>
        private const int TitleMetaDataId = 1;

        /// <summary>
        /// The length of IS_DataObjects.Name, the original file name.
        /// </summary>
        private const int MaxOriginalFilenameLength = 50;

        #region Data objects

        /// <summary>
        /// Gets a file by its id.
        /// </summary>
        /// <param name="dataObjectId">The id of the file</param>
        /// <param name="dataObject">The file, null if there is none with that id</param>
        /// <returns>True if the file was found</returns>
        public bool GetDataObject( int dataObjectId, out DataObject dataObject )
        {
            DataObject found = null;
            string langName = SqlUtil.SqlEncode( CultureInfo.CurrentUICulture.Name );
            string sql = @"
SELECT o.DataObject_id, o.Album_id, o.Username, o.DateAdded, o.Path, o.Type_id, o.Name, o.Flag,
	f.Format, f.Width, f.Height, f.FileSize, f.Depth, f.Resolution, f.ColorSpace, f.Extension, f.Drawable, f.ContainsColorProfile,
	(	SELECT TOP 1 IS_MetaDataLinkDataObjects.[MetaDataValue]
		FROM IS_MetaDataLinkDataObjects
		INNER JOIN IS_MetaData ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id]
		WHERE IS_MetaData.[DefaultShow] = 1
		AND IS_MetaDataLinkDataObjects.[DataObject_id] = o.[DataObject_id]
		AND (IS_MetaDataLinkDataObjects.[Language] = '" + langName + @"' OR IS_MetaDataLinkDataObjects.[Language] = '')
		ORDER BY IS_MetaDataLinkDataObjects.[Language] DESC
	) AS MetaDataDefaultValue
FROM IS_DataObjects o
LEFT JOIN IS_FormatInformations f ON f.DataObject_id = o.DataObject_id
WHERE o.DataObject_id = " + dataObjectId;

            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    if ( sqlUtil.Read() )
                    {
                        found = ReadDataObject( sqlUtil, -1 );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                throw;
            }

            dataObject = found;
            return dataObject != null;
        }

        /// <summary>
        /// Deletes a file, its versions and its converted images, from the database and the disk.
        /// </summary>
        /// <param name="dataObjectId">The id of the file</param>
        /// <returns>True if the file was deleted</returns>
        public bool DeleteDataObject( int dataObjectId )
        {
            return RemoveDataObject( dataObjectId ) != null;
        }

        /// <summary>
        /// Deletes a file, its versions and its converted images, from the database and the disk.
        /// </summary>
        /// <param name="dataObjectId">The id of the file</param>
        /// <returns>The deleted file, null if there was none or it couldn't be deleted</returns>
        public DataObject RemoveDataObject( int dataObjectId )
        {
            DataObject dataObject;
            if ( !GetDataObject( dataObjectId, out dataObject ) )
            {
                return null;
            }

            DataObjectHistoryList history = new DataObjectHistoryList();
            IList<ConvertedDataObject> convertedDataObjects;
            try
            {
                PopulateDataObjectHistory( dataObject, history );
                convertedDataObjects = GetConvertedDataObjects( dataObjectId, 0 );
                PrepareProcedure( "spDeleteDataObject", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@DataObjectID", dataObjectId );
                    cmd.ExecuteNonQuery();
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.RemoveDataObject(" + dataObjectId + "): " + ex.Message, ex );
                return null;
            }
            ConvertedDataObjectCache.RemoveCacheBasedOnDataObjectId( dataObjectId );

            string reason = "RemoveDataObject(" + dataObjectId + ")";
            if ( !string.IsNullOrEmpty( dataObject.Filename ) )
            {
                DeleteFile( new FileInfo( Path.Combine( ImageFolder.FullName, dataObject.Filename ) ), reason );
            }
            foreach ( DataObjectHistory historyItem in history )
            {
                if ( !string.IsNullOrEmpty( historyItem.Filename ) )
                {
                    DeleteFile( new FileInfo( Path.Combine( ImageFolder.FullName, historyItem.Filename ) ), reason );
                }
            }
            foreach ( ConvertedDataObject convertedDataObject in convertedDataObjects )
            {
                if ( !string.IsNullOrEmpty( convertedDataObject.Path ) )
                {
                    string folder = Path.Combine( ConversionFormatImageFolder.FullName, convertedDataObject.ConversionFormatId.ToString() );
                    DeleteFile( new FileInfo( Path.Combine( folder, convertedDataObject.Path ) ), reason );
                }
            }
            return dataObject;
        }

        /// <summary>
        /// Moves a file to an album (0 or less: the upload album) and sets its metadata and categories.
        /// </summary>
        /// <param name="dataObjectId">The id of the file</param>
        /// <param name="albumId">The album to move the file to</param>
        /// <param name="metaData">The metadata values to set (all languages they hold), null to leave them</param>
        /// <param name="categories">The categories of the file, null to leave them</param>
        public void UpdateImage( int dataObjectId, int albumId, IMetaDataList metaData, ICategoryList categories )
        {
            try
            {
                PrepareConnection( delegate( SqlConnection con )
                {
                    using ( SqlCommand cmd = CreateProcedure( "spUpdateDataObject", con ) )
                    {
                        cmd.Parameters.AddWithValue( "@DataObjectID", dataObjectId );
                        cmd.Parameters.AddWithValue( "@AlbumID", albumId > 0 ? (object)albumId : DBNull.Value );
                        cmd.ExecuteNonQuery();
                    }

                    if ( metaData != null )
                    {
                        for ( int i = 0; i < metaData.Count; i++ )
                        {
                            MetaData md = metaData[i];
                            List<string> languages = md.GetDefinedLanguages();
                            if ( languages.Count == 0 )
                            {
                                languages.Add( string.Empty );
                            }
                            foreach ( string language in languages )
                            {
                                AddMetaDataValue( con, dataObjectId, md.MetaDataId, md[language] ?? string.Empty, language );
                            }
                        }
                    }

                    if ( categories != null )
                    {
                        using ( SqlCommand cmd = CreateProcedure( "spDeleteDataObjectCategories", con ) )
                        {
                            cmd.Parameters.AddWithValue( "@DataObjectID", dataObjectId );
                            cmd.ExecuteNonQuery();
                        }
                        for ( int i = 0; i < categories.Count; i++ )
                        {
                            using ( SqlCommand cmd = CreateProcedure( "spAddCategories", con ) )
                            {
                                cmd.Parameters.AddWithValue( "@DataObject_id", dataObjectId );
                                cmd.Parameters.AddWithValue( "@Category_id", categories[i].Id );
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                } );
            }
            catch ( Exception ex )
            {
                throw new ApplicationException( "Exception in DataFactory.UpdateImage: " + ex.Message, ex );
            }
        }

        /// <summary>
        /// Fills a list with the former originals of a file, the newest first.
        /// </summary>
        /// <param name="obj">The file</param>
        /// <param name="historyList">The list to add to</param>
        /// <returns>True if the history could be read</returns>
        public bool PopulateDataObjectHistory( DataObject obj, DataObjectHistoryList historyList )
        {
            string sql = "SELECT DataObjectHistory_id, Filename, OriginalFilename, DateChanged FROM IS_DataObjectHistories " +
                "WHERE DataObject_id = " + obj.Id + " ORDER BY DateChanged DESC, DataObjectHistory_id DESC";
            try
            {
                PrepareSqlUtil( sql, true, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        string filename = sqlUtil.GetString( "Filename" );
                        historyList.Add( new DataObjectHistory( sqlUtil.GetInt32( "DataObjectHistory_id" ), obj.Id, filename,
                            sqlUtil.GetString( "OriginalFilename" ), sqlUtil.GetNullableDateTime( "DateChanged" ), GetHistoryFormatInformation( obj.Id, filename ) ) );
                    }
                } );
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.PopulateDataObjectHistory(" + obj.Id + "): " + ex.Message, ex );
                return false;
            }
        }

        /// <summary>
        /// Reads the format of a file's original anew (through the image converter) and stores it.
        /// </summary>
        /// <param name="d">The file</param>
        public void RefreshFormatInformationAndStoreToDatabase( DataObject d )
        {
            FileInfo file = GetFile( d.Filename, ImageStorageTypes.Original, null );
            DataObjectFormatInformation formatInfo = LoadDataObjectFormatInformation( file );
            formatInfo.DataObjectID = d.Id;
            PrepareConnection( delegate( SqlConnection con )
            {
                StoreFormatInformation( con, formatInfo );
            } );
            d.FormatInfo = formatInfo;
        }

        /// <summary>
        /// Makes a search phrase into a LIKE pattern for the search condition.
        /// </summary>
        private static string FormatSearchParam( string value, SearchConditions searchCondition )
        {
            switch ( searchCondition )
            {
                case SearchConditions.Equal:
                    return value;
                case SearchConditions.StartsWith:
                    return value + "%";
                case SearchConditions.EndsWith:
                    return "%" + value;
                default:
                    return "%" + value + "%";
            }
        }

        #endregion

        #region Format information

        /// <summary>
        /// Reads the format of a file: through the image converter, or from the file alone for the types it can't read.
        /// </summary>
        /// <param name="file">The file</param>
        /// <returns>The format of the file</returns>
        public DataObjectFormatInformation LoadDataObjectFormatInformation( FileInfo file )
        {
            if ( file == null )
            {
                throw new ArgumentNullException( "file" );
            }
            file.Refresh();
            if ( !file.Exists )
            {
                throw new ArgumentException( "File " + file.FullName + " does not exist" );
            }

            string extension = file.Extension.TrimStart( '.' ).ToLower();
            DataObjectFormatInformation formatInfo = null;
            if ( extension.Length > 0 && NoneConvertableFileTypes.GetIndex( extension ) == -1 )
            {
                IImageConverter converter = ImageConverter;
                try
                {
                    formatInfo = converter.LoadDataObjectFormatInformation( file.FullName );
                }
                catch ( Exception ex )
                {
                    Log.Warn( "The image converter can't read " + file.FullName + ", it is taken as a file that is no image: " + ex.Message );
                }
            }
            if ( formatInfo == null )
            {
                formatInfo = new DataObjectFormatInformation();
                formatInfo.Drawable = false;
            }
            if ( string.IsNullOrEmpty( formatInfo.Format ) )
            {
                formatInfo.Format = extension.ToUpper();
            }
            formatInfo.Extension = string.IsNullOrEmpty( formatInfo.Extension ) ? extension : formatInfo.Extension.TrimStart( '.' ).ToLower();
            formatInfo.FileSize = file.Length;
            formatInfo.Filename = file.Name;
            return formatInfo;
        }

        /// <summary>
        /// Reads the format of a file.
        /// </summary>
        /// <param name="file">The file</param>
        /// <returns>The format of the file</returns>
        public DataObjectFormatInformation GetImageInformation( FileInfo file )
        {
            return LoadDataObjectFormatInformation( file );
        }

        /// <summary>
        /// Reads the format of a file in one of the image folders.
        /// </summary>
        /// <param name="filename">The name of the file</param>
        /// <param name="type">The folder of the file</param>
        /// <param name="user">The user (for the temp folder)</param>
        /// <returns>The format of the file</returns>
        public DataObjectFormatInformation ImageServiceGetImageInformation( string filename, ImageStorageTypes type, User user )
        {
            return GetImageInformation( GetFile( filename, type, user ) );
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// Gets the folder of a kind of file.
        /// </summary>
        /// <param name="type">The kind of file</param>
        /// <param name="user">The user whose temp folder is asked for</param>
        /// <param name="id">The conversion format id (converted images) or the order id (shopping orders)</param>
        /// <returns>The full path of the folder</returns>
        public string GetFolderPath( ImageStorageTypes type, User user, int id )
        {
            switch ( type )
            {
                case ImageStorageTypes.Original:
                    return ImageFolder.FullName;
                case ImageStorageTypes.Converted:
                    return Path.Combine( ConversionFormatImageFolder.FullName, id.ToString() );
                case ImageStorageTypes.Edited:
                    return EditedImageFolder.FullName;
                case ImageStorageTypes.External:
                    return ExternalImageFolder.FullName;
                case ImageStorageTypes.Temporary:
                    if ( user == null )
                    {
                        throw new ArgumentNullException( "user", "The temp folder belongs to a user" );
                    }
                    return GetUserTempFolderPath( user.Name );
                case ImageStorageTypes.ShoppingOrder:
                    return GetShoppingOrderFolder( id ).FullName;
                case ImageStorageTypes.Extensions:
                    return Path.Combine( ImageFolder.FullName, "Extensions" );
                default:
                    throw new NotSupportedException( "ImageStorageType " + type + " is not supported" );
            }
        }

        /// <summary>
        /// Gets a file in one of the image folders.
        /// </summary>
        /// <param name="filename">The name of the file (or its full path inside the folder)</param>
        /// <param name="storageType">The folder of the file</param>
        /// <param name="currentUser">The user whose temp folder is meant</param>
        /// <param name="id">The conversion format id (converted images) or the order id (shopping orders)</param>
        /// <returns>The file; ArgumentException if it doesn't exist</returns>
        public FileInfo GetFile( string filename, ImageStorageTypes storageType, User currentUser, int id )
        {
            if ( string.IsNullOrEmpty( filename ) )
            {
                throw new ArgumentException( "No file name given", "filename" );
            }
            string folder = GetFolderPath( storageType, currentUser, id );
            FileInfo file = new FileInfo( Path.IsPathRooted( filename ) ? filename : Path.Combine( folder, filename ) );
            ValidatePath( folder, file.FullName );
            if ( !file.Exists )
            {
                throw new ArgumentException( "File " + file.FullName + " does not exist" );
            }
            return file;
        }

        /// <summary>
        /// Gets a file in one of the image folders.
        /// </summary>
        /// <param name="filename">The name of the file (or its full path inside the folder)</param>
        /// <param name="storageType">The folder of the file</param>
        /// <param name="currentUser">The user whose temp folder is meant</param>
        /// <returns>The file; ArgumentException if it doesn't exist</returns>
        public FileInfo GetFile( string filename, ImageStorageTypes storageType, User currentUser )
        {
            return GetFile( filename, storageType, currentUser, 0 );
        }

        /// <summary>
        /// Deletes a file (read-only or not) and logs why.
        /// </summary>
        /// <param name="file">The file</param>
        /// <param name="reason">Why it is deleted, for the log</param>
        /// <returns>True if the file was deleted</returns>
        public static bool DeleteFile( FileInfo file, string reason )
        {
            if ( file == null )
            {
                return false;
            }
            file.Refresh();
            if ( !file.Exists )
            {
                return false;
            }
            try
            {
                if ( ( file.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
                {
                    file.Attributes &= ~FileAttributes.ReadOnly;
                }
                file.Delete();
                if ( Log.IsInfoEnabled )
                {
                    Log.Info( "Deleted " + file.FullName + " (" + reason + ")" );
                }
                return true;
            }
            catch ( Exception ex )
            {
                Log.Error( "Could not delete " + file.FullName + " (" + reason + ")", ex );
                return false;
            }
        }

        /// <summary>
        /// Throws if a path isn't inside a folder.
        /// </summary>
        private static void ValidatePath( string parentPath, string path )
        {
            string parent = new DirectoryInfo( parentPath ).FullName.TrimEnd( Path.DirectorySeparatorChar );
            string fullPath = Path.GetFullPath( path );
            if ( !fullPath.StartsWith( parent + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase ) )
            {
                throw new ApplicationException( "Security exception! " + fullPath + " is not in the " + parent + " folder" );
            }
        }

        #endregion

        #region Temp folders and upload

        /// <summary>
        /// Gets a new file name in the user's temp folder, with the extension of a file name.
        /// </summary>
        /// <param name="user">The user</param>
        /// <param name="originalFilename">The file name (or only the extension) the new file gets its extension from</param>
        /// <returns>A file that doesn't exist yet</returns>
        public FileInfo GetTempFile( User user, string originalFilename )
        {
            return GetUploadFile( user, null, originalFilename );
        }

        /// <summary>
        /// Gets an upload file in the user's temp folder: a new one (uploadId null) or the one uploaded before.
        /// </summary>
        /// <param name="user">The user</param>
        /// <param name="uploadId">The name of the uploaded file, null for a new file</param>
        /// <param name="filename">The file name a new file gets its extension from</param>
        /// <returns>The file</returns>
        public FileInfo GetUploadFile( User user, string uploadId, string filename )
        {
            if ( user == null )
            {
                throw new ArgumentNullException( "user" );
            }
            return GetUploadFile( user.Name, uploadId, filename );
        }

        /// <summary>
        /// Copies a file to the user's temp folder, with the image mask of the scope drawn on images.
        /// </summary>
        /// <param name="originalFile">The file to copy</param>
        /// <param name="username">The user whose temp folder gets the copy</param>
        /// <param name="scope">The scope whose image mask is drawn (None: a plain copy)</param>
        /// <returns>The copy</returns>
        public FileInfo CopyToTemp( FileInfo originalFile, string username, ImageScopes scope )
        {
            originalFile.Refresh();
            if ( !originalFile.Exists )
            {
                throw new ArgumentException( "File " + originalFile.FullName + " doesn't exist" );
            }

            FileInfo tempFile = IOUtil.GetNewUniqueFileInfo( GetUserTempFolder( username ), 20, originalFile.Extension );
            if ( scope != ImageScopes.None && NoneConvertableFileTypes.GetIndex( originalFile.Extension.TrimStart( '.' ).ToLower() ) == -1 )
            {
                IImageConverter converter = ImageConverter;
                try
                {
                    converter.ApplyImageMask( originalFile.FullName, tempFile.FullName, scope );
                }
                catch ( Exception ex )
                {
                    Log.Warn( "No image mask drawn on " + originalFile.FullName + " for scope " + scope + ": " + ex.Message );
                }
                tempFile.Refresh();
            }
            if ( !tempFile.Exists )
            {
                originalFile.CopyTo( tempFile.FullName, true );
                tempFile.Refresh();
            }
            return tempFile;
        }

        /// <summary>
        /// Deletes the user's temp folder.
        /// </summary>
        /// <param name="user">The user</param>
        public void CleanUpTemp( User user )
        {
            if ( user == null )
            {
                throw new ArgumentNullException( "user" );
            }
            DirectoryInfo folder = new DirectoryInfo( GetUserTempFolderPath( user.Name ) );
            if ( !folder.Exists )
            {
                return;
            }
            try
            {
                foreach ( FileInfo file in folder.GetFiles( "*", SearchOption.AllDirectories ) )
                {
                    if ( ( file.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
                    {
                        file.Attributes &= ~FileAttributes.ReadOnly;
                    }
                }
                folder.Delete( true );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.CleanUpTemp: " + ex.Message, ex );
            }
        }

        /// <summary>
        /// Deletes the files in the temp folders that haven't been written for a day, and the folders that get empty.
        /// </summary>
        /// <returns>The number of files deleted</returns>
        public int CleanUpTempFiles()
        {
            DirectoryInfo tempFolder = TempImageFolder;
            tempFolder.Refresh();
            if ( !tempFolder.Exists )
            {
                return 0;
            }
            return CleanUpTempFiles( tempFolder, tempFolder.FullName, DateTime.Now.AddDays( -1 ) );
        }

        private static int CleanUpTempFiles( DirectoryInfo folder, string tempFolderPath, DateTime threshold )
        {
            int deleted = 0;
            foreach ( FileInfo file in folder.GetFiles() )
            {
                if ( file.LastWriteTime < threshold && DeleteFile( file, "CleanUpTempFiles" ) )
                {
                    deleted++;
                }
            }
            foreach ( DirectoryInfo subFolder in folder.GetDirectories() )
            {
                deleted += CleanUpTempFiles( subFolder, tempFolderPath, threshold );
            }
            if ( folder.FullName.TrimEnd( Path.DirectorySeparatorChar ) != tempFolderPath.TrimEnd( Path.DirectorySeparatorChar )
                && folder.GetFileSystemInfos().Length == 0 )
            {
                try
                {
                    folder.Delete();
                }
                catch ( IOException ex )
                {
                    Log.Warn( "Could not delete the empty temp folder " + folder.FullName + ": " + ex.Message );
                }
            }
            return deleted;
        }

        /// <summary>
        /// Adds an uploaded file to the upload album: copies it to the image folder (with the extension of its format),
        /// stores it, its format, its title (the original file name) and its IPTC data, and fills the metadata
        /// that is bound to IPTC fields.
        /// </summary>
        /// <param name="uploadFile">The uploaded file (it is copied, not moved)</param>
        /// <param name="username">The user who adds the file</param>
        /// <param name="originalFilename">The name the file had</param>
        /// <returns>The id of the new file, 0 if the upload file doesn't exist</returns>
        public int FinalizeUpload( FileInfo uploadFile, string username, string originalFilename )
        {
            uploadFile.Refresh();
            if ( !uploadFile.Exists )
            {
                Log.Warn( "FinalizeUpload: the upload file " + uploadFile.FullName + " doesn't exist" );
                return 0;
            }

            DataObjectFormatInformation formatInfo = LoadDataObjectFormatInformation( uploadFile );
            bool isImage = formatInfo.IsImage;
            string extension = uploadFile.Extension;
            if ( isImage )
            {
                string formatExtension = ConversionFormatTypeFactory.GetFormatExtension( ConversionFormatTypeFactory.GetConversionFormatType( formatInfo.Format ), uploadFile );
                if ( !string.IsNullOrEmpty( formatExtension ) )
                {
                    extension = formatExtension;
                    formatInfo.Extension = formatExtension.TrimStart( '.' ).ToLower();
                }
            }

            FileInfo newFile = IOUtil.GetNewUniqueFileInfo( ImageFolder, 20, extension );
            uploadFile.CopyTo( newFile.FullName, false );
            formatInfo.Filename = newFile.Name;

            XMLSerializableDictionary iptcData = null;
            if ( isImage )
            {
                IImageConverter converter = ImageConverter;
                try
                {
                    iptcData = converter.GetImageIPTCandExifData( newFile.FullName );
                }
                catch ( Exception ex )
                {
                    Log.Warn( "No IPTC data read from " + newFile.FullName + ": " + ex.Message );
                }
            }

            int dataObjectId = 0;
            try
            {
                PrepareConnection( delegate( SqlConnection con )
                {
                    string name = ShortenFilename( originalFilename ?? newFile.Name, MaxOriginalFilenameLength );
                    dataObjectId = AddDataObject( con, newFile.Name, username, name );
                    formatInfo.DataObjectID = dataObjectId;
                    StoreFormatInformation( con, formatInfo );
                    AddMetaDataValue( con, dataObjectId, TitleMetaDataId, Path.GetFileNameWithoutExtension( name ), string.Empty );
                    AddIptcData( con, dataObjectId, iptcData );
                } );
            }
            catch ( Exception ex )
            {
                DeleteFile( newFile, "FinalizeUpload failed" );
                if ( dataObjectId > 0 )
                {
                    try
                    {
                        PrepareProcedure( "spDeleteDataObject", delegate( SqlCommand cmd )
                        {
                            cmd.Parameters.AddWithValue( "@DataObjectID", dataObjectId );
                            cmd.ExecuteNonQuery();
                        } );
                    }
                    catch ( Exception deleteEx )
                    {
                        ErrorHandler.Log( "FinalizeUpload could not remove the half added file " + dataObjectId, deleteEx );
                    }
                }
                throw new ApplicationException( "Exception in DataFactory.FinalizeUpload: " + ex.Message, ex );
            }
            return dataObjectId;
        }

        /// <summary>
        /// Stores a new file in the upload album; returns its id.
        /// </summary>
        private static int AddDataObject( SqlConnection con, string path, string username, string name )
        {
            using ( SqlCommand cmd = CreateProcedure( "spAddDataObject", con ) )
            {
                SqlParameter id = cmd.Parameters.Add( "@DataObject_id", SqlDbType.Int );
                id.Direction = ParameterDirection.InputOutput;
                id.Value = 0;
                cmd.Parameters.AddWithValue( "@Username", username ?? string.Empty );
                cmd.Parameters.AddWithValue( "@path", path );
                cmd.Parameters.AddWithValue( "@Type_id", 1 );
                cmd.Parameters.AddWithValue( "@Album_id", DBNull.Value );
                cmd.Parameters.AddWithValue( "@Name", name );
                cmd.ExecuteNonQuery();
                return Convert.ToInt32( id.Value );
            }
        }

        /// <summary>
        /// Stores the IPTC (and EXIF) values of a file and sets the metadata that is bound to their IPTC fields.
        /// </summary>
        private void AddIptcData( SqlConnection con, int dataObjectId, XMLSerializableDictionary iptcData )
        {
            if ( iptcData == null )
            {
                return;
            }
            foreach ( XMLSerializableDictionaryItem item in iptcData )
            {
                if ( string.IsNullOrEmpty( item.Key ) || item.Value == null )
                {
                    continue;
                }
                string key = item.Key.Trim();
                string value = item.Value.Trim();
                using ( SqlCommand cmd = CreateProcedure( "spAddIptcDataToImage", con ) )
                {
                    cmd.Parameters.AddWithValue( "@DataObject_id", dataObjectId );
                    cmd.Parameters.AddWithValue( "@IptcKey", key );
                    cmd.Parameters.AddWithValue( "@IptcValue", value );
                    cmd.ExecuteNonQuery();
                }

                IptcKey iptcKey = IptcKeys.GetByName( key );
                if ( iptcKey != null )
                {
                    foreach ( MetaData md in MetaData.GetMetaDataByIptcKeyId( iptcKey.ID ) )
                    {
                        AddMetaDataValue( con, dataObjectId, md.MetaDataId, value, string.Empty );
                    }
                }
            }
        }

        /// <summary>
        /// Sets a metadata value of a file in a language ('' for all).
        /// </summary>
        private static void AddMetaDataValue( SqlConnection con, int dataObjectId, int metaDataId, string value, string language )
        {
            using ( SqlCommand cmd = CreateProcedure( "spAddMetaDataForDataObjects", con ) )
            {
                cmd.Parameters.AddWithValue( "@DataObject_id", dataObjectId );
                cmd.Parameters.AddWithValue( "@MetaData_id", metaDataId );
                cmd.Parameters.AddWithValue( "@MetaDataValue", value );
                cmd.Parameters.AddWithValue( "@Language", language ?? string.Empty );
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores the format of a file's original (one row per file).
        /// </summary>
        private static void StoreFormatInformation( SqlConnection con, DataObjectFormatInformation formatInfo )
        {
            string sql = @"DELETE FROM IS_FormatInformations WHERE DataObject_id = @DataObject_id
INSERT INTO IS_FormatInformations (DataObject_id, Format, Width, Height, FileSize, Depth, Resolution, ColorSpace, Extension, Drawable, ContainsColorProfile)
VALUES (@DataObject_id, @Format, @Width, @Height, @FileSize, @Depth, @Resolution, @ColorSpace, @Extension, @Drawable, @ContainsColorProfile)";
            using ( SqlCommand cmd = new SqlCommand( sql, con ) )
            {
                cmd.Parameters.AddWithValue( "@DataObject_id", formatInfo.DataObjectID );
                cmd.Parameters.AddWithValue( "@Format", formatInfo.Format ?? string.Empty );
                cmd.Parameters.AddWithValue( "@Width", formatInfo.Width );
                cmd.Parameters.AddWithValue( "@Height", formatInfo.Height );
                cmd.Parameters.AddWithValue( "@FileSize", formatInfo.FileSize );
                cmd.Parameters.AddWithValue( "@Depth", formatInfo.Depth ?? string.Empty );
                cmd.Parameters.AddWithValue( "@Resolution", formatInfo.Resolution );
                cmd.Parameters.AddWithValue( "@ColorSpace", formatInfo.ColorSpace ?? string.Empty );
                cmd.Parameters.AddWithValue( "@Extension", formatInfo.Extension ?? string.Empty );
                cmd.Parameters.AddWithValue( "@Drawable", formatInfo.Drawable );
                cmd.Parameters.AddWithValue( "@ContainsColorProfile", formatInfo.ContainsColorProfile );
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The format of a former original as its file shows it (its extension and size; the image converter isn't asked).
        /// </summary>
        private DataObjectFormatInformation GetHistoryFormatInformation( int dataObjectId, string filename )
        {
            if ( string.IsNullOrEmpty( filename ) )
            {
                return null;
            }
            FileInfo file = new FileInfo( Path.Combine( ImageFolder.FullName, filename ) );
            if ( !file.Exists )
            {
                return null;
            }
            DataObjectFormatInformation formatInfo = new DataObjectFormatInformation( dataObjectId );
            formatInfo.Extension = file.Extension.TrimStart( '.' ).ToLower();
            formatInfo.Format = formatInfo.Extension.ToUpper();
            formatInfo.FileSize = file.Length;
            formatInfo.Filename = file.Name;
            return formatInfo;
        }

        /// <summary>
        /// A command that runs a stored procedure on an open connection.
        /// </summary>
        private static SqlCommand CreateProcedure( string procedureName, SqlConnection con )
        {
            SqlCommand cmd = new SqlCommand( procedureName, con );
            cmd.CommandType = CommandType.StoredProcedure;
            return cmd;
        }

        /// <summary>
        /// Cuts a file name to a length, keeping its extension.
        /// </summary>
        private static string ShortenFilename( string filename, int maxLength )
        {
            if ( filename.Length <= maxLength )
            {
                return filename;
            }
            string extension = Path.GetExtension( filename );
            if ( extension.Length >= maxLength )
            {
                return filename.Substring( 0, maxLength );
            }
            return Path.GetFileNameWithoutExtension( filename ).Substring( 0, maxLength - extension.Length ) + extension;
        }

        /// <summary>
        /// The path of a user's temp folder (inside the temp image folder).
        /// </summary>
        private string GetUserTempFolderPath( string username )
        {
            if ( string.IsNullOrEmpty( username ) )
            {
                throw new ArgumentException( "The temp folder belongs to a user", "username" );
            }
            string path = Path.Combine( TempImageFolder.FullName, username );
            ValidatePath( TempImageFolder.FullName, path );
            return path;
        }

        /// <summary>
        /// A user's temp folder, made if it doesn't exist.
        /// </summary>
        private DirectoryInfo GetUserTempFolder( string username )
        {
            DirectoryInfo folder = new DirectoryInfo( GetUserTempFolderPath( username ) );
            if ( !folder.Exists )
            {
                folder.Create();
                folder.Refresh();
            }
            return folder;
        }

        #endregion
    }
}
