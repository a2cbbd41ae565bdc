// Stand-in for EPiServer CMS 4.6/5 (not the real product): the directory of users and groups (security ids),
// kept in memory, with the built-in groups Everyone, Anonymous and Administrators and the site's users (see
// SidMembershipProvider); and the user profile
// (EPiServer.Personalization) read from it.
using System;
using System.Collections;
using System.Collections.Generic;
using EPiServer.Security;

namespace EPiServer.DataAbstraction
{
	/// <summary>
	/// A user or group. Save stores it (a new id is given when ID is 0 or less), Delete removes it.
	/// </summary>
	[Serializable]
	public class Sid
	{
		private static readonly object _lock = new object();
		/// <summary>
		/// In this stub the sids live only in this process's memory and are gone when the
		/// application restarts, unlike EPiServer, which keeps them in its database.
		/// </summary>
		private static readonly Dictionary<int, Sid> _store = new Dictionary<int, Sid>();
		private static int _lastId;

		private int _id;
		private SecurityIdentityType _type;
		private string _name;
		private string _description;

		static Sid()
		{
			new GroupSid(0, SecurityIdentityType.BuiltIn, EveryoneRole.RoleName, "Every visitor").Save();
			new GroupSid(0, SecurityIdentityType.BuiltIn, AnonymousRole.RoleName, "Visitors not logged in").Save();
			new GroupSid(0, SecurityIdentityType.LocalGroup, "Administrators", "Administrators").Save();
			SidMembershipProvider.LoadSiteUsers();
		}

		protected Sid(int id, SecurityIdentityType type, string name, string description)
		{
			_id = id;
			_type = type;
			_name = name;
			_description = description;
		}

		public int ID
		{
			get { return _id; }
		}

