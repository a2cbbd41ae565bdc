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
        #region Data objects

        /// <summary>
        /// Deletes a file, its versions and its converted images, from the database and the disk.
        /// </summary>
        /// <param name="dataObjectId">The id of the file</param>
        /// <returns>The deleted file, null if there was none or it couldn't be deleted</returns>
        public DataObject RemoveDataObject( int dataObjectId )
        {
            DataObject dataObject;
            // An unknown id returns null and nothing is deleted.
            if ( !GetDataObject( dataObjectId, out dataObject ) )
            {
                return null;
            }

            // The versions and converted images are read before the database delete, so their file
            // names are still known when the disk is cleaned.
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
                // On any database error, nothing is removed from the disk and the cache is left as
                // it was.
                return null;
            }
            // The cache is cleared only after the database delete succeeded.
            ConvertedDataObjectCache.RemoveCacheBasedOnDataObjectId( dataObjectId );

            string reason = "RemoveDataObject(" + dataObjectId + ")";
            // Files are deleted last. A failed delete is only logged by DeleteFile, the rest still
            // go, and the file is still returned.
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
                // The commands share one connection but each runs on its own. An error part-way
                // leaves the earlier ones done.
                PrepareConnection( delegate( SqlConnection con )
                {
                    using ( SqlCommand cmd = CreateProcedure( "spUpdateDataObject", con ) )
                    {
                        cmd.Parameters.AddWithValue( "@DataObjectID", dataObjectId );
                        // An album id of 0 or less is sent as NULL, which stands for the upload
                        // album.
                        cmd.Parameters.AddWithValue( "@AlbumID", albumId > 0 ? (object)albumId : DBNull.Value );
                        cmd.ExecuteNonQuery();
                    }

                    if ( metaData != null )
                    {
                        for ( int i = 0; i < metaData.Count; i++ )
                        {
                            MetaData md = metaData[i];
                            List<string> languages = md.GetDefinedLanguages();
                            // A value with no defined language is written once, with language ''
                            // (all languages). A null value is stored as ''.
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
                        // The categories are replaced: all are deleted, then each is added. An
                        // empty list removes them all, and duplicates are sent as they are.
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
                // Callers get an ApplicationException with the original exception inside.
                throw new ApplicationException( "Exception in DataFactory.UpdateImage: " + ex.Message, ex );
            }
        }

        /// <summary>
        /// Reads the format of a file's original anew (through the image converter) and stores it.
        /// </summary>
        /// <param name="d">The file</param>
        public void RefreshFormatInformationAndStoreToDatabase( DataObject d )
        {
            FileInfo file = GetFile( d.Filename, ImageStorageTypes.Original, null );
            // Throws when the original is missing on disk.
            DataObjectFormatInformation formatInfo = LoadDataObjectFormatInformation( file );
            // The id is set afterwards, since the converter gets only the path.
            formatInfo.DataObjectID = d.Id;
            PrepareConnection( delegate( SqlConnection con )
            {
                StoreFormatInformation( con, formatInfo );
            } );
            // Assigned only after the store succeeded, so on an error d keeps its old format.
            d.FormatInfo = formatInfo;
        }

        /// <summary>
        /// Makes a search phrase into a LIKE pattern for the search condition.
        /// </summary>
        private static string FormatSearchParam( string value, SearchConditions searchCondition )
        {
            // The phrase is not escaped, so % and _ in it act as LIKE wildcards. StartsWith "ab"
            // gives "ab%". Any other condition matches anywhere.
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
            // Refresh, so Exists and Length reflect the disk now rather than when the FileInfo was
            // made.
            file.Refresh();
            if ( !file.Exists )
            {
                throw new ArgumentException( "File " + file.FullName + " does not exist" );
            }

            // Without the dot and in lower case: ".JPG" gives "jpg".
            string extension = file.Extension.TrimStart( '.' ).ToLower();
            DataObjectFormatInformation formatInfo = null;
            // Files with no extension, or with a listed non-convertable type, never reach the
            // converter.
            if ( extension.Length > 0 && NoneConvertableFileTypes.GetIndex( extension ) == -1 )
            {
                IImageConverter converter = ImageConverter;
                try
                {
                    formatInfo = converter.LoadDataObjectFormatInformation( file.FullName );
                }
                catch ( Exception ex )
                {
                    // A failure to read is logged as a warning and not thrown. The file is then
                    // stored as not drawable.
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
                // With no format from the converter, the extension is used in upper case: "jpg"
                // gives "JPG". A file with no extension gets "".
                formatInfo.Format = extension.ToUpper();
            }
            formatInfo.Extension = string.IsNullOrEmpty( formatInfo.Extension ) ? extension : formatInfo.Extension.TrimStart( '.' ).ToLower();
            // Size and name always come from the disk, whatever the converter returned.
            formatInfo.FileSize = file.Length;
            formatInfo.Filename = file.Name;
            return formatInfo;
        }

        #endregion

        #region Files and folders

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
                // The read-only flag is cleared first, because FileInfo.Delete throws on read-only
                // files.
                if ( ( file.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
                {
                    file.Attributes &= ~FileAttributes.ReadOnly;
                }
                file.Delete();
                // Checked first, so the message isn't built when info logging is off.
                if ( Log.IsInfoEnabled )
                {
                    Log.Info( "Deleted " + file.FullName + " (" + reason + ")" );
                }
                return true;
            }
            catch ( Exception ex )
            {
                // Errors are logged and reported as false instead of being thrown.
                Log.Error( "Could not delete " + file.FullName + " (" + reason + ")", ex );
                return false;
            }
        }

        #endregion

        #region Temp folders and upload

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
                // A null language is sent as '', meaning all languages.
                cmd.Parameters.AddWithValue( "@Language", language ?? string.Empty );
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores the format of a file's original (one row per file).
        /// </summary>
        private static void StoreFormatInformation( SqlConnection con, DataObjectFormatInformation formatInfo )
        {
            // Delete then insert in one batch keeps one row per file.
            string sql = @"DELETE FROM IS_FormatInformations WHERE DataObject_id = @DataObject_id
INSERT INTO IS_FormatInformations (DataObject_id, Format, Width, Height, FileSize, Depth, Resolution, ColorSpace, Extension, Drawable, ContainsColorProfile)
VALUES (@DataObject_id, @Format, @Width, @Height, @FileSize, @Depth, @Resolution, @ColorSpace, @Extension, @Drawable, @ContainsColorProfile)";
            using ( SqlCommand cmd = new SqlCommand( sql, con ) )
            {
                cmd.Parameters.AddWithValue( "@DataObject_id", formatInfo.DataObjectID );
                // AddWithValue with a null value leaves the parameter unsent and the command
                // fails, so null strings are sent as ''.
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
            // A missing file gives null, whereas LoadDataObjectFormatInformation throws in that
            // case.
            if ( !file.Exists )
            {
                return null;
            }
            DataObjectFormatInformation formatInfo = new DataObjectFormatInformation( dataObjectId );
            formatInfo.Extension = file.Extension.TrimStart( '.' ).ToLower();
            // Width, height and the other image data keep their default values.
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
        /// The path of a user's temp folder (inside the temp image folder).
        /// </summary>
        private string GetUserTempFolderPath( string username )
        {
            if ( string.IsNullOrEmpty( username ) )
            {
                throw new ArgumentException( "The temp folder belongs to a user", "username" );
            }
            // Path.Combine returns a rooted user name unchanged and keeps ".." parts, so the
            // combined path isn't inside the temp folder by construction alone.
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
                // Refresh, so the returned object reports Exists as true.
                folder.Refresh();
            }
            return folder;
        }

        #endregion
    }
}
