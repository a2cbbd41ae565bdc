/*
 * Reads user and group records from the EPiServer database, whose connection string comes from the
 * EPsConnection app setting. Each public method opens its own connection for one query. The
 * listing methods and UserExists go through the private GetDataSet, while GetEPiID reads a single
 * row through a data reader.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes
{
	/// <summary>
	/// Class handling access and manipulation of EPiServer data.
	/// </summary>
	public class EPiServerClass
	{
    private AppSettingsReader appSettingsReader = new AppSettingsReader();

    private string epiConnStr = "";

    private SqlConnection _epiServerConnection = null;

    private SqlConnection EpiServerConnection
    {
      get
      {
        if ( _epiServerConnection == null )
        {
          _epiServerConnection = new SqlConnection(epiConnStr);
        }
        return _epiServerConnection;
      }
    }
    public EPiServerClass()
		{
      // AppSettingsReader.GetValue throws when the key is missing, so construction fails without
      // that setting.
      this.epiConnStr = appSettingsReader.GetValue("EPsConnection", typeof(System.String)).ToString();
		}

		public System.Data.DataSet  GetEPiGroups()
		{
      return GetDataSet("exec netSidList @Type = -1, @Name = N'', @Builtin = 0", epiConnStr);
		}

		public System.Data.DataSet  GetEPiUsers()
		{
      return GetDataSet("exec netSidList @Type = -2, @Name = N'', @Builtin = 1", epiConnStr);
		}

		/// <summary>
		/// Returns -1 when no tblSID row has the given name; a null name is searched as the empty
		/// string.
		/// </summary>
		public int   GetEPiID(string name)
		{
			int id = -1;
			System.Data.SqlClient.SqlConnection  conn = new SqlConnection(epiConnStr);
			// Open sits outside the try, so a connection failure propagates unchanged. Errors in
			// the query itself are wrapped in an ApplicationException that carries the original as
			// its inner exception.
			conn.Open();
			try
			{
				SqlCommand command = new SqlCommand("SELECT pkID FROM tblSID WHERE tblSID.[Name] = @Name", conn);
				command.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar).Value = name != null ? name : "";
				Se.AlteTec.Data.SqlUtil su = new Se.AlteTec.Data.SqlUtil(command.ExecuteReader());
				if ( su.Read() )
				{
					id = su.GetInt32("pkID");
				}
			}
			catch (Exception ex)
			{
				string errorMessage = ex.Message;
				throw new ApplicationException("Exception getting ID for EPi user: " + errorMessage, ex );
			}
			finally
			{
				conn.Close();
			}
			return id;
		}

		public bool UserExists(string Name)
		{
			// With LIKE, a % or _ in Name acts as a pattern, so true means at least one name
			// matched that pattern.
			string sqlCommandStr = "SELECT * FROM tblSID WHERE tblSID.[Name] LIKE @Name";
			SqlParameter nameParameter = new SqlParameter("@Name", System.Data.SqlDbType.NVarChar);
			nameParameter.Value = Name != null ? Name : "";

			System.Data.DataSet ds = GetDataSet(sqlCommandStr, epiConnStr, nameParameter);

			if( ds.Tables[0].Rows.Count > 0 )
			{
				return true;
			}
			return false;
		}

    /// <summary>
    /// Because parameters is a params array, a call that passes none gets an empty array, which
    /// AddRange accepts.
    /// </summary>
    private System.Data.DataSet GetDataSet(string SQL, string ConnStr, params SqlParameter[] parameters)
		{
			System.Data.SqlClient.SqlConnection conn = new SqlConnection(ConnStr);
			System.Data.SqlClient.SqlDataAdapter MyDM = new System.Data.SqlClient.SqlDataAdapter();
			System.Data.DataSet MyDS = new System.Data.DataSet();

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
				conn.Open();
				MyDM.Fill (MyDS);
				conn.Close();
			}
			return MyDS;
		}
	}
}
