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
        private const string ShoppingJobTypeName = "ImageStoreNET.Scheduler.ShoppingJob";

        private CryptoUtil _cryptoUtil;

        #region Rights on the special albums

        /// <summary>
        /// Adds a group to the rights of a special album, with no rights yet
        /// </summary>
        /// <param name="groupName">The group's name in the CMS</param>
        /// <param name="rightsType">The special album (-1 upload album, -2 archive, -3 shopping)</param>
        /// <returns>True if the group was added</returns>
        public bool AddGroupToRightsType( string groupName, int rightsType )
        {
            return AddToRightsType( "spAddGroupToRights", "@GroupName", groupName, rightsType );
        }

        /// <summary>
        /// Adds a user to the rights of a special album, with no rights yet
        /// </summary>
        /// <param name="userName">The user's name in the CMS</param>
        /// <param name="rightsType">The special album (-1 upload album, -2 archive, -3 shopping)</param>
        /// <returns>True if the user was added</returns>
        public bool AddUserToRightsType( string userName, int rightsType )
        {
            return AddToRightsType( "spAddUserToRights", "@UserName", userName, rightsType );
        }

        private bool AddToRightsType( string procedureName, string parameterName, string name, int rightsType )
        {
            try
            {
                PrepareProcedure( procedureName, delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( parameterName, name );
                    cmd.Parameters.AddWithValue( "@RightsTypeId", rightsType );
                    cmd.ExecuteNonQuery();
                } );
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }

        #endregion

        #region Database

        /// <summary>
        /// Runs the installation scripts of the folder (tables, procedures) on the ImageVault database
        /// </summary>
        /// <param name="folder">The folder of the scripts, in the layout SqlUtil.RunInstallationScript reads</param>
        public void UpdateDatbase( DirectoryInfo folder )
        {
            using ( SqlConnection connection = new SqlConnection( ConnectionString ) )
            {
                if ( !SqlUtil.RunInstallationScript( connection, folder ) )
                {
                    Log.Error( "The installation scripts of " + folder.FullName + " did not run" );
                }
            }
        }

        /// <summary>
        /// Runs the action with a reader of the query's result, on an open connection
        /// </summary>
        public void PrepareSqlDataReader( string sql, Action<SqlDataReader> reader )
        {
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
                IScheduledJob scheduledJob = CreateCmsImplementation<IScheduledJob>( "ScheduledJobImpl" );
                Guid jobId = scheduledJob.GetJobId( "Execute", ShoppingJobTypeName, "ImageStoreNET" );
                if ( jobId == Guid.Empty )
                {
                    return DateTime.MinValue;
                }
                return scheduledJob.NextExecution( jobId );
            }
        }

        /// <summary>
        /// Gets the active order (the shopping cart) of the user
        /// </summary>
        /// <param name="user">The user</param>
        /// <param name="order">The order, null if the user has none</param>
        /// <returns>True if the user has an active order</returns>
        public bool GetActiveOrder( User user, out ShoppingOrder order )
        {
            order = null;
            ShoppingOrderList orderList = new ShoppingOrderList();
            if ( user != null && GetOrders( "IS_Orders.Active = 1 AND IS_Users.ID = @Username", user.Name, orderList ) && orderList.Count > 0 )
            {
                order = orderList[0];
            }
            return order != null;
        }

        /// <summary>
        /// Places an order for the shopping job to make, with its CD choice and delivery address
        /// </summary>
        /// <param name="order">The order</param>
        /// <returns>True if the order was placed</returns>
        public bool ProcessOrder( ShoppingOrder order )
        {
            try
            {
                PrepareProcedure( "spProcessOrder", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@OrderId", order.Id );
                    cmd.Parameters.AddWithValue( "@SendCD", order.SendCD ? 1 : 0 );
                    cmd.Parameters.AddWithValue( "@DeliveryAdress", (object) order.DeliveryAdress ?? DBNull.Value );
                    cmd.ExecuteNonQuery();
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
        /// Marks an order as delivered (finished)
        /// </summary>
        public bool DeliverOrder( int orderId )
        {
            return ExecuteOrderProcedure( "spDeliverOrder", "@OrderId", orderId );
        }

        /// <summary>
        /// Gets the name of an order status
        /// </summary>
        /// <param name="orderStatusId">The order status</param>
        /// <param name="orderStatusName">Its name, "" if there is none</param>
        /// <returns>True if the name was read</returns>
        public bool GetStatusName( int orderStatusId, out string orderStatusName )
        {
            string name = "";
            try
            {
                PrepareSqlUtil( "SELECT OrderStatusName FROM IS_OrderStatus WHERE OrderStatusId = " + orderStatusId, delegate( SqlUtil sqlUtil )
                {
                    if ( sqlUtil.Read() )
                    {
                        name = sqlUtil.GetString( "OrderStatusName" );
                    }
                } );
                orderStatusName = name;
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                orderStatusName = name;
                return false;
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
                if ( _cryptoUtil == null )
                {
                    _cryptoUtil = new CryptoUtil( GetStringSetting( "ServiceCryptoKey" ) );
                }
                return _cryptoUtil;
            }
        }
    }
}
