/*
 * Administers the image store's SQL Server data: it reads category and metadata rows, reports
 * whether a category is linked to any data object, and adds, renames or deletes categories and
 * album user and group rights through stored procedures. Each write opens its own connection from
 * DatabaseClass's image-store connection string. It runs in one transaction that is committed
 * before the connection closes, then sets the affected Users, Groups or Categories property on the
 * shared DataFactory instance to null. Reads go through DatabaseClass.GetDataSet, with SQL built
 * by appending the integer id.
 */
using System;
using System.Web.UI.WebControls;
using EPiServer.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace ImageStoreNET.Classes
{
	public class AdminClass
	{
		/// <summary>
		/// Each AdminClass instance has its own DatabaseClass, used both for the connection string
		/// and for the read queries.
		/// </summary>
		DatabaseClass databaseClass = new DatabaseClass();
		EPiServerClass epiServerClass = new EPiServerClass();
		
		#region Categories management
		/// <summary>
		/// Returns all columns of the IS_Categories row whose Category_ID equals the argument.
		/// Because the id is an Int32, the SQL text only ever holds its digits; for example, 42
		/// gives WHERE Category_ID = 42.
		/// </summary>
		public DataSet GetCategory(Int32 CategoryID)
		{
			DataSet ds = databaseClass.GetDataSet("SELECT * FROM IS_Categories WHERE Category_ID = " + CategoryID, databaseClass.GetImageStoreConnStr());
			return ds;
		}
		
		/// <summary>
		/// True when at least one IS_DataObjectCategories row references the category. The inner
		/// join yields one row per reference, so COUNT(*) is 0 for an unused or nonexistent
		/// category and, say, 3 when three data objects carry it.
		/// </summary>
		public Boolean IsCategoryUsed(Int32 CategoryID)
		{
			string sql = "SELECT COUNT(*) AS UsedCount "
				+ "FROM IS_Categories "
				+ "INNER JOIN IS_DataObjectCategories "
				+ "ON IS_Categories.Category_id = IS_DataObjectCategories.Category_id "
				+ "WHERE IS_Categories.Category_id = " + CategoryID;
			DataSet ds = databaseClass.GetDataSet(sql, databaseClass.GetImageStoreConnStr());
			// COUNT(*) comes back as a boxed int, so Equals(0) matches only a zero count, and any
			// other count returns true.
			if (!ds.Tables[0].Rows[0]["UsedCount"].Equals(0))
			{
				return true;
			}
			return false;
		}
		#endregion
		
		#region EPiUsers and EPiGroups management
		/// <summary>
		/// Replaces the album's group and user rights with those in RightsAndSettings: existing
		/// group and user rows are deleted, then one row is added per Group and per User element
		/// under a RightsAndSettings element. All statements share one transaction, so an exception
		/// before Commit leaves none of them committed, the deletes included.
		/// </summary>
		public void SetUserSecurity(Int32 AlbumID, XmlDocument RightsAndSettings)
		{
			SqlConnection conn = new SqlConnection(databaseClass.GetImageStoreConnStr());
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
			conn.Open();
			SqlTransaction tran = conn.BeginTransaction();
			XmlNodeList nodeList;
			
			sqlDataAdapter.DeleteCommand = new SqlCommand();		
			sqlDataAdapter.DeleteCommand.Connection = conn;
			sqlDataAdapter.DeleteCommand.Transaction = tran;
			sqlDataAdapter.DeleteCommand.Parameters.Clear();
			
			//remove owner so it can be re-entered
			sqlDataAdapter.DeleteCommand.Parameters.Add("@AlbumID", AlbumID);
			sqlDataAdapter.DeleteCommand.CommandText = "spDeleteImageStoreGroups";
			sqlDataAdapter.DeleteCommand.CommandType = CommandType.StoredProcedure;
			sqlDataAdapter.DeleteCommand.ExecuteNonQuery();
			
			// The same command and its @AlbumID parameter are reused, so the second procedure
			// deletes for the same album.
			sqlDataAdapter.DeleteCommand.CommandText = "spDeleteImageStoreUsers";
			sqlDataAdapter.DeleteCommand.CommandType = CommandType.StoredProcedure;
			sqlDataAdapter.DeleteCommand.ExecuteNonQuery();

			// Each Group element needs a numeric ID attribute, a first child whose text is the
			// rights as an Int16, and a second child whose text is compared with TRUE in any
			// letter case. For example, ID 5 with children holding 3 and true adds group 5 with
			// rights 3 and high bandwidth 1.
			nodeList = RightsAndSettings.SelectNodes("descendant::RightsAndSettings/Group");
			foreach (XmlNode node in nodeList)
			{
				// A new command is made per element, and Parameters.Clear leaves only this
				// element's four values on it.
				sqlDataAdapter.InsertCommand = new SqlCommand();
				sqlDataAdapter.InsertCommand.Connection = conn;
				sqlDataAdapter.InsertCommand.Transaction = tran;
				sqlDataAdapter.InsertCommand.CommandText = "spAddImageStoreGroup";
				sqlDataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
				sqlDataAdapter.InsertCommand.Parameters.Clear();
				sqlDataAdapter.InsertCommand.Parameters.Add("@AlbumID", AlbumID);
				// A missing ID attribute throws NullReferenceException and non-numeric text throws
				// FormatException. On the next line, rights outside the Int16 range -32768 to
				// 32767 throw OverflowException.
				sqlDataAdapter.InsertCommand.Parameters.Add("@GroupID", Convert.ToInt32(node.Attributes["ID"].InnerText.ToString()));
				sqlDataAdapter.InsertCommand.Parameters.Add("@Rights", Convert.ToInt16(node.ChildNodes.Item(0).InnerText));
				// Any other second-child text, such as 1 or yes, stores 0.
				if (node.ChildNodes.Item(1).InnerText.ToUpper() == "TRUE")
				{
					sqlDataAdapter.InsertCommand.Parameters.Add("@HighBandwidth", "1");
				}else{
					sqlDataAdapter.InsertCommand.Parameters.Add("@HighBandwidth", "0");
				}
				
				sqlDataAdapter.InsertCommand.ExecuteNonQuery();
			}


			// User elements follow the same layout as Group elements, with the ID passed as
			// @UserID.
			nodeList = RightsAndSettings.SelectNodes("descendant::RightsAndSettings/User");
			foreach (XmlNode node in nodeList)
			{
				sqlDataAdapter.InsertCommand = new SqlCommand();
				sqlDataAdapter.InsertCommand.Connection = conn;
				sqlDataAdapter.InsertCommand.Transaction = tran;
				sqlDataAdapter.InsertCommand.CommandText = "spAddImageStoreUser";
				sqlDataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
				sqlDataAdapter.InsertCommand.Parameters.Clear();
				sqlDataAdapter.InsertCommand.Parameters.Add("@AlbumID", AlbumID);
				sqlDataAdapter.InsertCommand.Parameters.Add("@UserID", Convert.ToInt32(node.Attributes["ID"].InnerText.ToString()));
				sqlDataAdapter.InsertCommand.Parameters.Add("@Rights", Convert.ToInt16(node.ChildNodes.Item(0).InnerText));
				if (node.ChildNodes.Item(1).InnerText.ToUpper() == "TRUE")
				{
					sqlDataAdapter.InsertCommand.Parameters.Add("@HighBandwidth", "1");
				}else{
					sqlDataAdapter.InsertCommand.Parameters.Add("@HighBandwidth", "0");
				}
				
				sqlDataAdapter.InsertCommand.ExecuteNonQuery();
			}
			// Commit is reached only after every delete and insert has run.
			tran.Commit();
			conn.Close();
            // Users and Groups on the shared DataFactory are set to null only after the commit has
            // succeeded.
            Data.DataFactory.Instance.Users = null;
            Data.DataFactory.Instance.Groups = null;
		}
		
		public void AddGroupToAlbum(Int32 AlbumID, string GroupName)
		{
			SqlConnection conn = new SqlConnection(databaseClass.GetImageStoreConnStr());
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
			conn.Open();
			SqlTransaction tran = conn.BeginTransaction();
			
			sqlDataAdapter.InsertCommand = new SqlCommand();
			sqlDataAdapter.InsertCommand.Connection = conn;
			sqlDataAdapter.InsertCommand.Transaction = tran;
			sqlDataAdapter.InsertCommand.Parameters.Clear();
			sqlDataAdapter.InsertCommand.Parameters.Add("@AlbumID", AlbumID);
			sqlDataAdapter.InsertCommand.Parameters.Add("@GroupName", GroupName);
			sqlDataAdapter.InsertCommand.CommandText = "spAddGroupToAlbum";
			sqlDataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
			sqlDataAdapter.InsertCommand.ExecuteNonQuery();
			
			tran.Commit();
			conn.Close();
            Data.DataFactory.Instance.Groups = null;
		}
		
		public void AddUserToAlbum(Int32 AlbumID, string UserName)
		{
			SqlConnection conn = new SqlConnection(databaseClass.GetImageStoreConnStr());
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
			conn.Open();
			SqlTransaction tran = conn.BeginTransaction();
			
			sqlDataAdapter.InsertCommand = new SqlCommand();
			sqlDataAdapter.InsertCommand.Connection = conn;
			sqlDataAdapter.InsertCommand.Transaction = tran;
			sqlDataAdapter.InsertCommand.Parameters.Clear();
			sqlDataAdapter.InsertCommand.Parameters.Add("@AlbumID", AlbumID);
			sqlDataAdapter.InsertCommand.Parameters.Add("@UserName", UserName);
			sqlDataAdapter.InsertCommand.CommandText = "spAddUserToAlbum";
			sqlDataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
			sqlDataAdapter.InsertCommand.ExecuteNonQuery();
			
			tran.Commit();
			conn.Close();
            Data.DataFactory.Instance.Users = null;
        }
		#endregion


		public void AddCategory(string Category)
		{
			SqlConnection conn = new SqlConnection(databaseClass.GetImageStoreConnStr());
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
			conn.Open();
			SqlTransaction tran = conn.BeginTransaction();
			
			sqlDataAdapter.InsertCommand = new SqlCommand();
			sqlDataAdapter.InsertCommand.Connection = conn;
			sqlDataAdapter.InsertCommand.Transaction = tran;
			sqlDataAdapter.InsertCommand.Parameters.Clear();
			SqlParameter spID = sqlDataAdapter.InsertCommand.Parameters.Add("@ID", SqlDbType.Int);
			spID.Direction = ParameterDirection.Output;
			sqlDataAdapter.InsertCommand.Parameters.Add("@Name", Category);
			sqlDataAdapter.InsertCommand.CommandText = "spAddCategory";
			sqlDataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
			sqlDataAdapter.InsertCommand.ExecuteNonQuery();
			
			tran.Commit();
			conn.Close();
            // Categories on DataFactory is set to null after each category write, here and in
            // UpdateCategory and DeleteCategory.
            Data.DataFactory.Instance.Categories = null;
		}

		/// <summary>
		/// Renames category CategoryID to the given name through spUpdateCategory, in its own
		/// transaction.
		/// </summary>
		public void UpdateCategory(Int32 CategoryID, string Category)
		{
			SqlConnection conn = new SqlConnection(databaseClass.GetImageStoreConnStr());
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
			conn.Open();
			SqlTransaction tran = conn.BeginTransaction();
			
			sqlDataAdapter.InsertCommand = new SqlCommand();
			sqlDataAdapter.InsertCommand.Connection = conn;
			sqlDataAdapter.InsertCommand.Transaction = tran;
			sqlDataAdapter.InsertCommand.Parameters.Clear();
			sqlDataAdapter.InsertCommand.Parameters.Add("@ID", CategoryID);
			sqlDataAdapter.InsertCommand.Parameters.Add("@Name", Category);
			sqlDataAdapter.InsertCommand.CommandText = "spUpdateCategory";
			sqlDataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
			sqlDataAdapter.InsertCommand.ExecuteNonQuery();
			
			tran.Commit();
			conn.Close();
            Data.DataFactory.Instance.Categories = null;
		}

		/// <summary>
		/// Removes the category through spDeleteCategory. IsCategoryUsed reports whether any data
		/// object still references it.
		/// </summary>
		public void DeleteCategory(Int32 CategoryID)
		{
			SqlConnection conn = new SqlConnection(databaseClass.GetImageStoreConnStr());
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
			conn.Open();
			SqlTransaction tran = conn.BeginTransaction();
			
			sqlDataAdapter.InsertCommand = new SqlCommand();
			sqlDataAdapter.InsertCommand.Connection = conn;
			sqlDataAdapter.InsertCommand.Transaction = tran;
			sqlDataAdapter.InsertCommand.Parameters.Clear();
			sqlDataAdapter.InsertCommand.Parameters.Add("@CategoryID", CategoryID);
			sqlDataAdapter.InsertCommand.CommandText = "spDeleteCategory";
			sqlDataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
			sqlDataAdapter.InsertCommand.ExecuteNonQuery();
			
			tran.Commit();
			conn.Close();
            Data.DataFactory.Instance.Categories = null;
		}	
	
		/// <summary>
		/// Returns all IS_MetaData columns for the row with the given MetaData_ID, with the SQL
		/// built the same way as in GetCategory.
		/// </summary>
		public DataSet GetMetaData(Int32 MetaDataID)
		{
			return databaseClass.GetDataSet("SELECT * FROM IS_MetaData WHERE [MetaData_ID] = " + MetaDataID, databaseClass.GetImageStoreConnStr());
		}	
	}

}
