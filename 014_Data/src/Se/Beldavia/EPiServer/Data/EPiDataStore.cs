/*
 * Reads users, groups, group memberships and user ID lists from the EPiServer database through
 * stored procedures. A shared instance is created lazily and uses the connection string read once
 * from EPConfig. Each query method builds a fresh SqlConnection, opens it, reads the rows into
 * EPiSid objects or an int array, and closes it in a finally block. The list-filling methods
 * append to a list the caller supplies and return true, because any failure is thrown rather than
 * reported as false.
 */
using System;
using System.Text;
using System.Configuration;
using System.Web;
using EPiServer;
using static EPiServer.Global;
using EPiServer.Core;
using EPiServer.Security;
using System.Data.SqlClient;
using Se.AlteTec.Data;

namespace Se.Beldavia.EPiServer.Data
{
	public class EPiDataStore
	{
#region Member Vars						
		private string EPiSqlConnectionString;					
		/// <summary>
		/// Shared instance, created on the first access to Instance; nothing resets it afterwards.
		/// </summary>
		private static EPiDataStore _instance=null;	
		private static System.Configuration.AppSettingsReader appSettingsReader = new System.Configuration.AppSettingsReader();    
	    private static string _ePsConnection = null;
#endregion

#region Constructor
		/// <summary>
		/// Lazily builds the shared store from EPsConnection, so the connection string used on the
		/// first call stays in use for the life of the process.
		/// </summary>
		public static EPiDataStore Instance {
			get {
				if (_instance==null) {
					_instance=new EPiDataStore(EPsConnection);
				}
				return _instance;
			}
		}

        /// <summary>
        /// Cached after the first read, so later changes to EPConfig.ConnectionString are not
        /// picked up.
        /// </summary>
        public static string EPsConnection
        {
            get
            {
                if (_ePsConnection == null)
                {
                    _ePsConnection = EPConfig.ConnectionString;
                }
                return _ePsConnection;
            }
        }


        /// <summary>
        /// Returns a new, unopened connection on every access, so each method reads it once into a
        /// local and closes that same object.
        /// </summary>
        private SqlConnection DBConnection
        {
            get
            {
                return new SqlConnection(EPiSqlConnectionString);
            }
        }


        public EPiDataStore(string epiSqlConnectionString)
		{
			this.EPiSqlConnectionString = epiSqlConnectionString;
		}
#endregion

		/// <summary>
		/// GetUsers and GetGroups differ only in the type code they pass to GetSids, and both pass
		/// an empty name filter.
		/// </summary>
		public bool GetUsers(EPiSidList users, int builtin) {
			return GetSids(users, -2, "", builtin);
		}

		public bool GetGroups(EPiSidList groups, int builtin) {
			return GetSids(groups, -1, "", builtin);
		}


        /// <summary>
        /// Rows are appended to sids without clearing it first, so calling twice with the same list
        /// duplicates the entries.
        /// </summary>
        public bool GetSids(EPiSidList sids, int type, string name, int builtin)
        {
            Boolean ret = false;
            SqlConnection cn = DBConnection;
            SqlCommand cmd = new SqlCommand("netSidList", cn);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@Type", type);
            cmd.Parameters.Add("@Name", name);
            cmd.Parameters.Add("@Builtin", builtin);
            try
            {
                cn.Open();
                SqlUtil result = new SqlUtil(cmd.ExecuteReader());
                while (result.Read())
                {
                    sids.Add(new EPiSid(result.GetInt32("SID"),
                        result.GetInt32("Type"),
                        result.GetString("name"),
                        result.GetString("Description"),
                        result.GetString("ADsPath"),
                        result.GetString("FirstName"),
                        result.GetString("LastName")));
                }

                // Reached only after every row was read; errors leave through the catch, so the
                // method either returns true or throws.
                ret = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cn.Close();
            }
            return ret;
        }

