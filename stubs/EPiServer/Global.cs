// Stand-in for EPiServer CMS 4.6/5 (not the real product): the site-wide statics (Global, the site's application
// class, which starts the scheduler), the settings read from web.config (ApplicationConfiguration), page events and
// the base page classes.
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer
{
	/// <summary>
	/// The site-wide objects of EPiServer 4: settings, the page store and the translations. As the site's application
	/// class (Global.asax) it switches on the scheduled plug-ins of the settings and starts the scheduler, which runs
	/// the due scheduled jobs every SchedulerInterval.
	/// </summary>
	public class Global : HttpApplication
	{
		private static readonly TimeSpan SchedulerInterval = TimeSpan.FromSeconds(15);

		private static readonly object _schedulerLock = new object();
		private static Timer _scheduler;
		private static int _schedulerRunning;
		private static ApplicationConfiguration _config;

		public override void Init()
		{
			base.Init();
			lock (_schedulerLock)
			{
				if (_scheduler == null)
				{
					ScheduledJob.EnablePlugInsOfSettings();
					_scheduler = new Timer(RunDueJobs, null, SchedulerInterval, SchedulerInterval);
				}
			}
		}

		/// <summary>
		/// Runs the scheduled jobs that are due, unless the previous run is still going.
		/// </summary>
		private static void RunDueJobs(object state)
		{
			if (Interlocked.Exchange(ref _schedulerRunning, 1) == 1)
			{
				return;
			}
			try
			{
				ScheduledJob.ExecuteDueJobs();
			}
			catch (Exception)
			{
			}
			finally
			{
				Interlocked.Exchange(ref _schedulerRunning, 0);
			}
		}

		public static ApplicationConfiguration EPConfig
		{
			get
			{
				if (_config == null)
				{
					_config = new ApplicationConfiguration();
				}
				return _config;
			}
		}

		public static DataFactory EPDataFactory
		{
			get { return DataFactory.Instance; }
		}

		public static LanguageManager EPLang
		{
			get { return LanguageManager.Instance; }
		}

		/// <summary>
		/// The physical folder of the site, ending with a directory separator.
		/// </summary>
		public static string BaseDirectory
		{
			get
			{
				string dir = HttpRuntime.AppDomainAppPath;
				if (String.IsNullOrEmpty(dir))
				{
					dir = AppDomain.CurrentDomain.BaseDirectory;
				}
				if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					dir += Path.DirectorySeparatorChar;
				}
				return dir;
			}
		}
	}

	/// <summary>
	/// The site settings, read from the appSettings of web.config (EPs.. strings, EPn.. numbers, EPf.. flags).
	/// </summary>
	public class ApplicationConfiguration
	{
		public object this[string key]
		{
			get { return ConfigurationManager.AppSettings[key]; }
		}

		internal static string Setting(string key, string fallback)
		{
			string value = ConfigurationManager.AppSettings[key];
			return String.IsNullOrEmpty(value) ? fallback : value;
		}

		internal static string EnsureSlash(string path)
		{
			if (!path.EndsWith("/"))
			{
				path += "/";
			}
			return path;
		}

		/// <summary>
		/// The site's address, e.g. http://127.0.0.1:8080/ (setting EPsSiteUrl).
		/// </summary>
		public Uri SiteUrl
		{
			get
			{
				string url = Setting("EPsSiteUrl", null);
				if (url == null)
				{
					HttpContext context = HttpContext.Current;
					string host = "http://localhost";
					if (context != null)
					{
						try
						{
							host = context.Request.Url.GetLeftPart(UriPartial.Authority);
						}
						catch (HttpException)
						{
						}
					}
					url = host + VirtualRoot;
				}
				return new Uri(EnsureSlash(url));
			}
		}

		private static string VirtualRoot
		{
			get
			{
				string root = HttpRuntime.AppDomainAppVirtualPath;
				return EnsureSlash(String.IsNullOrEmpty(root) ? "/" : root);
			}
		}

		/// <summary>
		/// The virtual root of the site, ending with a slash (setting EPsRootDir, else the application path).
		/// </summary>
		public string RootDir
		{
			get { return EnsureSlash(Setting("EPsRootDir", VirtualRoot)); }
		}

		/// <summary>
		/// Scheme and authority of the site, without a slash at the end.
		/// </summary>
		public string HostUrl
		{
			get { return SiteUrl.GetLeftPart(UriPartial.Authority); }
		}

		/// <summary>
		/// The edit-mode folder, e.g. /edit/ (setting EPsEditDir, relative to the root).
		/// </summary>
		public string EditUrl
		{
			get { return EnsureSlash(RootDir + Setting("EPsEditDir", "edit").Trim('/')); }
		}

		public string SiteName
		{
			get { return Setting("EPsSiteName", "EPiServer"); }
		}

		public string ConnectionString
		{
			get
			{
				string value = Setting("EPsConnection", null);
				if (value == null)
				{
					ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings[Setting("EPsConnectionStringName", "EPiServerDB")];
					value = cs == null ? null : cs.ConnectionString;
				}
				return value;
			}
		}

		public bool EnableGlobalizationSupport
		{
			get { return String.Compare(Setting("EPfEnableGlobalizationSupport", "false"), "true", true) == 0; }
		}

		/// <summary>
		/// Names of the remote sites that get cache notifications (setting EPsCacheListeners, comma separated), or null.
		/// </summary>
		public string[] CacheListeners
		{
			get
			{
				string value = Setting("EPsCacheListeners", null);
				if (value == null)
				{
					return null;
				}
				return value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		/// <summary>
		/// Points System.Web.Mail at the SMTP server of setting EPsSmtpServer.
		/// </summary>
		public void InitSmtpServer()
		{
#pragma warning disable 618
			System.Web.Mail.SmtpMail.SmtpServer = Setting("EPsSmtpServer", "localhost");
#pragma warning restore 618
		}
	}

	public delegate void PageEventHandler(object sender, PageEventArgs e);

	public class PageEventArgs : EventArgs
	{
		private PageReference _pageLink;
		private PageReference _targetLink;
		private PageData _page;

		public PageEventArgs(PageReference pageLink, PageData page)
			: this(pageLink, page, null)
		{
		}

		public PageEventArgs(PageReference pageLink, PageData page, PageReference targetLink)
		{
			_pageLink = pageLink;
			_page = page;
			_targetLink = targetLink;
		}

		public PageReference PageLink
		{
			get { return _pageLink; }
			set { _pageLink = value; }
		}

		/// <summary>
		/// The new parent when a page is moved or copied.
		/// </summary>
		public PageReference TargetLink
		{
			get { return _targetLink; }
		}

		public PageData Page
		{
			get { return _page; }
		}

		/// <summary>
		/// Set by a handler of a ...ing event to stop the action.
		/// </summary>
		public bool Cancel { get; set; }

		public string CancelReason { get; set; }
	}

	/// <summary>
	/// A page that shows an EPiServer page: the page comes from the id in the query string (e.g. ?id=3 or ?id=3_7),
	/// else the start page (setting EPnStartPage).
	/// </summary>
	public class PageBase : Page
	{
		private PageData _currentPage;

		public virtual PageReference CurrentPageLink
		{
			get
			{
				PageReference link = PageReference.EmptyReference;
				if (Context != null)
				{
					link = PageReference.Parse(Request.QueryString["id"]);
				}
				if (!link.IsValue())
				{
					link = PageReference.StartPage;
				}
				return link;
			}
		}

		public virtual PageData CurrentPage
		{
			get
			{
				if (_currentPage == null)
				{
					PageReference link = CurrentPageLink;
					if (link.IsValue())
					{
						_currentPage = DataFactory.Instance.GetPage(link);
					}
				}
				return _currentPage;
			}
			set { _currentPage = value; }
		}
	}

	/// <summary>
	/// The base class of page templates.
	/// </summary>
	public class TemplatePage : PageBase
	{
	}
}
