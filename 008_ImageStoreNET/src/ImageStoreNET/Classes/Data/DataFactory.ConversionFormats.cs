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
        /// <summary>
        /// These names are compared with == against the Name of system formats, so case and
        /// spelling must match the stored rows exactly.
        /// </summary>
        private const string IconThumbnailFormatName = "IconThumbnail";
        private const string SmallThumbnailFormatName = "SmallThumbnail";
        private const string BigThumbnailFormatName = "BigThumbnail";

        /// <summary>
        /// The name of the system formats made for a size or type asked for (as ImprovedUrlBuilder names them).
        /// </summary>
        private const string SystemConversionFormatName = "SYSTEM";

        /// <summary>
        /// This lock is static, so it is shared by every DataFactory in the process. It covers both
        /// the scans of the format list and the find-or-store in GetMatchingSystemConversionFormat.
        /// </summary>
        private static readonly object ConversionFormatsLock = new object();

        /// <summary>
        /// Volatile, so a list that one thread assigns is seen by the other threads without a lock.
        /// </summary>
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
            // Setting null makes the next get create a new in-process converter.
            set { _imageConverter = value; }
        }

        #endregion

        #region Conversion formats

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
        /// Gets the system format with the data of a format; a new system format is stored if there is none.
        /// </summary>
        /// <param name="format">The format (its id and name don't matter)</param>
        /// <returns>The stored system format</returns>
        public ConversionFormat GetMatchingSystemConversionFormat( ConversionFormat format )
        {
            // The caller's format is cloned so that its id, name and SystemFormat are left as they
            // were.
            ConversionFormat systemFormat = format.Clone();
            systemFormat.SystemFormat = true;
            // The lookup and the store are done under one lock, so two callers in this process
            // with the same data don't both store a new system format.
            lock ( ConversionFormatsLock )
            {
                ConversionFormat found = AllConversionFormats.GetMatchingConversionFormat( systemFormat );
                if ( found != null )
                {
                    return found;
                }
                // The id and the name are replaced only when a new format is stored. A found
                // format is returned as it is stored.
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
        /// The definitions of how files that are no images are shown on a page, by file extension.
        /// </summary>
        public ComplexMediaDefinitionList ComplexMediaDefinitions
        {
            get
            {
                // The volatile field is read once, so the null check and the return use the same
                // list.
                ComplexMediaDefinitionList definitions = _complexMediaDefinitions;
                if ( definitions == null )
                {
                    // The list is filled completely before it is assigned to the field. Another
                    // thread never sees a half-read list. If two threads both read the database,
                    // the later assignment is kept.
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
        /// A system format by its name (the thumbnail formats of the install script).
        /// </summary>
        private ConversionFormat GetSystemConversionFormat( string name )
        {
            lock ( ConversionFormatsLock )
            {
                // A local copy, so the whole scan runs over one list.
                ConversionFormatList allConversionFormats = AllConversionFormats;
                for ( int i = 0; i < allConversionFormats.Count; i++ )
                {
                    if ( allConversionFormats[i].SystemFormat && allConversionFormats[i].Name == name )
                    {
                        return allConversionFormats[i];
                    }
                }
            }
            // Thrown only after the lock is released, when no system format has exactly this name.
            throw new ApplicationException( "The system conversion format " + name + " is missing in IS_ConversionFormats" );
        }

        private static string SerializeImageEffects( List<ImageEffect> imageEffects )
        {
            // An empty list and null both serialize to null. Reading back null or an empty string
            // gives null, never an empty list.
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
            // Ids of 0 or less never reach the cache or the database. GetConvertedDataObjects
            // would read 0 as "all".
            if ( dataObjectId <= 0 || conversionFormatId <= 0 )
            {
                return null;
            }
            Func<ConvertedDataObject> read = delegate
            {
                IList<ConvertedDataObject> list = GetConvertedDataObjects( dataObjectId, conversionFormatId );
                // The query has no ORDER BY, so if there are several rows for the pair, which one
                // is taken is not fixed.
                return list.Count > 0 ? list[0] : null;
            };
            // With the cache disabled, it is neither read nor filled.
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
            // "WHERE 1 = 1" lets each filter be appended with AND. For (5, 0) the query ends
            // "WHERE 1 = 1 AND DataObject_id = 5". Only ids above 0 filter, so negative ids also
            // mean all.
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
                    // A null path becomes empty. Any Changed value above 0 counts as true.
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
                // All the rows are read before any is added, so a database error leaves the list
                // as it was.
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
        /// Deletes the converted images of a file and/or a conversion format (-1: all), their files with them.
        /// </summary>
        public void DeleteConvertedDataObject( int dataObjectId, int conversionFormatId )
        {
            // Math.Max turns -1, or any negative id, into 0, which means "all". (-1, -1) goes
            // through every converted image.
            foreach ( ConvertedDataObject convertedDataObject in GetConvertedDataObjects( Math.Max( dataObjectId, 0 ), Math.Max( conversionFormatId, 0 ) ) )
            {
                // This is done for every row, including those with an empty path, which have no
                // file.
                SetConvertedImage( convertedDataObject.DataObjectId, convertedDataObject.ConversionFormatId, null );
                if ( !string.IsNullOrEmpty( convertedDataObject.Path ) )
                {
                    // Converted files live in a subfolder named by the format id. Format 12 with
                    // path "a.jpg" gives ConversionFormatImageFolder\12\a.jpg.
                    string folder = Path.Combine( ConversionFormatImageFolder.FullName, convertedDataObject.ConversionFormatId.ToString() );
                    DeleteFile( new FileInfo( Path.Combine( folder, convertedDataObject.Path ) ), "DeleteConvertedDataObject" );
                }
            }
        }

        /// <summary>
        /// Records that a file has (or will have) a converted image in a conversion format, before it is made.
        /// </summary>
        /// <param name="dataObjectId">The file</param>
        /// <param name="conversionFormatId">The conversion format</param>
        public void AddEmptyConvertedImage( int dataObjectId, int conversionFormatId )
        {
            DataObject dataObject;
            // An unknown file throws rather than getting a row.
            if ( !GetDataObject( dataObjectId, out dataObject ) )
            {
                throw new ArgumentException( "There is no file with id " + dataObjectId, "dataObjectId" );
            }
            // Because of IF NOT EXISTS, repeated calls add no second row. A new row has an empty
            // Path and Changed 0.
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
            // The cache entry is dropped so the next GetConvertedDataObject reads the new row. Ids
            // of 0 or less are never cached, so nothing is dropped for them.
            if ( conversionFormatId > 0 )
            {
                ConvertedDataObjectCache.RemoveCache( dataObjectId, conversionFormatId );
            }
        }

        #endregion

        #region Image service

        /// <summary>
        /// Worked out once per process. Later changes to WebServiceURL are not read again.
        /// </summary>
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
                    // An empty setting means the services are the site's own, so the result is
                    // false.
                    _webServiceIsOnDedicatedServer = serviceUrl.Length > 0 && IsOnOtherServer( serviceUrl, Instance.IConfig.HostUrl() );
                }
                return _webServiceIsOnDedicatedServer.Value;
            }
        }

        /// <summary>
        /// True if an absolute service address is on another host (and port) than the site's address.
        /// </summary>
        private static bool IsOnOtherServer( string serviceUrl, string siteUrl )
        {
            Uri service;
            // A relative or unreadable address counts as the same server.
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
