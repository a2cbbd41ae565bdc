/*
 * Cached record of one successful license check: the license name and the time after which it must
 * be checked again. Equality and hash code use only the name, so two records with different
 * Expires are equal.
 */
using System;

namespace Se.AlteTec.License {
	public struct LicenseValidation {
		/// <summary>
		/// Default value with a null name. It equals any record whose name is null.
		/// </summary>
		public static readonly LicenseValidation Empty = new LicenseValidation();
		public DateTime Expires;
		public string LicenseName;
		static TimeSpan IntervalBetweenLicenseChecks;

		public LicenseValidation(string licenseName) {
			LicenseName = licenseName;
			// The expiry is the construction time plus IntervalBetweenLicenseChecks.
			Expires = DateTime.Now.Add(IntervalBetweenLicenseChecks);
		}

		public override int GetHashCode() {
			if (LicenseName == null)
				return 0;
			return LicenseName.GetHashCode();
		}
		public static bool operator == (LicenseValidation a, LicenseValidation b) {
			return a.LicenseName == b.LicenseName;
		}
		public static bool operator !=(LicenseValidation a, LicenseValidation b) {
			return !(a == b);
		}
		public override bool Equals(object a) {
			return a is LicenseValidation && this == (LicenseValidation)a;
		}
	}
}
