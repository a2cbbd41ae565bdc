using System;
using System.Collections;
using IIS.Metabase;

namespace Se.AlteTec.DirectoryServices.IIs
{
	/// <summary>
	/// The web service of IIS on a server (the metabase key /LM/W3SVC): its web sites.
	/// </summary>
	public class IIsWebService
	{
		public const string MetabasePath = "/LM/W3SVC";

		private string _serverName;

		public IIsWebService(string serverName)
		{
			_serverName = serverName;
		}

		public string ServerName
		{
			get { return _serverName; }
		}

		public IIsWebServer[] WebServers
		{
			get
			{
				ArrayList servers = new ArrayList();
				foreach (MetabaseKey key in Key.Children)
				{
					if (key.SchemaClassName == "IIsWebServer")
					{
						servers.Add(new IIsWebServer(this, key));
					}
				}
				return (IIsWebServer[])servers.ToArray(typeof(IIsWebServer));
			}
		}

		/// <summary>
		/// Creates a web site with the next free id, one binding and its root folder at physicalPath, run as an application.
		/// </summary>
		public IIsWebServer CreateNewSite(string serverComment, ServerBinding binding, string physicalPath)
		{
			MetabaseKey service = Key;
			int id = 1;
			foreach (MetabaseKey key in service.Children)
			{
				int used;
				if (Int32.TryParse(key.Name, out used) && used >= id)
				{
					id = used + 1;
				}
			}
			MetabaseKey site = service.AddChild(id.ToString(), "IIsWebServer");
			site["ServerComment"] = serverComment;
			site["ServerBindings"] = binding.ToString();

			IIsWebServer webServer = new IIsWebServer(this, site);
			MetabaseKey root = site.AddChild("ROOT", "IIsWebVirtualDir");
			root["Path"] = physicalPath;
			webServer.RootVirtualDir.CreateApplication(ApplicationRunningMode.ApplicationRunningAtIWAMUserAppPool, serverComment);
			return webServer;
		}

		private MetabaseKey Key
		{
			get
			{
				MetabaseKey key = MetabaseKey.Open(MetabasePath);
				if (key == null)
				{
					throw new ApplicationException("IIS on " + _serverName + " has no web service (" + MetabasePath + ")");
				}
				return key;
			}
		}
	}
}
