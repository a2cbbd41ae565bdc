/*
 * Exception type used for every licensing failure in this library.
 */
using System;

namespace Se.AlteTec.License {
	public class LicenseException : ApplicationException {
		public LicenseException(string message, Exception innerException) : base (message, innerException) {}
		public LicenseException(string message) : base(message) {}
	}
}
