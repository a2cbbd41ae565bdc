using System;
using IIS.Metabase;

namespace Se.AlteTec.DirectoryServices.IIs
{
	/// <summary>
	/// A web site of IIS (the metabase key /LM/W3SVC/&lt;id&gt;): its name, bindings and folders.
	/// </summary>
	public class IIsWebServer
	{
		private IIsWebService _webService;
		private MetabaseKey _key;
		private IIsWebFolder _rootVirtualDir = null;

		internal IIsWebServer(IIsWebService webService, MetabaseKey key)
		{
			_webService = webService;
			_key = key;
		}

		public IIsWebService IIsWebService
		{
			get { return _webService; }
		}

		public int Id
		{
			get { return Int32.Parse(_key.Name); }
		}

		public string ServerComment
		{
			get { return _key["ServerComment"]; }
		}

		public ServerBinding[] ServerBindings
		{
			get
			{
				string bindings = _key["ServerBindings"];
				if (bindings == null || bindings.Length == 0)
				{
					return new ServerBinding[0];
				}
				string[] xs = bindings.Split(';');
				ServerBinding[] serverBindings = new ServerBinding[xs.Length];
				for (int i = 0; i < xs.Length; i++)
				{
					serverBindings[i] = ServerBinding.Parse(xs[i]);
				}
				return serverBindings;
			}
		}

		/// <summary>
		/// The host name of the first binding, null if it has none.
		/// </summary>
		public string DefaultHostname
		{
			get
			{
				ServerBinding[] bindings = ServerBindings;
				if (bindings.Length == 0 || bindings[0].HostName == null || bindings[0].HostName.Length == 0)
				{
					return null;
				}
				return bindings[0].HostName;
			}
		}

		public int DefaultPort
		{
			get
			{
				ServerBinding[] bindings = ServerBindings;
				return bindings.Length == 0 ? 80 : bindings[0].Port;
			}
		}

		public IIsWebFolder RootVirtualDir
		{
			get
			{
				if (_rootVirtualDir == null)
				{
					MetabaseKey root = MetabaseKey.Open(_key.Path + "/ROOT");
					if (root == null)
					{
						throw new ApplicationException("The web site " + ServerComment + " has no root folder");
					}
					_rootVirtualDir = new IIsWebFolder(this, root);
				}
				return _rootVirtualDir;
			}
		}

		/// <summary>
		/// Whether the site has the folder, named by its path below the root ("ImageVault" or "Parent/ImageVault").
		/// </summary>
		public bool WebFolderExists(string name)
		{
			return MetabaseKey.Open(RootVirtualDir.MetabasePath + "/" + name.Trim('/')) != null;
		}

		/// <summary>
		/// Creates the virtual directory name (below the root; its parent must exist) for physicalPath, or points the
		/// one that exists there.
		/// </summary>
		public IIsWebFolder CreateWebFolder(string name, string physicalPath)
		{
			name = name.Trim('/');
			string parentPath = RootVirtualDir.MetabasePath;
			int index = name.LastIndexOf('/');
			if (index != -1)
			{
				parentPath += "/" + name.Substring(0, index);
			}
			MetabaseKey parent = MetabaseKey.Open(parentPath);
			if (parent == null)
			{
				throw new ApplicationException("The web site " + ServerComment + " has no folder " + name.Substring(0, index));
			}
			MetabaseKey key = MetabaseKey.Open(RootVirtualDir.MetabasePath + "/" + name);
			if (key == null)
			{
				key = parent.AddChild(name.Substring(index + 1), "IIsWebVirtualDir");
			}
			key["Path"] = physicalPath;
			return new IIsWebFolder(this, key);
		}

		public override bool Equals(object obj)
		{
			IIsWebServer other = obj as IIsWebServer;
			return other != null && String.Compare(other._key.Path, _key.Path, true) == 0;
		}

		public override int GetHashCode()
		{
			return _key.Path.ToLower().GetHashCode();
		}

		public override string ToString()
		{
			return ServerComment;
		}
	}
}
