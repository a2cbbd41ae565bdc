// Stand-in for EPiServer CMS 4.6/5 (not the real product): the current user (EPiServer 4 UnifiedPrincipal,
// EPiServer 5 PrincipalInfo), permissions, access levels and access control lists.
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Web;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.Security
{
	/// <summary>
	/// The kinds of security identities; User, Role and Unknown are the "any user", "any group" and "any" filters.
	/// </summary>
	public enum SecurityIdentityType
	{
		AnyUserSid = -2,
		AnyGroupSid = -1,
		AnySidType = 0,
		LocalGroup = 1,
		ExtranetUser = 2,
		BuiltIn = 3,
		WindowsUser = 4,
		GlobalGroup = 5,
		AuthorityDomain = 6,
		InvitedUser = 7,
		LdapGroup = 8,
		LdapUser = 9,
		User = AnyUserSid,
		Role = AnyGroupSid,
		Unknown = AnySidType
	}

	public class SidInfo
	{
		public static bool IsUser(SecurityIdentityType type)
		{
			return type == SecurityIdentityType.ExtranetUser || type == SecurityIdentityType.WindowsUser ||
				type == SecurityIdentityType.InvitedUser || type == SecurityIdentityType.LdapUser ||
				type == SecurityIdentityType.AnyUserSid;
		}
	}

	[Flags]
	public enum AccessLevel
	{
		NoAccess = 0,
		Read = 1,
		Create = 2,
		Edit = 4,
		Delete = 8,
		Publish = 16,
		Administer = 32,
		FullAccess = Read | Create | Edit | Delete | Publish | Administer
	}

	/// <summary>
	/// Functions a user may be granted; who holds one is set by setting EPsPermission.Name (comma-separated
	/// roles or user names), by default the role Administrators.
	/// </summary>
	public enum Permission
	{
		Administrator,
		EditorUnlimitedFunctions
	}

	internal class Permissions
	{
		public static bool IsPermitted(IPrincipal principal, Permission permission)
		{
			if (principal == null || !principal.Identity.IsAuthenticated)
			{
				return false;
			}
			string holders = ApplicationConfiguration.Setting("EPsPermission." + permission, "Administrators");
			foreach (string holder in holders.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string name = holder.Trim();
				if (String.Compare(name, principal.Identity.Name, true) == 0 || principal.IsInRole(name))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The group names of a user: the groups of its UserSid, the built-in Everyone (and Anonymous when
		/// not logged in), and the roles of the wrapped principal that are groups of the store.
		/// </summary>
		public static List<string> Groups(IPrincipal principal)
		{
			List<string> groups = new List<string>();
			groups.Add(EveryoneRole.RoleName);
			if (principal == null || !principal.Identity.IsAuthenticated)
			{
				groups.Add(AnonymousRole.RoleName);
				return groups;
			}
			UserSid user = UserSid.Load(principal.Identity.Name);
			if (user != null)
			{
				foreach (Sid group in user.MemberOfGroups)
				{
					if (!groups.Contains(group.Name))
					{
						groups.Add(group.Name);
					}
				}
			}
			foreach (Sid group in Sid.List(SecurityIdentityType.Role))
			{
				if (!groups.Contains(group.Name) && principal.IsInRole(group.Name))
				{
					groups.Add(group.Name);
				}
			}
			return groups;
		}
	}

	public class EveryoneRole
	{
		public const string RoleName = "Everyone";
	}

	public class AnonymousRole
	{
		public const string RoleName = "Anonymous";
	}

	/// <summary>
	/// The current user of EPiServer 4: the ASP.NET user (HttpContext.User, else Thread.CurrentPrincipal) with its
	/// security id and groups from the Sid store.
	/// </summary>
	public class UnifiedPrincipal : IPrincipal
	{
		private readonly IPrincipal _inner;

		public UnifiedPrincipal(IPrincipal inner)
		{
			_inner = inner ?? new GenericPrincipal(new GenericIdentity(""), new string[0]);
		}

		/// <summary>
		/// The current user; a plain ASP.NET user is wrapped and put back as HttpContext.User.
		/// </summary>
		public static UnifiedPrincipal Current
		{
			get
			{
				HttpContext context = HttpContext.Current;
				IPrincipal user = context != null ? context.User : Thread.CurrentPrincipal;
				UnifiedPrincipal current = user as UnifiedPrincipal;
				if (current == null)
				{
					current = new UnifiedPrincipal(user);
					if (context != null)
					{
						context.User = current;
					}
				}
				return current;
			}
		}

		public IIdentity Identity
		{
			get { return _inner.Identity; }
		}

		/// <summary>
		/// The id of the user's UserSid, 0 when the store does not know the user.
		/// </summary>
		public int Sid
		{
			get
			{
				if (!Identity.IsAuthenticated)
				{
					return 0;
				}
				UserSid sid = UserSid.Load(Identity.Name);
				return sid == null ? 0 : sid.ID;
			}
		}

		public string[] GroupList
		{
			get { return Permissions.Groups(_inner).ToArray(); }
		}

		public bool IsInRole(string role)
		{
			return _inner.IsInRole(role) || Array.IndexOf(GroupList, role) >= 0;
		}

		public bool IsPermitted(Permission permission)
		{
			return Permissions.IsPermitted(this, permission);
		}
	}

	/// <summary>
	/// The current user of EPiServer 5.
	/// </summary>
	public class PrincipalInfo
	{
		private readonly IPrincipal _principal;

		public PrincipalInfo(IPrincipal principal)
		{
			_principal = principal;
		}

		public static IPrincipal CurrentPrincipal
		{
			get
			{
				HttpContext context = HttpContext.Current;
				IPrincipal user = context != null ? context.User : Thread.CurrentPrincipal;
				return user ?? new GenericPrincipal(new GenericIdentity(""), new string[0]);
			}
		}

		public static PrincipalInfo Current
		{
			get { return new PrincipalInfo(CurrentPrincipal); }
		}

		/// <summary>
		/// A principal for the user or group name, with the groups the Sid store gives it.
		/// </summary>
		public static IPrincipal CreatePrincipal(string name)
		{
			GenericIdentity identity = new GenericIdentity(name, "EPiServer");
			GenericPrincipal bare = new GenericPrincipal(identity, new string[0]);
			return new GenericPrincipal(identity, Permissions.Groups(bare).ToArray());
		}

		public IPrincipal Principal
		{
			get { return _principal; }
		}

		public string Name
		{
			get { return _principal.Identity.Name; }
		}

		public bool IsPermitted(Permission permission)
		{
			return Permissions.IsPermitted(_principal, permission);
		}
	}

	/// <summary>
	/// One user or group and its access level.
	/// </summary>
	[Serializable]
	public class AccessControlEntry
	{
		private readonly string _name;
		private readonly AccessLevel _access;

		public AccessControlEntry(string name, AccessLevel access)
		{
			_name = name;
			_access = access;
		}

		public string Name
		{
			get { return _name; }
		}

		public AccessLevel Access
		{
			get { return _access; }
		}
	}

	/// <summary>
	/// Who may do what. An empty list restricts nothing; otherwise a user has the levels of the entries for
	/// its name and its groups.
	/// </summary>
	[Serializable]
	public class AccessControlList
	{
		/// <summary>
		/// The level that asks for no check at all.
		/// </summary>
		public const AccessLevel NoAccess = AccessLevel.NoAccess;

		private List<AccessControlEntry> _entries = new List<AccessControlEntry>();
		private PageReference _pageLink;

		/// <summary>
		/// The ids of the built-in groups every visitor is in (Everyone, Anonymous).
		/// </summary>
		public static int[] AnonymousSidList
		{
			get
			{
				List<int> ids = new List<int>();
				foreach (string name in new string[] { EveryoneRole.RoleName, AnonymousRole.RoleName })
				{
					Sid sid = Sid.Load(name);
					if (sid != null)
					{
						ids.Add(sid.ID);
					}
				}
				return ids.ToArray();
			}
		}

		internal PageReference PageLink
		{
			get { return _pageLink; }
			set { _pageLink = value; }
		}

		public void Add(AccessControlEntry entry)
		{
			_entries.Add(entry);
		}

		/// <summary>
		/// Adds an entry for the user or group with that security id.
		/// </summary>
		public void Add(int sid, AccessLevel access)
		{
			Sid found = Sid.Load(sid);
			if (found == null)
			{
				throw new ArgumentException("No security id " + sid, "sid");
			}
			_entries.Add(new AccessControlEntry(found.Name, access));
		}

		public AccessLevel GetAccessLevel(IPrincipal principal)
		{
			if (_entries.Count == 0)
			{
				return AccessLevel.FullAccess;
			}
			List<string> names = Permissions.Groups(principal);
			if (principal != null && principal.Identity.IsAuthenticated)
			{
				names.Add(principal.Identity.Name);
			}
			AccessLevel level = AccessLevel.NoAccess;
			foreach (AccessControlEntry entry in _entries)
			{
				foreach (string name in names)
				{
					if (String.Compare(entry.Name, name, true) == 0 || (principal != null && principal.IsInRole(entry.Name)))
					{
						level |= entry.Access;
						break;
					}
				}
			}
			return level;
		}

		/// <summary>
		/// Whether the current user has all of the given levels (always for AccessLevel.NoAccess).
		/// </summary>
		public bool QueryDistinctAccess(AccessLevel access)
		{
			if (access == AccessLevel.NoAccess)
			{
				return true;
			}
			return (GetAccessLevel(UnifiedPrincipal.Current) & access) == access;
		}

		/// <summary>
		/// Stores the list with the page it came from.
		/// </summary>
		public virtual void Save()
		{
			if (_pageLink == null || !_pageLink.IsValue())
			{
				throw new InvalidOperationException("The access list belongs to no saved page");
			}
			DataFactory.Instance.SaveACL(_pageLink, this);
		}

		public AccessControlList Copy()
		{
			AccessControlList copy = new AccessControlList();
			copy._entries.AddRange(_entries);
			copy._pageLink = _pageLink;
			return copy;
		}
	}
}
