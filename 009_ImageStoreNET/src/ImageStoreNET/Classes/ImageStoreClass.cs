/*
 * Stores and reads image list settings, each list's chosen metadata and images, and the available
 * metadata and image formats in the ImageStore database. Every method except IsFormatSupported
 * uses the one connection that DatabaseClass creates lazily, opens it first and closes it in
 * finally. Opening an already open SqlConnection throws, so calls on one instance must not
 * overlap. Those methods catch every exception and report failure only by returning false, which
 * leaves out values at their defaults or partly filled.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using EPiServer.Web.Mail;
using Se.AlteTec.Data;

namespace ImageStoreNET.Classes
{
  /// <summary>
  /// Class handling access and manipulation of ImageStore data.
  /// </summary>
  public class ImageStoreClass
  {
		private DatabaseClass databaseClass = new DatabaseClass();
    public ImageStoreClass()
    {
    }

    /// <summary>
    /// Calls spUpdateImageList with imageListId as an in/out parameter. On success, imageListId
    /// holds the value the procedure wrote back and the result is true.
    /// </summary>
    public bool UpdateImageList(int pageId, int workPageId, int pageDefinitionId, ref int imageListId, int nrOfCols, int maxNrOfRows, int viewThumbnail)
    {
      bool result = false;
      System.Data.SqlClient.SqlConnection conn = databaseClass.ImageStoreConnection;

      System.Data.SqlClient.SqlCommand command = new SqlCommand("spUpdateImageList", conn);
      command.CommandType = CommandType.StoredProcedure;
      command.Parameters.Add("@PageId", pageId);
      command.Parameters.Add("@WorkPageId", workPageId);
      command.Parameters.Add("@PageDefinitionId", pageDefinitionId);
      System.Data.SqlClient.SqlParameter paramImageListId = command.Parameters.Add("@ImageListId", System.Data.SqlDbType.Int);
      paramImageListId.Direction = ParameterDirection.InputOutput;
      paramImageListId.Value = imageListId;
      command.Parameters.Add("@NrOfColumns", nrOfCols);
      command.Parameters.Add("@MaxNrOfRows", maxNrOfRows);
      command.Parameters.Add("@ViewThumbnail", viewThumbnail);

      try
      {
        conn.Open();
        command.ExecuteNonQuery();
        // Get the value of the Output parameter and cast to int
        imageListId = int.Parse(paramImageListId.Value.ToString());
        result=true;
      }
      catch (Exception exc)
      {
        string exp = exc.Message;
      }
      finally
      {
        conn.Close();
      }
      return result;
    }

    /// <summary>
    /// When no row matches, the method returns false with the defaults of 3 columns and 0 rows;
    /// only the first matching row is read.
    /// </summary>
    public bool GetImageList(int imageListId, out int nrOfCols, out int maxNrOfRows)
    {
      bool result = false;

      nrOfCols = 3;
      maxNrOfRows = 0;

      System.Data.SqlClient.SqlConnection conn = databaseClass.ImageStoreConnection;
      string sqlStr = "SELECT NrOfColumns, MaxNrOfRows FROM IS_ImageLists WHERE ImageListId = " + imageListId;
      System.Data.SqlClient.SqlCommand myCommand = new SqlCommand(sqlStr, conn);

      try
      {
        conn.Open();
        SqlUtil sql = new SqlUtil(myCommand.ExecuteReader());
        if (sql.Read())
        {
          nrOfCols = sql.GetInt32("NrOfColumns");
          maxNrOfRows = sql.GetInt32("MaxNrOfRows");
          result = true;
        }
      }
      catch (Exception exc)
      {
        string exp = exc.Message;
      }
      finally
      {
        conn.Close();
      }
      return result;
    }

    /// <summary>
    /// Looks up the list by page, work page and page definition. With no match it returns false
    /// with the defaults imageListId -1, 3 columns, 0 rows and viewThumbnail 1.
    /// </summary>
    public bool GetImageList(int pageId, int workPageId, int pageDefinitionId, out int imageListId, out int nrOfCols, out int maxNrOfRows, out byte viewThumbnail)
    {
      bool result = false;
			imageListId = -1;
      nrOfCols = 3;
      maxNrOfRows = 0;
      viewThumbnail = 1;

      System.Data.SqlClient.SqlConnection conn = databaseClass.ImageStoreConnection;
      string sqlStr = "SELECT ImageListId, NrOfColumns, MaxNrOfRows, ViewThumbnail FROM IS_ImageLists WHERE PageId = " + pageId + " AND WorkPageId = " + workPageId + " AND PageDefinitionId = " + pageDefinitionId;
      System.Data.SqlClient.SqlCommand myCommand = new SqlCommand(sqlStr, conn);

      try
      {
        conn.Open();
        SqlUtil sql = new SqlUtil(myCommand.ExecuteReader());
        if (sql.Read())
        {
          imageListId = sql.GetInt32("ImageListId");
          nrOfCols = sql.GetInt32("NrOfColumns");
          maxNrOfRows = sql.GetInt32("MaxNrOfRows");
          viewThumbnail = sql.GetByte("ViewThumbnail");
          result = true;
        }
      }
      catch (Exception exc)
      {
        string exp = exc.Message;
      }
      finally
      {
        conn.Close();
      }
      return result;
    }

    /// <summary>
    /// Fills a Hashtable mapping metadata id to name; the ORDER BY on name is lost because a
    /// Hashtable keeps no order. A repeated id makes Add throw, so the method returns false with
    /// the entries read up to that point.
    /// </summary>
    public bool GetAvaliableMetaData(out Hashtable metaData)
    {
      bool result = false;
      metaData = new Hashtable();

      System.Data.SqlClient.SqlConnection conn = databaseClass.ImageStoreConnection;
      string sqlStr = "SELECT IS_MetaData.MetaData_Id, IS_MetaData.MetaData FROM IS_MetaData ORDER BY IS_MetaData.MetaData";
      System.Data.SqlClient.SqlCommand myCommand = new SqlCommand(sqlStr, conn);

      try
      {
        conn.Open();
        SqlUtil sql = new SqlUtil(myCommand.ExecuteReader());
        while (sql.Read())
        {
          int id = sql.GetInt32("MetaData_Id");
          string value = sql.GetString("MetaData");
          metaData.Add(id, value);
        }
        result = true;
      }
      catch (Exception exc)
      {
        string exp = exc.Message;
      }
      finally
      {
        conn.Close();
      }
      return result;
    }

    /// <summary>
    /// Replaces the list's metadata: it first deletes every existing row, then inserts one row per
    /// id above -1. Negative ids are skipped, and a repeated id is inserted twice. No transaction
    /// wraps these commands, so a failure part way leaves the delete and any earlier inserts in
    /// place.
    /// </summary>
    public bool SetSelectedMetaData(int imageListId, int[] metaDataId)
    {
      bool result = false;

      System.Data.SqlClient.SqlConnection conn = databaseClass.ImageStoreConnection;
      string sqlStr = "DELETE FROM IS_ImageListMetaData WHERE ImageListId = " + imageListId;
      System.Data.SqlClient.SqlCommand myCommand = new SqlCommand(sqlStr, conn);

      try
      {
        conn.Open();
        myCommand.ExecuteNonQuery();

        // A null metaDataId throws here, after the delete has already run, and the catch turns
        // this into false.
        for (int norm = 0; norm < metaDataId.Length; norm++)
        {
          if (metaDataId[norm] > -1)
          {
            myCommand.CommandText = "INSERT INTO IS_ImageListMetaData(ImageListId, MetaDataId) VALUES(" + imageListId + "," + metaDataId[norm] + ")";
            myCommand.ExecuteNonQuery();
          }
        }
        result = true;
      }
      catch (Exception exc)
      {
        string exp = exc.Message;
      }
      finally
      {
        conn.Close();
      }
      return result;
    }

    /// <summary>
    /// Follows the same replace pattern as SetSelectedMetaData, but adds each image id above -1
    /// through spAddImageToImageList instead of a direct insert.
    /// </summary>
    public bool SetSelectedImages(int imageListId, int[] imagesId)
    {
      bool result = false;

      System.Data.SqlClient.SqlConnection conn = databaseClass.ImageStoreConnection;
      string sqlStr = "DELETE FROM IS_ImageListImages WHERE ImageListId = " + imageListId;
      System.Data.SqlClient.SqlCommand myCommand = new SqlCommand(sqlStr, conn);

      try
      {
        conn.Open();
        myCommand.ExecuteNonQuery();

        for (int norm = 0; norm < imagesId.Length; norm++)
        {
          if (imagesId[norm] > -1)
          {
            myCommand = new SqlCommand("spAddImageToImageList", conn);
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.Parameters.Add("@ImageListId ", imageListId);
            myCommand.Parameters.Add("@DataObjectId", imagesId[norm]);
            // The reader is closed at once because the connection can hold only one open reader,
            // and the next pass of the loop runs another command on it.
            SqlDataReader dr = myCommand.ExecuteReader();
            dr.Close();
          }
        }
        result = true;
      }
      catch (Exception exc)
      {
        string exp = exc.Message;
      }
      finally
      {
        conn.Close();
      }
      return result;
    }

		/// <summary>
		/// Returns true when at least one IS_ImageFormats row matches. With LIKE, % and _ in
		/// ImageFormat act as patterns, and null is searched as the empty string.
		/// </summary>
		public bool IsFormatSupported(string ImageFormat)
		{
			SqlParameter formatParameter = new SqlParameter("@ImageFormat", SqlDbType.NVarChar);
			formatParameter.Value = ImageFormat != null ? ImageFormat : "";
			System.Data.DataSet	ds = databaseClass.GetDataSet("SELECT * FROM IS_ImageFormats WHERE ImageFormat LIKE @ImageFormat", databaseClass.GetImageStoreConnStr(), new SqlParameter[] { formatParameter });

			if( ds.Tables[0].Rows.Count > 0 )
			{
				return true;
			}
			return false;
		}



  }
}
