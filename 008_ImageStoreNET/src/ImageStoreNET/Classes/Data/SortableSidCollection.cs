/*
 * Keeps an ordered list of User entries that refuses duplicates by a name-plus-user-type key, and
 * can sort or reverse that list in place. Add checks the key against a side Hashtable before it
 * appends to the CollectionBase list. Remove drops the list entry, and drops the key only when the
 * key still maps to that same object. The CollectionBase hooks throw on any value that is not a
 * User.
 */
namespace ImageStoreNET.Classes.Data
{
    using System;
    using System.Collections;
	using CMS.Data;

    /// <summary>
    /// Summary description for SortableSidCollection.
    /// </summary>
    public class SortableSidCollection : CollectionBase
	{
        #region Fields (1)

        /// <summary>
        /// Maps each "Name_userTypeNumber" key to the User first added under it, and this is the
        /// only duplicate check that Add performs.
        /// </summary>
        Hashtable nameHash = new Hashtable();

        #endregion Fields 

        #region CLS Constructors (2)

        public SortableSidCollection()
        {
        }

        /// <summary>
        /// Fills the collection through Add(UserList), so duplicates inside sids collapse to their
        /// first occurrence.
        /// </summary>
        public SortableSidCollection(UserList sids)
        {
            Add(sids);
        }

        #endregion CLS Constructors 

        #region Indexers (1)

        public User this[ int i ]
        {
            get { return( (User)List[i] ); }
            set { List[i] = value; }
        }

        #endregion Indexers 

        #region Methods (11)

        // Public Methods (11) 

        public void Add( User sid )
        {
            if (sid != null)
            {
                // The key joins the name and the numeric user type, e.g. a user "Editors" of type
                // 2 gives "Editors_2"; the same name with another type counts as a separate entry.
                string check = sid.Name+"_"+(int)sid.userType;
                // A duplicate key is ignored silently, and so is a null user.
                if (!this.nameHash.Contains(check))
                {
                    List.Add(sid);
                    this.nameHash.Add(check,sid);
                }
            }
        }

        public void Add(UserList sids)
        {
            foreach(User sid in sids)
            {
                Add(sid);
            }
        }

        public void Remove( User sid )
        {
            List.Remove( sid );
            string check = sid.Name+"_"+(int)sid.userType;
            // Reference comparison, so removing another object that shares the key leaves the
            // stored mapping in place.
            if ((object)this.nameHash[check] == (object)sid)
                this.nameHash.Remove(check);
        }

        public int GetIndex( User sid )
        {
            // Linear scan by reference identity rather than Equals; returns -1 when the user is
            // absent.
            for(int i = 0; i < Count; i++)
                if ((object)this[i]==(object)sid) return i;
            return -1;
        }

        public void Insert( int index, User sid )
        {
            List.Insert( index, sid );
        }

        // sorts by name
        public void Sort()
        {
            Sort(SidSortOptions.Name);
        }

        public void Sort( SidSortOptions sortBy )
        {
            // Sorts InnerList directly, so the CollectionBase hooks below do not run during the
            // reorder.
            InnerList.Sort(new SidComparer(sortBy));
        }

        // can be used with a custom IComparer
        public void Sort( IComparer comparer )
        {
            InnerList.Sort( comparer );
        }


        public void Reverse()
        {
            InnerList.Reverse();
        }

        #endregion Methods 

        #region CollectionBase methods

        /// <summary>
        /// CollectionBase calls these hooks before it changes the list, so throwing here keeps any
        /// non-User value out.
        /// </summary>
        protected override void OnInsert( int index, object value )
        {
            // make sure value is a Sid
            if ( !(value is User) )
                throw new ArgumentException( "value must be of type Sid.", "value" );
        }

        protected override void OnRemove( int index, object value )
        {
            // make sure value is a Sid
            if ( !(value is User ) )
                throw new ArgumentException( "value must be of type Sid.", "value" );
        }

        protected override void OnSet( int index, object oldValue, object newValue )
        {
            // make sure newValue is a Sid
            if ( !(newValue is User ) )
                throw new ArgumentException( "newValue must be of type Sid.", "newValue" );
        }

        protected override void OnValidate( object value )
        {
            if ( !(value is User ) )
                throw new ArgumentException( "value must be of type Sid." );
        }

        #endregion CollectionBase methods 

    }

}