        /// <summary>
        /// Passes the name and builtin 1 to netSidList, then keeps the first row whose name matches
        /// ignoring case. For example, asking for "admin" returns a row named "ADMIN", while
        /// returned rows spelled differently are skipped. Returns null when nothing matches.
        /// </summary>
        public EPiSid GetSid(string name, int type)
        {
            EPiSidList sids = new EPiSidList();
            if (GetSids(sids, type, name, 1) && sids.Count > 0)
            {
                for (int i = 0; i < sids.Count; i++)
                {
                    if (sids[i].Name.ToUpper() == name.ToUpper())
                    {
                        return sids[i];
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Looks up by name alone through sp_iv_GetSid, and opens its connection from the static
        /// EPsConnection rather than from this instance's connection string. Only the first row is
        /// used, and null is returned when the procedure yields no rows.
        /// </summary>
        public EPiSid GetSid(string name)
        {
            SqlConnection dbCon = null;
            try
            {
                dbCon = new SqlConnection(EPsConnection);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            SqlUtil sd = null;
            EPiSid sid = null;
            try
            {
                dbCon.Open();
                SqlCommand cmd = new SqlCommand("sp_iv_GetSid", dbCon);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@name", name);
                sd = new SqlUtil(cmd.ExecuteReader());

                if (sd.Read())
                {
                    sid = new EPiSid(sd.GetInt32("SID"),
                        sd.GetInt32("type"),
                        sd.GetString("name"),
                        sd.GetString("description"),
                        sd.GetString("adspath"),
                        sd.GetString("firstname"),
                        sd.GetString("lastname"));


                }
            }
            catch (Exception ex)
            {
                string errorMsg = ex.Message;
                // Wraps any database failure in an ApplicationException that carries the requested
                // name, with the original exception kept as the inner exception.
                throw new ApplicationException("Exception in EPiDataStore.GetSid( string name: + " + name + " ): " + errorMsg, ex);
            }
            finally
            {
                // sd is still null when the failure happened before the reader was created, so it
                // is checked before closing.
                if (sd != null)
                {
                    sd.Close();
                }
                dbCon.Close();
            }
            return sid;
        }


        /// <summary>
        /// Returns true at once for a null or empty sids list and leaves members untouched.
        /// Otherwise all SIDs go in one call as a comma-separated string, so SIDs 3, 7 and 12
        /// become "3,7,12". The result rows are appended to members without clearing it.
        /// </summary>
        public bool GetSidMembers(EPiSidList sids, EPiSidList members)
        {
            Boolean ret = false;
            if (sids == null || sids.Count == 0)
            {
                return true;
            }

            SqlConnection cn = DBConnection;
            string sidList = "";
            foreach (EPiSid sid in sids)
            {
                if (sidList.Length > 0)
                {
                    sidList = sidList + ",";
                }
                sidList = sidList + sid.SID;
            }
            SqlCommand cmd = new SqlCommand("sp_iv_GetSidMembers", cn);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@sidList", sidList);
            try
            {
                cn.Open();
                SqlUtil result = new SqlUtil(cmd.ExecuteReader());
                while (result.Read())
                {
                    // Member rows carry their identifier in a pkID column, not in the SID column
                    // that netSidList returns.
                    members.Add(new EPiSid(result.GetInt32("pkID"),
                        result.GetInt32("Type"),
                        result.GetString("Name"),
                        result.GetString("Description"),
                        result.GetString("ADsPath"),
                    result.GetString("FirstName"),
                    result.GetString("LastName")));
                }
                result.Close();

                ret = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cn.Close();
            }
            return ret;
        }

        /// <summary>
        /// A null sid returns true before the Clear, so groups keeps whatever it held; otherwise
        /// groups is emptied and refilled from sp_iv_GetSidGroups.
        /// </summary>
        public bool GetSidGroups(EPiSid sid, EPiSidList groups)
        {
            Boolean ret = false;
            if (sid == null)
            {
                return true;
            }
            groups.Clear();

            SqlConnection cn = DBConnection;
            SqlCommand cmd = new SqlCommand("sp_iv_GetSidGroups", cn);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@id", sid.SID);
            try
            {
                cn.Open();
                SqlUtil result = new SqlUtil(cmd.ExecuteReader());
                while (result.Read())
                {
                    groups.Add(new EPiSid(result.GetInt32("pkID"),
                        result.GetInt32("Type"),
                        result.GetString("Name"),
                        result.GetString("Description"),
                        result.GetString("ADsPath"),
                        result.GetString("FirstName"),
                        result.GetString("LastName")));
                }
                result.Close();

                ret = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cn.Close();
            }
            return ret;
        }


        /// <summary>
        /// Passes the search string to sp_iv_GetUserIDs and returns one int per row as an array;
        /// failures are wrapped in an ApplicationException.
        /// </summary>
        public int[] GetUserIDs(string searchString)
        {
            int[] ret = null;
            SqlConnection cn = DBConnection;
            SqlCommand cmd = new SqlCommand("sp_iv_GetUserIDs", cn);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@searchString", searchString);
            SqlUtil su = null;
            try
            {
                cn.Open();
                su = new SqlUtil(cmd, true);
                // The array is sized from su.Count before any row is read, and the loop then fills
                // one slot per row.
                ret = new int[su.Count];
                int i = 0;
                while (su.Read())
                {
                    ret[i] = su.GetInt32(0, 0);
                    i++;
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Exception in EPiDataStore.GetUserIDs: " + ex.Message, ex);
            }
            finally
            {
                if (su != null)
                {
                    su.Close();
                }
                cn.Close();
            }
            return ret;
        }
	}
}
