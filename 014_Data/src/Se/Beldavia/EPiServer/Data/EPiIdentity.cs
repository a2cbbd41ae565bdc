/*
 * Represents one user or group, combining a name, an optional IPrincipal and the matching database
 * record. Most data is resolved lazily. EPiSid is looked up by name through the shared
 * EPiDataStore on first use, and EPiID falls back to that record's SID. Groups are loaded only for
 * users.
 */
using System;
using EPiServer.Personalization;
using EPiServer.Security;

namespace Se.Beldavia.EPiServer.Data
{
    public class EPiIdentity
    {
        private EPiIdentityList _groups;
        private string _id;
        private int _ePiID;
        private IdentityType _identityType;
        private System.Security.Principal.IPrincipal _principal;
        private UnifiedPrincipal _unifiedPrincipal;
        private EPiSid _epiSid;
        private PersonalizedData _userData;

        /// <summary>
        /// Loaded once per instance. Users get their groups from GetSidGroups using EPiSid, which
        /// may itself trigger a lookup, and group identities get an empty list.
        /// </summary>
        public virtual EPiIdentityList Groups
        {
            get
            {
                if (_groups == null)
                {
                    if (this.IdentityType == IdentityType.User)
                    {
                        EPiSidList grps = new EPiSidList();
                        EPiDataStore.Instance.GetSidGroups(this.EPiSid, grps);
                        _groups = new EPiIdentityList(grps);
                    }
                    else
                    {
                        _groups = new EPiIdentityList();
                    }
                }
                return _groups;
            }
        }

        public string ID
        {
            get { return _id; }
        }



        /// <summary>
        /// A stored value of zero or less is replaced by the record's SID, which can cause a
        /// database lookup through EPiSid.
        /// </summary>
        public int EPiID
        {
            get
            {
                if (_ePiID <= 0 && this.EPiSid != null)
                {
                    _ePiID = this.EPiSid.SID;
                }
                return _ePiID;
            }
        }

        public IdentityType IdentityType
        {
            get { return _identityType; }
        }

        public System.Security.Principal.IPrincipal Principal
        {
            get { return this._principal; }
        }

        /// <summary>
        /// Set only when the principal object itself is a UnifiedPrincipal, whereas the constructor
        /// checks principal.Identity instead.
        /// </summary>
        public UnifiedPrincipal UnifiedPrincipal
        {
            get
            {
                if (_unifiedPrincipal == null && Principal != null && Principal is UnifiedPrincipal)
                {
                    _unifiedPrincipal = (UnifiedPrincipal)Principal;
                }
                return _unifiedPrincipal;
            }
        }


        public EPiSid EPiSid
        {
            get
            {
                // A null result is not cached, so a name with no record is queried again on every
                // access.
                if (_epiSid == null)
                {
                    _epiSid = EPiDataStore.Instance.GetSid(this.ID);
                }
                return _epiSid;
            }
            set
            {
                _epiSid = value;
            }
        }

        /// <summary>
        /// Prefers the principal's identity name and falls back to the ID given at construction.
        /// </summary>
        public string Name
        {
            get
            {
                if (Principal != null && Principal.Identity != null)
                {
                    return Principal.Identity.Name;
                }
                return this.ID;
            }
        }

        public bool IsAutenticated
        {
            get
            {
                return Principal != null && Principal.Identity != null && Principal.Identity.IsAuthenticated;
            }
        }

        /// <summary>
        /// Loaded again on every access, not cached, so a caller reading several fields should keep
        /// the returned object.
        /// </summary>
        public PersonalizedData EPiUserData
        {
            get
            {
                return PersonalizedData.Load(this.ID);
            }
        }

        private EPiIdentity()
            : base()
        {

        }

        public EPiIdentity(string name, int epiId, IdentityType identityType, System.Security.Principal.IPrincipal principal)
        {
            this._id = name;
            UnifiedPrincipal up = null;
            // When the principal's Identity is a UnifiedPrincipal, its Sid wins over the epiId
            // argument.
            if (principal != null)
            {
                up = principal.Identity as UnifiedPrincipal;
            }
            if (up != null)
            {
                _ePiID = up.Sid;
            }
            else
            {
                _ePiID = epiId;
            }
            this._identityType = identityType;
            this._principal = principal;
        }

        [Obsolete("This constructor of EPiIdentity is obsolute. You should supply the real ID from EPi", false)]
        public EPiIdentity(string ID, IdentityType identityType, System.Security.Principal.IPrincipal principal)
            : this(ID, 0, identityType, principal)
        {
        }

        /// <summary>
        /// principal must not be null, because its Identity.Name is read before any check.
        /// </summary>
        public EPiIdentity(System.Security.Principal.IPrincipal principal)
            : this(principal.Identity.Name, IdentityType.User, principal)
        {
        }

        /// <summary>
        /// Builds an identity with no principal, so Name returns the SID's name and IsAutenticated
        /// is false. Assigning _epiSid afterwards avoids the database lookup.
        /// </summary>
        public EPiIdentity(EPiSid sid)
            : this(sid.Name, sid.IsUser? IdentityType.User: IdentityType.Group, null)
        {
            _epiSid = sid;
        }
    }
}
