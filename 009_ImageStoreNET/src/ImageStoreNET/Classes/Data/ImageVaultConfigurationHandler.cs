/*
 * Reads settings by key from two sources: the application's configuration section first, then rows
 * from the system-settings tables. Those rows are loaded into in-memory hashtables keyed by name
 * and by ID. The constructor loads the section and then the rows, and all typed getters go through
 * the private string indexer. UpdateDatabaseSetting writes one value back through a stored
 * procedure and then patches the cached object. DatabaseSettings exposes those same cached objects
 * as a list, so updates show up there too.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.SqlClient;
using Se.AlteTec;
using Se.AlteTec.Data;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes.Data
{
	public class ImageVaultConfigurationHandler 
	{
		/// <summary>
		/// Set only after a full, successful load; DatabaseSettings uses it to retry loading when
		/// the constructor could not.
		/// </summary>
		private bool dbSettingsInitialized = false; 
		private ImageVaultConfigurationSection values = null; 
		private Hashtable _dBHash = null;
		private Hashtable _iDHash = null; 
		private ImageVaultConfigurationSettingList _databaseSettings = null; 

		private string this[string key]
		{
			get 
			{
				// A value present in the configuration section wins. The database row is consulted
				// only when the section is missing or yields null for the key. Unknown keys give
				// null.
				string val = (values == null ? null : values[key]);
				if (val == null)
				{
					ImageVaultConfigurationSetting setting = (ImageVaultConfigurationSetting) DBHash[key];
					if (setting != null)
					{
						val = setting.Value;
					}
				}
				return val;
			}
		}

		#region Properties

		private Hashtable DBHash
		{
			get 
			{
				if (_dBHash == null)
				{
					_dBHash = new Hashtable();
				}
				return _dBHash;
			}
		}

		private Hashtable IDHash
		{
			get 
			{
				if (_iDHash == null)
				{
					_iDHash = new Hashtable();
				}
				return _iDHash;
			}
		}

		public ImageVaultConfigurationSettingList DatabaseSettings
		{
			get
			{
				// Built once and cached; entries follow the hashtable's enumeration order, not the
				// database order.
				if (_databaseSettings == null)
				{
					if (!dbSettingsInitialized)
					{
						InitDBSettings();
					}
					_databaseSettings = new ImageVaultConfigurationSettingList();
					SortedList newList = new SortedList(DBHash.Count);
					foreach (ImageVaultConfigurationSetting setting in DBHash.Values)
					{
						_databaseSettings.Add(setting);
					}
				}
				return _databaseSettings;
			}
		}

		#endregion

		public ImageVaultConfigurationHandler()
		{
			this.values = System.Configuration.ConfigurationManager.GetSection("se.beldavia.epiServer.extensions/imageVault") as ImageVaultConfigurationSection;
			InitDBSettings();
		}

		private void InitDBSettings()
		{
			// Without a section nothing is loaded and the connection string is not read. The
			// hashtables stay empty, so every lookup returns null.
			string connStr = (values == null ? null : DataFactory.ImageVaultConnStr);
			if (connStr != null)
			{
				SqlConnection conn = new SqlConnection(connStr);
				SqlUtil reader = null;
				// Both tables are emptied before reading, so a reload replaces rather than merges
				// rows.
				DBHash.Clear();
				IDHash.Clear();
				try
				{
					SqlCommand cmd = conn.CreateCommand();
					string selectStmt = "select systemSetting_id as id, settingName as name, settingValue as value, type as type, is_systemsettinggroups.name as groupname from is_systemsettings inner join is_systemsettingtypes on is_systemsettingtypes.systemSettingType_id = is_systemsettings.systemSettingType_id left join is_systemsettinggroups on is_systemsettinggroups.systemsettinggroup_id = is_systemsettings.systemsettinggroup_id";
					cmd.CommandText = selectStmt;
					conn.Open();
					reader = new SqlUtil(cmd.ExecuteReader());
					while (reader.Read())
					{
						ImageVaultConfigurationSetting setting = new ImageVaultConfigurationSetting(
							reader.GetInt32("id"),
							reader.GetString("name"),
							reader.GetString("value"),
							reader.GetInt32("type"),
							reader.GetString("groupname")
							);

						// Hashtable.Add throws on a repeated name or ID. The catch below turns
						// that into an ApplicationException, and dbSettingsInitialized stays
						// false.
						DBHash.Add(setting.Name, setting);
						IDHash.Add(setting.ID, setting);
					}
					cmd.Dispose();
					dbSettingsInitialized = true;
				}
				catch (Exception e)
				{
					string message = e.Message;
					throw new ApplicationException("Exception in ImageVaultConfigurationHandler.InitDBSettings: " + message, e);
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
					conn.Close();
				}
			}
		}


		public bool UpdateDatabaseSetting(int id, string val)
		{
			// Only IDs loaded earlier can be updated; an unknown ID returns false without touching
			// the database.
			ImageVaultConfigurationSetting setting = (ImageVaultConfigurationSetting) IDHash[id];
			if (setting == null)
			{
				return false;
			}

			SqlConnection conn = new SqlConnection(DataFactory.ImageVaultConnStr);
			bool success = false;

			try
			{
				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.CommandText = "spUpdateDatabaseSetting";
				cmd.Parameters.Add("@systemSetting_id", id);

				// A null value is stored as database NULL.
				if (val == null)
				{
					cmd.Parameters.Add("@settingValue", System.DBNull.Value);
				}
				else
				{
					cmd.Parameters.Add("@settingValue", val);
				}

				conn.Open();
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				// The cached object changes only after the procedure ran without error, so memory
				// follows the database. Failures throw rather than return false.
				setting.Value = val;
				success = true;
			}
			catch (Exception e)
			{
				string message = e.Message;
				throw new ApplicationException("Exception in ConfigurationSectionReader.UpdateDatabaseSetting: " + message, e);
			}
			finally
			{
				conn.Close();
				conn.Dispose(); 
			}

			return success;
		}

		public bool GetBool(string key)
		{
			string val = this[key];
			// Case-insensitive match on 'true' only: 'TRUE' gives true, while '1', 'yes' or a
			// missing key give false.
			return (val != null && val.ToLower().Equals("true"));
		}

		public bool GetBool(string key, bool defaultValue)
		{
			string val = this[key];
			// The default applies only when the key is missing; a present value other than 'true'
			// still gives false.
			return val != null ? val.ToLower().Equals("true") : defaultValue;
		}

		public string GetString(string key)
		{
			return GetString(key, null); 
		}

		public string GetString(string key, string defaultValue)
		{
			string val = this[key];
			if (val != null)
			{
				return (val); 
			}
			return defaultValue;
		}

		public int GetInt(string key)
		{
			return GetInt(key, 0); 
		}

		public int GetInt(string key, int defaultValue)
		{
			// Parsing and the fallback to defaultValue are left to StringUtil.ToInt32.
			return StringUtil.ToInt32(this[key], defaultValue); 
		}

		public short GetInt16(string key)
		{
			return GetInt16(key, (short)0);
		}

		public short GetInt16(string key, short defaultValue)
		{
			return StringUtil.ToInt16(this[key], defaultValue); 
		}

	}
}
