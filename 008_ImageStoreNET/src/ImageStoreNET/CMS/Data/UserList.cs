/*
 * Keeps a serializable, typed list of User objects on CollectionBase, matching users by Name for
 * lookup, containment and removal. Add, Insert and the indexer go through List, so the OnValidate,
 * OnInsert and OnSet hooks reject non-User values; AddRange writes to InnerList and bypasses those
 * hooks.
 */
using System;
using System.Collections;

namespace ImageStoreNET.CMS.Data
{
	[Serializable]
	public class UserList : CollectionBase
	{
		public User this[int i]
		{
			get
			{
				return (User)List[i];
			}
			set
			{
				List[i] = value;
			}
		}
		public Int32 Add(User user)
		{
			return List.Add(user);
		}

		public void Insert(int index, User user)
		{
			List.Insert(index, user);
		}
		
		public void AddRange(UserList list)
		{
			InnerList.AddRange(list);
		}

		/// <summary>
		/// Linear scan returning the first User whose Name equals username under case-sensitive
		/// string equality, or null when none matches.
		/// </summary>
		public User GetUser(string username)
		{
			foreach (User user in this)
			{
				if (user.Name == username)
				{
					return user;
				}
			}
			return null;
		}

		public Boolean Contains(string username)
		{
			return (GetUser(username) != null);
		}

		// Determine whether the given User is already part of this collection
		public Boolean Contains(User user)
		{
			if (user != null)
			{
				foreach (User u in this)
				{
					// Matches by Name rather than by reference, so a distinct object with an equal
					// name counts as present.
					if (u.Name == user.Name) return true;
				}
			}
			return false;
		}

		public Boolean Remove(string username)
		{
			// Scans from the end, so only the last entry with a matching name is removed.
			for (int i = this.Count - 1; i >= 0; i--)
			{
				if (this[i].Name == username)
				{
					this.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		protected override void OnInsert(int index, object value)
		{
			if (!(value is User))
				throw new ArgumentException("value must be of type User.", "value");
		}
		
		protected override void OnRemove(int index, object value)
		{
			if (!(value is User))
				throw new ArgumentException("value must be of type User.", "value");
		}
		
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is User))
				throw new ArgumentException("newValue must be of type User.", "newValue");
		}

		protected override void OnValidate(object value)
		{
			if (!(value is User))
				throw new ArgumentException("value must be of type User.");
		}
	}
}
