// Stand-in for EPiServer CMS 4.6/5 (not the real product): the page store. Pages and their versions are kept in
// memory; get, save (create, new versions, publish), delete, move and copy raise the page events.
using System;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.WebServices;

namespace EPiServer
{
	public class DataFactory
	{
		private static readonly DataFactory _instance = new DataFactory();

		private readonly object _lock = new object();
		private readonly Dictionary<int, StoredPage> _pages = new Dictionary<int, StoredPage>();
		private readonly List<RemoteSite> _remoteSites = new List<RemoteSite>();
		private int _lastPageId;
		private int _lastWorkId;

		private class StoredPage
		{
			public SortedDictionary<int, PageData> Versions = new SortedDictionary<int, PageData>();
			public int PublishedWorkId;
			public AccessControlList ACL = new AccessControlList();
		}

		public event PageEventHandler CreatingPage;
		public event PageEventHandler CreatedPage;
		public event PageEventHandler SavingPage;
		public event PageEventHandler SavedPage;
		public event PageEventHandler DeletingPage;
		public event PageEventHandler DeletedPage;
		public event PageEventHandler MovingPage;
		public event PageEventHandler MovedPage;

		protected DataFactory()
		{
			PageData root = new PageData(PageReference.RootPage);
			root.PageName = "Root";
			root.PageTypeName = "Root";
			StoreNewPage(root, VersionStatus.Published);
		}

		public static DataFactory Instance
		{
			get { return _instance; }
		}

		#region Get

		public PageData GetPage(PageReference pageLink)
		{
			return GetPage(pageLink, AccessLevel.Read);
		}

		/// <summary>
		/// A copy of the page: the version pageLink.WorkID names, else the published version, else the latest.
		/// The current user must have the given access to it (AccessLevel.NoAccess checks nothing).
		/// </summary>
		public PageData GetPage(PageReference pageLink, AccessLevel access)
		{
			if (pageLink == null || !pageLink.IsValue())
			{
				throw new PageNotFoundException(pageLink);
			}
			lock (_lock)
			{
				StoredPage stored;
				if (!_pages.TryGetValue(pageLink.ID, out stored))
				{
					throw new PageNotFoundException(pageLink);
				}
				PageData version;
				int workId = pageLink.WorkID > 0 ? pageLink.WorkID : stored.PublishedWorkId;
				if (workId == 0)
				{
					foreach (int id in stored.Versions.Keys)
					{
						workId = id;
					}
				}
				if (!stored.Versions.TryGetValue(workId, out version))
				{
					throw new PageNotFoundException(pageLink);
				}
				if (!stored.ACL.QueryDistinctAccess(access))
				{
					throw new AccessDeniedException("Access denied to page " + pageLink);
				}
				PageData copy = version.Copy();
				copy.ACL = stored.ACL.Copy();
				// the page is handed out with its address in PageLinkURL
				if (String.IsNullOrEmpty((string)copy.Property["PageLinkURL"].Value))
				{
					copy.LinkURL = copy.LinkURL;
				}
				return copy;
			}
		}

		/// <summary>
		/// A new, unsaved page below the parent; saving it creates the page.
		/// </summary>
		public PageData GetDefaultPageData(PageReference parentLink, string pageTypeName)
		{
			PageData page = new PageData(PageReference.EmptyReference);
			page.ParentLink = parentLink;
			page.PageTypeName = pageTypeName;
			page.PageName = "";
			return page;
		}

		/// <summary>
		/// The pages right below the page (their published or latest versions) that the user may read.
		/// </summary>
		public PageDataCollection GetChildren(PageReference pageLink)
		{
			List<int> ids;
			lock (_lock)
			{
				ids = ChildIds(pageLink.ID);
			}
			PageDataCollection children = new PageDataCollection();
			foreach (int id in ids)
			{
				try
				{
					children.Add(GetPage(new PageReference(id)));
				}
				catch (AccessDeniedException)
				{
				}
			}
			return children;
		}

		private List<int> ChildIds(int parentId)
		{
			List<int> ids = new List<int>();
			foreach (KeyValuePair<int, StoredPage> pair in _pages)
			{
				PageData latest = null;
				foreach (PageData version in pair.Value.Versions.Values)
				{
					latest = version;
				}
				if (latest != null && latest.ParentLink.ID == parentId)
				{
					ids.Add(pair.Key);
				}
			}
			ids.Sort();
			return ids;
		}

		#endregion

		#region Save

