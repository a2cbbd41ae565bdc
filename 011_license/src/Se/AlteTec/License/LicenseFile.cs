/*
 * Reads and writes a license file: an XML document with a Licenses element that holds several
 * LicenseData entries. It uses LicenseData's overrides so that restriction subclasses inside each
 * entry round-trip. Lookup is by license name, and SetLicense keeps names unique.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Se.AlteTec.License {
	public class LicenseFile {
		static XmlSerializer _serializer = null;
		/// <summary>
		/// Exposed to XML only through XMLLicenses.
		/// </summary>
		LicenseDataList Licenses = new LicenseDataList();
		public LicenseFile() { }

		/// <summary>
		/// Returns the first license whose Name matches, or null when none does.
		/// </summary>
		public LicenseData this[string licenseName] {
			get {
				foreach (LicenseData license in Licenses) {
					if (license.Name == licenseName)
						return license;
				}
				return null;
			}
		}

		/// <summary>
		/// Public only so XmlSerializer can read and write the list under the Licenses element.
		/// </summary>
		[XmlElement("Licenses")]
		[Obsolete("Only used by XMLSerialization")]
		public LicenseDataList XMLLicenses {
			get { return Licenses; }
			set { Licenses = value; }
		}

		static XmlSerializer Serializer {
			get {
				if (_serializer == null) {
					_serializer = new XmlSerializer(typeof(LicenseFile), LicenseData.XmlAttributeOverrides);
				}
				return _serializer;
			}
		}

		/// <summary>
		/// Opens the file read-only while letting other readers share it, and closes it even when
		/// deserializing throws.
		/// </summary>
		public static LicenseFile GetFromXmlFile(string path) {
			FileStream fs = null;
			try {
				fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				return Load(fs);
			} finally {
				if (fs != null)
					fs.Close();
			}
		}
		public static LicenseFile Load(Stream stream) {
			XmlReader xmlReader = null;
			try {
				// DTDs are prohibited, so a file containing a DOCTYPE makes reading fail.
				xmlReader = new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Prohibit };
				return (LicenseFile)Serializer.Deserialize(xmlReader);
			} finally {
				if (xmlReader != null)
					xmlReader.Close();
			}
		}

		public void SaveToXmlFile(string path) {
			XmlWriter writer = null;
			try {
				// FileMode.Create truncates any existing file at path.
				FileStream fs = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
				writer = new XmlTextWriter(fs, Encoding.UTF8);
				Serializer.Serialize(writer, this);
			} finally {
				if (writer != null)
					writer.Close();
			}
		}
		public string SaveToXmlString() {
			StringWriter stringWriter = new StringWriter();
			XmlWriter xmlWriter = new XmlTextWriter(stringWriter);

			Serializer.Serialize(xmlWriter, this);
			xmlWriter.Close();
			return stringWriter.ToString();
		}

		/// <summary>
		/// Removes every license with the same name and then appends the new one, so exactly one
		/// entry with that name remains, at the end. The i-- stops the loop from skipping the item
		/// that shifts into the removed slot.
		/// </summary>
		public void SetLicense(LicenseData license) {
			for (int i = 0; i < Licenses.Count; i++) {
				LicenseData existLicense = Licenses[i];
				if (existLicense.Name == license.Name) {
					Licenses.Remove(existLicense);
					i--;
				}
			}
			Licenses.Add(license);
		}
	}
}
