/*
 * Reads and writes album and shopping-order records in SQL Server as part of the partial
 * DataFactory class. Album reads all go through BuildAlbumSelectQuery, which selects a subtree of
 * a nested-set table (Lft/Rgt) and, for non-system users, joins in user and group rights. GetAlbum
 * gathers the rows under the first album it reads, and GetAlbums returns them as a flat list.
 * Writes call stored procedures, and the album writers clear the cached RootAlbum afterwards. Each
 * method opens the shared ImageVaultConnection and closes it in finally; most report exceptions
 * through ReportError and return false or null rather than throw.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Se.AlteTec.Data;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// This class handles all communication with the database.
	/// </summary>
	public partial class DataFactory
	{
		/// <summary>
		/// Builds the SELECT text that GetAlbum and GetAlbums both read, so any column added here
		/// must be read there under the same conditions. Alias t2 is the starting album and t1 is
		/// every album returned. A normal user's rights come from two LEFT JOINs, one on the user's
		/// own rows and one on all of the user's groups. An album granted to two of the user's
		/// groups with different rights therefore comes back as two rows that DISTINCT keeps apart,
		/// and callers merge them with a bitwise OR.
		/// </summary>
		private string BuildAlbumSelectQuery( int albumId, User user, EffectiveAlbumRights rights, bool recursive, bool includeAlbumsWithNoRights )
		{
			// A null user falls back to SystemUser, which turns off every rights join and filter
			// below.
			if( user == null )
				user = SystemUser;

			// CombinedRights exists only when this flag is true, so readers must work out the same
			// flag before asking for that column.
			bool isNormalUser = !IsSystemUserName(user.Name);
		
			string selectQuery = @"SELECT DISTINCT 
				
				t1.Album_id, t1.AlbumName, t1.NotifyDaysBeforeArchive, t1.AlbumDescription, 
				t1.CreatedDate, t1.Personal, t1.ChangedDate, t1.ParentAlbumId, t1.Lft, t1.Rgt, t1.FileSizeRestriction ";

			if( isNormalUser )
			{
				// The user's and the groups' rights are ORed per row, with a missing row counting
				// as 0; for example, user 1 and group 4 give 5.
				selectQuery += ",ISNULL(userRights.Rights,0)|ISNULL(groupRights.[Rights],0) as CombinedRights ";
			}

			selectQuery += @"
			FROM IS_Albums as t1 INNER JOIN IS_Albums as t2 ON ";

			// Nested-set containment: with t2 at Lft 2 and Rgt 9, a child at 3/4 is inside and
			// returned, while a sibling at 10/11 is not. Without recursion, t1 and t2 are the same
			// album.
			if( recursive )
				selectQuery += "t1.lft>=t2.lft AND t1.rgt<=t2.rgt ";
			else
				selectQuery += "t1.Album_id = t2.Album_id ";

			if( isNormalUser )
			{
				// this is a normal user, join in album rights

				selectQuery +=	@"	left join (SELECT Album_id, Rights FROM IS_ImageStoreUsers 
								WHERE User_ID = " + GetIdentityId(user) + @") as userRights 
							on userRights.Album_id = t1.Album_id 
						left join (SELECT Album_id, Rights FROM IS_ImageStoreGroups 
									WHERE IS_ImageStoreGroups.Group_ID IN (" + GetGroupIdList(user) + @")) as groupRights
							on groupRights.Album_ID = t1.Album_id 
				";
			}

			// start with the album we're looking for

			selectQuery += " WHERE ";
			// Zero or a negative id starts from every album whose parent is NULL instead of from
			// one album.
			if( albumId <= 0 )
				selectQuery += "t2.parentAlbumId IS NULL ";
			else
				selectQuery += "t2.Album_id = " + albumId + " ";

			// only include albums we have read rights to

			if( isNormalUser && !includeAlbumsWithNoRights )
				selectQuery += "AND (t1.ParentAlbumId IS NULL OR " + 
					"(ISNULL(userRights.Rights,0)|ISNULL(groupRights.[Rights],0)&" + (byte)rights + ")>0)" + " ";

			// Ordering by Lft puts each album before its descendants, which GetAlbum relies on to
			// make the first row the starting album.
			selectQuery += "ORDER BY t1.Lft";
			return selectQuery;
		}

		/// <summary>
		/// Same as the full overload, but albums without the requested rights are filtered out.
		/// </summary>
		public Album GetAlbum(int albumId, User user, EffectiveAlbumRights rights, bool recursive)
		{
			return GetAlbum(albumId, user, rights, recursive, false);
		}

		/// <summary>
		/// Returns the first album read, with every later row attached to it through
		/// AddIndexedAlbum. The result is null when the query returns no rows or fails before the
		/// first row.
		/// </summary>
		public Album GetAlbum(int albumId, User user, EffectiveAlbumRights rights, bool recursive, bool includeAlbumsWithNoRights)
		{
			Album album = null;
			if(user==null)
				user = SystemUser;

			// This must match the check inside BuildAlbumSelectQuery, or CombinedRights is read
			// from a query that does not select it.
			bool isNormalUser = !IsSystemUserName(user.Name);

			string selectQuery = BuildAlbumSelectQuery(albumId, user, rights, recursive, includeAlbumsWithNoRights);

			SqlConnection conn = ImageVaultConnection;
			SqlCommand selectCmd = new SqlCommand( selectQuery, conn );
			try {
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil( selectCmd.ExecuteReader() );

				while( sqlUtil.Read() )
				{
					int aid = sqlUtil.GetInt32( "Album_id" );
					string aname = sqlUtil.GetString( "AlbumName" );
					byte aRights = 0;

					if( isNormalUser )
						aRights = sqlUtil.GetTinyInt( "CombinedRights" );

					Album newAlbum = null;

					// A repeated Album_id means another group row for an album already built; its
					// rights are ORed in rather than a second object being created.
					if( album != null )
						newAlbum = album.GetIndexedAlbum( aid );
					if( newAlbum != null ) {
						// album already added, just set the right
						newAlbum.Rights |= aRights;
					}
					else {
						newAlbum = new Album( aname,
									   aid,
									   0,
									   sqlUtil.GetInt32( "NotifyDaysBeforeArchive", - 1 ),
									   sqlUtil.GetString( "AlbumDescription" ),
									   sqlUtil.GetNullableDateTime( "CreatedDate" ),
									   sqlUtil.GetNullableDateTime( "ChangedDate" ),
									   sqlUtil.GetTinyInt( "personal", 0 ),
									   sqlUtil.GetInt32( "ParentAlbumId", 0 ),
									   aRights, 
										sqlUtil.GetLong("FileSizeRestriction",0));
						// Lft and Rgt are copied so the album keeps its nested-set bounds for
						// later range checks.
						newAlbum.Left = sqlUtil.GetInt("lft");
						newAlbum.Right = sqlUtil.GetInt("rgt");
						// Because rows come in Lft order, the first row is the album with the
						// lowest Lft, which is the starting album when one id was given.
						if( album == null ) {
							album = newAlbum;
						}
						else {
							album.AddIndexedAlbum( newAlbum );
						}
					}
				}
			}
			catch( Exception x ) {
				// The error is reported and not rethrown, so the caller may get a partly filled
				// album or null.
				ReportError( x );
			}
			finally {
				conn.Close();
			}
			return album;
		}

		/// <summary>
		/// Returns the albums of the same query as a flat list without building any hierarchy.
		/// Duplicate rows from several groups are merged by ORing their rights, and RootAlbum
		/// itself is left out.
		/// </summary>
		public AlbumList GetAlbums( int albumId, User user, EffectiveAlbumRights rights, bool recursive )
		{
			AlbumList albumList = new AlbumList();
			if(user==null)
				user = SystemUser;

			bool isNormalUser = !IsSystemUserName(user.Name);

			string selectQuery = BuildAlbumSelectQuery( albumId, user, rights, recursive, false );

			SqlConnection conn = ImageVaultConnection;
			SqlCommand selectCmd = new SqlCommand( selectQuery, conn );

			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil( selectCmd.ExecuteReader() );

				while( sqlUtil.Read() )
				{
					int aid = sqlUtil.GetInt32( "Album_id" );
					string aname = sqlUtil.GetString( "AlbumName" );
					byte aRights = 0;
					if( isNormalUser )
						aRights = sqlUtil.GetTinyInt( "CombinedRights" );

					// The lookup finds an album already added with this id, if any, so its rights
					// can be merged.
					Album parent = albumList.GetAlbumById(aid, false);
					if(parent!=null)
						parent.Rights |= aRights;
					else
					{
						Album album = new Album( aname, aid, 0, 
									   sqlUtil.GetInt32( "NotifyDaysBeforeArchive", - 1 ),
									   sqlUtil.GetString( "AlbumDescription" ),
									   sqlUtil.GetNullableDateTime( "CreatedDate" ),
									   sqlUtil.GetNullableDateTime( "ChangedDate" ),
									   sqlUtil.GetTinyInt( "personal", 0 ),
									   sqlUtil.GetInt32( "ParentAlbumId", 0 ),
									   aRights, 
										sqlUtil.GetLong("FileSizeRestriction",0));
						// The root album is skipped, so a query starting from the root lists only
						// the albums below it.
						if(album.Id!=this.RootAlbum.Id)
							albumList.Add( album );
					}
				}
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return albumList;
		}

		/// <summary>
		/// Appends albums in depth-first order, each album directly followed by its descendants.
		/// flatList is not cleared first, so repeated calls keep adding to it.
		/// </summary>
		public void MakeFlatAlbumList( AlbumList sourceList, AlbumList flatList )
		{
			foreach(Album album in sourceList)
			{
				flatList.Add(album);
				if(album.ChildAlbums.Count>0)
					MakeFlatAlbumList(album.ChildAlbums, flatList);
			}
		}

		/// <summary>
		/// Sends the album to spUpdateAlbum, whose InputOutput id lets the procedure hand back the
		/// id it used. It then rewrites the album's metadata links. A non-root album with
		/// ParentAlbumId of zero or less throws ArgumentException before any connection is opened;
		/// every later failure is reported and returned as false.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool UpdateAlbum( Album album )
		{
			bool retVal = true;
		
			SqlConnection conn = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand( "spUpdateAlbum", conn );

			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param1 = cmd.Parameters.Add( "@Album_id", SqlDbType.Int );
			param1.Direction = ParameterDirection.InputOutput;
			param1.Value = album.Id;
			
			cmd.Parameters.Add( "@Name", album.Name );
			// A null Description is sent as DBNull.Value, because ADO.NET does not send a
			// parameter whose Value is null.
			if(album.Description==null)
				cmd.Parameters.Add( "@Description", DBNull.Value );
			else
				cmd.Parameters.Add( "@Description", album.Description );

			cmd.Parameters.Add( "@Personal", album.Personal );
			cmd.Parameters.Add( "@NotifyDaysBeforeArchive", album.NotifyDaysBeforeArchive );
			cmd.Parameters.Add( "@FileSizeRestriction", album.FileSizeRestriction );

			SqlParameter parentParam = cmd.Parameters.Add( "@ParentAlbumId", album.ParentAlbumId );
			
			// The root album is the only one stored without a parent, so its parent value is
			// replaced with NULL.
			if (album.Id == this.RootAlbum.Id)
				parentParam.Value = DBNull.Value;
			else if (album.ParentAlbumId <= 0)
				throw new ArgumentException("Can't add an album with no parent album set");

			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();

				// The id written back by the procedure replaces the album's id before re-indexing
				// and metadata use it.
				album.Id = int.Parse(param1.Value.ToString());
				if(album.Id != this.RootAlbum.Id)
				{
					// The old entry is removed first so the updated album is not indexed twice
					// under the same id.
					this.RootAlbum.RemoveIndexedAlbum(album.Id);
					this.RootAlbum.AddIndexedAlbum(album);
				}

				// If deleting the old metadata fails, this call throws and the catch below makes
				// UpdateAlbum return false.
				this.UpdateMetadataForAlbum(album);
				// RootAlbum is cleared both on success and on failure.
				this.RootAlbum = null;
			}
			catch( Exception x )
			{
				retVal = false;
				this.RootAlbum = null;
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}

			return retVal;
		}

		/// <summary>
		/// Replaces all metadata links of the album in two steps: delete them all, then add one per
		/// entry of album.MetaData. An error in the delete step is reported and rethrown; an error
		/// while adding is reported and returns false, and any links added before it remain. An
		/// empty MetaData list leaves the album with no links and returns true.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		private bool UpdateMetadataForAlbum(Album album)
		{
			bool retVal = false;
			SqlConnection conn = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand( "spDeleteMetaDataForAlbum", conn );

			cmd.CommandType = CommandType.StoredProcedure;

			cmd.Parameters.Add("@AlbumId", album.Id);
			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
			}
			catch( Exception x )
			{
				ReportError( x );
				throw x;
			}
			finally
			{
				conn.Close();
			}

			cmd = new SqlCommand( "spAddMetaDataForAlbum", conn );

			cmd.CommandType = CommandType.StoredProcedure;

			cmd.Parameters.Add("@AlbumId", album.Id);

			// The three parameters are created once and only their values change per entry, so one
			// command serves the whole loop.
			SqlParameter param1 = cmd.Parameters.Add( "@MetaDataId", SqlDbType.Int );
			SqlParameter param2 = cmd.Parameters.Add( "@MustBeEntered", SqlDbType.TinyInt );
			SqlParameter param3 = cmd.Parameters.Add( "@UseAsAltText", SqlDbType.Bit );

			try
			{
				conn.Open();

				foreach(MetaData md in album.MetaData)
				{
					param1.Value = md.MetaDataId;
					// The bool is turned into 1 or 0 to fit the TinyInt parameter.
					param2.Value = md.AlbumMustBeEntered ? 1 : 0;
					param3.Value = md.UseAsAltText;
					cmd.ExecuteNonQuery();            
				}

				retVal = true;
			}
			catch( Exception x )
			{
				retVal = false;
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}

			return retVal;
		}
		
		/// <summary>
		/// Adds the count of data objects in the album to the count of albums whose parent it is,
		/// and reports empty only when the sum is zero. For example, 2 files and 1 child give 3 and
		/// return false. A query error also returns false, so a failure reads as not empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool IsAlbumEmpty( int albumId )
		{
			string selectQuery = "SELECT (SELECT COUNT(*) FROM IS_Albums INNER JOIN IS_DataObjects ON IS_Albums.Album_ID = IS_DataObjects.Album_ID WHERE IS_Albums.Album_ID = " + albumId + ") + (SELECT COUNT(*) FROM IS_Albums WHERE ParentAlbumId = " + albumId + ") as used";
			SqlConnection conn = ImageVaultConnection;

			try
			{
				int usedCount = SqlUtil.GetScalarIntValue(selectQuery, conn);
				if(usedCount==0)
					return true;
				else return false;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			return false;
		}

		/// <summary>
		/// Runs spDeleteAlbum without checking IsAlbumEmpty itself and clears RootAlbum whether or
		/// not the delete succeeds.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool DeleteAlbum( int albumId )
		{
			bool retVal = true;

			SqlConnection conn = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand( "spDeleteAlbum", conn );

			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add( "@ID", albumId );

			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				this.RootAlbum = null;
			}
			catch( Exception x )
			{
				retVal = false;
				this.RootAlbum = null;
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}

			return retVal;
		}

		/// <summary>
		/// Adds one Album per order status, holding the status name, the status id and the number
		/// of orders in it. Users with ShoppingAlbumAdmin rights count the orders of all users;
		/// others count only orders of the user whose ID equals their name. iUser must not be null,
		/// since both its rights and its Name are read.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool GetShoppingAlbums( User iUser, AlbumList orderAlbums )
		{
			bool success = false;
			string selectQuery;
			if(GetEffectiveRights(RightsType.ShoppingAlbumAdmin, iUser).Value > 0)
			{
				selectQuery = 
					"SELECT IS_Orders.OrderStatus, IS_OrderStatus.OrderStatusName, COUNT(IS_Orders.OrderId) AS nrOfOrders " +
					"FROM IS_Orders INNER JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id " +
					"INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId " +
					"GROUP By IS_Orders.OrderStatus, IS_OrderStatus.OrderStatusName " +
					"ORDER BY IS_Orders.OrderStatus";
			}
			else
			{
				selectQuery = 
					"SELECT IS_Orders.OrderStatus, IS_OrderStatus.OrderStatusName, COUNT(IS_Orders.OrderId) AS nrOfOrders " +
					"FROM IS_Orders INNER JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id " +
					"INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId " +
					"AND IS_Users.User_id=(SELECT TOP 1 user_id FROM IS_USers WHERE ID=@UserName) " + 
					"GROUP BY IS_Orders.OrderStatus, IS_OrderStatus.OrderStatusName " +
					"ORDER BY IS_Orders.OrderStatus";
			}

			SqlConnection conn = ImageVaultConnection;
			SqlCommand selectCmd = new SqlCommand( selectQuery, conn );
			// A null name is bound as DBNull, so ID=NULL matches no user and a non-admin gets no
			// rows rather than an error.
			selectCmd.Parameters.AddWithValue( "@UserName", (object)iUser.Name ?? DBNull.Value );

			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil( selectCmd.ExecuteReader() );

				while( sqlUtil.Read() )
				{
					orderAlbums.Add( new Album(	
									   sqlUtil.GetString( "OrderStatusName" ),
									   sqlUtil.GetInt32( "OrderStatus" ),
									   sqlUtil.GetInt32( "nrOfOrders" ),
									   0 ) ); // nrOfFiles unspecified
					
				}
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return success;
		}

		/// <summary>
		/// Chooses one of three queries. A null user lists every order. An admin with adminMode set
		/// lists orders of every user except themselves, and anyone else lists only their own. The
		/// user filter sits in the INNER JOIN condition, which drops the same rows a WHERE would.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool GetOrderList(User iUser, int status, bool adminMode, ShoppingOrderList orderList )
		{
			bool success = false;
			string selectQuery;
			if(iUser==null)
				selectQuery = "SELECT IS_Orders.*, IS_Users.ID AS Username, OrderDate, IS_OrderStatus.OrderStatusName, " + 
					"ISNULL(OrderRows.nrOfFiles,0) AS NrOfFiles " +
					"FROM IS_Orders INNER JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id " + 
					"INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId " +
					"LEFT JOIN (SELECT IS_OrderRows.OrderId, COUNT(IS_OrderRows.OrderRowId) AS NrOfFiles " + 
					"FROM IS_OrderRows GROUP BY IS_OrderRows.OrderId) AS OrderRows ON IS_Orders.OrderId = OrderRows.OrderId ";
			else if(GetEffectiveRights(RightsType.ShoppingAlbumAdmin, iUser).Value > 0 && adminMode != false)
			{
				selectQuery = "SELECT IS_Orders.*, IS_Users.ID AS Username, OrderDate, IS_OrderStatus.OrderStatusName, " +
					"ISNULL(OrderRows.nrOfFiles,0) AS NrOfFiles " +
					"FROM IS_Orders INNER JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id " + 
					"INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId " +
					"AND IS_Users.User_id != " + GetIdentityId(iUser) +
					" LEFT JOIN (SELECT IS_OrderRows.OrderId, COUNT(IS_OrderRows.OrderRowId) AS NrOfFiles " +
					"FROM IS_OrderRows GROUP BY IS_OrderRows.OrderId) AS OrderRows ON IS_Orders.OrderId = OrderRows.OrderId ";
			}
			else
			{
				selectQuery = "SELECT IS_Orders.*, IS_Users.ID AS Username, OrderDate, IS_OrderStatus.OrderStatusName, " + 
					"ISNULL(OrderRows.nrOfFiles,0) AS NrOfFiles " +
					"FROM IS_Orders INNER JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id " + 
					"INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId " +
					"AND IS_Users.User_id = " + GetIdentityId(iUser) +
					" LEFT JOIN (SELECT IS_OrderRows.OrderId, COUNT(IS_OrderRows.OrderRowId) AS NrOfFiles " +
					"FROM IS_OrderRows GROUP BY IS_OrderRows.OrderId) AS OrderRows ON IS_Orders.OrderId = OrderRows.OrderId ";

			}
			
			// Zero or a negative status means all statuses; otherwise only orders with that status
			// are kept.
			if(status > 0)
				selectQuery += "WHERE IS_Orders.OrderStatus = " + status + 
					" ";

			selectQuery += "ORDER BY IS_Orders.OrderStatus";
		
			SqlConnection conn = ImageVaultConnection;
			SqlCommand selectCmd = new SqlCommand( selectQuery, conn );

			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil( selectCmd.ExecuteReader() );

				while( sqlUtil.Read() )
				{
					// Active and SendCD are true only when their tiny-int value is exactly 1.
					// NrOfFiles is 0 for orders with no rows, thanks to the ISNULL around the LEFT
					// JOIN count.
					orderList.Add( new ShoppingOrder(
										sqlUtil.GetInt32( "OrderID" ),
										sqlUtil.GetString("Username"),
										sqlUtil.GetNullableDateTime("OrderDate"), 
										sqlUtil.GetInt32("NrOfFiles"),
										sqlUtil.GetInt32("OrderStatus"),
										sqlUtil.GetTinyInt("Active") == 1? true : false,
										sqlUtil.GetTinyInt("SendCD") == 1? true : false,
										sqlUtil.GetString( "OrderStatusName" ),
										sqlUtil.GetString( "ZipFilePath" ),
										sqlUtil.GetLong( "ZipSize" ),
										sqlUtil.GetString( "DeliveryAdress" )
									   ));
				}
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return success;
		}

		/// <summary>
		/// Appends every row of the given order to orderRowList; the list is not cleared first.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool GetOrderRows(int orderId, ShoppingOrderRowList orderRowList)
		{
			bool success = false;
			string selectQuery = "SELECT * FROM IS_OrderRows WHERE IS_OrderRows.OrderId = " + orderId;
		
			SqlConnection conn = ImageVaultConnection;
			SqlCommand selectCmd = new SqlCommand( selectQuery, conn );

			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil( selectCmd.ExecuteReader() );

				while( sqlUtil.Read() )
				{
					orderRowList.Add( new ShoppingOrderRow(
						sqlUtil.GetInt32( "OrderRowID" ),
						sqlUtil.GetInt32( "DataObjectId" ),
						sqlUtil.GetInt32( "ConversionFormatId" ),
						sqlUtil.GetString( "ImagePath" ),
						sqlUtil.GetString( "ThumbNailPath" ),
						sqlUtil.GetString( "ConversionFormatName" ),
						sqlUtil.GetString( "Title" )
						));
				}
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return success;
		}

		/// <summary>
		/// Loads a single order by id. The user join is a LEFT JOIN here, so an order whose user
		/// row is missing is still found. success is true even when no order matches, in which case
		/// order stays null, so callers must check both.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool GetOrder(int orderId, out ShoppingOrder order)
		{
			bool success = false;
			order = null;
			string selectQuery = "SELECT IS_Orders.*, IS_Users.ID AS Username, OrderDate, IS_OrderStatus.OrderStatusName, " + 
				"ISNULL(OrderRows.nrOfFiles,0) AS NrOfFiles " +
				"FROM IS_Orders LEFT JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId " +
				"LEFT JOIN (SELECT IS_OrderRows.OrderId, COUNT(IS_OrderRows.OrderRowId) AS NrOfFiles " +
				"FROM IS_OrderRows GROUP BY IS_OrderRows.OrderId) AS OrderRows ON IS_Orders.OrderId = OrderRows.OrderId " +
				"WHERE IS_Orders.OrderId = " + orderId;
		
			SqlConnection conn = ImageVaultConnection;
			SqlCommand selectCmd = new SqlCommand( selectQuery, conn );

			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil( selectCmd.ExecuteReader() );

				if( sqlUtil.Read() )
				{
					order = new ShoppingOrder(
						sqlUtil.GetInt32( "OrderID" ),
						sqlUtil.GetString("Username"), 
						sqlUtil.GetNullableDateTime("OrderDate"), 
						sqlUtil.GetInt32("NrOfFiles"),
						sqlUtil.GetInt32("OrderStatus"),
						sqlUtil.GetTinyInt("Active") == 1? true : false,
						sqlUtil.GetTinyInt("SendCD") == 1? true : false,
						sqlUtil.GetString( "OrderStatusName" ),
						sqlUtil.GetString( "ZipFilePath" ),
						sqlUtil.GetLong( "ZipSize" ),
						sqlUtil.GetString( "DeliveryAdress" )
						);
				}
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return success;
		}

		/// <summary>
		/// Finds the user's order with Active = 1 by matching IS_Users.ID against the user's name.
		/// If several match, the first row read is used. The user name in the result comes from
		/// iUser rather than from the database.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool GetActiveOrder(User iUser, out ShoppingOrder order)
		{
			bool success = false;
			order = null;
			string selectQuery = 
				"SELECT IS_Orders.*, OrderDate, IS_OrderStatus.OrderStatusName, " +
				"ISNULL(OrderRows.nrOfFiles,0) AS NrOfFiles " +
				"FROM IS_Orders INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId " +
				"LEFT JOIN (SELECT IS_OrderRows.OrderId, COUNT(IS_OrderRows.OrderRowId) AS NrOfFiles " +
				"FROM IS_OrderRows GROUP BY IS_OrderRows.OrderId) AS OrderRows " +
				"ON IS_Orders.OrderId = OrderRows.OrderId " +
				"WHERE IS_Orders.Active=1 " +
				"AND UserId = (SELECT TOP 1 user_id FROM IS_USers WHERE ID=@UserName)";
		
			SqlConnection conn = ImageVaultConnection;
			SqlCommand selectCmd = new SqlCommand( selectQuery, conn );
			selectCmd.Parameters.AddWithValue( "@UserName", (object)iUser.Name ?? DBNull.Value );

			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil( selectCmd.ExecuteReader() );

				if( sqlUtil.Read() )
				{
					order = new ShoppingOrder(
						sqlUtil.GetInt32( "OrderID" ),
						iUser.Name, 
						sqlUtil.GetNullableDateTime("OrderDate"), 
						sqlUtil.GetInt32("NrOfFiles"),
						sqlUtil.GetInt32("OrderStatus"),
						sqlUtil.GetTinyInt("Active") == 1? true : false,
						sqlUtil.GetTinyInt("SendCD") == 1? true : false,
						sqlUtil.GetString( "OrderStatusName" ),
						sqlUtil.GetString( "ZipFilePath" ),
						sqlUtil.GetLong( "ZipSize" ),
						sqlUtil.GetString( "DeliveryAdress" )
						);
				}
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return success;
		}
		/// <summary>
		/// Like GetActiveOrder but returns only the id. When there is no active order it returns
		/// true with orderId 0.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool GetActiveOrderId(User iUser, out int orderId)
		{
			bool success = false;
			orderId = 0;
			string selectQuery = 
				"SELECT IS_Orders.OrderID " +
				"FROM IS_Orders WHERE Active = 1 " +
				"AND UserId = (SELECT TOP 1 user_id FROM IS_USers WHERE ID=@UserName)";
		
			SqlConnection conn = ImageVaultConnection;
			SqlCommand selectCmd = new SqlCommand( selectQuery, conn );
			selectCmd.Parameters.AddWithValue( "@UserName", (object)iUser.Name ?? DBNull.Value );

			try
			{
				conn.Open();
				SqlUtil sqlUtil = new SqlUtil( selectCmd.ExecuteReader() );

				if( sqlUtil.Read() )
				{
					orderId = sqlUtil.GetInt32( "OrderID" );
				}
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return success;
		}

		/// <summary>
		/// Passes the order id and the encoded user name to spUpdateActiveOrder; any database error
		/// is reported and returned as false.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool SetActiveOrderId(string username, int orderId)
		{
			bool success = false;

			SqlConnection conn = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand( "spUpdateActiveOrder", conn );

			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param1 = cmd.Parameters.Add( "@OrderId", SqlDbType.Int );
			SqlParameter param2 = cmd.Parameters.Add( "@UserName", SqlDbType.VarChar );

			param1.Direction = ParameterDirection.Input;
			param2.Direction = ParameterDirection.Input;

			param2.Value = SqlUtil.SqlEncode(username);
			
			param1.Value = orderId;

			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}

			return success;
		}
		/// <summary>
		/// spAddOrder returns the new order's id through an output parameter, which is read only
		/// after ExecuteNonQuery and only when it succeeded; otherwise orderId stays 0.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool AddOrder(User iUser, out int orderId )
		{
			bool success = false;
			orderId = 0;

			SqlConnection conn = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand( "spAddOrder", conn );

			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param1 = cmd.Parameters.Add( "@UserID", SqlDbType.Int );
			SqlParameter param2 = cmd.Parameters.Add( "@OrderId", SqlDbType.Int );

			param1.Direction = ParameterDirection.Input;
			param2.Direction = ParameterDirection.Output;

			param1.Value = GetIdentityId(iUser);
			param2.Value = 0;

			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				orderId = int.Parse(param2.Value.ToString());
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}

			return success;
		}

		/// <summary>
		/// Deletes the order through spDeleteOrder and reports whether the call raised no error.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool DeleteOrder(int orderId )
		{
			bool success = false;

			SqlConnection conn = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand( "spDeleteOrder", conn );

			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param1 = cmd.Parameters.Add( "@OrderId", SqlDbType.Int );

			param1.Direction = ParameterDirection.Input;

			param1.Value = orderId;

			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return success;
		}

		/// <summary>
		/// Sends the order's id, SendCD flag and delivery address to spProcessOrder; failures are
		/// reported and returned as false.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public bool ProcessOrder(ShoppingOrder order )
		{
			bool success = false;

			SqlConnection conn = ImageVaultConnection;
			SqlCommand cmd = new SqlCommand( "spProcessOrder", conn );

			cmd.CommandType = CommandType.StoredProcedure;

			SqlParameter param1 = cmd.Parameters.Add( "@OrderId", SqlDbType.Int );
			SqlParameter param2 = cmd.Parameters.Add( "@SendCD", SqlDbType.TinyInt );
			SqlParameter param3 = cmd.Parameters.Add( "@DeliveryAdress", SqlDbType.VarChar );

			param1.Direction = ParameterDirection.Input;
			param2.Direction = ParameterDirection.Input;
			param3.Direction = ParameterDirection.Input;

			param1.Value = order.Id;
			param2.Value = order.SendCD;
			param3.Value = order.DeliveryAdress;

			try
			{
				conn.Open();
				cmd.ExecuteNonQuery();
				success = true;
			}
			catch( Exception x )
			{
				ReportError( x );
			}
			finally
			{
				conn.Close();
			}
			return success;
		}
	}
}
