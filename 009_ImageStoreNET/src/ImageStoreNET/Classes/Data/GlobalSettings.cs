/*
 * Holds application-wide settings as a string table in one shared instance, which is created and
 * filled from DataFactory on first use. The typed properties read their values from the table; the
 * setters write changes back through DataFactory.
 */
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class GlobalSettings : HashtableString
	{
		private static GlobalSettings _instance = null;
		private const string KEY_NOTIFYBEFOREARCHIVEDAYS = "NotifyBeforeArchiveDays";

		public static GlobalSettings Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new GlobalSettings();
					DataFactory.Instance.GetGlobalSettings(ref _instance);
				}
				return _instance;
			}
		}

		public int NotifyBeforeArchiveDays
		{
			// Returns -1 when the key is missing or its value is not a number.
			get{ return(StringUtil.ToInt32(this[KEY_NOTIFYBEFOREARCHIVEDAYS], -1)); }
			set
			{
				// Writes through to the store only when the value changes; for example, setting 7
				// when the value is already 7 does nothing.
				if(NotifyBeforeArchiveDays != value)
				{
					this[KEY_NOTIFYBEFOREARCHIVEDAYS] = ""+value;
					DataFactory.Instance.SetGlobalSetting(KEY_NOTIFYBEFOREARCHIVEDAYS, this[KEY_NOTIFYBEFOREARCHIVEDAYS]);
				}
			}
		}

		private GlobalSettings() {}
	}
}
