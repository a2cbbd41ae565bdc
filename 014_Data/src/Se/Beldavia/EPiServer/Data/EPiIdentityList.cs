/*
 * Holds EPiIdentity objects in a CollectionBase whose hooks reject any other value, null included.
 * A list can be built from an EPiSidList and searched by ID, optionally looking into each user's
 * groups. It can also be sorted in place through EPiIdentityListFiledComparer, by a field chosen
 * with EPiIdentitySortByFields.
 */
using System;
using System.Collections.Generic;

using System.Collections;
using EPiServer.Security;

namespace Se.Beldavia.EPiServer.Data
{
	public class EPiIdentityList : System.Collections.CollectionBase 
	{
		public EPiIdentity this[ int i ]
		{
			get { return (EPiIdentity)List[i]; }
			set { List[i] = value; }
		}
      
        public EPiIdentityList()
        {

        }

        /// <summary>
        /// Each SID becomes an identity through the EPiSid constructor, so no database lookups
        /// happen here.
        /// </summary>
        public EPiIdentityList(EPiSidList sids)
        {
            EPiIdentity newIdentity;
            foreach (EPiSid sid in sids)
            {
                newIdentity = new EPiIdentity(sid);
                this.Add(newIdentity);
            }
        }
      
		public int Add( EPiIdentity ePiIdentity )
		{
			return List.Add( ePiIdentity );
		}

        public EPiIdentity GetIdentityById(string ID)
        {
            return GetIdentityById(ID, 0, true);
        }

        public EPiIdentity GetIdentityById(string ID, bool recursive)
        {
            return GetIdentityById(ID, 0, recursive);
        }

        /// <summary>
        /// Matches ID ignoring case. When recursive is set, each User entry's Groups list is
        /// searched at depth + 1, and the depth check stops after that one level. For example, in a
        /// list holding user "anna" whose groups include "Editors", asking for "editors" returns
        /// that group identity found at depth 1. Each user visited loads its groups from the
        /// database the first time.
        /// </summary>
        protected EPiIdentity GetIdentityById(string ID, int depth, bool recursive)
        {
            if (depth > 1)
            {
                return null;
            }

            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ID.ToUpper().Equals(ID.ToUpper()))
                {
                    return this[i];
                }
                if (recursive && this[i].IdentityType == IdentityType.User)
                {
                    EPiIdentity recurseIdent = this[i].Groups.GetIdentityById(ID, depth + 1, recursive);
                    if (recurseIdent != null)
                    {
                        return recurseIdent;
                    }
                }
            }

            return null;
        }
      
		public void Remove( EPiIdentity ePiIdentity )
		{
			List.Remove( ePiIdentity );
		}
      
		/// <summary>
		/// Compares by reference, so an equal but distinct identity gives -1.
		/// </summary>
		public int GetIndex( EPiIdentity ePiIdentity )
		{
			for ( int i = 0; i < Count; i++ )
				if ( this[i] == ePiIdentity )
					return( i );

			return( -1 );
		}

		public void Insert( int index, EPiIdentity ePiIdentity )
		{
			List.Insert( index, ePiIdentity );
		}

        /// <summary>
        /// Sorts InnerList directly, so the OnSet checks do not run during the sort.
        /// </summary>
        public void SortBy(EPiIdentitySortByFields sortBy)
        {
            this.InnerList.Sort(new EPiIdentityListFiledComparer(sortBy));
        }

        /// <summary>
        /// Reverses in place; after SortBy, this gives descending order.
        /// </summary>
        public void Reverse()
        {
            this.InnerList.Reverse();
        }

		protected override void OnInsert(int index, Object value) 
		{
			if (! ( value is EPiIdentity )) 
				throw new ArgumentException("value must be of type EPiIdentity.", "value");
		}
      
		protected override void OnRemove(int index, Object value) 
		{
			if (! ( value is EPiIdentity )) 
				throw new ArgumentException("value must be of type EPiIdentity.", "value");
		}

		protected override void OnSet(int index, Object oldValue, Object newValue) 
		{
			if (! ( newValue is EPiIdentity )) 
				throw new ArgumentException("newValue must be of type EPiIdentity.", "newValue");
		}
      
		protected override void OnValidate(Object value) 
		{
			if (! (value is EPiIdentity )) 
				throw new ArgumentException("value must be of type EPiIdentity.");
		}
	}

    /// <summary>
    /// Orders identities by the field chosen at construction; Nothing and any other unlisted value
    /// fall back to Name.
    /// </summary>
    public class EPiIdentityListFiledComparer : IComparer
    {
        private EPiIdentitySortByFields sortBy;

        public EPiIdentityListFiledComparer(EPiIdentitySortByFields sortBy)
        {
            this.sortBy = sortBy;
        }


        #region IComparer Members

        public int Compare(object a, object b)
        {
            if (a is EPiIdentity && b is EPiIdentity)
            {
                return Compare((EPiIdentity)a, (EPiIdentity)b);
            }
            // Values that are not both identities are compared by their ToString text.
            return a.ToString().CompareTo(b.ToString());
        }

        /// <summary>
        /// A null identity sorts before a non-null one, while a null field value sorts after a
        /// non-null one, and two null field values compare equal. Firstname, Lastname, Email and
        /// Company load personalized data for both identities on every comparison.
        /// </summary>
        public int Compare(EPiIdentity a, EPiIdentity b)
        {
            if (a != null && b != null)
            {
                string result1=null;
                string result2 = null;
                switch (this.sortBy)
                {
                    case EPiIdentitySortByFields.Name:
                        result1 = a.Name;
                        result2 = b.Name;
                        break;
                    case EPiIdentitySortByFields.Firstname:
                        result1 = a.EPiUserData.FirstName;
                        result2 = b.EPiUserData.FirstName;
                        break;
                    case EPiIdentitySortByFields.Lastname:
                        result1 = a.EPiUserData.LastName;
                        result2 = b.EPiUserData.LastName;
                        break;
                    case EPiIdentitySortByFields.Email:
                        result1 = a.EPiUserData.Email;
                        result2 = b.EPiUserData.Email;
                        break;
                    case EPiIdentitySortByFields.Company:
                        result1 = a.EPiUserData.Company;
                        result2 = b.EPiUserData.Company;
                        break;
                    default:
                        result1 = a.Name;
                        result2 = b.Name;
                        break;
                }
                if (result1 != null && result2 != null)
                {
                    // string.CompareTo uses the current culture's comparison rules.
                    return result1.CompareTo(result2);
                }
                else if (result1 == null && result2 == null)
                {
                    return 0;
                }
                else if (result1 == null)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            else if (a == null)
            {
                return -1;
            } 
            else
            {
                return 1;
            }
        }

        #endregion
    }

    /// <summary>
    /// User entries are the only ones whose Groups are loaded and the only ones GetIdentityById
    /// recurses into.
    /// </summary>
    public enum IdentityType : int
    {
        User = 0,
        Group = 1
    };

    public enum EPiIdentitySortByFields : int {
        Nothing, Name, Firstname, Lastname, Email, Company
    };
}
