/*
 * Database and file-system access for shopping orders, image metadata, categories and album trees,
 * all as members of the partial DataFactory class. Most methods follow one pattern: take a
 * connection from ImageVaultConnection, build a stored-procedure call or SQL text, open it,
 * execute, and close in finally. They then pass failures to ReportError and return false or a
 * partly filled result. Methods marked Synchronized lock on the DataFactory instance, so those
 * calls on one instance run one at a time. An order gets rows added, is delivered, appears among
 * processing orders (status 2), has its files measured and is finished. The Populate methods fill
 * metadata and category lists on objects already loaded, and the album methods attach image and
 * category counts to album trees.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using ImageStoreNET.Classes;
using Se.AlteTec.Data;
using Se.AlteTec.Xml.Serialization;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
	public partial class DataFactory
	{
		/// <summary>
		/// Processes an order (deliver) by ordering Imagevault to evaluate the filterIdList for every file in the order and create the files based on their format.
		/// </summary>
		/// <param name="orderId">Order to deliver</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool DeliverOrder(int orderId)
		{
			// Stays false unless spDeliverOrder runs without throwing; nothing the procedure
			// returns is read, so true only means no exception occurred.
			bool returnValue = false;

			SqlConnection myConnection = ImageVaultConnection;
			SqlCommand myCommand = new SqlCommand("spDeliverOrder", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter paramOrderId = myCommand.Parameters.Add("@OrderId", SqlDbType.Int);
			paramOrderId.Direction = ParameterDirection.Input;
			paramOrderId.Value = orderId;

			try
			{
				myConnection.Open();
				myCommand.ExecuteNonQuery();
				returnValue = true;
			}
			catch (Exception exc)
			{
				// The exception is not rethrown; the caller learns of the failure only through the
				// false return.
				ReportError(exc);
			}
			finally
			{
				// Runs on success and on failure, so the connection is closed before either value
				// is returned.
				myConnection.Close();
			}

			return returnValue;
		}

		/// <summary>
		/// Deletes an orderRow from an order (Removes it form an order)
		/// </summary>
		/// <param name="orderRowId">RowId of the orderRow to delete</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool DeleteOrderRow(int orderRowId)
		{
			// Same pattern as DeliverOrder: true when spDeleteOrderRow completes without an
			// exception, whatever number of rows the procedure touched.
			bool returnValue = false;

			SqlConnection myConnection = ImageVaultConnection;
			SqlCommand myCommand = new SqlCommand("spDeleteOrderRow", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			//Set Parameters for the stored procedure
			SqlParameter paramOrderRowId = myCommand.Parameters.Add("@OrderRowId", SqlDbType.Int);
			paramOrderRowId.Direction = ParameterDirection.Input;
			paramOrderRowId.Value = orderRowId;

			try
			{
				myConnection.Open();
				myCommand.ExecuteNonQuery();
				returnValue = true;
			}
			catch (Exception exc)
			{
				ReportError(exc);
			}
			finally
			{
				myConnection.Close();
			}

			return returnValue;
		}

		/// <summary>
		/// Adds an orderrow to an order
		/// </summary>
		/// <param name="image">Add the image to the order</param>
		/// <param name="conversionFormatId">FilterIdList to apply to the image when order is delivered</param>
		/// <param name="orderId">The order to add the image/orderRow to</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool AddOrderRow(DataObject image, int conversionFormatId, int orderId)
		{
			// The image's id, file name, shopping thumbnail path, format information and default
			// metadata value are copied into spAddOrderRow parameters alongside the order id and
			// conversion format id.
			bool returnValue = false;
			SqlConnection myConnection = ImageVaultConnection;
			SqlCommand myCommand = new SqlCommand("spAddOrderRow", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			//Set Parameters for the stored procedure
			SqlParameter paramOrderId = myCommand.Parameters.Add("@OrderId", SqlDbType.Int);
			SqlParameter paramImageId = myCommand.Parameters.Add("@DataObjectId", SqlDbType.Int);
			SqlParameter paramFormatId = myCommand.Parameters.Add("@ConversionFormatId", SqlDbType.Int);
			SqlParameter paramImagePath = myCommand.Parameters.Add("@ImagePath", SqlDbType.VarChar);
			SqlParameter paramThumbNailPath = myCommand.Parameters.Add("@ThumbNailPath", SqlDbType.VarChar);
			SqlParameter paramFormatInfo = myCommand.Parameters.Add("@FormatInfo", SqlDbType.VarChar);
			SqlParameter paramTitle = myCommand.Parameters.Add("@Title", SqlDbType.VarChar);

			paramOrderId.Direction = ParameterDirection.Input;
			paramImageId.Direction = ParameterDirection.Input;
			paramFormatId.Direction = ParameterDirection.Input;
			paramImagePath.Direction = ParameterDirection.Input;
			paramThumbNailPath.Direction = ParameterDirection.Input;
			paramFormatInfo.Direction = ParameterDirection.Input;
			paramTitle.Direction = ParameterDirection.Input;

			paramOrderId.Value = orderId;
			paramImageId.Value = image.Id;
			paramFormatId.Value = conversionFormatId;
			paramImagePath.Value = image.Filename;
			// A null thumbnail path is sent as DBNull, because an ADO.NET parameter whose Value is
			// null is not sent to the procedure at all.
			if (image.ShoppingThumbPath == null)
			{
				paramThumbNailPath.Value = System.DBNull.Value;
			}
			else
			{
				paramThumbNailPath.Value = image.ShoppingThumbPath;
			}
			if (image.FormatInfo == null)
			{
				paramFormatInfo.Value = System.DBNull.Value;
			}
			else
			{
				// the format as XML, as the 2.x FormatInfo was
				StringWriter formatInfo = new StringWriter();
				// The serializer for DataObjectFormatInformation writes the object into the
				// StringWriter, and the resulting XML text becomes the @FormatInfo varchar value.
				XmlSerializerUtil.GetSerializer(typeof(DataObjectFormatInformation)).Serialize(formatInfo, image.FormatInfo);
				paramFormatInfo.Value = formatInfo.ToString();
			}
			// The title column takes the image's MetaDataDefaultValue.
			paramTitle.Value = image.MetaDataDefaultValue;

			try
			{
				myConnection.Open();
				myCommand.ExecuteNonQuery();

				returnValue = true;
			}
			catch (Exception exc)
			{
				ReportError(exc);
			}
			finally
			{
				myConnection.Close();
			}

			return returnValue;
		}

		/// <summary>
		/// Populates orderStatusName with the name of the order status
		/// </summary>
		/// <param name="orderStatusId">The order status</param>
		/// <param name="orderStatusName">resulting OrderStatusName</param>
		/// <returns>success</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetStatusName(int orderStatusId, out string orderStatusName)
		{
			bool returnValue = false;
			// Assigned first so the out value is defined on every path: if no row matches or the
			// query fails, the caller gets an empty string.
			orderStatusName = "";

			//Query that gets the orderStatusName
			string strQuery = "SELECT OrderStatusName FROM IS_OrderStatus Where OrderStatusId = " + orderStatusId;

			//Connect to the source
			SqlConnection myConnection = ImageVaultConnection;
			SqlCommand myCommand = new SqlCommand(strQuery, myConnection);

			try
			{
				myConnection.Open();

				SqlUtil sqlUtil = new SqlUtil(myCommand.ExecuteReader() as IDataReader);
				// Only the first row is read; true is returned even when no row exists, so an
				// unknown status id yields true with an empty name.
				if (sqlUtil.Read())
				{
					orderStatusName = sqlUtil.GetString("OrderStatusName");
				}

				returnValue = true;
			}
			catch (Exception exc)
			{
				ReportError(exc);
			}
			finally
			{
				myConnection.Close();
			}

			return returnValue;
		}

		/// <summary>
		/// Get the order size in bytes after uncompression, summing the sizes of the order's files that exist.
		/// </summary>
		/// <param name="order">the order to measure</param>
		public long GetOrderUncompressedFileSize(ShoppingOrder order)
		{
			// Not synchronized and uses no database; only files below ShoppingOrderPath are read.
			// An order with no rows, or whose files are all missing, measures 0 bytes.
			long orderSize = 0;

			//Get the directory for the order
			
			string orderFolder = Path.Combine(this.ShoppingOrderPath, order.Id.ToString());

			//loop through every orderRow to get its file size
			foreach (ShoppingOrderRow orderRow in order.OrderRows)
			{   
				//get the file info
				FileInfo imageInfo = new FileInfo(Path.Combine(orderFolder, orderRow.ImagePath));

				// Missing files are skipped rather than failing: with rows of 100 and 250 bytes
				// and a third whose file is gone, the result is 350. Each file is looked up at
				// ShoppingOrderPath/orderId/ImagePath.
				if (imageInfo.Exists)
				{
                    orderSize += imageInfo.Length;
				}
			}

            return orderSize;
		}

		/// <summary>
		/// Gets the orders with order status 2 (processing)
		/// </summary>
		/// <param name="orderList">orders with order status 2 (processing)</param>
		/// <returns>success</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool GetProcessingOrderList(ShoppingOrderList orderList)
		{
			// Orders are appended to the caller's list, which is not cleared first; a failure
			// partway through leaves the orders read so far in it.
			bool returnValue = false;
			//Create the query to get the orders
			string strQuery = "SELECT IS_Orders.*, IS_Users.ID AS Username, OrderDate, IS_OrderStatus.OrderStatusName, ISNULL(OrderRows.nrOfFiles,0) AS NrOfFiles " +
											  "FROM IS_Orders INNER JOIN IS_Users ON IS_Orders.UserId = IS_Users.User_id " +
												"INNER JOIN IS_OrderStatus ON IS_Orders.OrderStatus = IS_OrderStatus.OrderStatusId LEFT JOIN (SELECT IS_OrderRows.OrderId, COUNT(IS_OrderRows.OrderRowId) AS NrOfFiles FROM IS_OrderRows GROUP BY IS_OrderRows.OrderId) AS OrderRows ON IS_Orders.OrderId = OrderRows.OrderId " +
											  "WHERE IS_Orders.OrderStatus = 2";

			//Connect to the source
			SqlConnection myConnection = ImageVaultConnection;
			// The query joins each order's user and status name and LEFT JOINs per-order row
			// counts; ISNULL turns an order with no rows into NrOfFiles 0 instead of dropping it.
			SqlCommand myCommand = new SqlCommand(strQuery, myConnection);

			try
			{
				myConnection.Open();
				SqlUtil sqlUtil = new SqlUtil(myCommand.ExecuteReader() as IDataReader);
				while (sqlUtil.Read())
				{
					// Active and SendCD are tinyint columns; only the value 1 maps to true, so 0
					// or 2 both give false.
					orderList.Add(new ShoppingOrder(sqlUtil.GetInt32("OrderID"),
																						sqlUtil.GetString("Username"),
																						sqlUtil.GetNullableDateTime("OrderDate"),
																						sqlUtil.GetInt32("NrOfFiles"),
																						sqlUtil.GetInt32("OrderStatus"),
																						sqlUtil.GetTinyInt("Active") == 1,
																						sqlUtil.GetTinyInt("SendCD") == 1,
																						sqlUtil.GetString("OrderStatusName"),
																						sqlUtil.GetString("ZipFilePath"),
																						sqlUtil.GetLong("ZipSize"),
																						sqlUtil.GetString("DeliveryAdress")));
				}

				returnValue = true;
			}
			catch (Exception exc)
			{
				ReportError(exc);
			}
			finally
			{
				myConnection.Close();
			}

			return returnValue;
		}

		/// <summary>
		/// Marks the order as finished
		/// </summary>
		/// <param name="order">the order to mark as finished</param>
		/// <returns>success</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool FinishOrder(ShoppingOrder order)
		{
			// The zip path, zip size and status are taken from the order as they stand; this
			// method computes none of them, so they must be set on the order before the call.
			bool returnValue = false;

			//Prepare the stored procedure
			SqlConnection myConnection = ImageVaultConnection;
			SqlCommand myCommand = new SqlCommand("spFinishOrder", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			//Set parameters
			SqlParameter paramOrderId = myCommand.Parameters.Add("@OrderId", SqlDbType.Int);
			SqlParameter paramZipPath = myCommand.Parameters.Add("@ZipFilePath", SqlDbType.VarChar);
			SqlParameter paramZipSize = myCommand.Parameters.Add("@ZipSize", SqlDbType.BigInt);
			SqlParameter paramOrderStatus = myCommand.Parameters.Add("@OrderStatus", SqlDbType.TinyInt);


			paramOrderId.Direction = ParameterDirection.Input;
			paramZipPath.Direction = ParameterDirection.Input;
			paramZipSize.Direction = ParameterDirection.Input;
			paramOrderStatus.Direction = ParameterDirection.Input;

			paramOrderId.Value = order.Id;
			paramZipPath.Value = order.ZipPath;
			paramZipSize.Value = order.ZipSize;
			paramOrderStatus.Value = order.Status;

			try
			{
				//Execute stored procedure spFinishOrder
				myConnection.Open();
				myCommand.ExecuteNonQuery();

				returnValue = true;
			}
			catch (Exception exc)
			{
				ReportError(exc);
			}
			finally
			{
				myConnection.Close();
			}

			return returnValue;
		}


		/// <summary>
		/// Returns a spesific directory of the orderId
		/// </summary>
		public DirectoryInfo GetShoppingOrderFolder(int orderId)
		{
			//Create dirInfo
			string dirStr = GetFolderPath(ImageStorageTypes.ShoppingOrder, null, orderId);
			// The path comes from GetFolderPath for the ShoppingOrder storage type with this order
			// id.
			DirectoryInfo dirInfo = new DirectoryInfo(dirStr);

			//Create dir if notExits
			if (!dirInfo.Exists)
			{
				// Creating on demand means the caller gets back a directory that exists, whether
				// or not it existed before, unless Create throws.
				dirInfo.Create();
			}

			return dirInfo;
		}

		/// <summary>
		/// Removes all unneccessary files from the upload album that is more or equal to the days specified in the web.config
		/// </summary>
		public int RemoveOldFilesFromUploadAlbum()
		{
			int deletedFiles = 0;
			// A setting of zero or less disables cleanup and returns 0 without touching the
			// database.
			if (this.DaysToKeepImagesInUpload > 0)
			{
				// With DaysToKeepImagesInUpload = 30 the cutoff is now minus 30 days, formatted as
				// yyyy-MM-dd, so the time of day is dropped and DateAdded is compared against the
				// start of that day.
				DateTime beforeDateTime = DateTime.Now.AddDays((DaysToKeepImagesInUpload * (-1)));
				// Only objects with no album (Album_id null) are selected; these are what this
				// method treats as the upload album.
				string sqlSelect = "select DataObject_id from IS_DataObjects where DateAdded < '" + beforeDateTime.ToString("yyyy-MM-dd") + "' and Album_id is null";

				SqlConnection myConnection = this.ImageVaultConnection;

				SqlUtil sqlUtil = null;

				try
				{
					myConnection.Open();
					sqlUtil = new SqlUtil(sqlSelect, myConnection, true);
					while (sqlUtil.Read())
					{
						// Each selected id is deleted through DeleteDataObject as SystemUser, and
						// the counter grows after each call returns, so the result counts
						// completed delete calls.
						this.DeleteDataObject(sqlUtil.GetInt32(0), SystemUser);
						deletedFiles++;
					}
				}
				catch (Exception exp)
				{
					// Unlike most methods here, failures are wrapped in an ApplicationException
					// and rethrown instead of going to ReportError.
					throw new ApplicationException("Exception in DataFactory.RemoveOldFilesFromUploadAlbum: " + exp.Message, exp);
				}
				finally
				{
					// sqlUtil is still null when Open or the reader setup failed; otherwise the
					// reader is closed before the connection.
					if (sqlUtil != null)
					{
						sqlUtil.Close();
					}

					myConnection.Close();
				}
			}

			return deletedFiles;
		}

		#region Metadata and categories

		/// <summary>
		/// Populates the metadata for given images. This doesn't use memberrights
		/// </summary>
		/// <param name="images">list of images to get metandata for</param>
		/// <param name="getAllMetaDataForTheObject">true = gets all metadata for the object otherwise only the metadata user is authorised to</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool PopulateMetaData(DataObjectList images, bool getAllMetaDataForTheObject)
		{
			// An empty list returns true at once, which also avoids building "()", an IN list
			// T-SQL rejects.
			if (images.Count < 1)
			{
				return (true);
			}

			bool returnValue = false;
			SqlUtil sqlUtil = null;

			//add metadata as a member to the objects
			foreach (DataObject objInload in images)
			{
				// Every object's MetaData is replaced by an empty list before querying, so objects
				// without rows end with an empty list, and a failed query leaves all lists empty.
				objInload.MetaData = new MetaDataList();
			}
			//Query that gets the metadata
			string strSelect;
			//add sqlfilter
			string sqlfilter = "(";
			// Builds the IN list from the ids; ids 4, 9 and 12 give "(4,9,12)".
			for (int i = 0; i < images.Count; i++)
			{
				if (i > 0)
				{
					sqlfilter += ",";
				}

				sqlfilter += images[i].Id;
			}
			sqlfilter += ")";
			if (getAllMetaDataForTheObject)
			{
				// With getAllMetaDataForTheObject true, rows come from the object's own link rows,
				// so only fields with a stored link are returned; the album link is optional and
				// only supplies the album alt-text flag, which defaults to 0.
				strSelect = "SELECT \r\n" +
											  "IS_MetaDataLinkDataObjects.[DataObject_id], IS_MetaData.MetaData_Id, IS_MetaData.MetaData, \r\n" +
											  "IS_MetaData.Description, IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, \r\n" +
											  "IS_MetaData.MetaDataTypeId, ISNULL(IS_MetaDataLinkDataObjects.MetaDataValue,'') As MetaDataValue, \r\n" +
											  "IS_MetaData.IptcKey_id,\r\n" +
											  "isnull( IS_MetaDataLinkAlbums.UseAsAltText, CAST( 0 as bit ) ) as UseAsAlbumAltText,\r\n" +
											  "isnull( IS_MetaData.UseAsAltText, CAST( 0 as bit ) ) as UseAsSystemAltText\r\n" +
											  "FROM IS_MetaDataLinkDataObjects \r\n" +
											  "INNER JOIN IS_MetaData ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id] \r\n" +
												"inner join is_dataobjects on is_dataobjects.dataobject_id = IS_MetaDataLinkDataObjects.[DataObject_id]\r\n" +
												"left outer join is_metadatalinkalbums on is_metadatalinkalbums.metadata_id = IS_MetaDataLinkDataObjects.metadata_id AND is_metadatalinkalbums.album_id = is_dataobjects.album_id\r\n" +
											  "WHERE IS_MetaDataLinkDataObjects.[DataObject_id] IN " + sqlfilter + "  \r\n" +
											  "ORDER BY IS_MetaDataLinkDataObjects.[DataObject_id]";
			}
			else
			{
				// Otherwise rows come from the fields linked to each object's album, with the
				// object's value left-joined, so a field without a value still appears with
				// MetaDataValue ''. An object without an album yields no rows here.
				strSelect = "SELECT IS_DataObjects.[DataObject_id], IS_MetaData.MetaData_Id, IS_MetaData.MetaData, IS_MetaData.Description, IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, IS_MetaData.MetaDataTypeId, ISNULL(IS_MetaDataLinkDataObjects.MetaDataValue,'') As MetaDataValue, IS_MetaData.IptcKey_id, isnull( IS_MetaDataLinkAlbums.UseAsAltText, CAST( 0 as bit ) ) as UseAsAlbumAltText, isnull( IS_MetaData.UseAsAltText, CAST( 0 as bit ) ) as UseAsSystemAltText FROM IS_DataObjects INNER JOIN IS_MetaDataLinkAlbums ON IS_DataObjects.Album_id = IS_MetaDataLinkAlbums.Album_id INNER JOIN IS_MetaData ON IS_MetaDataLinkAlbums.MetaData_id = IS_MetaData.MetaData_id LEFT OUTER JOIN IS_MetaDataLinkDataObjects ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id] " +
								"\tAND IS_MetaDataLinkDataObjects.[DataObject_id] = IS_DataObjects.DataObject_id WHERE IS_DataObjects.DataObject_id IN " + sqlfilter + " ORDER BY IS_DataObjects.[DataObject_id]";
			}

			//Connect to the source
			SqlConnection myConnection = ImageVaultConnection;
			SqlCommand myCommand = new SqlCommand(strSelect, myConnection);

			try
			{
				myConnection.Open();

				sqlUtil = new SqlUtil(myCommand.ExecuteReader() as IDataReader);

				// Rows are ordered by DataObject_id, so lastObj caches the current object and
				// GetDataObjectById runs once per run of rows with the same id instead of once per
				// row.
				DataObject lastObj = null;
				while (sqlUtil.Read())
				{
					//check that we still are using the same image as the last row was
					int dataObjectId = sqlUtil.GetInt32("DataObject_id");
					if (lastObj == null || lastObj.Id != dataObjectId)
					{
						//not using the same image so we must find it
						lastObj = images.GetDataObjectById(dataObjectId);
					}


					//check that an image with that id is in the loaded list,
					if (lastObj != null)
					{
						// Rows whose id is not in the list leave lastObj null and are skipped
						// without error.
						MetaData metaData = new MetaData(sqlUtil.GetInt32("MetaData_Id"),
																						sqlUtil.GetInt32("DataObject_id"),
																						sqlUtil.GetString("MetaData"),
																						sqlUtil.GetString("Description"),
																						sqlUtil.GetBit("MustBeEntered"),
																						sqlUtil.GetBit("DefaultShow"),
																						sqlUtil.GetInt32("MetaDataTypeId"));
						metaData[null] = sqlUtil.GetString("MetaDataValue");
						metaData.IptcKeyID = sqlUtil.GetInt32("IptcKey_id", 0);
						metaData.UseAsSystemAltText = sqlUtil.GetBit("UseAsSystemAltText");
						// UseAsAltText takes the album-level flag and UseAsSystemAltText the
						// field-level one; the query's ISNULL makes both 0 when the column was
						// null.
						metaData.UseAsAltText = sqlUtil.GetBit("UseAsAlbumAltText");

						lastObj.MetaData.Add(metaData);
					}
				}

				returnValue = true;
			}
			catch (Exception exc)
			{
				ReportError(exc);
			}
			finally
			{
				myConnection.Close();
			}

			return returnValue;

		}

		/// <summary>
		/// Populates the categories for given images. This doesn't use use the memberrights system
		/// </summary>
		/// <param name="images">images to populate for (recives their categories)</param>
		/// <returns>true is the operation succeeded</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool PopulateCategories(DataObjectList images)
		{
			// Same early return as PopulateMetaData, for the same reason: an empty IN list.
			if (images.Count < 1)
			{
				return (true);
			}

			//add Categories as a member to the objects
			foreach (DataObject objInload in images)
			{
				// Categories are reset to empty lists up front, so objects without rows, or all
				// objects after a failed query, end with empty lists.
				objInload.Categories = new CategoryList();
			}
			bool returnValue = false;
			//Query that gets the categories
			string strSelect = "SELECT IS_DataObjectCategories.DataObject_id, IS_DataObjectCategories.Category_id, IS_Categories.Name FROM IS_DataObjectCategories INNER JOIN IS_Categories ON IS_DataObjectCategories.Category_id = IS_Categories.Category_id WHERE IS_DataObjectCategories.DataObject_id IN(";
			// The ids are appended directly into the query text; ids 3 and 7 give "IN(3,7) ORDER
			// BY ...".
			for (int i = 0; i < images.Count; i++)
			{
				if (i > 0)
				{
					strSelect += ",";
				}

				strSelect += images[i].Id;
			}
			strSelect += ") ORDER BY IS_DataObjectCategories.DataObject_id";

			//Connect to the source
			SqlConnection myConnection = ImageVaultConnection;
			SqlCommand myCommand = new SqlCommand(strSelect, myConnection);

			try
			{
				myConnection.Open();

				SqlUtil sqlUtil = new SqlUtil(myCommand.ExecuteReader() as IDataReader);
				// Same ordered-rows cache as PopulateMetaData; a row for an id not in the list is
				// dropped.
				DataObject lastObj = null;
				while (sqlUtil.Read())
				{
					//check that we still are using the same image as the last row was
					int dataObjectId = sqlUtil.GetInt32("DataObject_id");
					int categoryId = sqlUtil.GetInt32("Category_id");
					string categoryName = sqlUtil.GetString("Name");

					if (lastObj == null || lastObj.Id != dataObjectId)
					{
						//not using the same image so we must find it
						lastObj = images.GetDataObjectById(dataObjectId);

					}

					//check that an image with that id is in the loaded list,
					if (lastObj != null)
					{
						// Each row adds one Category built from its name and id.
						lastObj.Categories.Add(new Category(categoryName, categoryId));
					}
				}

				returnValue = true;

			}
			catch (Exception exc)
			{
				ReportError(exc);
			}
			finally
			{
				myConnection.Close();
			}

			return returnValue;
		}

		/// <summary>
		/// Populates the metadata for given images. This doesn't use memberrights
		/// </summary>
		/// <param name="obj">the object to load metadata for</param>
		/// <param name="getAllMetaDataForTheObject">true = gets all metadata for the object otherwise only the metadata user is authorised to</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool PopulateMetaData(DataObject obj, bool getAllMetaDataForTheObject)
		{
			// Wraps the single object in a one-item list so the list overload does all the work,
			// including resetting its MetaData.
			DataObjectList imageList = new DataObjectList();

			imageList.Add(obj);
			return PopulateMetaData(imageList, getAllMetaDataForTheObject);
		}

		/// <summary>
		/// Populates the categories for given images. This doesn't use use the memberrights system
		/// </summary>
		/// <param name="obj">the object to load categories for</param>
		/// <returns>true is the operation succeeded</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool PopulateCategories(DataObject obj)
		{
			// Wraps the single object in a one-item list so the list overload resets and fills its
			// Categories.
			DataObjectList imageList = new DataObjectList();

			imageList.Add(obj);
			return PopulateCategories(imageList);
		}
		#endregion



		/// <summary>
        ///  Returns the specified album with the number of images per album and, optionally, per category.
        /// </summary>
        public Album GetAlbumWithItemCount(int albumId, User user, EffectiveAlbumRights rights, bool recursive, bool archived, bool countCategories)
        {
            // Delegates with includeAlbumWithNoRights false.
            return this.GetAlbumWithItemCount(albumId, user, rights, recursive, archived, countCategories, false);
        }

        public Album GetAlbumWithItemCount(int albumId, User user, EffectiveAlbumRights rights, bool recursive, bool archived, bool countCategories, bool includeAlbumWithNoRights)
        {
            // The tree comes from GetAlbum outside the try, so its exceptions reach the caller
            // rather than ReportError; the counts below are written into albums of that tree.
            Album returnValue = GetAlbum(albumId, user, rights, recursive, includeAlbumWithNoRights);

            SqlConnection myConnection = ImageVaultConnection;

            //Create stored procedure
            SqlCommand myCommand = new SqlCommand("spGetImageCount", myConnection);
            myCommand.CommandType = CommandType.StoredProcedure;
            // @Archived is sent as 1 or 0 from the flag.
            myCommand.Parameters.Add("@Archived", archived?1:0);
			// Has no Value during the first execution, so it is not sent then; it receives 1 only
			// before the second execution, which reruns the same procedure for per-category
			// counts.
			SqlParameter countCategoriesParameter = myCommand.Parameters.Add("@CountCategories", SqlDbType.BigInt);
            

            try
            {
                myConnection.Open();

				SqlUtil sqlUtil = new SqlUtil( myCommand.ExecuteReader( ) as IDataReader );
				while ( sqlUtil.Read( ) )
				{
					// Rows with a zero Album_id are skipped, and albums missing from the tree
					// (GetIndexedAlbum returns null) are ignored.
					int currentAlbumId = sqlUtil.GetInt( "Album_id" , 0);
					if (currentAlbumId != 0)
					{
						Album currentAlbum = returnValue.GetIndexedAlbum(currentAlbumId);
						if (currentAlbum != null)
						{
							currentAlbum.NrOfImages = sqlUtil.GetInt( "NrOfImages" );
						}
					}
				}
				// The first reader must be closed before the command is executed again, since a
				// connection holds one open reader at a time unless multiple active result sets
				// are enabled.
				sqlUtil.Close();
				if (countCategories)
				{
					// Setting the parameter to 1 and reusing the command reruns spGetImageCount in
					// its category mode.
					countCategoriesParameter.Value = 1;
					sqlUtil = new SqlUtil( myCommand.ExecuteReader( ) as IDataReader );
					while ( sqlUtil.Read( ) )
					{
						int currentAlbumId = sqlUtil.GetInt32("Album_id", 0);
						if (currentAlbumId != 0)
						{
							Album currentAlbum = returnValue.GetIndexedAlbum(currentAlbumId);
							if (currentAlbum != null)
							{
								int currentCategoryId = sqlUtil.GetInt("Category_id", 0);
								if (currentCategoryId != 0)
								{
									// A category already on the album is reused and only its count
									// is overwritten; otherwise a new one is made from
									// CategoryName and added. Repeated rows for one album and
									// category therefore keep the last count.
									Category currentCategory = currentAlbum.Categories.GetCategoryById(currentCategoryId);
									if (currentCategory == null)
									{
										currentCategory = new Category(sqlUtil.GetString("CategoryName"), currentCategoryId);
										currentAlbum.Categories.Add(currentCategory);
									}
									currentCategory.NrOfImages = sqlUtil.GetInt("NrOfImages", 0);
								}
							}
						}
					}
					sqlUtil.Close();
				}
				
				
			}
            catch (Exception exc)
            {
                // On failure the album is still returned, carrying whatever counts were set before
                // the error.
                ReportError(exc);
            }
            finally
            {
                myConnection.Close();
            }

            return (returnValue);
        }


		public Album GetTreeAlbum(int albumID, User user, bool countCategories, bool countAlbumContents, bool includeArchivedFiles)
		{
			// Built from albumID as passed, before the -2 remap below, so a request for -2 fills
			// this object with the root album's children.
			Album currentAlbum = new Album( null , albumID);
			// The value -2 switches archived files on and queries the root album's children.
			if (albumID == -2)
			{
				includeArchivedFiles = true;
				albumID = this.RootAlbum.Id;
			}
			string sql = null;
			// For every id except -4, the query lists the direct children of albumID
			// (ParentAlbumID = albumID), each with its object count, categorized-object count and
			// the caller's combined rights.
			if (albumID != -4)
			{
				// When includeArchivedFiles is false, objects returned by the
				// GetImagesDataObjectFilterQueryPart subquery are left out with NOT IN; when true,
				// the same subquery is used with IN, so only those objects are counted.
				sql =
					@"select
 a1.Album_id,
 a1.AlbumName,
 a1.ParentAlbumID,
 a1.lft, a1.rgt, 
 (
	select count(*) from IS_DataObjects where Album_id = a1.Album_id AND IS_DataObjects.DataObject_id " +
					(!includeArchivedFiles ? "NOT " : "") +
					@"					
					IN (" + this.GetImagesDataObjectFilterQueryPart(" = a1.Album_id ", null, 1, null, 0, null) + @")

" +
					" ) as NrOfImages,\r\n" +
					@" (SELECT count(*) FROM IS_DataObjects 
	INNER JOIN IS_DataObjectCategories on IS_DataObjectCategories.DataObject_id = IS_DataObjects.DataObject_id
	where IS_DataObjects.Album_id = a1.Album_id AND IS_DataObjects.DataObject_id " +
					(!includeArchivedFiles ? "NOT " : "") +
					@"					
					IN (" + this.GetImagesDataObjectFilterQueryPart(" = a1.Album_id ", null, 1, null, 0, null) + @")" +
					"\r\n ) as NrOfCategories, ";


				// For a non-system user, rights are the bitwise OR of the user's own album rights
				// and those of the user's groups, 0 where neither exists; user rights 1 and group
				// rights 16 give 17. A null user or a system user gets a constant 0.
				if ((user != null) && !IsSystemUserName(user.Name))
				{
					sql +=
						@"
ISNULL(userRights.Rights,0)|ISNULL(groupRights.[Rights],0) as CombinedRights
from IS_Albums as a1
left join (SELECT Album_id, Rights FROM IS_ImageStoreUsers 
		WHERE User_ID = " + GetIdentityId(user) + @" ) as userRights 
	on userRights.Album_id = a1.Album_id 
left join (SELECT Album_id, Rights FROM IS_ImageStoreGroups 
		WHERE IS_ImageStoreGroups.Group_ID IN (" + GetGroupIdList(user) + @")) as groupRights
	on groupRights.Album_ID = a1.Album_id ";
				}
				else
				{
					sql += "CAST( 0 as tinyint ) as CombinedRights from IS_Albums as a1";
				}
				sql += @"
where ParentAlbumID = " + albumID + @"
order by ParentAlbumID, AlbumName
";

			}

			SqlConnection conn = ImageVaultConnection;

			SqlUtil sqlUtil = null;

			try
			{
				// One command object is reused for every query in turn; its text is set here and
				// replaced before each later execution.
				SqlCommand comm = conn.CreateCommand();
				comm.CommandType = CommandType.Text;
				comm.CommandText = sql;
				conn.Open();

				if (albumID != -4)
				{
					sqlUtil = new SqlUtil( comm.ExecuteReader( ) as IDataReader );

					#region populating the album as well as it's subalbums
					AlbumList list = currentAlbum.ChildAlbums;
					while (sqlUtil.Read())
					{
						
						int id = sqlUtil.GetInt("Album_id");
						// A row for albumID itself only adds its rights to the returned album;
						// every other row becomes a child album.
						if (id != albumID)
						{
							// A child is kept when the user has any rights on it, when there is no
							// user or a system user, or when HaveRightsBelowAlbum finds rights
							// deeper in that branch; otherwise it is dropped.
							byte rights = sqlUtil.GetTinyInt("CombinedRights", 0);
							//thes users can't see albums that they don't have any rights to
							if ((rights != 0) || (user == null) || IsSystemUserName(user.Name) || (HaveRightsBelowAlbum(user, id)))
							{							
								// A child id already in the list is not added again; its rights
								// are OR-ed in instead, so 1 and then 16 leaves 17.
								Album album = list.GetAlbumById(id, false);
								if (album == null)
								{
									// A new child takes its name, image count, parent id, category
									// count and the lft/rgt values (Left and Right) from the row.
									album = new Album(sqlUtil.GetString("AlbumName"), id, sqlUtil.GetInt("NrOfImages"), sqlUtil.GetInt("ParentAlbumID"));

									album.ParentAlbumId = sqlUtil.GetInt("ParentAlbumID", 0);
									album.NrOfCategories = sqlUtil.GetInt("NrOfCategories", 0);
									album.Left = sqlUtil.GetInt("lft", 0);			
									album.Right = sqlUtil.GetInt("rgt", 0);			
									album.Rights = rights;
									list.Add(album);
								}
								else
								{
									album.Rights = (byte)(album.Rights | rights);
								}
							}
						}
						else
						{
							currentAlbum.Rights = (byte)(currentAlbum.Rights | sqlUtil.GetTinyInt("CombinedRights", 0));
						}
					}
					// Closing the reader frees the connection for the category query on the same
					// command; setting null keeps the finally block from closing it twice.
					sqlUtil.Close();
					sqlUtil = null;
					#endregion
					#region populating categories
					#region archived
					// Category counts cover only objects directly in albumID, grouped per
					// category, with the same archived rule as the child counts; the results go
					// into the returned album's Categories.
					sql = "SELECT IS_Categories.Name, IS_Categories.Category_id, COUNT( IS_DataObjects.DataObject_id ) as NrOfImages FROM IS_Categories \r\n"+
						"INNER JOIN IS_DataObjectCategories on IS_DataObjectCategories.Category_id = IS_Categories.Category_id\r\n"+
						"INNER JOIN IS_DataObjects on IS_DataObjects.DataObject_ID = IS_DataObjectCategories.DataObject_id\r\n"+
						"where IS_DataObjects.Album_id = " + albumID + " AND IS_DataObjects.DataObject_id " + (!includeArchivedFiles ? "NOT " : "") +
						" IN (" + this.GetImagesDataObjectFilterQueryPart(" = " + albumID, null, 1, null, 0, null) + ")";

					sql +=
						"group by IS_Categories.Name, IS_Categories.Category_id";
					comm.CommandText = sql;

					sqlUtil = new SqlUtil(comm.ExecuteReader() as IDataReader);

					CategoryList categoryList = currentAlbum.Categories;

					while (sqlUtil.Read())
					{
						Category currentCategory = new Category(sqlUtil.GetString("Name"), sqlUtil.GetInt("Category_id"));

						currentCategory.NrOfImages = sqlUtil.GetInt("NrOfImages", 0);

						categoryList.Add(currentCategory);

					}

					#endregion
				}
				else
				{
					// The -4 branch selects objects uploaded by this user (Username match) in any
					// album whose combined user and group rights have bit 1 or bit 16 set, so 17
					// or 16 qualify and 2 does not. The user must not be null here, since
					// user.Name is read.
					string sqlBase = @"SELECT IS_DataObjects.DataObject_id, IS_DataObjects.Album_id, IS_DataObjects.Username, IS_DataObjects.DateAdded, IS_DataObjects.Path, IS_DataObjects.Type_id, 
	IS_DataObjects.Name, IS_DataObjects.Flag, 
		(SELECT TOP 1 IS_MetaDataLinkDataObjects.[MetaDataValue] 
			FROM IS_MetaDataLinkDataObjects 
				INNER JOIN IS_MetaData ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id] 
			WHERE IS_MetaData.[DefaultShow] = 1 
				AND IS_MetaDataLinkDataObjects.[DataObject_id] = IS_DataObjects.[DataObject_id]) AS MetaDataDefaultValue
 FROM IS_DataObjects 
WHERE 1 = 1 AND IS_DataObjects.Album_id ";
					string albumQuery = @"
IN(
	SELECT Album_id FROM (select ISNULL(userRights.Rights,0)|ISNULL(groupRights.[Rights],0) as CombinedRights, t1.Album_id 
		FROM IS_ALbums as t1
			LEFT JOIN (SELECT Album_id, Rights FROM IS_ImageStoreUsers 
				WHERE User_ID = " + GetIdentityId(user) + @") as userRights 
			ON userRights.Album_id = t1.Album_id 
			LEFT MERGE JOIN (SELECT IS_ImageStoreGroups.Album_id, IS_ImageStoreGroups.Rights FROM IS_ImageStoreGroups 
					WHERE IS_ImageStoreGroups.Group_ID IN (" + GetGroupIdList(user) + @")) AS groupRights
			ON groupRights.Album_ID = t1.Album_id 
		) AS X
	WHERE CombinedRights &1>0 or CombinedRights&16>0
)";
					sqlBase += albumQuery;
					sql = sqlBase;

                    // The user name passes through SqlUtil.SqlEncode before being quoted, and
                    // objects returned by the filter subquery are excluded.
                    sql += " AND IS_DataObjects.Username = N'" + SqlUtil.SqlEncode(user.Name) + "' AND IS_DataObjects.DataObject_id NOT IN(" +
                        GetImagesDataObjectFilterQueryPart(albumQuery, null, 1, null, GetIdentityId(user), null) + ")";

					//nrOfImages
                    comm.CommandText =
						"select COUNT( Y.DataObject_id ) as nrOfImages , IS_Categories.Name, IS_Categories.Category_id from (" + sql + ") AS Y \r\n"+
						"INNER JOIN IS_DataObjectCategories ON IS_DataObjectCategories.DataObject_id = Y.DataObject_id\r\n" +
						"INNER JOIN IS_Categories ON IS_Categories.Category_id = IS_DataObjectCategories.Category_id \r\n"+
						"GROUP BY   IS_Categories.Name, IS_Categories.Category_id";

					// This first query wraps the object query and counts its objects per category.
					sqlUtil = new SqlUtil(comm.ExecuteReader() as IDataReader);

					CategoryList categoryList = currentAlbum.Categories;

					while (sqlUtil.Read())
					{
						Category currentCategory = new Category(sqlUtil.GetString("Name"), sqlUtil.GetInt("Category_id"));

						currentCategory.NrOfImages = sqlUtil.GetInt("nrOfImages");

						categoryList.Add(currentCategory);

					}
					// NrOfCategories is the number of category rows the grouped query returned.
					currentAlbum.NrOfCategories = categoryList.Count;
					sqlUtil.Close();
					sqlUtil = null;
					//nrOfAlbums
                    comm.CommandText = "select count( Y.DataObject_id ) as nrOfImages from (" + sql + ") as Y";
					// The second query counts all matching objects, categorized or not, and this
					// count becomes the album's NrOfImages.
					sqlUtil = new SqlUtil(comm.ExecuteReader() as IDataReader);

					if (sqlUtil.Read())
					{
						currentAlbum.NrOfImages = sqlUtil.GetInt("nrOfImages");
					}
					// The album built in this branch is given rights 1.
					currentAlbum.Rights = 1;
				}
				#endregion

			}
			catch (Exception exp)
			{
				// Exceptions are rethrown to the caller, unlike the methods that use ReportError;
				// the finally block still closes any open reader and the connection.
				throw exp;
			}
			finally
			{
				// sqlUtil is null here when it was already closed or never opened, so no reader is
				// closed twice.
				if (sqlUtil != null)
				{
					sqlUtil.Close();
					sqlUtil = null;
				}
				conn.Close();
				conn = null;
			}



			return currentAlbum;
		}
	}
}
