// Stand-in for EPiServer CMS 4.6/5 (not the real product): pages, page references, the property collection
// of a page, version states and the exceptions of the page store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EPiServer.Security;

namespace EPiServer.Core
{
	/// <summary>
	/// Points at a page (ID) and one of its versions (WorkID, 0 for the published one).
	/// </summary>
	[Serializable]
	public class PageReference
	{
		private int _id;
		private int _workId;

		public PageReference()
		{
		}

		public PageReference(int pageId)
			: this(pageId, 0)
		{
		}

		public PageReference(int pageId, int workId)
		{
			_id = pageId;
			_workId = workId;
		}

		/// <summary>
		/// Reads "5" or "5_12" (page 5, version 12).
		/// </summary>
		public PageReference(string complexReference)
		{
			PageReference parsed = Parse(complexReference);
			_id = parsed._id;
			_workId = parsed._workId;
		}

		public int ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public int WorkID
		{
			get { return _workId; }
			set { _workId = value; }
		}

		/// <summary>
		/// Asks the store for the page as saved, without language fallback; kept for the caller.
		/// </summary>
		public bool LoadRawPageData { get; set; }

		public bool IsValue()
		{
			return _id > 0;
		}

		public static PageReference EmptyReference
		{
			get { return new PageReference(); }
		}

		/// <summary>
		/// Always page 1 in this stub, unlike EPiServer, which takes the root page from the site's
		/// settings.
		/// </summary>
		public static PageReference RootPage
		{
			get { return new PageReference(1); }
		}

		/// <summary>
		/// The start page of the site (setting EPnStartPage), else the root page.
		/// </summary>
		public static PageReference StartPage
		{
			get
			{
				int id;
				if (Int32.TryParse(ApplicationConfiguration.Setting("EPnStartPage", ""), out id) && id > 0)
				{
					return new PageReference(id);
				}
				return RootPage;
			}
		}

		public static PageReference Parse(string complexReference)
		{
			PageReference result = new PageReference();
			if (String.IsNullOrEmpty(complexReference))
			{
				return result;
			}
			string[] parts = complexReference.Trim().Split('_');
			int id;
			if (Int32.TryParse(parts[0], out id))
			{
				result._id = id;
				int workId;
				if (parts.Length > 1 && Int32.TryParse(parts[1], out workId))
				{
					result._workId = workId;
				}
			}
			return result;
		}

		private static readonly Regex IdInUrl = new Regex(@"[?&]id=(\d+(_\d+)?)", RegexOptions.IgnoreCase);

		/// <summary>
		/// The page a link URL points at (its id=5 or id=5_12 parameter), or the empty reference.
		/// </summary>
		public static PageReference ParseUrl(string url)
		{
			if (url == null)
			{
				return EmptyReference;
			}
			Match match = IdInUrl.Match(url);
			if (!match.Success)
			{
				return EmptyReference;
			}
			return Parse(match.Groups[1].Value);
		}

		public override string ToString()
		{
			return _workId > 0 ? _id + "_" + _workId : _id.ToString();
		}

		public override bool Equals(object obj)
		{
			PageReference other = obj as PageReference;
			return other != null && other._id == _id && other._workId == _workId;
		}

		public override int GetHashCode()
		{
			return _id * 397 ^ _workId;
		}
	}

	public enum VersionStatus
	{
		NotCreated = 0,
		CheckedOut = 1,
		CheckedIn = 2,
		Published = 3,
		PreviouslyPublished = 4,
		Rejected = 5
	}

	/// <summary>
	/// A page: its built-in properties (PageLink, PageParentLink, PageName, PageTypeName, PageWorkStatus,
	/// PageDeleted, PageLinkURL) and its own properties, all in Property.
	/// </summary>
	[Serializable]
	public class PageData
	{
		private PropertyDataCollection _property = new PropertyDataCollection();
		private AccessControlList _acl = new AccessControlList();

		public PageData()
			: this(PageReference.EmptyReference)
		{
		}

		public PageData(PageReference pageLink)
		{
			AddBuiltIn("PageLink", new PropertyPageReference(pageLink));
			AddBuiltIn("PageParentLink", new PropertyPageReference(PageReference.EmptyReference));
			AddBuiltIn("PageName", new PropertyString());
			AddBuiltIn("PageTypeName", new PropertyString());
			AddBuiltIn("PageWorkStatus", new PropertyNumber((int)VersionStatus.NotCreated));
			AddBuiltIn("PageDeleted", new PropertyBoolean(false));
			AddBuiltIn("PageLinkURL", new PropertyString());
		}

		private void AddBuiltIn(string name, PropertyData property)
		{
			property.Name = name;
			property.IsBuiltIn = true;
			_property.Add(property);
		}

		public PropertyDataCollection Property
		{
			get { return _property; }
		}

		/// <summary>
		/// The value of a property; setting a name the page lacks adds a property for the value's type.
		/// </summary>
		public object this[string name]
		{
			get
			{
				PropertyData property = _property[name];
				return property == null ? null : property.Value;
			}
			set
			{
				PropertyData property = _property[name];
				if (property == null)
				{
					property = PropertyData.CreateFor(value);
					property.Name = name;
					_property.Add(property);
				}
				property.Value = value;
			}
		}

