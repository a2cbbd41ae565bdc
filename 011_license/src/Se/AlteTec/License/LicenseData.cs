/*
 * Holds one license's name, id, version, metadata and restrictions, and signs or checks an RSA
 * signature over them. Signing and checking both hash the same text, built by SignData from the
 * fields in a fixed order, so any field changed after GenerateSignature makes ValidateSignature
 * fail. The static XmlAttributeOverrides map the restriction subclasses to element names; this
 * file's serializer uses them, and so does the one in LicenseFile, so both read and write the same
 * restriction elements.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Se.AlteTec.License.RestrictionTypes;
using Se.AlteTec.Xml;

namespace Se.AlteTec.License {
	/// <summary>
	/// One license entry. Validate must see SignHash as set by GenerateSignature, or as loaded from
	/// XML, before it is called.
	/// </summary>
	public class LicenseData {
		/// <summary>
		/// Built on first use by XmlAttributeOverrides and shared with LicenseFile's serializer.
		/// </summary>
		static XmlAttributeOverrides _xmlAttributeOverrides = null;
		/// <summary>
		/// Constructing an XmlSerializer with overrides builds a new serialization assembly each
		/// time, so one instance is kept.
		/// </summary>
		static XmlSerializer _serializer = null;

		[XmlAttribute("name")]
		public string Name;
		[XmlAttribute("licenseId")]
		public int LicenseId = -1;
		/// <summary>
		/// Starts at 1, and LicenseVersionNumber's getter can only raise it.
		/// </summary>
		int _licenseVersionNumber = 1;
		XMLSerializableDictionary _metaData = new XMLSerializableDictionary();
		RestrictionList _restrictions = new RestrictionList();
		/// <summary>
		/// Base64 form of the RSA signature; empty until GenerateSignature runs or XML fills it.
		/// </summary>
		public string SignHash;

		public LicenseData() { }

		/// <summary>
		/// Checks the signature before any restriction. Only a LicenseException is rewrapped, with
		/// the license name added; other exceptions pass through unchanged.
		/// </summary>
		public void Validate(RSA publicKey) {
			try {
				ValidateSignature(publicKey);
				for (int i = 0; i < Restrictions.Count; i++) {
					Restriction restriction = Restrictions[i];
					restriction.Validate();
				}
			} catch (LicenseException exception) {
				throw new LicenseException("Error validating license for " + Name + ". " + exception.Message);
			}
		}

		/// <summary>
		/// Throws a LicenseException when the signature does not match the current SignDataHash.
		/// Both sides must use SHA1, as GenerateSignature does.
		/// </summary>
		public void ValidateSignature(RSA publicKey) {
			RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(publicKey);
			deformatter.SetHashAlgorithm("SHA1");

			byte[] hashValue = Convert.FromBase64String(SignHash);
			byte[] data = SignDataHash;
			if (!deformatter.VerifySignature(data, hashValue)) {
				throw new LicenseException("The signature of the license is not valid");
			}
		}

		/// <summary>
		/// Call this only after every signed field is final, because later edits change
		/// SignDataHash.
		/// </summary>
		public void GenerateSignature(RSA key) {
			RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(key);
			formatter.SetHashAlgorithm("SHA1");

			byte[] data = SignDataHash;
			byte[] signedHashValue = formatter.CreateSignature(data);
			SignHash = Convert.ToBase64String(signedHashValue);
		}

		/// <summary>
		/// Reading this raises the stored value to the highest RequiredLicenseVersion among the
		/// restrictions, and that value is kept. For example, a stored 1 with restrictions needing
		/// 2 and 3 returns 3. The returned value is also what gets serialized and signed.
		/// </summary>
		[XmlAttribute("licenseVersionNumber")]
		public int LicenseVersionNumber {
			get {
				for (int i = 0; i < Restrictions.Count; i++) {
					Restriction restriction = Restrictions[i];
					_licenseVersionNumber = Math.Max(_licenseVersionNumber, restriction.RequiredLicenseVersion);
				}
				return _licenseVersionNumber;
			}
			set { _licenseVersionNumber = value; }
		}

		public XMLSerializableDictionary MetaData {
			get { return _metaData;	}
			set { _metaData = value; }
		}

		public RestrictionList Restrictions {
			get { return _restrictions; }
			set { _restrictions = value; }
		}

		/// <summary>
		/// Joins the signed fields in this order: Name, then "&amp;id&amp;" if LicenseId is above
		/// 0, then "&amp;version&amp;" if the version is above 1, then "key=value&amp;" for each
		/// metadata item and "restrictionData&amp;" for each restriction. Name "A" with id 5,
		/// version 1 and nothing else gives "A&amp;5&amp;". Reordering the collections changes the
		/// hash.
		/// </summary>
		private string SignData {
			get {
				string data = Name;
				if (LicenseId > 0)
					data += "&" + LicenseId + "&";
				if (LicenseVersionNumber > 1)
					data += "&" + LicenseVersionNumber + "&";

				for (int i = 0; i < MetaData.Count; i++) {
					XMLSerializableDictionaryItem item = MetaData[i];
					data += item.Key + "=" + item.Value + "&";
				}

				for (int i = 0; i < Restrictions.Count; i++) {
					Restriction restriction = Restrictions[i];
					data += restriction.SignData + "&";
				}

				return data;
			}
		}

		/// <summary>
		/// UTF-8 bytes of SignData, hashed with SHA1. The signing formatter and the verifying
		/// deformatter both receive this hash.
		/// </summary>
		public byte[] SignDataHash {
			get {
				SHA1Managed sha1 = new SHA1Managed();
				byte[] data = Encoding.UTF8.GetBytes(SignData);
				return sha1.ComputeHash(data);
			}
		}

		/// <summary>
		/// Replaces RestrictionList.InnerList's element mapping, so that each restriction subclass
		/// is written and read under its own element name. A subclass missing here cannot be
		/// serialized inside a RestrictionList.
		/// </summary>
		internal static XmlAttributeOverrides XmlAttributeOverrides {
			get {
				if (_xmlAttributeOverrides == null) {
					XmlAttributes restrictionTypes = new XmlAttributes();
					restrictionTypes.XmlElements.Add(new XmlElementAttribute("IPAddressRestriction", typeof(IPAddressRestriction)));
					restrictionTypes.XmlElements.Add(new XmlElementAttribute("MACRestriction", typeof(MACRestriction)));
					restrictionTypes.XmlElements.Add(new XmlElementAttribute("ValidToRestriction", typeof(ValidToRestriction)));
					restrictionTypes.XmlElements.Add(new XmlElementAttribute("DomainRestriction", typeof(DomainRestriction)));
					restrictionTypes.XmlElements.Add(new XmlElementAttribute("DeveloperRestriction", typeof(DeveloperRestriction)));
					restrictionTypes.XmlElements.Add(new XmlElementAttribute("DemoRestriction", typeof(DemoRestriction)));

					_xmlAttributeOverrides = new XmlAttributeOverrides();
					_xmlAttributeOverrides.Add(typeof(RestrictionList), "InnerList", restrictionTypes);
				}

				return _xmlAttributeOverrides;
			}
		}

		static XmlSerializer Serializer {
			get {
				if (_serializer == null) {
					_serializer = new XmlSerializer(typeof(LicenseData), XmlAttributeOverrides);
				}
				return _serializer;
			}
		}

		/// <summary>
		/// True if any restriction is a DeveloperRestriction.
		/// </summary>
		public bool IsDeveloperLicense {
			get {
				for (int i = 0; i < Restrictions.Count; i++) {
					Restriction restriction = Restrictions[i];
					if (restriction is DeveloperRestriction)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// True if any restriction is a DemoRestriction.
		/// </summary>
		public bool IsDemoLicense {
			get {
				for (int i = 0; i < Restrictions.Count; i++) {
					Restriction restriction = Restrictions[i];
					if (restriction is DemoRestriction)
						return true;
				}
				return false;
			}
		}

		public string SaveToXmlString() {
			StringWriter stringWriter = new StringWriter();
			XmlWriter xmlWriter = new XmlTextWriter(stringWriter);
						
			Serializer.Serialize(xmlWriter, this);
			xmlWriter.Close();
			return stringWriter.ToString();
		}

		public static LicenseData LoadFromXml(string xml) {
			StringReader stringReader = new StringReader(xml);
			// DTDs are prohibited, so input containing a DOCTYPE makes reading fail.
			XmlReader xmlReader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit };

			LicenseData data = (LicenseData)Serializer.Deserialize(xmlReader);
			xmlReader.Close();
			return data;
		}
	}
	/// <summary>
	/// Typed collection of LicenseData. The CollectionBase hooks reject any value of another type
	/// with an ArgumentException.
	/// </summary>
	public class LicenseDataList : CollectionBase {
		public LicenseDataList() { }

		public LicenseData this[int i] {
			get { return (LicenseData)List[i]; }
			set { List[i] = value; }
		}
		public int Add(LicenseData licenseData) {
			return List.Add(licenseData);
		}
		public void Remove(LicenseData licenseData) {
			List.Remove(licenseData);
		}
		/// <summary>
		/// Compares by reference, not by name, and returns -1 when the object is not in the list.
		/// </summary>
		public int GetIndex(LicenseData licenseData) {
			for (int i = 0; i < Count; i++)
				if (this[i] == licenseData)
					return i;
			return -1;
		}
		public void Insert(int index, LicenseData licenseData) {
			List.Insert(index, licenseData);
		}
		protected override void OnInsert(int index, object value) {
			if (!(value is LicenseData))
				throw new ArgumentException("value must be of type LicenseData.", "value");
		}
		protected override void OnRemove(int index, object value) {
			if (!(value is LicenseData))
				throw new ArgumentException("value must be of type LicenseData.", "value");
		}
		protected override void OnSet(int index, object oldValue, object newValue) {
			if (!(newValue is LicenseData))
				throw new ArgumentException("newValue must be of type LicenseData.", "newValue");
		}
		protected override void OnValidate(object value) {
			if (!(value is LicenseData))
				throw new ArgumentException("value must be of type LicenseData.");
		}
	}
}
