/*
 * Checks at run time that the calling program holds a valid license. The LicenseSettingsAttribute
 * on the calling assembly supplies the license file, the default license name and the public-key
 * resource. ValidateLicense then loads the named entry, rejects it if its version is newer than
 * this runtime supports, and calls LicenseData.Validate with the public key. A successful check is
 * cached per name in _licenseValidations and is repeated only once that entry's Expires time has
 * passed.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Se.AlteTec.License {
	public class LicenseRuntime {
		static DateTime _nextValidationTime = DateTime.Now;
		/// <summary>
		/// Maps a license name to the LicenseValidation of its last successful check.
		/// </summary>
		static Hashtable _licenseValidations = new Hashtable();
		static RSA _defaultPublicKey;
		/// <summary>
		/// The highest LicenseVersionNumber this runtime accepts.
		/// </summary>
		static int LicenseRuntimeVersion = 3;

		public static RSA DefaultPublicKey {
			get {
				if (_defaultPublicKey == null) {
					_defaultPublicKey = GetPublicKey(typeof(LicenseRuntime).Assembly, "Se.AlteTec.License.publicKey.xml");
				}
				return _defaultPublicKey;
			}
		}

		/// <summary>
		/// A null licenseName skips the cache lookup, so such calls always revalidate; the result
		/// is cached under the resolved name. GetCallingAssembly must be read here, in the public
		/// method, so that it names the caller's assembly rather than this one.
		/// </summary>
		public static void ValidateLicense(string licenseName) {
			LicenseValidation licenseValid = LicenseValidation.Empty;
			if (licenseName != null && _licenseValidations[licenseName] != null) {
				licenseValid = (LicenseValidation)_licenseValidations[licenseName];
			}
			if (licenseValid == LicenseValidation.Empty || licenseValid.Expires < DateTime.Now) {
				Assembly callingAssembly = Assembly.GetCallingAssembly();
				LicenseSettingsAttribute licenseSettings = GetLicenseSettingsAttribute(callingAssembly);
				Assembly licenseRuntimeAssembly = typeof(Se.AlteTec.License.LicenseRuntime).Assembly;
				RSA publicKey = GetPublicKey(licenseRuntimeAssembly, licenseSettings.PublicKeyResource);
				if (licenseName == null) {
					licenseName = licenseSettings.LicenseName;
				}
				LicenseData licenseData = GetLicenseData(licenseSettings.FileName, licenseName);
				// A license whose restrictions require a newer runtime is rejected before its
				// signature is checked.
				if (licenseData.LicenseVersionNumber > LicenseRuntimeVersion) {
					throw new LicenseException("License for " + licenseName + " is only valid for LicenseRuntime v" + licenseData.LicenseVersionNumber + ".0 or newer. (This application has LicenseRuntime v" + LicenseRuntimeVersion + ".0) Please update your " + licenseName + " software to the latest version.");
				}
				licenseData.Validate(publicKey);
				_licenseValidations[licenseName] = new LicenseValidation(licenseName);
			}
		}

		public static LicenseData GetLicenseData(string licenseName) {
			Assembly callingAssembly = Assembly.GetCallingAssembly();
			LicenseSettingsAttribute licenseSettings = GetLicenseSettingsAttribute(callingAssembly);
			Assembly licenseRuntimeAssembly = typeof(Se.AlteTec.License.LicenseRuntime).Assembly;
			RSA publicKey = GetPublicKey(licenseRuntimeAssembly, licenseSettings.PublicKeyResource);
			if (licenseName == null) {
				licenseName = licenseSettings.LicenseName;
			}
			return GetLicenseData(licenseSettings.FileName, licenseName);
		}

		static RSA GetPublicKey(Assembly assembly, string publicKeyResource) {
			string publicKey = null;
			if (publicKeyResource.StartsWith("file://")) {
				FileStream fs = new FileStream(publicKeyResource.Substring(7), FileMode.Open);
				StreamReader sr1 = new StreamReader(fs);
				publicKey = sr1.ReadToEnd();
				sr1.Close();
			} else {
				try {
					StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(publicKeyResource), true);
					publicKey = sr.ReadToEnd();
					sr.Close();
				} catch (Exception exception) {
					throw new LicenseException("Cannot get publicKey resource from assembly\nAssembly:" + assembly.FullName + "\npublicKeyResource:" + publicKeyResource + "\n", exception);
				}
			}

			CspParameters cspParams = new CspParameters();
			// Uses the machine key store rather than the user profile's.
			cspParams.Flags = CspProviderFlags.UseMachineKeyStore;

			RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);
			rsaKey.FromXmlString(publicKey);
			return rsaKey;
		}

		/// <summary>
		/// Returns null for a null assembly, and throws unless the assembly carries exactly one
		/// LicenseSettingsAttribute.
		/// </summary>
		static LicenseSettingsAttribute GetLicenseSettingsAttribute(Assembly assembly) {
			if (assembly == null)
				return null;
			object[] licenseSettingsArray = assembly.GetCustomAttributes(typeof(LicenseSettingsAttribute), false);
			if(licenseSettingsArray == null) {
				throw new LicenseException("The assembly is missing license information. Use the LicenseSettingsAttribute to define these.\nAssembly:" + assembly.FullName + "\n");
			}
			LicenseSettingsAttribute[] licenseSettingsArray2 = (LicenseSettingsAttribute[])licenseSettingsArray;
			if(licenseSettingsArray2.Length != 1) {
				throw new LicenseException("The assembly must have exactly one LicenseSettingsAttribute, this has " + licenseSettingsArray2.Length + ".\nAssembly:" + assembly.FullName + "\n");
			}
			return licenseSettingsArray2[0];
		}

		static LicenseData GetLicenseData(string licenseFileName, string licenseName) {
			// A relative name is appended to the application base directory, so "license.xml"
			// becomes BaseDirectory + "license.xml".
			if (!Path.IsPathRooted(licenseFileName)) {
				licenseFileName = AppDomain.CurrentDomain.BaseDirectory + licenseFileName;
			}
			FileInfo licenseFileInfo = new FileInfo(licenseFileName);
			if (!licenseFileInfo.Exists) {
				throw new LicenseException("License file " + licenseFileName + " for " + licenseName + " is missing");
			}
			LicenseFile licenseFile;
			try {
				// Any read or parse error is rethrown as a LicenseException naming the file and
				// the license.
				licenseFile = LicenseFile.GetFromXmlFile(licenseFileInfo.FullName);
			} catch (Exception exception) {
				throw new LicenseException("Error reading licenseFile " + licenseFileName + " for " + licenseName, exception);
			}
			LicenseData licenseData = licenseFile[licenseName];
			if (licenseData == null) {
				throw new LicenseException("No license found for " + licenseName + " in " + licenseFileName);
			}
			return licenseData;
		}
	}
}
