using System;
using System.Collections;
using IIS.Metabase;

namespace Se.AlteTec.DirectoryServices.IIs
{
	/// <summary>
	/// A folder of a web site: the root, a virtual directory (IIsWebVirtualDir, with its own physical path) or a folder
	/// of its parent (IIsWebDirectory).
	/// </summary>
	public class IIsWebFolder
	{
		private IIsWebServer _webServer;
		private MetabaseKey _key;

		internal IIsWebFolder(IIsWebServer webServer, MetabaseKey key)
		{
			_webServer = webServer;
			_key = key;
		}

		public IIsWebServer WebServer
		{
			get { return _webServer; }
		}

		public string Name
		{
			get { return _key.Name; }
		}

		public string MetabasePath
		{
			get { return _key.Path; }
		}

		/// <summary>
		/// The path below the site, "/" for the root.
		/// </summary>
		public string VirtualPath
		{
			get
			{
				string rootPath = _webServer.RootVirtualDir._key.Path;
				return "/" + _key.Path.Substring(rootPath.Length).TrimStart('/');
			}
		}

		public string PhysicalPath
		{
			get
			{
				string path = _key["Path"];
				if (path == null && _key.Path.LastIndexOf('/') > 0)
				{
					MetabaseKey parent = MetabaseKey.Open(_key.Path.Substring(0, _key.Path.LastIndexOf('/')));
					path = System.IO.Path.Combine(new IIsWebFolder(_webServer, parent).PhysicalPath, Name);
				}
				return path;
			}
		}

		public IIsWebFolder[] WebFolders
		{
			get
			{
				ArrayList folders = new ArrayList();
				foreach (MetabaseKey key in _key.Children)
				{
					if (key.SchemaClassName == "IIsWebVirtualDir" || key.SchemaClassName == "IIsWebDirectory")
					{
						folders.Add(new IIsWebFolder(_webServer, key));
					}
				}
				return (IIsWebFolder[])folders.ToArray(typeof(IIsWebFolder));
			}
		}

		public bool IsApplication
		{
			get { return _key["AppRoot"] != null; }
		}

		/// <summary>
		/// Makes the folder the root of an application named name, run as mode says.
		/// </summary>
		public void CreateApplication(ApplicationRunningMode mode, string name)
		{
			_key["AppRoot"] = _key.Path;
			_key["AppIsolated"] = ((int)mode).ToString();
			_key["AppFriendlyName"] = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
