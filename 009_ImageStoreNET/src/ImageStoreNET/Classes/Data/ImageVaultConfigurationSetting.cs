/*
 * Carries one system-setting row: a fixed ID, name, type and group, plus a Value.
 * UpdateDatabaseSetting in the handler overwrites Value after a successful write. The Translated
 * properties build a lookup path from the name or group and pass it to TranslateClass.Translate.
 */
using System;

namespace ImageStoreNET.Classes.Data
{
	public class ImageVaultConfigurationSetting
	{
		private int _iD;
		private string _name;
		private string _value;
		private ImageVaultSystemSettingTypes _type;
		private string _group;

		public int ID
		{
			get{return _iD;}
		}

		public string Name
		{
			get {return _name;}
		}

		public string TranslatedName
		{
			// The raw name is passed as the second argument; the description passes an empty
			// string instead.
			get {return TranslateClass.Translate("/ImageStoreEPi/SystemConfiguration/ConfigurationValues/Settings/" + this.Name + "/Name", this.Name);}
		}

		public string Value
		{
			get {return _value;}
			set {_value = value;}
		}

		public ImageVaultSystemSettingTypes Type
		{
			get {return _type;}
		}
		
		public string TranslatedDescription
		{
			get {return TranslateClass.Translate("/ImageStoreEPi/SystemConfiguration/ConfigurationValues/Settings/" + this.Name + "/Description", "");}
		}

		public string Group
		{
			get {return _group;}
		}

		public string TranslatedGroup
		{
			get {return TranslateClass.Translate("/ImageStoreEPi/SystemConfiguration/ConfigurationValues/Groups/" + this.Group, this.Group);}
		}

		public ImageVaultConfigurationSetting(int id, string name, string settingValue, int type, string groupName)
		{
			_iD = id;
			_name = name;
			_value = settingValue;
			// The integer is cast without a range check, so any stored number becomes a Type
			// value.
			_type = (ImageVaultSystemSettingTypes) type;
			_group = groupName;
		}
	}
}
