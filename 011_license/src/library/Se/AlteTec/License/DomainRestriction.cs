using System;
using System.Web;

namespace Se.AlteTec.License.RestrictionTypes
{
	/// <summary>
	/// Restriction - Restricts a license to a domain: the host name the site is called by
	/// (or, outside a web request, this machine's host name) must be the domain or one of its sub domains.
	/// </summary>
	public class DomainRestriction : Restriction
	{
		string _domain;

		/// <summary>
		/// Gets/sets the domain to restrict to
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("domain")]
		public string Domain
		{
			get
			{
				return _domain;
			}
			set
			{
				_domain = value == null ? null : value.Trim().ToLower();
			}
		}

		public override string Description
		{
			get
			{
				return "Restricts usage to the domain " + Domain;
			}
		}

		/// <summary>
		/// Gets the SignData
		/// WARNING: This data is used with the sign and hash value of the license
		/// </summary>
		public override string SignData
		{
			get
			{
				return this.GetType().Name + ":" + Domain;
			}
		}

		public override int RequiredLicenseVersion
		{
			get
			{
				return 1;
			}
		}

		public DomainRestriction()
		{
		}

		public DomainRestriction(string domain)
		{
			Domain = domain;
		}

		protected override void InternalValidate()
		{
			if (!IsValid)
			{
				throw new LicenseException("This license is restricted to the domain " + Domain);
			}
		}

		protected override void Setup()
		{
			if (Domain == null || Domain.Length == 0)
			{
				throw new LicenseException("Can't restrict to an empty domain");
			}
			string host = HttpContext.Current != null ? HttpContext.Current.Request.Url.Host : System.Net.Dns.GetHostName();
			host = host.ToLower();
			IsValid = host == Domain || host.EndsWith("." + Domain);
			base.Setup();
		}
	}
}
