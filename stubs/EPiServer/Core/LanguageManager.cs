// Stand-in for EPiServer CMS 4.6/5 (not the real product): translations read from the language XML files in the
// site's lang/ folder (<languages><language name="English" id="en"><a><b>text</b></a></language></languages>,
// key "/a/b"), the current UI language, and the languages of the site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Xml;

namespace EPiServer.Core
{
	public class LanguageManager
	{
		private static readonly LanguageManager _instance = new LanguageManager();

		private readonly object _lock = new object();
		private Dictionary<string, Dictionary<string, string>> _texts;
		private List<string[]> _languages;
		private string _loadedFrom;

		public static LanguageManager Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// The folder the language files are read from: setting EPsLanguagePath, else lang/ in the site.
		/// </summary>
		public string Directory
		{
			get
			{
				string path = ApplicationConfiguration.Setting("EPsLanguagePath", "lang");
				return Path.IsPathRooted(path) ? path : Path.Combine(Global.BaseDirectory, path);
			}
		}

		/// <summary>
		/// The text of the key in the current UI language, or a "missing text" note.
		/// </summary>
		public string Translate(string key)
		{
			return Translate(key, LanguageContext.Current.CurrentUILanguageID);
		}

		public string Translate(string key, string language)
		{
			string text = Lookup(key, language);
			if (text == null)
			{
				return "[Missing text '" + key + "' for '" + LanguageName(language) + "']";
			}
			return text;
		}

		public string TranslateFallback(string key, string fallback)
		{
			return TranslateFallback(key, fallback, LanguageContext.Current.CurrentUILanguageID);
		}

		public string TranslateFallback(string key, string fallback, string language)
		{
			string text = Lookup(key, language);
			return text == null ? fallback : text;
		}

		/// <summary>
		/// Name and id of each language the files hold, in the order first met.
		/// </summary>
		internal List<string[]> Languages
		{
			get
			{
				Load();
				return _languages;
			}
		}

		private string LanguageName(string language)
		{
			foreach (string[] pair in Languages)
			{
				if (String.Compare(pair[1], language, true) == 0)
				{
					return pair[0];
				}
			}
			return language;
		}

		private string Lookup(string key, string language)
		{
			if (key == null)
			{
				return null;
			}
			Load();
			key = key.Trim().TrimEnd('/').ToLowerInvariant();
			if (!key.StartsWith("/"))
			{
				key = "/" + key;
			}
			string[] tries = new string[] { language, ApplicationConfiguration.Setting("EPsLanguage", "en"), "en" };
			foreach (string lang in tries)
			{
				Dictionary<string, string> texts;
				string text;
				if (lang != null && _texts.TryGetValue(lang.ToLowerInvariant(), out texts) && texts.TryGetValue(key, out text))
				{
					return text;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads all *.xml files of the folder, again when the folder setting has changed.
		/// </summary>
		private void Load()
		{
			string dir = Directory;
			lock (_lock)
			{
				if (_texts != null && _loadedFrom == dir)
				{
					return;
				}
				Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();
				List<string[]> languages = new List<string[]>();
				if (System.IO.Directory.Exists(dir))
				{
					string[] files = System.IO.Directory.GetFiles(dir, "*.xml");
					Array.Sort(files);
					foreach (string file in files)
					{
						XmlDocument doc = new XmlDocument();
						try
						{
							doc.Load(file);
						}
						catch (XmlException)
						{
							continue;
						}
						foreach (XmlElement language in doc.SelectNodes("/languages/language"))
						{
							string id = language.GetAttribute("id").ToLowerInvariant();
							if (id.Length == 0)
							{
								continue;
							}
							Dictionary<string, string> table;
							if (!texts.TryGetValue(id, out table))
							{
								table = new Dictionary<string, string>();
								texts[id] = table;
								languages.Add(new string[] { language.GetAttribute("name"), id });
							}
							Collect(language, "", table);
						}
					}
				}
				_texts = texts;
				_languages = languages;
				_loadedFrom = dir;
			}
		}

		private static void Collect(XmlElement parent, string path, Dictionary<string, string> table)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null)
				{
					continue;
				}
				string key = path + "/" + element.LocalName.ToLowerInvariant();
				bool hasElements = false;
				foreach (XmlNode child in element.ChildNodes)
				{
					if (child is XmlElement)
					{
						hasElements = true;
						break;
					}
				}
				if (hasElements)
				{
					Collect(element, key, table);
				}
				else
				{
					table[key] = element.InnerText;
				}
			}
		}
	}

