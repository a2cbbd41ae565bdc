/*
 * Describes one system configuration setting. Its id, name, type and group are fixed at
 * construction, while Value stays writable. Each translated property builds a lookup key from the
 * name or group on every read and passes it to TranslateClass.Translate, with the plain name or
 * group as the second argument.
 */
using System;

namespace ImageStoreNET.Classes.Data
{
    public class ImageVaultConfigurationSetting
    {
        private readonly int _id;
        private readonly string _name;
        private readonly ImageVaultSystemSettingTypes _type;
        private readonly string _group;

        public int ID
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string TranslatedName
        {
            get { return TranslateClass.Translate("/ImageStoreEPi/SystemConfiguration/ConfigurationValues/Settings/" + Name + "/Name", Name); }
        }

        public string Value { get; set; }

        public ImageVaultSystemSettingTypes Type
        {
            get { return _type; }
        }

        public string TranslatedDescription
        {
            // Unlike the name and group lookups, the description lookup passes an empty string as
            // its second argument.
            get { return TranslateClass.Translate("/ImageStoreEPi/SystemConfiguration/ConfigurationValues/Settings/" + Name + "/Description", ""); }
        }

        public string Group
        {
            get { return _group; }
        }

        public string TranslatedGroup
        {
            get { return TranslateClass.Translate("/ImageStoreEPi/SystemConfiguration/ConfigurationValues/Groups/" + Group, Group); }
        }

        public ImageVaultConfigurationSetting(int id, string name, string settingValue, int type, string groupName)
        {
            _id = id;
            _name = name;
            Value = settingValue;
            // An enum cast does not check the range, so any int is accepted as the setting type.
            _type = (ImageVaultSystemSettingTypes)type;
            _group = groupName;
        }
    }
}
