// Stand-in for EPiServer CMS 4.6/5 (not the real product): a remote EPiServer site, whose address and login
// are the credentials of the web-service calls made to it.
using System;
using System.Net;

namespace EPiServer.WebServices
{
	[Serializable]
	public class RemoteSite : ICredentials
	{
		private string _userName;
		private string _password;
		private bool _isTrusted;

		public string Name { get; set; }

		public string Url { get; set; }

		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		/// <summary>
		/// A trusted site is sent the user name and password.
		/// </summary>
		public bool IsTrusted
		{
			get { return _isTrusted; }
			set { _isTrusted = value; }
		}

		/// <summary>
		/// Keeps the site, so that DataFactory.LookupRemoteSite finds it by name.
		/// </summary>
		public void Save()
		{
			DataFactory.Instance.SaveRemoteSite(this);
		}

		public NetworkCredential GetCredential(Uri uri, string authType)
		{
			if (!_isTrusted || _userName == null)
			{
				return null;
			}
			string user = _userName;
			string domain = "";
			int slash = user.IndexOf('\\');
			if (slash > 0)
			{
				domain = user.Substring(0, slash);
				user = user.Substring(slash + 1);
			}
			return new NetworkCredential(user, _password, domain);
		}
	}
}

namespace EPiServer.DataAbstraction
{
	/// <summary>
	/// The EPiServer 5 name of the remote site.
	/// </summary>
	[Serializable]
	public class RemoteSite : EPiServer.WebServices.RemoteSite
	{
	}
}
