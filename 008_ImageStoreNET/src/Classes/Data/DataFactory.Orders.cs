using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec.Data;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
    public partial class DataFactory
    {
        private const string OrderSelectSql = @"SELECT IS_Orders.OrderId, IS_Users.ID AS Username, IS_Orders.OrderDate, IS_Orders.OrderStatus, 
	IS_Orders.Active, IS_Orders.SendCD, IS_OrderStatus.OrderStatusName, IS_Orders.ZipFilePath, IS_Orders.ZipSize, 
	IS_Orders.DeliveryAdress, ISNULL( OrderRows.NrOfFiles, 0 ) AS NrOfFiles
 FROM IS_Orders
 LEFT JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id
 INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId
 LEFT JOIN ( SELECT OrderId, COUNT( OrderRowId ) AS NrOfFiles FROM IS_OrderRows GROUP BY OrderId ) AS OrderRows ON IS_Orders.OrderId = OrderRows.OrderId";

        /// <summary>
        /// Opens a new order for the user and makes it the user's active one
        /// </summary>
        /// <param name="user">The user that orders</param>
        /// <param name="orderId">The id of the new order</param>
        /// <returns>True if the order was added</returns>
        public bool AddOrder( User user, out int orderId )
        {
            orderId = 0;
            int newOrderId = 0;
            try
            {
                PrepareProcedure( "spAddOrder", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@UserName", user.Name );
                    SqlParameter orderIdParameter = cmd.Parameters.Add( "@OrderId", SqlDbType.Int );
                    orderIdParameter.Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    newOrderId = Convert.ToInt32( orderIdParameter.Value );
                } );
                orderId = newOrderId;
                return orderId > 0;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }

        /// <summary>
        /// Adds a file to an order: image.Filename and image.ShoppingThumbPath are its copies in the order's folder
        /// </summary>
        /// <param name="image">The file, as copied into the order's folder</param>
        /// <param name="conversionFormatId">The conversion format to deliver it in (0 the original, -1 an edited file)</param>
        /// <param name="orderId">The order</param>
        /// <returns>True if the row was added</returns>
        public bool AddOrderRow( DataObject image, int conversionFormatId, int orderId )
        {
            try
            {
                PrepareProcedure( "spAddOrderRow", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@OrderId", orderId );
                    cmd.Parameters.AddWithValue( "@DataObjectId", image.Id );
                    cmd.Parameters.AddWithValue( "@ConversionFormatId", conversionFormatId );
                    cmd.Parameters.AddWithValue( "@ImagePath", (object) image.Filename ?? DBNull.Value );
                    cmd.Parameters.AddWithValue( "@ThumbNailPath", (object) image.ShoppingThumbPath ?? DBNull.Value );
                    cmd.Parameters.AddWithValue( "@Title", (object) image.MetaDataDefaultValue ?? DBNull.Value );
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
        /// Deletes an order with its rows (not its folder)
        /// </summary>
        public bool DeleteOrder( int orderId )
        {
            return ExecuteOrderProcedure( "spDeleteOrder", "@OrderId", orderId );
        }

        /// <summary>
        /// Removes a row from its order (not its files)
        /// </summary>
        public bool DeleteOrderRow( int orderRowId )
        {
            return ExecuteOrderProcedure( "spDeleteOrderRow", "@OrderRowId", orderRowId );
        }

        /// <summary>
        /// Makes an open order the active order (the shopping cart) of the user
        /// </summary>
        /// <param name="username">The user's name</param>
        /// <param name="orderId">The order</param>
        /// <returns>True if the procedure ran</returns>
        public bool SetActiveOrderId( string username, int orderId )
        {
            try
            {
                PrepareProcedure( "spUpdateActiveOrder", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@OrderId", orderId );
                    cmd.Parameters.AddWithValue( "@UserName", username );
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
        /// Gets an order
        /// </summary>
        /// <param name="orderId">The order's id</param>
        /// <param name="order">The order, null if there is none</param>
        /// <returns>True if the order was found</returns>
        public bool GetOrder( int orderId, out ShoppingOrder order )
        {
            order = null;
            ShoppingOrderList orderList = new ShoppingOrderList();
            if ( GetOrders( "IS_Orders.OrderId = " + orderId, null, orderList ) && orderList.Count > 0 )
            {
                order = orderList[0];
            }
            return order != null;
        }

        /// <summary>
        /// Gets orders: all of them when user is null, else the user's own, or in admin mode (for a shopping
        /// administrator) the other users' orders
        /// </summary>
        /// <param name="user">The user, or null</param>
        /// <param name="status">The order status (<see cref="ShoppingOrderStatus"/>), 0 for all</param>
        /// <param name="adminMode">Whether an administrator sees the other users' orders</param>
        /// <param name="orderList">The list to fill</param>
        /// <returns>True if the orders were read</returns>
        public bool GetOrderList( User user, int status, bool adminMode, ShoppingOrderList orderList )
        {
            string condition = "1 = 1";
            string username = null;
            if ( user != null )
            {
                username = user.Name;
                if ( adminMode && GetEffectiveRights( RightsType.ShoppingAlbumAdmin, user ).Value > 0 )
                {
                    condition = "( IS_Users.ID IS NULL OR IS_Users.ID <> @Username )";
                }
                else
                {
                    condition = "IS_Users.ID = @Username";
                }
            }
            if ( status > 0 )
            {
                condition += " AND IS_Orders.OrderStatus = " + status;
            }
            return GetOrders( condition, username, orderList );
        }

        /// <summary>
        /// Gets the rows of an order
        /// </summary>
        /// <param name="orderId">The order</param>
        /// <param name="orderRowList">The list to fill</param>
        /// <returns>True if the rows were read</returns>
        public bool GetOrderRows( int orderId, ShoppingOrderRowList orderRowList )
        {
            string sql = "SELECT OrderRowId, DataObjectId, ConversionFormatId, ImagePath, ThumbNailPath, ConversionFormatName, Title FROM IS_OrderRows WHERE OrderId = " + orderId + " ORDER BY OrderRowId";
            try
            {
                PrepareSqlUtil( sql, true, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        orderRowList.Add( new ShoppingOrderRow( sqlUtil.GetInt32( "OrderRowId" ), sqlUtil.GetInt32( "DataObjectId" ), sqlUtil.GetInt32( "ConversionFormatId" ), sqlUtil.GetString( "ImagePath" ), sqlUtil.GetString( "ThumbNailPath" ), sqlUtil.GetString( "ConversionFormatName" ), sqlUtil.GetString( "Title" ) ) );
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
        /// The size in bytes of the files of the order that are in its folder
        /// </summary>
        public long GetOrderUncompressedFileSize( ShoppingOrder order )
        {
            long orderSize = 0;
            string orderFolder = Path.Combine( ShoppingOrderFolder.FullName, order.Id.ToString() );
            foreach ( ShoppingOrderRow orderRow in order.OrderRows )
            {
                if ( string.IsNullOrEmpty( orderRow.ImagePath ) )
                {
                    continue;
                }
                FileInfo file = new FileInfo( Path.Combine( orderFolder, orderRow.ImagePath ) );
                if ( file.Exists )
                {
                    orderSize += file.Length;
                }
            }
            return orderSize;
        }

        /// <summary>
        /// Gets the orders that wait for the shopping job (status processing)
        /// </summary>
        public bool GetProcessingOrderList( ShoppingOrderList orderList )
        {
            return GetOrders( "IS_Orders.OrderStatus = " + (int) ShoppingOrderStatus.Processing, null, orderList );
        }

        /// <summary>
        /// Stores the zip file, its size and the new status of an order the shopping job has made
        /// </summary>
        public bool FinishOrder( ShoppingOrder order )
        {
            try
            {
                PrepareProcedure( "spFinishOrder", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@OrderId", order.Id );
                    cmd.Parameters.AddWithValue( "@ZipFilePath", (object) order.ZipPath ?? DBNull.Value );
                    cmd.Parameters.AddWithValue( "@ZipSize", order.ZipSize );
                    cmd.Parameters.AddWithValue( "@OrderStatus", order.Status );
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
        /// The folder of an order's files (below ShoppingOrderFolder), created when missing
        /// </summary>
        public DirectoryInfo GetShoppingOrderFolder( int orderId )
        {
            DirectoryInfo folder = new DirectoryInfo( Path.Combine( ShoppingOrderFolder.FullName, orderId.ToString() ) );
            if ( !folder.Exists )
            {
                folder.Create();
                folder.Refresh();
            }
            return folder;
        }

        private bool GetOrders( string condition, string username, ShoppingOrderList orderList )
        {
            string sql = OrderSelectSql + "\r\nWHERE " + condition + "\r\nORDER BY IS_Orders.OrderStatus, IS_Orders.OrderId";
            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "sql = " + sql );
            }
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    using ( SqlCommand cmd = new SqlCommand( sql, connection ) )
                    {
                        if ( username != null )
                        {
                            cmd.Parameters.AddWithValue( "@Username", username );
                        }
                        using ( SqlUtil sqlUtil = new SqlUtil( cmd, true ) )
                        {
                            while ( sqlUtil.Read() )
                            {
                                orderList.Add( new ShoppingOrder( sqlUtil.GetInt32( "OrderId" ), sqlUtil.GetString( "Username" ), sqlUtil.GetNullableDateTime( "OrderDate" ), sqlUtil.GetInt32( "NrOfFiles" ), sqlUtil.GetInt32( "OrderStatus" ), sqlUtil.GetInt32( "Active" ) == 1, sqlUtil.GetInt32( "SendCD" ) == 1, sqlUtil.GetString( "OrderStatusName" ), sqlUtil.GetString( "ZipFilePath" ), sqlUtil.GetLong( "ZipSize", 0 ), sqlUtil.GetString( "DeliveryAdress" ) ) );
                            }
                        }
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

        private bool ExecuteOrderProcedure( string procedureName, string parameterName, int id )
        {
            try
            {
                PrepareProcedure( procedureName, delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( parameterName, id );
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
    }
}
