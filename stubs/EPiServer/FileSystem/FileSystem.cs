// Stand-in for EPiServer CMS 4.6/5 (not the real product): the unified file system. EPiServer 4: file-system
// handlers (IFileSystem) registered under a virtual folder, else the site's own files on disk. EPiServer 5: a
// virtual path provider that serves the site's files as UnifiedFile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Hosting;
using EPiServer.FileSystem.Handler;
using EPiServer.Security;

namespace EPiServer.FileSystem.Handler
{
	public interface IFileHandler
	{
		string Name { get; }
		DateTime Created { get; }
		DateTime Changed { get; }
		long Length { get; }
		bool IsArchived { get; }
		void Delete();
		void MoveTo(IDirectoryHandler dir);
		void Rename(string newName);
		Stream OpenRead();
		Stream OpenWrite();
	}

	public interface IDirectoryHandler
	{
		string Name { get; }
		IDirectoryHandler[] GetDirectories();
		IFileHandler[] GetFiles();
		void Delete();
		void Rename(string newName);
		void MoveTo(IDirectoryHandler dir);
		IDirectoryHandler CreateSubdirectory(string name);
		IFileHandler CreateFile(string name);
	}

	/// <summary>
	/// A file system mounted in the unified file system.
	/// </summary>
	public interface IFileSystem
	{
		void Init(HandlerConfiguration config);
		IDirectoryHandler GetRootDirectory();
		UnifiedSearchHitCollection Search(IDirectoryHandler dir, UnifiedSearchQuery query);
	}

	/// <summary>
	/// A handler that gives its own access list for what it holds.
	/// </summary>
	public interface ICustomAuthorization
	{
		AccessControlList GetACL();
	}

	/// <summary>
	/// The settings of a mounted file system.
	/// </summary>
	public class HandlerConfiguration
	{
		private readonly string _virtualPath;
		private readonly NameValueCollection _customSettings;

		public HandlerConfiguration(string virtualPath, NameValueCollection customSettings)
		{
			_virtualPath = virtualPath;
			_customSettings = customSettings ?? new NameValueCollection();
		}

		public string VirtualPath
		{
			get { return _virtualPath; }
		}

		public NameValueCollection CustomSettings
		{
			get { return _customSettings; }
		}
	}
}

namespace EPiServer.FileSystem
{
	public class UnifiedSearchQuery
	{
		public string Path { get; set; }

		public string Text { get; set; }
	}

	public class UnifiedSearchHitCollection : CollectionBase
	{
		public UnifiedFile this[int index]
		{
			get { return (UnifiedFile)List[index]; }
		}

		public int Add(UnifiedFile file)
		{
			return List.Add(file);
		}
	}

	/// <summary>
	/// A file of the unified file system: on disk, or given by a mounted handler.
	/// </summary>
	public class UnifiedFile
	{
		private readonly string _virtualPath;
		private readonly string _physicalPath;
		private readonly IFileHandler _handler;

		public UnifiedFile(string virtualPath, string physicalPath)
		{
			_virtualPath = virtualPath;
			_physicalPath = physicalPath;
		}

		public UnifiedFile(string virtualPath, IFileHandler handler)
		{
			_virtualPath = virtualPath;
			_handler = handler;
		}

		public string VirtualPath
		{
			get { return _virtualPath; }
		}

		public string Name
		{
			get { return _handler != null ? _handler.Name : System.IO.Path.GetFileName(_physicalPath); }
		}

		public long Length
		{
			get { return _handler != null ? _handler.Length : new FileInfo(_physicalPath).Length; }
		}

		public Stream OpenRead()
		{
			return _handler != null ? _handler.OpenRead() : File.OpenRead(_physicalPath);
		}
	}

	public class UnifiedFileSystem
	{
		private static readonly object _lock = new object();
		private static readonly SortedDictionary<string, IFileSystem> _mounted = new SortedDictionary<string, IFileSystem>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Mounts the file system under the virtual folder (e.g. /ImageVault/) and calls its Init.
		/// </summary>
		public static void Mount(string virtualPath, IFileSystem fileSystem, NameValueCollection customSettings)
		{
			virtualPath = ApplicationConfiguration.EnsureSlash(virtualPath);
			fileSystem.Init(new HandlerConfiguration(virtualPath, customSettings));
			lock (_lock)
			{
				_mounted[virtualPath] = fileSystem;
			}
		}