		public PageReference PageLink
		{
			get { return (PageReference)_property["PageLink"].Value ?? PageReference.EmptyReference; }
			set { _property["PageLink"].Value = value; }
		}

		public PageReference ParentLink
		{
			get { return (PageReference)_property["PageParentLink"].Value ?? PageReference.EmptyReference; }
			set { _property["PageParentLink"].Value = value; }
		}

		public int WorkPageID
		{
			get { return PageLink.WorkID; }
		}

		public string PageName
		{
			get { return (string)_property["PageName"].Value; }
			set { _property["PageName"].Value = value; }
		}

		public string PageTypeName
		{
			get { return (string)_property["PageTypeName"].Value; }
			set { _property["PageTypeName"].Value = value; }
		}

		public VersionStatus Status
		{
			get { return (VersionStatus)((PropertyNumber)_property["PageWorkStatus"]).Number; }
			set { ((PropertyNumber)_property["PageWorkStatus"]).Number = (int)value; }
		}

		public bool IsDeleted
		{
			get { return ((PropertyBoolean)_property["PageDeleted"]).Boolean; }
			internal set { ((PropertyBoolean)_property["PageDeleted"]).Boolean = value; }
		}

		/// <summary>
		/// The page's address: the PageLinkURL property, else the site root with ?id= of the page.
		/// </summary>
		public string LinkURL
		{
			get
			{
				string url = (string)_property["PageLinkURL"].Value;
				if (String.IsNullOrEmpty(url))
				{
					url = Global.EPConfig.RootDir + "default.aspx?id=" + PageLink.ID;
				}
				return url;
			}
			set { _property["PageLinkURL"].Value = value; }
		}

		/// <summary>
		/// Who may do what with the page; Save on it stores it with the page.
		/// </summary>
		public AccessControlList ACL
		{
			get { return _acl; }
			internal set
			{
				_acl = value;
				_acl.PageLink = PageLink;
			}
		}

		public PageData Copy()
		{
			PageData copy = (PageData)MemberwiseClone();
			copy._property = _property.Copy();
			copy._acl = _acl.Copy();
			return copy;
		}
	}

	/// <summary>
	/// The properties of a page, in order, reached by index or by name (case-insensitive). A page's own property gets
	/// the id of its page definition: one for each name in each page type (PageTypeName), given on first use.
	/// </summary>
	[Serializable]
	public class PropertyDataCollection : IEnumerable
	{
		private static readonly Dictionary<string, int> _pageDefinitionIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		private List<PropertyData> _list = new List<PropertyData>();
		private Dictionary<string, PropertyData> _byName = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

		public PropertyData this[string name]
		{
			get
			{
				PropertyData property;
				if (name != null && _byName.TryGetValue(name, out property))
				{
					return property;
				}
				return null;
			}
		}

		public PropertyData this[int index]
		{
			get { return _list[index]; }
		}

		public int Count
		{
			get { return _list.Count; }
		}

		public bool Exists(string name)
		{
			return this[name] != null;
		}

		public void Add(PropertyData property)
		{
			Add(property.Name, property);
		}

		public void Add(string name, PropertyData property)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("A property needs a name", "name");
			}
			if (_byName.ContainsKey(name))
			{
				throw new ArgumentException("The page already has a property " + name, "name");
			}
			property.Name = name;
			if (property.PageDefinitionID == 0 && property.IsPropertyData)
			{
				property.PageDefinitionID = PageDefinitionID(this["PageTypeName"] == null ? null : (string)this["PageTypeName"].Value, name);
			}
			_list.Add(property);
			_byName[name] = property;
		}

		private static int PageDefinitionID(string pageTypeName, string name)
		{
			lock (_pageDefinitionIds)
			{
				int id;
				string key = pageTypeName + "/" + name;
				if (!_pageDefinitionIds.TryGetValue(key, out id))
				{
					id = _pageDefinitionIds.Count + 1;
					_pageDefinitionIds[key] = id;
				}
				return id;
			}
		}

		public void Remove(string name)
		{
			PropertyData property = this[name];
			if (property != null)
			{
				_list.Remove(property);
				_byName.Remove(name);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		public PropertyDataCollection Copy()
		{
			PropertyDataCollection copy = new PropertyDataCollection();
			foreach (PropertyData property in _list)
			{
				copy.Add(property.Copy());
			}
			return copy;
		}
	}

	/// <summary>
	/// A list of pages.
	/// </summary>
	[Serializable]
	public class PageDataCollection : CollectionBase
	{
		public PageData this[int index]
		{
			get { return (PageData)List[index]; }
		}

		public int Add(PageData page)
		{
			return List.Add(page);
		}
	}
	[Serializable]
	public class AccessDeniedException : Exception
	{
		public AccessDeniedException()
			: base("Access denied")
		{
		}

		public AccessDeniedException(string message)
			: base(message)
		{
		}
	}

	[Serializable]
	public class PageNotFoundException : Exception
	{
		public PageNotFoundException(PageReference pageLink)
			: base("Page " + pageLink + " was not found")
		{
		}
	}

	/// <summary>
	/// Thrown when a handler of a ...ing page event cancels the action.
	/// </summary>
	[Serializable]
	public class EPiServerCancelException : Exception
	{
		public EPiServerCancelException(string message)
			: base(message)
		{
		}
	}

	[Serializable]
	public class EPiServerException : Exception
	{
		public EPiServerException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
