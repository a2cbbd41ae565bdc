/*
 * Extends the EPiServer identity with a numeric id in this application, its own rights list and
 * group membership loaded on demand. Group membership drives the admin and editor checks against
 * configured group names. Effective rights are built by OR-ing the identity's own rights with
 * those of every group, each group being an Identity as well. SystemUser is special-cased to
 * receive a right value of 1 for any rights type.
 */
using System;
using System.Security.Principal;
using Se.Beldavia.EPiServer.Data;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class Identity : EPiIdentity
	{
		public static new Type Type{ get{ return typeof(Identity); } }

		public static Identity SystemUser = new Identity("SYSTEM");
		public static Identity ImportUser = new Identity("IMPORTUSER");

		/// <summary>
		/// -1 means no id has been assigned; the constructors that take no id leave it at -1.
		/// </summary>
		private int _identityId = -1;
		private RightsList _rights = null;
		private IdentityList _groups = null;

		public int IdentityId
		{
			get { return _identityId; }
			set { _identityId = value; }
		}

		public RightsList Rights
		{
			get
			{
				if(_rights == null)
				{
					_rights = new RightsList();
				}
				return _rights;
			}
		}

		public IdentityList Groups
		{
			get	
			{
				// Only Profile identities load their groups from the EPiServer data store. Any
				// other type gets an empty list, which also ends the recursion in
				// GetEffectiveRight. The list is cached after the first read.
				if(_groups == null)
				{
					if(IdentityType == IdentityType.Profile)
					{
						EPiSidList sids = new EPiSidList();
						EPiDataStore.Instance.GetSidGroups(EPiSid, sids);
						_groups  = new IdentityList(sids);
					}
					else
					{
						_groups = new IdentityList();
					}
				}
				return _groups;	
			}
		}

		/// <summary>
		/// True as soon as any configured admin group name is among this identity's Groups; an
		/// empty configuration yields false.
		/// </summary>
		public bool IsImageVaultAdmin
		{
			get
			{
				StringList ivGroupNames = DataFactory.Instance.ImageVaultAdminGroups;
				for(int i = 0; i < ivGroupNames.Count; i++)
				{
					if(Groups.GetIdentityById(ivGroupNames[i]) != null)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsImageVaultEditor
		{
			get
			{
				StringList ivGroupNames = DataFactory.Instance.ImageVaultEditorGroups;
				for(int i = 0; i < ivGroupNames.Count; i++)
				{
					if(Groups.GetIdentityById(ivGroupNames[i]) != null)
					{
						return true;
					}
				}
				return false;
			}
		}

		public string EPiUsername
		{
			get { return ID; }
		}

		private Identity() : base(null, IdentityType.Profile, null) {}

		public Identity(int identityId, int epiId, string ID, IdentityType identityType, IPrincipal principal)
			: base(ID, epiId, identityType, principal)
		{
			_identityId = identityId;
		}

		public Identity(int identityId, string ID, IdentityType identityType, IPrincipal principal)
			: base(ID, identityType, principal)
		{
			_identityId = identityId;
		}

		public Identity(string ID, IdentityType identityType, IPrincipal principal) : this(-1, ID, identityType, principal)
		{}

		public Identity(string ID) : this(ID, IdentityType.Profile, null)
		{}

		public Identity(IPrincipal principal) : this(principal.Identity.Name, IdentityType.Profile, principal)
		{}

		public Rights GetEffectiveRight(RightsType rightsType)
		{
			// SystemUser skips the lookup of its own and its group rights entirely.
			if(this == SystemUser)
			{
				Rights ret = new Rights(rightsType);
				ret.Value = 1;
				return ret;
			}

			// Example: an own value of 0x1 and a group value of 0x4 give an effective value of
			// 0x5.
			Rights ret2 = new Rights(rightsType);
			Rights r = Rights.GetRightsByRightsType(rightsType);
			if(r != null)
			{
				ret2.Value |= r.Value;
			}
			for(int i = 0; i < Groups.Count; i++)
			{
				r = Groups[i].GetEffectiveRight(rightsType);
				if(r != null)
				{
					ret2.Value |= r.Value;
				}
			}

			return ret2;
		}
	}
}
