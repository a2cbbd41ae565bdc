/*
 * Holds one user's or group's rights on an album and a typed list of such entries. AlbumRights is
 * a plain holder for a rights integer, two ids, a name and a user/group flag. Its Identity is
 * looked up by Username on first read and then cached, and its RightsList is created empty on
 * first read. AlbumRightsList combines the rights of all its entries with bitwise OR, and its
 * CollectionBase hooks reject any item that is not an AlbumRights.
 */
using System;
using System.Collections;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{

	/// <summary>
	/// Represents a rights connection between an user or a group and an album
	/// </summary>

	public class AlbumRights
	{
		private int _rights;
		private int _sID;
		private int _ePiID;
		private string _username;
		private User _identity;
		private bool _isUser;
		private RightsList _rightsList;

		/// <summary>
		/// The rights as an integer
		/// </summary>

		public int Rights
		{
			get
			{
				return _rights;
			}
			set
			{
				_rights = value;
			}
		}

		/// <summary>
		/// The users/groups id 
		/// </summary>

		public int SID
		{
			get
			{
				return _sID;
			}
			set
			{
				_sID = value;
			}
		}

		public int EPiID
		{ 
			get
			{
				return _ePiID;
			}
			set
			{
				_ePiID = value;
			}
		}
        

		/// <summary>
		/// The name of the user/group
		/// </summary>
		public string Username
		{
			get
			{
				return _username;
			}
			set
			{
				_username = value;
			}
		}

		/// <summary>
		/// The identity information for the user/group
		/// </summary>
		public User Identity
		{
			get
			{
				if (_identity == null)
				{
					// Username must already be set, because the lookup uses it. A null result is
					// not cached, so the next read asks again.
					_identity = DataFactory.Instance.ISecurity.GetUser(Username);
				}
				return _identity;
			}
			set
			{
				_identity = value;
			}
		}

		/// <summary>
		/// True if it is a user either way it is a group.
		/// </summary>
		public bool IsUser
		{
			get
			{
				return _isUser;
			}
			set
			{
				_isUser = value;
			}
		}
		public RightsList RightsList
		{
			get
			{
				if( _rightsList == null )
				{
				  // Callers never get null here: after RightsList is set to null, the next read
				  // makes a new empty list.
				  _rightsList = new RightsList();
				}
				return _rightsList;
			}
			set
			{
				_rightsList = value;
			}
		}

		public AlbumRights()
		{
		}

		/// <summary>
		/// Chains to the full constructor with EPiID set to 0.
		/// </summary>
		public AlbumRights( int rights, int sid, bool isUser )
			: this(rights, sid, 0, isUser)
		{        
		}

		public AlbumRights( int rights, int sid, int epiId, bool isUser )
		{
			_rights = rights;
			_sID = sid; 
			_isUser = isUser; 
			_ePiID = epiId;
		}
	}
    
	public class AlbumRightsList : CollectionBase
	{
		private RightsList _availableRights;

		public AlbumRights this[int i]
		{
			get
			{
				return (AlbumRights) List[i];
			}
			set
			{
				List[i] = value;
			}
		}
        
		/// <summary>
		/// Unlike RightsList on AlbumRights, this is never created on demand and stays null until
		/// it is set.
		/// </summary>
		public RightsList AvailableRights { get { return _availableRights; } set { _availableRights = value; } }

		public AlbumRightsList()
		{
		}

		public int Add(AlbumRights albumRights)
		{
			return List.Add(albumRights);
		}

		public void Remove(AlbumRights albumRights)
		{
			List.Remove(albumRights);
		}

		public int GetIndex(AlbumRights albumRights)
		{
			for (int i = 0; i < Count; i++)
			{
				// Compares references, not field values, so a separate object with the same values
				// gives -1.
				if (this[i] == albumRights)
				{
					return i;
				}
			}
			return -1;
		}

		public void Insert(int index, AlbumRights albumRights)
		{
			List.Insert(index, albumRights);
		}

		/// <summary>
		/// Returns the total rights as an integer
		/// </summary>
		public int ToInt()
		{
			int totalRights = 0;
			foreach(AlbumRights albumRights in this)
			{
				// Entries with rights 1, 4 and 5 give 1|4|5 = 5. An empty list gives 0.
				totalRights |= albumRights.Rights;
			}
			return totalRights;
		}

		// Type-specific enhancements.

		protected override void OnInsert(int index, object value)
		{
			// These hooks run before List changes the list, so a wrong type throws
			// ArgumentException and leaves the list unchanged.
			if (! (value is AlbumRights))
			{
				throw new ArgumentException("value must be of type AlbumRights.", "value");
			}
		}

		protected override void OnRemove(int index, object value)
		{
			if (! (value is AlbumRights))
			{
				throw new ArgumentException("value must be of type AlbumRights.", "value");
			}
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (! (newValue is AlbumRights))
			{
				throw new ArgumentException("newValue must be of type AlbumRights.", "newValue");
			}
		}

		protected override void OnValidate(object value)
		{
			if (! (value is AlbumRights))
			{
				throw new ArgumentException("value must be of type AlbumRights.");
			}
		}
	}
}
