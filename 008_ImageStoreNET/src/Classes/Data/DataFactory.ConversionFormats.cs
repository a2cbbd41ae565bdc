using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using ImageStoreNET.Classes.Data.Cache;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.ImageVaultNETServices;
using ImageStoreNET.Classes.Interfaces;
using ImageStoreNET.CMS.Data;
using Se.AlteTec.Data;
using Se.AlteTec.Xml.Serialization;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// The conversion formats of DataFactory, the converted images, the image converter and the image web service.
    /// </summary>
    public partial class DataFactory
    {
        private const string IconThumbnailFormatName = "IconThumbnail";
        private const string SmallThumbnailFormatName = "SmallThumbnail";
        private const string BigThumbnailFormatName = "BigThumbnail";

        /// <summary>
        /// The name of the system formats made for a size or type asked for (as ImprovedUrlBuilder names them).
        /// </summary>
        private const string SystemConversionFormatName = "SYSTEM";

        private static readonly object ConversionFormatsLock = new object();

        private volatile ConversionFormatList _allConversionFormats;
        private volatile ComplexMediaDefinitionList _complexMediaDefinitions;
        private IImageConverter _imageConverter;

        #region Image converter

        /// <summary>
        /// The converter that reads, converts and edits the image files: the image converter of the
        /// conversion service (007), run in this process unless another one is set.
        /// </summary>
        public IImageConverter ImageConverter
        {
            get
            {
                if ( _imageConverter == null )
                {
                    _imageConverter = new ImageConverterService.ImageConverter();
                }
                return _imageConverter;
            }
            set { _imageConverter = value; }
        }

        /// <summary>
        /// Converts a file to a conversion format (through the image converter) into the user's temp folder.
        /// </summary>
        /// <param name="filename">The file to convert</param>
        /// <param name="format">The format to convert to</param>
        /// <param name="type">The folder of the file</param>
        /// <param name="user">The user whose temp folder gets the converted file</param>
        /// <param name="scope">The scope of the image (its image mask)</param>
        /// <returns>The name of the converted file in the user's temp folder</returns>
        public string ConvertImage( string filename, ConversionFormat format, ImageStorageTypes type, User user, ImageScopes scope )
        {
            FileInfo originalFile = GetFile( filename, type, user );
            string extension = ConversionFormatTypeFactory.GetFormatExtension( format.ConversionFormatType, originalFile );
            if ( extension == null )
            {
                throw new NotSupportedException( "Can not convert to format " + format.ConversionFormatType + ". Operation aborted." );
            }

            FileInfo convertedFile = GetTempFile( user, extension );
            string result = ImageConverter.ConvertImage( format, originalFile.FullName, convertedFile.FullName, scope );
            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "ConvertImage(" + originalFile.FullName + ", " + format.ToString() + ") = " + result );
            }
            return string.IsNullOrEmpty( result ) ? convertedFile.Name : Path.GetFileName( result );
        }

        #endregion

        #region Conversion formats

        /// <summary>
        /// All conversion formats, the system formats with them.
        /// </summary>
        public ConversionFormatList AllConversionFormats
        {
            get
            {
                ConversionFormatList conversionFormats = _allConversionFormats;
                if ( conversionFormats == null )
                {
                    lock ( ConversionFormatsLock )
                    {
                        conversionFormats = _allConversionFormats;
                        if ( conversionFormats == null )
                        {
                            conversionFormats = LoadConversionFormats();
                            _allConversionFormats = conversionFormats;
                        }
                    }
                }
                return conversionFormats;
            }
        }

        /// <summary>
        /// The format of the icon thumbnails.
        /// </summary>
        public ConversionFormat IconThumbnailFormat
        {
            get { return GetSystemConversionFormat( IconThumbnailFormatName ); }
        }

        /// <summary>
        /// The format of the small thumbnails.
        /// </summary>
        public ConversionFormat SmallThumbnailFormat
        {
            get { return GetSystemConversionFormat( SmallThumbnailFormatName ); }
        }

        /// <summary>
        /// The format of the big thumbnails.
        /// </summary>
        public ConversionFormat BigThumbnailFormat
        {
            get { return GetSystemConversionFormat( BigThumbnailFormatName ); }
        }

        /// <summary>
        /// Adds (id 0 or less) or updates a conversion format; a new format gets its id.
        /// </summary>
        /// <param name="conversionFormat">The conversion format</param>
        /// <returns>True if it was stored</returns>
        public bool SetConversionFormat( ConversionFormat conversionFormat )
        {
            bool isNew = conversionFormat.ConversionFormatId <= 0;
            if ( conversionFormat.Name == null )
            {
                conversionFormat.Name = SystemConversionFormatName;
            }
            lock ( ConversionFormatsLock )
            {
                try
                {
                    PrepareProcedure( "spUpdateConversionFormat", delegate( SqlCommand cmd )
                    {
                        SqlParameter id = cmd.Parameters.Add( "@ConversionFormatId", SqlDbType.Int );
                        id.Direction = ParameterDirection.InputOutput;
                        id.Value = conversionFormat.ConversionFormatId;
                        cmd.Parameters.AddWithValue( "@Name", conversionFormat.Name );
                        cmd.Parameters.AddWithValue( "@Width", conversionFormat.Width < 1 ? (object)DBNull.Value : conversionFormat.Width );
                        cmd.Parameters.AddWithValue( "@Height", conversionFormat.Height < 1 ? (object)DBNull.Value : conversionFormat.Height );
                        cmd.Parameters.AddWithValue( "@DPI", conversionFormat.DPI < 1 ? (object)DBNull.Value : conversionFormat.DPI );
                        cmd.Parameters.AddWithValue( "@Format", conversionFormat.ConversionFormatType.ToString() );
                        cmd.Parameters.AddWithValue( "@KeepAspectRatio", conversionFormat.KeepAspectRatio ? (byte)1 : (byte)0 );
                        cmd.Parameters.AddWithValue( "@SystemFormat", conversionFormat.SystemFormat ? (byte)1 : (byte)0 );
                        cmd.Parameters.AddWithValue( "@ICCProfile", (object)conversionFormat.ICCProfile ?? DBNull.Value );
                        cmd.Parameters.AddWithValue( "@UnsharpMask", conversionFormat.UnsharpMask );
                        cmd.Parameters.AddWithValue( "@CompressionQuality", conversionFormat.CompressionQuality );
                        cmd.Parameters.AddWithValue( "@AspectRatio", conversionFormat.AspectRatio );
                        cmd.Parameters.AddWithValue( "@ImageEffects", (object)SerializeImageEffects( conversionFormat.ImageEffects ) ?? DBNull.Value );
                        cmd.ExecuteNonQuery();
                        conversionFormat.ConversionFormatId = Convert.ToInt32( id.Value );
                    } );
                    AllConversionFormats.Update( conversionFormat );
                }
                catch ( Exception ex )
                {
                    _allConversionFormats = null;
                    ErrorHandler.Log( "Exception in DataFactory.SetConversionFormat: " + ex.Message, ex );
                    return false;
                }
            }
            if ( !isNew )
            {
                // the albums keep copies of their formats
                RootAlbum.ClearCachedConversionFormats();
            }
            return true;
        }

        /// <summary>
        /// Gets the system format with the data of a format; a new system format is stored if there is none.
        /// </summary>
        /// <param name="format">The format (its id and name don't matter)</param>
        /// <returns>The stored system format</returns>
        public ConversionFormat GetMatchingSystemConversionFormat( ConversionFormat format )
        {
            ConversionFormat systemFormat = format.Clone();
            systemFormat.SystemFormat = true;
            lock ( ConversionFormatsLock )
            {
                ConversionFormat found = AllConversionFormats.GetMatchingConversionFormat( systemFormat );
                if ( found != null )
                {
                    return found;
                }
                systemFormat.ConversionFormatId = -1;
                systemFormat.Name = SystemConversionFormatName;
                if ( !SetConversionFormat( systemFormat ) )
                {
                    throw new ApplicationException( "Could not store the system conversion format " + systemFormat.ToString() );
                }
            }
            return systemFormat;
        }

        /// <summary>
        /// Fills a list with copies of the conversion formats chosen for an album.
        /// </summary>
        /// <param name="conversionFormats">The list to add to</param>
        /// <param name="albumId">The album</param>
        /// <returns>True if the formats could be read</returns>
        public bool GetConversionFormats( ConversionFormatList conversionFormats, int albumId )
        {
            string sql = @"SELECT IS_ConversionFormats.ConversionFormatId
FROM IS_ConversionFormats
INNER JOIN IS_AlbumConversionFormats ON IS_AlbumConversionFormats.ConversionFormatId = IS_ConversionFormats.ConversionFormatId
WHERE IS_AlbumConversionFormats.Album_id = " + albumId + @"
ORDER BY IS_ConversionFormats.Name";
            try
            {
                ConversionFormatList allConversionFormats = AllConversionFormats;
                PrepareSqlUtil( sql, true, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        ConversionFormat conversionFormat = allConversionFormats.GetConversionFormatByConversionFormatId( sqlUtil.GetInt32( "ConversionFormatId" ) );
                        if ( conversionFormat != null )
                        {
                            conversionFormats.Add( conversionFormat.Clone() );
                        }
                    }
                } );
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.GetConversionFormats(" + albumId + "): " + ex.Message, ex );
                return false;
            }
        }

        /// <summary>
        /// Marks the formats of a list that are chosen for an album as Selected (and the others not).
        /// </summary>
        /// <param name="conversionFormats">The formats</param>
        /// <param name="albumId">The album</param>
        /// <returns>True if the album's formats could be read</returns>
        public bool PopulateConversionFormatsWithAlbumSelection( ConversionFormatList conversionFormats, int albumId )
        {
            for ( int i = 0; i < conversionFormats.Count; i++ )
            {
                conversionFormats[i].Selected = false;
            }
            try
            {
                PrepareSqlUtil( "SELECT ConversionFormatId FROM IS_AlbumConversionFormats WHERE Album_id = " + albumId, true, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        ConversionFormat conversionFormat = conversionFormats.GetConversionFormatByConversionFormatId( sqlUtil.GetInt32( "ConversionFormatId" ) );
                        if ( conversionFormat != null )
                        {
                            conversionFormat.Selected = true;
                        }
                    }
                } );
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.PopulateConversionFormatsWithAlbumSelection(" + albumId + "): " + ex.Message, ex );
                return false;
            }
        }

        /// <summary>
        /// The definitions of how files that are no images are shown on a page, by file extension.
        /// </summary>
        public ComplexMediaDefinitionList ComplexMediaDefinitions
        {
            get
            {
                ComplexMediaDefinitionList definitions = _complexMediaDefinitions;
                if ( definitions == null )
                {
                    definitions = new ComplexMediaDefinitionList();
                    ComplexMediaDefinitionList list = definitions;
                    PrepareSqlUtil( "SELECT ComplexMediaDefinition_id, Name, MediaDefinition FROM IS_ComplexMediaDefinitions ORDER BY Name", true, delegate( SqlUtil sqlUtil )
                    {
                        while ( sqlUtil.Read() )
                        {
                            list.Add( new ComplexMediaDefinition( sqlUtil.GetInt32( "ComplexMediaDefinition_id" ), sqlUtil.GetString( "Name" ), sqlUtil.GetString( "MediaDefinition" ) ) );
                        }
                    } );
                    _complexMediaDefinitions = definitions;
                }
                return definitions;
            }
        }

        /// <summary>
        /// Reads all conversion formats.
        /// </summary>
        private ConversionFormatList LoadConversionFormats()
        {
            ConversionFormatList conversionFormats = new ConversionFormatList();
            string sql = @"SELECT ConversionFormatId, Name, Format, ISNULL(Height, 0) AS Height, ISNULL(Width, 0) AS Width, ISNULL(DPI, 0) AS DPI,
	KeepAspectRatio, ISNULL(SystemFormat, 0) AS SystemFormat, ICCProfile, UnsharpMask, CompressionQuality, AspectRatio, ImageEffects
FROM IS_ConversionFormats
ORDER BY Name";
            PrepareSqlUtil( sql, true, delegate( SqlUtil sqlUtil )
            {
                while ( sqlUtil.Read() )
                {
                    ConversionFormat conversionFormat = new ConversionFormat(
                        sqlUtil.GetInt32( "ConversionFormatId" ),
                        sqlUtil.GetString( "Name" ),
                        ConversionFormatTypeFactory.GetConversionFormatType( sqlUtil.GetString( "Format" ) ),
                        sqlUtil.GetInt32( "Height" ),
                        sqlUtil.GetInt32( "Width" ),
                        sqlUtil.GetInt32( "DPI" ),
                        sqlUtil.GetTinyInt( "KeepAspectRatio" ) > 0,
                        sqlUtil.GetBit( "UnsharpMask" ),
                        sqlUtil.GetTinyInt( "SystemFormat" ) > 0,
                        sqlUtil.GetString( "ICCProfile" ),
                        sqlUtil.GetInt32( "CompressionQuality" ),
                        sqlUtil.GetDecimal( "AspectRatio" ) );
                    conversionFormat.ImageEffects = DeserializeImageEffects( sqlUtil.GetString( "ImageEffects" ) );
                    conversionFormats.Add( conversionFormat );
                }
            } );
            return conversionFormats;
        }

        /// <summary>
        /// A system format by its name (the thumbnail formats of the install script).
        /// </summary>
        private ConversionFormat GetSystemConversionFormat( string name )
        {
            lock ( ConversionFormatsLock )
            {
                ConversionFormatList allConversionFormats = AllConversionFormats;
                for ( int i = 0; i < allConversionFormats.Count; i++ )
                {
                    if ( allConversionFormats[i].SystemFormat && allConversionFormats[i].Name == name )
                    {
                        return allConversionFormats[i];
                    }
                }
            }
            throw new ApplicationException( "The system conversion format " + name + " is missing in IS_ConversionFormats" );
        }

        private static string SerializeImageEffects( List<ImageEffect> imageEffects )
        {
            if ( imageEffects == null || imageEffects.Count == 0 )
            {
                return null;
            }
            using ( StringWriter writer = new StringWriter() )
            {
                XmlSerializerUtil.GetSerializer( typeof( List<ImageEffect> ) ).Serialize( writer, imageEffects );
                return writer.ToString();
            }
        }

        private static List<ImageEffect> DeserializeImageEffects( string xml )
        {
            if ( string.IsNullOrEmpty( xml ) )
            {
                return null;
            }
            using ( StringReader reader = new StringReader( xml ) )
            {
                return (List<ImageEffect>)XmlSerializerUtil.GetSerializer( typeof( List<ImageEffect> ) ).Deserialize( reader );
            }
        }

        #endregion

        #region Converted images

        /// <summary>
        /// Gets the converted image of a file in a conversion format (through the converted-image cache).
        /// </summary>
        /// <param name="dataObjectId">The file</param>
        /// <param name="conversionFormatId">The conversion format</param>
        /// <returns>The converted image, null if there is none</returns>
        public ConvertedDataObject GetConvertedDataObject( int dataObjectId, int conversionFormatId )
        {
            if ( dataObjectId <= 0 || conversionFormatId <= 0 )
            {
                return null;
            }
            Func<ConvertedDataObject> read = delegate
            {
                IList<ConvertedDataObject> list = GetConvertedDataObjects( dataObjectId, conversionFormatId );
                return list.Count > 0 ? list[0] : null;
            };
            if ( DisableCache )
            {
                return read();
            }
            return ConvertedDataObjectCache.GetOrPopulateCache( dataObjectId, conversionFormatId, read );
        }

        /// <summary>
        /// Gets the converted images of a file and/or a conversion format (0: all).
        /// </summary>
        /// <param name="dataObjectId">The file, 0 for all</param>
        /// <param name="conversionFormatId">The conversion format, 0 for all</param>
        /// <returns>The converted images</returns>
        public IList<ConvertedDataObject> GetConvertedDataObjects( int dataObjectId, int conversionFormatId )
        {
            string sql = "SELECT DataObject_id, ConversionFormatId, Path, Changed FROM IS_ConvertedDataObjects WHERE 1 = 1";
            if ( dataObjectId > 0 )
            {
                sql += " AND DataObject_id = " + dataObjectId;
            }
            if ( conversionFormatId > 0 )
            {
                sql += " AND ConversionFormatId = " + conversionFormatId;
            }

            List<ConvertedDataObject> convertedDataObjects = new List<ConvertedDataObject>();
            PrepareSqlUtil( sql, true, delegate( SqlUtil sqlUtil )
            {
                while ( sqlUtil.Read() )
                {
                    convertedDataObjects.Add( new ConvertedDataObject( sqlUtil.GetInt32( "DataObject_id" ), sqlUtil.GetInt32( "ConversionFormatId" ),
                        sqlUtil.GetString( "Path" ) ?? string.Empty, sqlUtil.GetTinyInt( "Changed" ) > 0 ) );
                }
            } );
            return convertedDataObjects;
        }

        /// <summary>
        /// Fills a list with the converted images of a file and/or a conversion format (0: all).
        /// </summary>
        /// <param name="dataObjectId">The file, 0 for all</param>
        /// <param name="conversionFormatId">The conversion format, 0 for all</param>
        /// <param name="convertedDataObjects">The list to add to</param>
        /// <returns>True if they could be read</returns>
        public bool GetConvertedDataObjects( int dataObjectId, int conversionFormatId, ConvertedDataObjectList convertedDataObjects )
        {
            try
            {
                foreach ( ConvertedDataObject convertedDataObject in GetConvertedDataObjects( dataObjectId, conversionFormatId ) )
                {
                    convertedDataObjects.Add( convertedDataObject );
                }
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.GetConvertedDataObjects: " + ex.Message, ex );
                return false;
            }
        }

        /// <summary>
        /// Records the converted image of a file in a conversion format; an empty path forgets it.
        /// </summary>
        /// <param name="imageId">The file</param>
        /// <param name="conversionFormatId">The conversion format</param>
        /// <param name="convertedImagePath">The name of the converted file in the format's folder</param>
        /// <returns>True if it was stored</returns>
        public bool SetConvertedImage( int imageId, int conversionFormatId, string convertedImagePath )
        {
            bool remove = string.IsNullOrEmpty( convertedImagePath );
            try
            {
                PrepareProcedure( remove ? "spDeleteConvertedImage" : "spAddConvertedImage", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@imageId", imageId );
                    cmd.Parameters.AddWithValue( "@conversionFormatId", conversionFormatId );
                    cmd.Parameters.AddWithValue( "@path", convertedImagePath ?? string.Empty );
                    cmd.ExecuteNonQuery();
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( "Exception in DataFactory.SetConvertedImage(" + imageId + ", " + conversionFormatId + "): " + ex.Message, ex );
                return false;
            }

            if ( imageId > 0 && conversionFormatId > 0 )
            {
                if ( remove )
                {
                    ConvertedDataObjectCache.RemoveCache( imageId, conversionFormatId );
                }
                else if ( !DisableCache )
                {
                    ConvertedDataObjectCache.Insert( new ConvertedDataObject( imageId, conversionFormatId, convertedImagePath ) );
                }
            }
            return true;
        }

        /// <summary>
        /// Records that a file has (or will have) a converted image in a conversion format, before it is made.
        /// </summary>
        /// <param name="dataObjectId">The file</param>
        /// <param name="conversionFormatId">The conversion format</param>
        public void AddEmptyConvertedImage( int dataObjectId, int conversionFormatId )
        {
            DataObject dataObject;
            if ( !GetDataObject( dataObjectId, out dataObject ) )
            {
                throw new ArgumentException( "There is no file with id " + dataObjectId, "dataObjectId" );
            }
            string sql = @"IF NOT EXISTS (SELECT * FROM IS_ConvertedDataObjects WHERE DataObject_id = @DataObject_id AND ConversionFormatId = @ConversionFormatId)
	INSERT INTO IS_ConvertedDataObjects (DataObject_id, ConversionFormatId, Path, Changed) VALUES (@DataObject_id, @ConversionFormatId, '', 0)";
            PrepareConnection( delegate( SqlConnection con )
            {
                using ( SqlCommand cmd = new SqlCommand( sql, con ) )
                {
                    cmd.Parameters.AddWithValue( "@DataObject_id", dataObjectId );
                    cmd.Parameters.AddWithValue( "@ConversionFormatId", conversionFormatId );
                    cmd.ExecuteNonQuery();
                }
            } );
            if ( conversionFormatId > 0 )
            {
                ConvertedDataObjectCache.RemoveCache( dataObjectId, conversionFormatId );
            }
        }

        #endregion

        #region Image service

        private static bool? _webServiceIsOnDedicatedServer;

        /// <summary>
        /// True if the image web service (the WebServiceURL setting) runs on another server than the site, so that
        /// images are converted there.
        /// </summary>
        public static bool WebServiceIsOnDedicatedServer
        {
            get
            {
                if ( !_webServiceIsOnDedicatedServer.HasValue )
                {
                    string serviceUrl = GetStringSetting( "WebServiceURL" );
                    _webServiceIsOnDedicatedServer = serviceUrl.Length > 0 && IsOnOtherServer( serviceUrl, Instance.IConfig.HostUrl() );
                }
                return _webServiceIsOnDedicatedServer.Value;
            }
        }

        /// <summary>
        /// A client of the image web service (ImageService.asmx under the WebServiceURL setting).
        /// </summary>
        public static ImageService GetImageService()
        {
            string serviceUrl = GetStringSetting( "WebServiceURL" );
            if ( serviceUrl.Length == 0 )
            {
                throw new InvalidOperationException( "The image web service has no address (the WebServiceURL setting)" );
            }
            ImageService imageService = new ImageService();
            imageService.Url = serviceUrl.TrimEnd( '/' ) + "/ImageService.asmx";
            imageService.Credentials = CredentialCache.DefaultCredentials;
            return imageService;
        }

        /// <summary>
        /// True if an absolute service address is on another host (and port) than the site's address.
        /// </summary>
        private static bool IsOnOtherServer( string serviceUrl, string siteUrl )
        {
            Uri service;
            if ( !Uri.TryCreate( serviceUrl, UriKind.Absolute, out service ) )
            {
                return false;
            }
            Uri site;
            if ( string.IsNullOrEmpty( siteUrl ) || !Uri.TryCreate( siteUrl, UriKind.Absolute, out site ) )
            {
                return !service.IsLoopback;
            }
            return Uri.Compare( service, site, UriComponents.HostAndPort, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase ) != 0;
        }

        #endregion
    }
}
