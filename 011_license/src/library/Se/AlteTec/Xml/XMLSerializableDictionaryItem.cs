/*
 * Holds one key/value pair, stored as XML attributes; LicenseData.SignData signs each pair as
 * "key=value&".
 */
using System.Xml.Serialization;

namespace Se.AlteTec.Xml {
	public class XMLSerializableDictionaryItem {
		[XmlAttribute("key")]
		public string Key;
		[XmlAttribute("value")]
		public string Value;

		public XMLSerializableDictionaryItem() { }
		public XMLSerializableDictionaryItem(string key, string value) {
			Key = key;
			Value = value;
		}
	}
}