		public PageReference Save(PageData page, SaveAction action)
		{
			return Save(page, action, AccessLevel.Edit);
		}

		/// <summary>
		/// Saves the page. A page without an id is created (CreatingPage/CreatedPage), others are saved
		/// (SavingPage/SavedPage) into their work version, or a new version with SaveAction.ForceNewVersion.
		/// SaveAction.Publish makes the version the published one.
		/// </summary>
		public PageReference Save(PageData page, SaveAction action, AccessLevel access)
		{
			if (page == null)
			{
				throw new ArgumentNullException("page");
			}
			bool isNew = !page.PageLink.IsValue();
			VersionStatus status = (action & SaveAction.Publish) == SaveAction.Publish ? VersionStatus.Published :
				(action & SaveAction.CheckIn) == SaveAction.CheckIn ? VersionStatus.CheckedIn : VersionStatus.CheckedOut;
			if (isNew)
			{
				if (page.ParentLink.IsValue() && access != AccessLevel.NoAccess)
				{
					CheckAccess(page.ParentLink, AccessLevel.Create);
				}
				Raise(CreatingPage, new PageEventArgs(page.PageLink, page));
				PageReference link = StoreNewPage(page, status);
				Raise(CreatedPage, new PageEventArgs(link, GetPage(link, AccessLevel.NoAccess)));
				return link;
			}
			if (access != AccessLevel.NoAccess)
			{
				CheckAccess(page.PageLink, status == VersionStatus.Published ? AccessLevel.Publish : AccessLevel.Edit);
			}
			Raise(SavingPage, new PageEventArgs(page.PageLink, page));
			PageReference saved;
			lock (_lock)
			{
				StoredPage stored;
				if (!_pages.TryGetValue(page.PageLink.ID, out stored))
				{
					throw new PageNotFoundException(page.PageLink);
				}
				int workId = page.PageLink.WorkID;
				if (workId == 0 || (action & SaveAction.ForceNewVersion) == SaveAction.ForceNewVersion ||
					!stored.Versions.ContainsKey(workId))
				{
					workId = ++_lastWorkId;
				}
				saved = new PageReference(page.PageLink.ID, workId);
				PageData copy = page.Copy();
				copy.PageLink = saved;
				copy.Status = status;
				stored.Versions[workId] = copy;
				if (status == VersionStatus.Published)
				{
					Publish(stored, workId);
				}
			}
			Raise(SavedPage, new PageEventArgs(saved, GetPage(saved, AccessLevel.NoAccess)));
			return saved;
		}

		private PageReference StoreNewPage(PageData page, VersionStatus status)
		{
			lock (_lock)
			{
				StoredPage stored = new StoredPage();
				int id = ++_lastPageId;
				int workId = ++_lastWorkId;
				PageReference link = new PageReference(id, workId);
				PageData copy = page.Copy();
				copy.PageLink = link;
				copy.Status = status;
				stored.Versions[workId] = copy;
				if (status == VersionStatus.Published)
				{
					stored.PublishedWorkId = workId;
				}
				_pages[id] = stored;
				return link;
			}
		}

		private static void Publish(StoredPage stored, int workId)
		{
			if (stored.PublishedWorkId != 0 && stored.PublishedWorkId != workId)
			{
				PageData previous;
				if (stored.Versions.TryGetValue(stored.PublishedWorkId, out previous))
				{
					previous.Status = VersionStatus.PreviouslyPublished;
				}
			}
			stored.PublishedWorkId = workId;
		}

		/// <summary>
		/// Gives the page's access list (it is kept with the page, as AccessControlList.Save does).
		/// </summary>
		internal void SaveACL(PageReference pageLink, AccessControlList acl)
		{
			lock (_lock)
			{
				StoredPage stored;
				if (!_pages.TryGetValue(pageLink.ID, out stored))
				{
					throw new PageNotFoundException(pageLink);
				}
				stored.ACL = acl.Copy();
			}
		}

		#endregion

		#region Delete, move, copy

