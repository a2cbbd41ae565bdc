/*
 * Runs SQL against the connection string read from DataFactory.ImageVaultConnStr in the
 * constructor. It either fills a DataSet over a connection opened and closed per call, or hands
 * out one lazily created shared SqlConnection that callers open and close themselves.
 */
using System.Data.SqlClient;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes
{
	public class DatabaseClass
	{
		private string imageStoreConnStr = "";

		/// <summary>
		/// Creating this field runs the EPiServerClass constructor, which reads the EPsConnection
		/// app setting, so that setting must exist before a DatabaseClass can be built.
		/// </summary>
		private EPiServerClass epiServerClass = new EPiServerClass();

		private System.Data.SqlClient.SqlConnection _imageStoreConnection = null;
		public System.Data.SqlClient.SqlConnection ImageStoreConnection
		{
			get
			{
				if (_imageStoreConnection == null)
				{
					_imageStoreConnection = new System.Data.SqlClient.SqlConnection(GetImageStoreConnStr());
				}
				return _imageStoreConnection;
			}
		}

		public DatabaseClass()
		{
			this.imageStoreConnStr = DataFactory.ImageVaultConnStr;
		}

		public string  GetImageStoreConnStr()
		{
			return imageStoreConnStr;
		}

		public System.Data.DataSet GetDataSet(string SQL, string ConnStr)
		{
			return GetDataSet(SQL, ConnStr, null);
		}

		internal System.Data.DataSet GetDataSet(string SQL, string ConnStr, SqlParameter[] parameters)
		{
			System.Data.SqlClient.SqlConnection conn = new SqlConnection(ConnStr);
			System.Data.SqlClient.SqlDataAdapter MyDM = new System.Data.SqlClient.SqlDataAdapter();
			System.Data.DataSet MyDS = new System.Data.DataSet();

			// An empty SQL string skips the query and returns a DataSet with no tables.
			if (SQL.Length>0)
			{
				MyDM.SelectCommand = new System.Data.SqlClient.SqlCommand();
				MyDM.SelectCommand.Connection = conn;
				MyDM.SelectCommand.CommandType = System.Data.CommandType.Text;
				MyDM.SelectCommand.CommandText = SQL;
				if (parameters != null)
				{
					MyDM.SelectCommand.Parameters.AddRange(parameters);
				}
				try
				{
					conn.Open();
					MyDM.Fill (MyDS);
				}
				finally
				{
					conn.Close();
				}
			}
			return MyDS;
		}

	}
}