	/// <summary>
	/// The languages of the current request (or thread).
	/// </summary>
	public class LanguageContext
	{
		private const string ItemKey = "EPiServer.LanguageContext";

		[ThreadStatic]
		private static LanguageContext _threadContext;

		private string _uiLanguageId;

		public static LanguageContext Current
		{
			get
			{
				HttpContext http = HttpContext.Current;
				if (http != null)
				{
					LanguageContext context = http.Items[ItemKey] as LanguageContext;
					if (context == null)
					{
						context = new LanguageContext();
						http.Items[ItemKey] = context;
					}
					return context;
				}
				if (_threadContext == null)
				{
					_threadContext = new LanguageContext();
				}
				return _threadContext;
			}
		}

		/// <summary>
		/// The language id of the user interface: set, else the two-letter name of the thread's UI culture when
		/// a language file holds it, else setting EPsLanguage, else "en".
		/// </summary>
		public string CurrentUILanguageID
		{
			get
			{
				if (_uiLanguageId != null)
				{
					return _uiLanguageId;
				}
				string culture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
				foreach (string[] pair in LanguageManager.Instance.Languages)
				{
					if (String.Compare(pair[1], culture, true) == 0)
					{
						return pair[1];
					}
				}
				return ApplicationConfiguration.Setting("EPsLanguage", "en");
			}
			set { _uiLanguageId = value; }
		}
	}
}

namespace EPiServer.Globalization
{
	using EPiServer.Core;

	/// <summary>
	/// The culture of content (formats, dates): the thread's CurrentCulture.
	/// </summary>
	public class SystemLanguage
	{
		private static readonly SystemLanguage _instance = new SystemLanguage();

		public static SystemLanguage Instance
		{
			get { return _instance; }
		}

		public virtual void SetCulture(string name)
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(name);
		}
	}

	/// <summary>
	/// The culture of the user interface: the thread's CurrentUICulture and the translation language.
	/// </summary>
	public class UserInterfaceLanguage
	{
		private static readonly UserInterfaceLanguage _instance = new UserInterfaceLanguage();

		public static UserInterfaceLanguage Instance
		{
			get { return _instance; }
		}

		public virtual void SetCulture(string name)
		{
			CultureInfo culture = CultureInfo.GetCultureInfo(name);
			Thread.CurrentThread.CurrentUICulture = culture;
			LanguageContext.Current.CurrentUILanguageID = culture.TwoLetterISOLanguageName;
		}
	}
}

namespace EPiServer.DataAbstraction
{
	using EPiServer.Core;

	/// <summary>
	/// A language of the site: one for each language the language files hold.
	/// </summary>
	public class LanguageBranch
	{
		private readonly string _name;
		private readonly string _languageId;

		public LanguageBranch(string name, string languageId)
		{
			_name = name;
			_languageId = languageId;
		}

		public string Name
		{
			get { return _name; }
		}

		public string LanguageID
		{
			get { return _languageId; }
		}

		public CultureInfo Culture
		{
			get { return CultureInfo.GetCultureInfo(_languageId); }
		}

		public static LanguageBranchCollection List(bool enabledOnly)
		{
			LanguageBranchCollection list = new LanguageBranchCollection();
			foreach (string[] pair in LanguageManager.Instance.Languages)
			{
				list.Add(new LanguageBranch(pair[0].Length > 0 ? pair[0] : pair[1], pair[1]));
			}
			return list;
		}

		public static LanguageBranchCollection ListEnabled()
		{
			return List(true);
		}
	}

	public class LanguageBranchCollection : CollectionBase
	{
		public LanguageBranch this[int index]
		{
			get { return (LanguageBranch)List[index]; }
		}

		public int Add(LanguageBranch branch)
		{
			return List.Add(branch);
		}
	}
}