		public SecurityIdentityType Type
		{
			get { return _type; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public virtual void Save()
		{
			lock (_lock)
			{
				Sid other = Find(_name);
				if (other != null && other._id != _id)
				{
					throw new ArgumentException("There is already a security id named " + _name);
				}
				if (_id <= 0)
				{
					_id = ++_lastId;
				}
				else if (_id > _lastId)
				{
					_lastId = _id;
				}
				_store[_id] = Copy();
			}
		}

		public virtual void Delete()
		{
			lock (_lock)
			{
				_store.Remove(_id);
			}
		}

		protected virtual Sid Copy()
		{
			return (Sid)MemberwiseClone();
		}

		private static Sid Find(string name)
		{
			foreach (Sid sid in _store.Values)
			{
				if (String.Compare(sid._name, name, true) == 0)
				{
					return sid;
				}
			}
			return null;
		}

		public static Sid Load(int id)
		{
			lock (_lock)
			{
				Sid sid;
				return _store.TryGetValue(id, out sid) ? sid.Copy() : null;
			}
		}

		public static Sid Load(string name)
		{
			lock (_lock)
			{
				Sid sid = Find(name);
				return sid == null ? null : sid.Copy();
			}
		}

		public static SidCollection List()
		{
			return List(SecurityIdentityType.AnySidType);
		}

		/// <summary>
		/// The users (SecurityIdentityType.User), the groups (.Role), all (.Unknown) or those of one type.
		/// </summary>
		public static SidCollection List(SecurityIdentityType type)
		{
			return Search(type, true, null, null, null, null, null);
		}

		/// <summary>
		/// Sids of the type whose fields contain the given texts (empty texts match all); builtIn includes
		/// the built-in groups.
		/// </summary>
		public static SidCollection Search(SecurityIdentityType type, bool builtIn, string userName, string firstName, string lastName, string email, string company)
		{
			SidCollection found = new SidCollection();
			lock (_lock)
			{
				List<int> ids = new List<int>(_store.Keys);
				ids.Sort();
				foreach (int id in ids)
				{
					Sid sid = _store[id];
					if (!OfType(sid, type) || (!builtIn && sid._type == SecurityIdentityType.BuiltIn))
					{
						continue;
					}
					UserSid user = sid as UserSid;
					if (Contains(sid._name, userName) &&
						Contains(user == null ? null : user.FirstName, firstName) &&
						Contains(user == null ? null : user.LastName, lastName) &&
						Contains(user == null ? null : user.Email, email) &&
						Contains(user == null ? null : user.Company, company))
					{
						found.Add(sid.Copy());
					}
				}
			}
			return found;
		}

		private static bool OfType(Sid sid, SecurityIdentityType type)
		{
			switch (type)
			{
				case SecurityIdentityType.AnySidType:
					return true;
				case SecurityIdentityType.AnyUserSid:
					return sid is UserSid;
				case SecurityIdentityType.AnyGroupSid:
					return sid is GroupSid;
				default:
					return sid._type == type;
			}
		}

		private static bool Contains(string value, string part)
		{
			if (String.IsNullOrEmpty(part))
			{
				return true;
			}
			return value != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}

	[Serializable]
	public class UserSid : Sid
	{
		private string _email;
		private string _firstName;
		private string _lastName;
		private string _company;
		private List<int> _groups = new List<int>();

		public UserSid(int id, SecurityIdentityType type, string name, string description)
			: base(id, type, name, description)
		{
		}

		public string Email
		{
			get { return _email; }
			set { _email = value; }
		}

		public string FirstName
		{
			get { return _firstName; }
			set { _firstName = value; }
		}

		public string LastName
		{
			get { return _lastName; }
			set { _lastName = value; }
		}

		public string Company
		{
			get { return _company; }
			set { _company = value; }
		}

		public string Language { get; set; }

		/// <summary>
		/// The groups the user is in (saved with the user).
		/// </summary>
		public SidCollection MemberOfGroups
		{
			get
			{
				SidCollection groups = new SidCollection();
				foreach (int id in _groups)
				{
					Sid group = Sid.Load(id);
					if (group != null)
					{
						groups.Add(group);
					}
				}
				return groups;
			}
		}

		public void AddToGroup(GroupSid group)
		{
			if (group.ID <= 0)
			{
				throw new ArgumentException("Save the group first", "group");
			}
			if (!_groups.Contains(group.ID))
			{
				_groups.Add(group.ID);
			}
		}

		protected override Sid Copy()
		{
			UserSid copy = (UserSid)base.Copy();
			copy._groups = new List<int>(_groups);
			return copy;
		}

		public static new UserSid Load(int id)
		{
			return Sid.Load(id) as UserSid;
		}

		public static new UserSid Load(string name)
		{
			return Sid.Load(name) as UserSid;
		}
	}

	[Serializable]
	public class GroupSid : Sid
	{
		public GroupSid(int id, SecurityIdentityType type, string name, string description)
			: base(id, type, name, description)
		{
		}

		/// <summary>
		/// The users who are in the group.
		/// </summary>
		public SidCollection GroupMembers
		{
			get
			{
				SidCollection members = new SidCollection();
				foreach (Sid sid in Sid.List(SecurityIdentityType.User))
				{
					foreach (Sid group in ((UserSid)sid).MemberOfGroups)
					{
						if (group.ID == ID)
						{
							members.Add(sid);
							break;
						}
					}
				}
				return members;
			}
		}

		public static new GroupSid Load(int id)
		{
			return Sid.Load(id) as GroupSid;
		}

		public static new GroupSid Load(string name)
		{
			return Sid.Load(name) as GroupSid;
		}
	}

	[Serializable]
	public class SidCollection : CollectionBase
	{
		public Sid this[int index]
		{
			get { return (Sid)List[index]; }
		}

		public int Add(Sid sid)
		{
			return List.Add(sid);
		}
	}
}

namespace EPiServer.Personalization
{
	using EPiServer.DataAbstraction;

	/// <summary>
	/// The profile of a user, read from its UserSid; an unknown user gets an empty profile.
	/// </summary>
	public class PersonalizedData
	{
		public static PersonalizedData Load(string userName)
		{
			PersonalizedData data = new PersonalizedData();
			UserSid user = UserSid.Load(userName);
			if (user != null)
			{
				data.Email = user.Email;
				data.FirstName = user.FirstName;
				data.LastName = user.LastName;
				data.Company = user.Company;
			}
			return data;
		}

		public string Email { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string Company { get; set; }
	}
}
