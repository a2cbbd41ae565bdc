using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using ImageStoreNET.Classes.Data.Cache;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.Data;
using Se.AlteTec.Data;
using Se.AlteTec.IO;
using WebSupergoo.ImageGlue6;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// The members the edit-mode screens call: their settings, the logged on session, the active order, the album
    /// tree with its counts, the image list of the upload album, moving a file, changing an original and the formats
    /// of a file.
    /// </summary>
    public partial class DataFactory
    {
        private IIVEventFactory _iIVEventFactory;

        #region Settings

        /// <summary>
        /// The version of ImageVault (the version of this assembly)
        /// </summary>
        public string ImageVaultVersion
        {
            get { return typeof( DataFactory ).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// True when the editors upload with the old ActiveX component (UseOldActiveXUploadComponent)
        /// </summary>
        public bool UseOldActiveXUploadComponent
        {
            get { return GetBoolSetting( "UseOldActiveXUploadComponent", false ); }
        }

        /// <summary>
        /// True when the editors may switch between the ActiveX component and the form upload (AllowOldActiveXUploadComponentToggle)
        /// </summary>
        public bool AllowOldActiveXUploadComponentToggle
        {
            get { return GetBoolSetting( "AllowOldActiveXUploadComponentToggle", false ); }
        }

        /// <summary>
        /// True when the second version of the Silverlight upload control is used (UseSilverlightUploadControlV2)
        /// </summary>
        public bool UseSilverlightUploadControlV2
        {
            get { return GetBoolSetting( "UseSilverlightUploadControlV2", false ); }
        }

        /// <summary>
        /// True when the link editor offers EPiServer's own image selector beside ImageVault (EnableEPiImageSelector)
        /// </summary>
        public bool EnableEPiImageSelector
        {
            get { return GetBoolSetting( "EnableEPiImageSelector", false ); }
        }

        /// <summary>
        /// True when the editors may give a file a new original (EnableOriginalChange)
        /// </summary>
        public bool EnableOriginalChange
        {
            get { return GetBoolSetting( "EnableOriginalChange", true ); }
        }

        /// <summary>
        /// The number of columns the categories are shown in by the advanced search (NumberOfCategoryCollumnsInAdvancedSearch)
        /// </summary>
        public int NumberOfCategoryCollumnsInAdvancedSearch
        {
            get { return ConfigReader.GetInt( "NumberOfCategoryCollumnsInAdvancedSearch", 3 ); }
        }

        /// <summary>
        /// Where the desktop client is deployed from (ClientDeployURL), by default the site's ImageStoreNET/Client/
        /// </summary>
        public string ClientDeployURL
        {
            get
            {
                string url = GetStringSetting( "ClientDeployURL" );
                return url.Length > 0 ? url : ApplicationBasePath + "ImageStoreNET/Client/";
            }
        }

        /// <summary>
        /// The folder of the image web services (WebServiceURL, without the ending "/"), by default the site's ImageStoreNET/WS
        /// </summary>
        public string WebServiceURL
        {
            get
            {
                string url = GetStringSetting( "WebServiceURL" );
                return ( url.Length > 0 ? url : ApplicationBasePath + "ImageStoreNET/WS" ).TrimEnd( '/' );
            }
        }

        /// <summary>
        /// The virtual path of the originals' folder (ImageStoreImageDBVirtual), by default the site's ImageStoreNET/Data/ImageDB/
        /// </summary>
        public string ImageStoreImageDBVirtual
        {
            get
            {
                string path = GetStringSetting( "ImageStoreImageDBVirtual" );
                return path.Length > 0 ? path : ApplicationBasePath + "ImageStoreNET/Data/ImageDB/";
            }
        }

        /// <summary>
        /// The height of the icon thumbnails
        /// </summary>
        public int IconThumbnailHeight
        {
            get { return IconThumbnailFormat.Height; }
        }

        /// <summary>
        /// The height of the small thumbnails
        /// </summary>
        public int SmallThumbnailHeight
        {
            get { return SmallThumbnailFormat.Height; }
        }

        /// <summary>
        /// The events of the CMS that the screens raise (uploads, changed originals)
        /// </summary>
        public IIVEventFactory IIVEventFactory
        {
            get
            {
                if ( _iIVEventFactory == null )
                {
                    _iIVEventFactory = CreateCmsImplementation<IIVEventFactory>( "EventFactoryImpl" );
                }
                return _iIVEventFactory;
            }
        }

        /// <summary>
        /// The image effects that conversion formats may apply (IS_ImageEffects)
        /// </summary>
        public List<ImageEffect> AllImageEffects
        {
            get
            {
                List<ImageEffect> effects = new List<ImageEffect>();
                PrepareSqlUtil( "SELECT EffectId, Name, Type, Xml FROM IS_ImageEffects ORDER BY Name", delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        ImageEffect effect = new ImageEffect();
                        effect.EffectId = sqlUtil.GetInt32( "EffectId" );
                        effect.Name = sqlUtil.GetString( "Name" );
                        effect.Type = sqlUtil.GetString( "Type" );
                        effect.Xml = sqlUtil.GetString( "Xml" );
                        effects.Add( effect );
                    }
                } );
                return effects;
            }
        }

        #endregion

        #region Sessions and orders

        /// <summary>
        /// The name of the user logged on in a session (spIsLoggedOn), null when none is
        /// </summary>
        /// <param name="sessionId">The session</param>
        /// <returns>The user's name in the CMS, or null</returns>
        public string GetLoggedOnUserId( string sessionId )
        {
            string username = null;
            try
            {
                PrepareConnection( delegate( SqlConnection con )
                {
                    int userId = -1;
                    using ( SqlCommand cmd = new SqlCommand( "spIsLoggedOn", con ) )
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue( "@SessionID", sessionId ?? string.Empty );
                        userId = Convert.ToInt32( cmd.ExecuteScalar() );
                    }
                    if ( userId > 0 )
                    {
                        using ( SqlCommand cmd = new SqlCommand( "SELECT ID FROM IS_Users WHERE User_id = @UserId", con ) )
                        {
                            cmd.Parameters.AddWithValue( "@UserId", userId );
                            username = cmd.ExecuteScalar() as string;
                        }
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.GetLoggedOnUserId: " + ex.Message, ex );
            }
            return username;
        }

        /// <summary>
        /// The active order (the shopping cart) of a user
        /// </summary>
        /// <param name="user">The user</param>
        /// <param name="orderId">The order, 0 when the user has none</param>
        /// <returns>True if it could be read</returns>
        public bool GetActiveOrderId( User user, out int orderId )
        {
            orderId = 0;
            if ( user == null || string.IsNullOrEmpty( user.Name ) )
            {
                return true;
            }
            int activeOrderId = 0;
            try
            {
                PrepareConnection( delegate( SqlConnection con )
                {
                    using ( SqlCommand cmd = new SqlCommand( "SELECT IS_Orders.OrderId FROM IS_Orders INNER JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id WHERE IS_Orders.Active = 1 AND IS_Users.ID = @UserName", con ) )
                    {
                        cmd.Parameters.AddWithValue( "@UserName", user.Name );
                        object value = cmd.ExecuteScalar();
                        if ( value != null && value != DBNull.Value )
                        {
                            activeOrderId = Convert.ToInt32( value );
                        }
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.GetActiveOrderId: " + ex.Message, ex );
                return false;
            }
            orderId = activeOrderId;
            return true;
        }

        #endregion

        #region Albums and images

        /// <summary>
        /// The rights a user has on an album (0 when the user may not view it)
        /// </summary>
        public int GetAlbumRightsForUser( User user, int albumId )
        {
            Album album = GetAlbum( albumId, user, EffectiveAlbumRights.View, false );
            return album != null ? album.Rights : 0;
        }

        /// <summary>
        /// Returns the album with the number of files per album and, optionally, per category (spGetImageCount).
        /// </summary>
        /// <param name="albumId">The album, 0 for the root</param>
        /// <param name="user">The user whose rights choose the albums</param>
        /// <param name="rights">The rights the user must have on the albums</param>
        /// <param name="recursive">True to read the sub albums</param>
        /// <param name="archived">True to count the archived files, false the others</param>
        /// <param name="countCategories">True to count the files per category too</param>
        public Album GetAlbumWithItemCount( int albumId, User user, EffectiveAlbumRights rights, bool recursive, bool archived, bool countCategories )
        {
            Album album = GetAlbum( albumId, user, rights, recursive );
            if ( album == null )
            {
                return null;
            }
            try
            {
                PrepareConnection( delegate( SqlConnection con )
                {
                    using ( SqlCommand cmd = new SqlCommand( "spGetImageCount", con ) )
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue( "@Archived", archived ? 1 : 0 );
                        SqlParameter countCategoriesParameter = cmd.Parameters.Add( "@CountCategories", SqlDbType.BigInt );
                        countCategoriesParameter.Value = 0;
                        using ( SqlUtil sqlUtil = new SqlUtil( cmd.ExecuteReader() ) )
                        {
                            while ( sqlUtil.Read() )
                            {
                                Album counted = album.GetIndexedAlbum( sqlUtil.GetInt( "Album_id", 0 ) );
                                if ( counted != null )
                                {
                                    counted.NrOfImages = sqlUtil.GetInt( "NrOfImages", 0 );
                                }
                            }
                        }
                        if ( countCategories )
                        {
                            countCategoriesParameter.Value = 1;
                            using ( SqlUtil sqlUtil = new SqlUtil( cmd.ExecuteReader() ) )
                            {
                                while ( sqlUtil.Read() )
                                {
                                    Album counted = album.GetIndexedAlbum( sqlUtil.GetInt( "Album_id", 0 ) );
                                    int categoryId = sqlUtil.GetInt( "Category_id", 0 );
                                    if ( counted == null || categoryId == 0 )
                                    {
                                        continue;
                                    }
                                    Category category = counted.Categories.GetCategoryById( categoryId );
                                    if ( category == null )
                                    {
                                        category = new Category( sqlUtil.GetString( "CategoryName" ), categoryId );
                                        counted.Categories.Add( category );
                                    }
                                    category.NrOfImages = sqlUtil.GetInt( "NrOfImages", 0 );
                                }
                            }
                        }
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.GetAlbumWithItemCount(" + albumId + "): " + ex.Message, ex );
            }
            return album;
        }

        /// <summary>
        /// The files of an album, or of the upload album those that a user (by IS_Users id) uploaded
        /// </summary>
        /// <param name="uploadUserId">The IS_Users id of the user whose uploads are listed, 0 or less for all</param>
        public DataObjectList GetImages( int albumId, ArchiveSearchOptions archivedOption, int categoryId, bool populateCategories, bool populateMetadata, int uploadUserId, User searchingUser, bool recursive )
        {
            string username = string.Empty;
            if ( uploadUserId > 0 )
            {
                PrepareConnection( delegate( SqlConnection con )
                {
                    using ( SqlCommand cmd = new SqlCommand( "SELECT ID FROM IS_Users WHERE User_id = @UserId", con ) )
                    {
                        cmd.Parameters.AddWithValue( "@UserId", uploadUserId );
                        username = cmd.ExecuteScalar() as string ?? string.Empty;
                    }
                } );
            }
            return GetImages( albumId, archivedOption, categoryId, populateCategories, populateMetadata, username, searchingUser, recursive );
        }

        /// <summary>
        /// Moves a file to an album (0 or less: the upload album) (spUpdateDataObject)
        /// </summary>
        public void MoveImage( int imageId, int albumId )
        {
            PrepareProcedure( "spUpdateDataObject", delegate( SqlCommand cmd )
            {
                cmd.Parameters.AddWithValue( "@DataObjectID", imageId );
                cmd.Parameters.AddWithValue( "@AlbumID", albumId <= 0 ? (object)DBNull.Value : albumId );
                cmd.ExecuteNonQuery();
            } );
        }

        /// <summary>
        /// The conversion formats that the albums of all the files have in common
        /// </summary>
        public ConversionFormatList GetMutualConversionFormats( DataObjectList dataObjects )
        {
            ConversionFormatList mutual = null;
            List<int> albumIds = new List<int>();
            foreach ( DataObject dataObject in dataObjects )
            {
                if ( albumIds.Contains( dataObject.AlbumId ) )
                {
                    continue;
                }
                albumIds.Add( dataObject.AlbumId );
                ConversionFormatList albumFormats = new ConversionFormatList();
                GetConversionFormats( albumFormats, dataObject.AlbumId );
                if ( mutual == null )
                {
                    mutual = albumFormats;
                    continue;
                }
                for ( int i = mutual.Count - 1; i >= 0; i-- )
                {
                    if ( albumFormats.GetConversionFormatByConversionFormatId( mutual[i].ConversionFormatId ) == null )
                    {
                        mutual.RemoveAt( i );
                    }
                }
            }
            return mutual ?? new ConversionFormatList();
        }

        #endregion

        #region Originals

        /// <summary>
        /// Gives a file a new original from the user's temp folder: the old one is kept in the file's history
        /// (spChangeOriginal), the converted images of the old one are removed.
        /// </summary>
        /// <param name="dataObject">The file</param>
        /// <param name="newFilename">The name of the new original in the user's temp folder</param>
        /// <param name="newOriginalFilename">The name the new original had on the user's computer</param>
        /// <param name="user">The user who changes the original</param>
        /// <returns>True if the original was changed</returns>
        public bool ChangeOriginal( DataObject dataObject, string newFilename, string newOriginalFilename, User user )
        {
            FileInfo newFile = GetFile( newFilename, ImageStorageTypes.Temporary, user );
            if ( newFile == null || !newFile.Exists )
            {
                return false;
            }
            DataObjectFormatInformation formatInfo = LoadDataObjectFormatInformation( newFile );
            FileInfo original = IOUtil.GetNewUniqueFileInfo( ImageFolder, 20, newFile.Extension );
            newFile.CopyTo( original.FullName, true );

            IList<ConvertedDataObject> convertedDataObjects = GetConvertedDataObjects( dataObject.Id, 0 );
            PrepareConnection( delegate( SqlConnection con )
            {
                using ( SqlCommand cmd = new SqlCommand( "spChangeOriginal", con ) )
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue( "@dataObject_id", dataObject.Id );
                    cmd.Parameters.AddWithValue( "@newFilename", original.Name );
                    cmd.Parameters.AddWithValue( "@newOriginalFilename", newOriginalFilename ?? newFile.Name );
                    cmd.ExecuteNonQuery();
                }
                formatInfo.DataObjectID = dataObject.Id;
                StoreFormatInformation( con, formatInfo );
            } );

            string reason = "ChangeOriginal(" + dataObject.Id + ")";
            foreach ( ConvertedDataObject convertedDataObject in convertedDataObjects )
            {
                SetConvertedImage( dataObject.Id, convertedDataObject.ConversionFormatId, null );
                if ( !string.IsNullOrEmpty( convertedDataObject.Path ) )
                {
                    string folder = Path.Combine( ConversionFormatImageFolder.FullName, convertedDataObject.ConversionFormatId.ToString() );
                    DeleteFile( new FileInfo( Path.Combine( folder, convertedDataObject.Path ) ), reason );
                }
            }
            ConvertedDataObjectCache.RemoveCacheBasedOnDataObjectId( dataObject.Id );
            dataObject.FormatInfo = formatInfo;
            dataObject.History = null;
            return true;
        }

        /// <summary>
        /// The format ImageGlue reads a file as (JPEG, PNG, GIF, TIFF, BMP), null when it is no image it knows
        /// </summary>
        public string GetImageGlueFormat( string filename )
        {
            if ( !File.Exists( filename ) )
            {
                return null;
            }
            string format = null;
            try
            {
                Graphic graphic = new Graphic();
                graphic.SetFile( filename );
                format = graphic.Format;
            }
            catch ( Exception ex )
            {
                Log.Debug( "ImageGlue can't read " + filename + ": " + ex.Message );
            }
            return string.IsNullOrEmpty( format ) || format.Trim().Length == 0 ? null : format;
        }

        /// <summary>
        /// The format of a file: as ImageGlue reads it, else its extension (never null)
        /// </summary>
        public string GetImageFormat( string filename )
        {
            string format = GetImageGlueFormat( filename );
            if ( format == null )
            {
                format = Path.GetExtension( filename ).TrimStart( '.' );
            }
            return format;
        }

        #endregion
    }
}