		/// <summary>
		/// The file at the virtual path (a site-relative URL, query ignored), or null when there is none.
		/// A file of a mounted handler is found by name, folder by folder, below its root; the handler's
		/// access list (ICustomAuthorization) must grant the access asked for.
		/// </summary>
		public static UnifiedFile GetFile(string virtualPath, AccessLevel access)
		{
			if (String.IsNullOrEmpty(virtualPath))
			{
				return null;
			}
			string path = virtualPath;
			int query = path.IndexOfAny(new char[] { '?', '#' });
			if (query >= 0)
			{
				path = path.Substring(0, query);
			}
			Uri absolute;
			if (Uri.TryCreate(path, UriKind.Absolute, out absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
			{
				path = absolute.AbsolutePath;
			}
			path = HttpUtility.UrlDecode(path);
			if (!path.StartsWith("/"))
			{
				return null;
			}
			string root = null;
			IFileSystem fileSystem = null;
			lock (_lock)
			{
				foreach (KeyValuePair<string, IFileSystem> pair in _mounted)
				{
					if (path.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase) && (root == null || pair.Key.Length > root.Length))
					{
						root = pair.Key;
						fileSystem = pair.Value;
					}
				}
			}
			if (fileSystem != null)
			{
				return FindInHandler(fileSystem, root, path, access);
			}
			string rootDir = Global.EPConfig.RootDir;
			if (!path.StartsWith(rootDir, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			string relative = path.Substring(rootDir.Length).Replace('/', System.IO.Path.DirectorySeparatorChar);
			if (relative.IndexOf("..") >= 0)
			{
				return null;
			}
			string physical = System.IO.Path.Combine(Global.BaseDirectory, relative);
			return File.Exists(physical) ? new UnifiedFile(path, physical) : null;
		}

		private static UnifiedFile FindInHandler(IFileSystem fileSystem, string root, string path, AccessLevel access)
		{
			string[] parts = path.Substring(root.Length).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
			{
				return null;
			}
			IDirectoryHandler dir = fileSystem.GetRootDirectory();
			for (int i = 0; i < parts.Length - 1 && dir != null; i++)
			{
				IDirectoryHandler next = null;
				foreach (IDirectoryHandler sub in dir.GetDirectories())
				{
					if (String.Compare(sub.Name, parts[i], true) == 0)
					{
						next = sub;
						break;
					}
				}
				dir = next;
			}
			if (dir == null)
			{
				return null;
			}
			ICustomAuthorization authorization = dir as ICustomAuthorization;
			if (authorization != null && !authorization.GetACL().QueryDistinctAccess(access))
			{
				return null;
			}
			foreach (IFileHandler file in dir.GetFiles())
			{
				if (String.Compare(file.Name, parts[parts.Length - 1], true) == 0)
				{
					return new UnifiedFile(path, file);
				}
			}
			return null;
		}
	}
}

namespace EPiServer.Web.Hosting
{
	/// <summary>
	/// A file the site's virtual path provider gives (EPiServer 5).
	/// </summary>
	public class UnifiedFile : VirtualFile
	{
		private readonly string _physicalPath;

		public UnifiedFile(string virtualPath, string physicalPath)
			: base(virtualPath)
		{
			_physicalPath = physicalPath;
		}

		public string LocalPath
		{
			get { return _physicalPath; }
		}

		public override Stream Open()
		{
			return File.OpenRead(_physicalPath);
		}
	}

	/// <summary>
	/// Serves the files of the site's folders as UnifiedFile; Register puts it in front of ASP.NET's provider.
	/// </summary>
	public class VirtualPathUnifiedProvider : VirtualPathProvider
	{
		public static void Register()
		{
			HostingEnvironment.RegisterVirtualPathProvider(new VirtualPathUnifiedProvider());
		}

		private static string Physical(string virtualPath)
		{
			try
			{
				string physical = HostingEnvironment.MapPath(VirtualPathUtility.ToAbsolute(virtualPath));
				return physical != null && File.Exists(physical) ? physical : null;
			}
			catch (HttpException)
			{
				return null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		public override bool FileExists(string virtualPath)
		{
			return Physical(virtualPath) != null || Previous.FileExists(virtualPath);
		}

		public override VirtualFile GetFile(string virtualPath)
		{
			string physical = Physical(virtualPath);
			return physical != null ? new UnifiedFile(virtualPath, physical) : Previous.GetFile(virtualPath);
		}
	}
}

namespace EPiServer.Web.Hosting.Versioning
{
	/// <summary>
	/// A file of a versioning file store (EPiServer 5).
	/// </summary>
	public interface IFileHandler
	{
		void Delete();
		void MoveTo(IDirectoryHandler dir);
		void Rename(string newName);
		Stream OpenRead();
		Stream OpenWrite();
	}

	/// <summary>
	/// A folder of a versioning file store (EPiServer 5).
	/// </summary>
	public interface IDirectoryHandler
	{
		IDirectoryHandler[] GetDirectories();
		IFileHandler[] GetFiles();
		void Delete();
		void Rename(string newName);
		void MoveTo(IDirectoryHandler dir);
		IDirectoryHandler CreateSubdirectory(string name);
		IFileHandler CreateFile(string name);
	}
}
