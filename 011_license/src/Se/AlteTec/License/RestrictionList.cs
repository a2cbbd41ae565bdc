/*
 * Holds the restrictions of a license in a public ArrayList, so that XmlSerializer can fill it
 * using the element names set in LicenseData.XmlAttributeOverrides. The indexer and Count carry
 * XmlIgnore, so InnerList is the only member serialized.
 */
using System.Collections;
using System.Xml.Serialization;

namespace Se.AlteTec.License {
	public class RestrictionList {
		public ArrayList InnerList = new ArrayList();
		public RestrictionList() { }

		[XmlIgnore]
		public Restriction this[int i] {
			// The cast throws InvalidCastException if InnerList holds a non-Restriction.
			get { return (Restriction)InnerList[i]; }
			set { InnerList[i] = value; }
		}

		[XmlIgnore]
		public int Count {
			get { return InnerList.Count; }
		}

		public int Add(Restriction restriction) {
			return InnerList.Add(restriction);
		}
		public void Remove(Restriction restriction) {
			InnerList.Remove(restriction);
		}
		public void Insert(int index, Restriction restriction) {
			InnerList.Insert(index, restriction);
		}
	}
}
