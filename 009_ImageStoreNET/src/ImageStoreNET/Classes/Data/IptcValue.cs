/*
 * Holds one read-only IPTC value together with the ID and name of its key.
 */
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class IptcValue
	{
		private int _keyID;
		private string _keyName;
		private string _value;

		public int KeyID
		{
			get {return _keyID;}
		}	

		public string KeyName
		{
			get {return _keyName;}
		}	

		public string Value
		{
			get {return _value;}
		}

		public IptcValue(int keyId, string keyName, string value)
		{
			_keyID = keyId;
			_keyName = keyName;
			_value = value;
		}

		/// <summary>
		/// Returns only the value text, so printing or binding the object shows the value.
		/// </summary>
		public override string ToString()
		{
			return _value;
		}

	}
}
