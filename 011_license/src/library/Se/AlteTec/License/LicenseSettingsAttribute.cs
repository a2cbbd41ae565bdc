using System;

namespace Se.AlteTec.License
{
	/// <summary>
	/// Names, for the assembly that calls LicenseRuntime, the public key resource that signs its licenses,
	/// its default license name and its license file (relative to the application's base directory unless rooted).
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	public class LicenseSettingsAttribute : Attribute
	{
		string _publicKeyResource;
		string _licenseName;
		string _fileName;

		public LicenseSettingsAttribute(string publicKeyResource, string licenseName, string fileName)
		{
			_publicKeyResource = publicKeyResource;
			_licenseName = licenseName;
			_fileName = fileName;
		}

		public string PublicKeyResource
		{
			get { return _publicKeyResource; }
		}

		public string LicenseName
		{
			get { return _licenseName; }
		}

		public string FileName
		{
			get { return _fileName; }
		}
	}
}
