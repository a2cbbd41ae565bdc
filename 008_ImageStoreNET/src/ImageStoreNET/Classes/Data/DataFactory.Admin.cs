using System;
using System.Data.SqlClient;
using System.IO;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.CMS.EPiServerInterfaces;
using ImageVault;
using Se.AlteTec.Data;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// The members the admin screens and the shopping pages call: the rights on the special albums, the database
    /// updater, the format information repair, the metadata of an album's files, the shopping orders and the
    /// login of the desktop client.
    /// </summary>
    public partial class DataFactory
    {
        /// <summary>
        /// GetJobId is looked up by this type name. If it doesn't match the job's type, no job is
        /// found and NextShoppingJobDate gives DateTime.MinValue.
        /// </summary>
        private const string ShoppingJobTypeName = "ImageStoreNET.Scheduler.ShoppingJob";

        private CryptoUtil _cryptoUtil;

        #region Rights on the special albums

        #endregion

        #region Database

        /// <summary>
        /// Runs the action with a reader of the query's result, on an open connection
        /// </summary>
        public void PrepareSqlDataReader( string sql, Action<SqlDataReader> reader )
        {
            // The command and the reader are disposed as soon as the action returns, so the action
            // has to finish reading and must not keep the reader.
            PrepareConnection( delegate( SqlConnection connection )
            {
                using ( SqlCommand cmd = new SqlCommand( sql, connection ) )
                using ( SqlDataReader dataReader = cmd.ExecuteReader() )
                {
                    reader( dataReader );
                }
            } );
        }

        /// <summary>
        /// Stores the format of a file's original
        /// </summary>
        /// <param name="dataObjectId">The file</param>
        /// <param name="formatInfo">Its format, as read from the original</param>
        /// <returns>True if the format was stored</returns>
        public bool UpdateFileFormatInfo( int dataObjectId, DataObjectFormatInformation formatInfo )
        {
            if ( formatInfo == null )
            {
                return false;
            }
            // The id is written into the caller's object before storing, so it stays changed even
            // when storing fails.
            formatInfo.DataObjectID = dataObjectId;
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    StoreFormatInformation( connection, formatInfo );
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
        /// Gives the files of an album an empty value of each metadata field of the album they have no value of
        /// </summary>
        /// <param name="albumId">The album</param>
        public void FixMetaDataForImagesInAlbum( int albumId )
        {
            // NOT EXISTS adds only the missing (file, field) pairs, so running this again adds no
            // duplicates. New rows get an empty language and an empty value.
            string sql = @"INSERT INTO IS_MetaDataLinkDataObjects (DataObject_id, MetaData_id, Language, MetaDataValue)
SELECT o.DataObject_id, l.MetaData_id, '', ''
 FROM IS_DataObjects o
 INNER JOIN IS_MetaDataLinkAlbums l ON l.Album_id = o.Album_id
 WHERE o.Album_id = " + albumId + @"
	AND NOT EXISTS (SELECT * FROM IS_MetaDataLinkDataObjects x WHERE x.DataObject_id = o.DataObject_id AND x.MetaData_id = l.MetaData_id)";
            try
            {
                ExecuteSql( sql );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
            }
        }

        #endregion

        #region Orders

        /// <summary>
        /// True when an order can be sent on a CD to a delivery address (EnableShoppingOrderCD)
        /// </summary>
        public bool EnableShoppingOrderCD
        {
            get { return GetBoolSetting( "EnableShoppingOrderCD", false ); }
        }

        /// <summary>
        /// The next time the shopping job makes the placed orders, DateTime.MinValue when it isn't scheduled
        /// </summary>
        public DateTime NextShoppingJobDate
        {
            get
            {
                // A new implementation is created on every read of this property.
                IScheduledJob scheduledJob = CreateCmsImplementation<IScheduledJob>( "ScheduledJobImpl" );
                Guid jobId = scheduledJob.GetJobId( "Execute", ShoppingJobTypeName, "ImageStoreNET" );
                if ( jobId == Guid.Empty )
                {
                    return DateTime.MinValue;
                }
                return scheduledJob.NextExecution( jobId );
            }
        }

        #endregion

        /// <summary>
        /// Encrypts and decrypts the identities passed to the desktop client (ServiceCryptoKey)
        /// </summary>
        public CryptoUtil CryptoUtil
        {
            get
            {
                // Created lazily with no lock, and the key setting is read only once. A later
                // change of ServiceCryptoKey is not picked up by this instance.
                if ( _cryptoUtil == null )
                {
                    _cryptoUtil = new CryptoUtil( GetStringSetting( "ServiceCryptoKey" ) );
                }
                return _cryptoUtil;
            }
        }
    }
}