		/// <summary>
		/// Deletes the page and the pages below it (children first). Without forceDelete they are only marked as
		/// deleted (PageData.IsDeleted, the wastebasket); with it they are removed.
		/// </summary>
		public void Delete(PageReference pageLink, bool forceDelete)
		{
			CheckAccess(pageLink, AccessLevel.Delete);
			List<int> ids;
			lock (_lock)
			{
				ids = ChildIds(pageLink.ID);
			}
			foreach (int child in ids)
			{
				Delete(new PageReference(child), forceDelete);
			}
			PageData page = GetPage(new PageReference(pageLink.ID), AccessLevel.NoAccess);
			Raise(DeletingPage, new PageEventArgs(pageLink, page));
			lock (_lock)
			{
				if (forceDelete)
				{
					_pages.Remove(pageLink.ID);
				}
				else
				{
					foreach (PageData version in _pages[pageLink.ID].Versions.Values)
					{
						version.IsDeleted = true;
					}
				}
			}
			Raise(DeletedPage, new PageEventArgs(pageLink, forceDelete ? null : page));
		}

		public void Move(PageReference pageLink, PageReference destinationLink)
		{
			CheckAccess(pageLink, AccessLevel.Delete);
			CheckAccess(destinationLink, AccessLevel.Create);
			PageData page = GetPage(pageLink, AccessLevel.NoAccess);
			Raise(MovingPage, new PageEventArgs(pageLink, page, destinationLink));
			lock (_lock)
			{
				for (PageReference up = destinationLink; up.IsValue(); )
				{
					if (up.ID == pageLink.ID)
					{
						throw new InvalidOperationException("A page can not be moved below itself");
					}
					StoredPage parent;
					if (!_pages.TryGetValue(up.ID, out parent))
					{
						break;
					}
					PageData any = null;
					foreach (PageData version in parent.Versions.Values)
					{
						any = version;
					}
					up = any.ParentLink;
				}
				foreach (PageData version in _pages[pageLink.ID].Versions.Values)
				{
					version.ParentLink = new PageReference(destinationLink.ID);
				}
			}
			Raise(MovedPage, new PageEventArgs(pageLink, GetPage(pageLink, AccessLevel.NoAccess), destinationLink));
		}

		/// <summary>
		/// Copies the page (its published or latest version) and the pages below it as new pages under the destination.
		/// </summary>
		public PageReference Copy(PageReference sourceLink, PageReference destinationLink)
		{
			PageData source = GetPage(new PageReference(sourceLink.ID), AccessLevel.Read);
			CheckAccess(destinationLink, AccessLevel.Create);
			PageData copy = source.Copy();
			copy.PageLink = PageReference.EmptyReference;
			copy.ParentLink = new PageReference(destinationLink.ID);
			copy.IsDeleted = false;
			PageReference newLink = Save(copy, source.Status == VersionStatus.Published ? SaveAction.Publish : SaveAction.Save, AccessLevel.NoAccess);
			List<int> children;
			lock (_lock)
			{
				children = ChildIds(sourceLink.ID);
			}
			foreach (int child in children)
			{
				Copy(new PageReference(child), newLink);
			}
			return newLink;
		}

		#endregion

		/// <summary>
		/// The remote site of that name (or address), or null; sites are added with RemoteSite.Save, or named in the
		/// settings (EPsRemoteSite.<name>: the site's address).
		/// </summary>
		public RemoteSite LookupRemoteSite(string name)
		{
			lock (_lock)
			{
				foreach (RemoteSite site in _remoteSites)
				{
					if (String.Compare(site.Name, name, true) == 0 || String.Compare(site.Url, name, true) == 0)
					{
						return site;
					}
				}
			}
			string url = ApplicationConfiguration.Setting("EPsRemoteSite." + name, null);
			if (url == null)
			{
				return null;
			}
			RemoteSite configured = new RemoteSite();
			configured.Name = name;
			configured.Url = url;
			return configured;
		}

		internal void SaveRemoteSite(RemoteSite site)
		{
			lock (_lock)
			{
				RemoteSite old = LookupRemoteSite(site.Name);
				if (old != null)
				{
					_remoteSites.Remove(old);
				}
				_remoteSites.Add(site);
			}
		}

		private void CheckAccess(PageReference pageLink, AccessLevel access)
		{
			lock (_lock)
			{
				StoredPage stored;
				if (_pages.TryGetValue(pageLink.ID, out stored) && !stored.ACL.QueryDistinctAccess(access))
				{
					throw new AccessDeniedException("Access denied to page " + pageLink);
				}
			}
		}

		private void Raise(PageEventHandler handler, PageEventArgs e)
		{
			if (handler == null)
			{
				return;
			}
			handler(this, e);
			if (e.Cancel)
			{
				throw new EPiServerCancelException(e.CancelReason == null ? "The action was cancelled by an event handler" : e.CancelReason);
			}
		}
	}
}
