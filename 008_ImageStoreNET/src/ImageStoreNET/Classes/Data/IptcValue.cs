/*
 * Holds one IPTC metadata entry: a key id, a key name and a text value. All three are set once in
 * the constructor and are read-only afterwards. ToString returns only the value, so the entry can
 * be printed or bound as its text.
 */
namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Summary description for IptcValue.
    /// </summary>
    public class IptcValue
    {
        private int _keyID;
        public int KeyID
        {
            get { return _keyID; }
        }

        private string _keyName;
        public string KeyName
        {
            get{ return _keyName; }
        }

        private string _value;
        public string Value
        {
            get { return _value; }
        }

        public IptcValue(int keyId, string keyName, string value)
        {
            _keyID = keyId;
            _keyName = keyName;
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
