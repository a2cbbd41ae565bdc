// Stand-in for EPiServer's licence library ElektroPost.Licensing (not the real product). This stand-in holds
// no key and accepts no licence: loading a licence always fails and every restriction refuses.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace ElektroPost.Licensing
{
	[Serializable]
	public class LicenseException : Exception
	{
		public LicenseException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// A signed licence file. Load always throws: nothing can be licensed with this stand-in.
	/// </summary>
	public class LicenseData
	{
		private readonly string _name;
		private readonly NameValueCollection _metaData = new NameValueCollection();
		private readonly ArrayList _restrictions = new ArrayList();

		private LicenseData(string name)
		{
			_name = name;
		}

		public static LicenseData Load(string file, string product, RSA publicKey)
		{
			throw new LicenseException("No valid " + product + " licence: the EPiServer stand-in accepts no licence (" + file + ")");
		}

		public string Name
		{
			get { return _name; }
		}

		public NameValueCollection MetaData
		{
			get { return _metaData; }
		}

		public IList Restrictions
		{
			get { return _restrictions; }
		}
	}

	public class Restriction
	{
		private readonly ArrayList _entries = new ArrayList();

		public IList Entries
		{
			get { return _entries; }
		}
	}

	/// <summary>
	/// A condition of a licence; Validate always refuses.
	/// </summary>
	public abstract class RestrictionEntry
	{
		public virtual void Validate()
		{
			throw new LicenseException(GetType().Name + " refused: the EPiServer stand-in accepts no licence");
		}
	}
}

namespace ElektroPost.Licensing.RestrictionTypes
{
	public class MACRestriction : RestrictionEntry
	{
	}

	public class IPRestriction : RestrictionEntry
	{
	}

	public class ValidToRestriction : RestrictionEntry
	{
	}
}
