/*
 * Keeps Identity objects on top of the EPiServer identity list, with lookups by application id,
 * EPiServer id and name. Other members filter by identity type, remove duplicates and convert the
 * list back to EPiServer sids. The sid constructor resolves each sid against DataFactory's user or
 * group list and creates a placeholder identity when neither list has a match. The hooks accept
 * only objects whose type is exactly Identity.
 */
using System;
using Se.Beldavia.EPiServer.Data;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class IdentityList : EPiIdentityList
	{
		public Identity this[int i]
		{
			get { return (Identity) List[i]; }
			set { List[i] = value; }
		}

		public IdentityList() {}

		public IdentityList(EPiSidList sids)
		{
			foreach(EPiSid sid in sids)
			{
				Identity identity = null;
				if(sid.IsUser)
				{
					// The sid name is looked up among users or groups depending on whether the sid
					// is a user.
					identity = DataFactory.Instance.Users.GetIdentityById(sid.Name);
				}
				else
				{
					identity = DataFactory.Instance.Groups.GetIdentityById(sid.Name);
				}

				if(identity == null)
				{
					// Placeholders get id -1 and a Profile or Role type taken from the sid.
					identity = new Identity(
						-1, 
						sid.Name, 
						sid.IsUser ? IdentityType.Profile : IdentityType.Role, 
						null);
				}

				// The sid is assigned to the resolved identity itself, so ToEPiSidList can later
				// return it.
				identity.EPiSid = sid;
				Add(identity);
			}
		}

		/// <summary>
		/// Adds the specified item to the IdentityList.
		/// </summary>
		/// <param name="identity"></param>
		/// <returns></returns>
		public int Add(Identity identity)
		{
			return List.Add(identity);
		}

		/// <summary>
		/// Adds all items in the specified list to the IdentityList.
		/// </summary>
		/// <param name="list"></param>
		public void Add(IdentityList list)
		{
			foreach(Identity i in list)
				Add(i);
		}

		/// <summary>
		/// Several identities can share the id -1, including placeholders; for -1 this returns the
		/// first of them.
		/// </summary>
		public Identity GetIdentityByIdentityId(int identityId)
		{
			for(int i=0; i<Count; i++)
			{
				if(this[i].IdentityId == identityId)
					return this[i];
			}
			// if group or profile wasn't found
			return null;
		}

		public new Identity GetIdentityById(string ID)
		{
			return (Identity) base.GetIdentityById(ID);
		}

		public new Identity GetIdentityById(string ID, bool recursive)
		{
			return (Identity) base.GetIdentityById(ID, recursive);
		}

		private Identity GetIdentityById(string ID, int depth, bool recursive)
		{
			return (Identity) base.GetIdentityById(ID, depth, recursive);
		}

		public Identity GetIdentityByEPiID(int epiId)
		{
			Identity temp;
			foreach(Identity i in this)
			{
				temp = (Identity) i;
				if(temp.EPiID == epiId)
					return temp;
			}
			// if group or profile wasn't found
			return null;
		}
		
		public IdentityList GetIdentitiesByIdentityType(IdentityType identityType)
		{
			IdentityList ret = new IdentityList();

			for(int i = 0; i < Count; i++)
			{
				if(this[i].IdentityType == identityType)
					ret.Add(this[i]);
			}
			return ret;
		}

		/// <summary>
		/// Returns an IdentityList without doubles.
		/// </summary>
		/// <returns></returns>
		public IdentityList Distinct()
		{
			// Keeps the first occurrence of each identity, in the original order, using
			// List.Contains to detect repeats.
			IdentityList result = new IdentityList();
			foreach(Identity i in this)
				if(!result.Contains(i))
					result.Add(i);

			return result;
		}

		public bool Contains(Identity identity)
		{
			return List.Contains(identity);
		}

		public int IndexOf(Identity identity)
		{
			return List.IndexOf(identity);
		}

		public override string ToString()
		{
			string ret = "{"+Environment.NewLine;
			foreach(Identity i in this)
			{
				// Each entry is written as "[Name,ID,IdentityType,IdentityId]" on its own line,
				// inside braces.
				ret += "["+i.Name+","+i.ID+","+i.IdentityType+","+i.IdentityId+"]"+Environment.NewLine;
			}
			ret += "}";
			return(ret);
		}

		public EPiSidList ToEPiSidList()
		{
			EPiSidList ret = new EPiSidList();
			foreach(Identity i in this)
			{
				// Identities without a sid are left out, so the result can be shorter than this
				// list.
				if(i.EPiSid != null)
				{
					ret.Add(i.EPiSid);
				}
			}
			return ret;
		}

		protected override void OnInsert(int index, Object value)
		{
			// Requires the exact type Identity, so an object of a subclass is rejected as well.
			if(value.GetType() != Identity.Type)
				throw new ArgumentException("value must be of type Identity.", "value");
		}

		protected override void OnRemove(int index, Object value)
		{
			if(value.GetType()  != Identity.Type)
				throw new ArgumentException("value must be of type Identity.", "value");
		}

		protected override void OnSet(int index, Object oldValue, Object newValue)
		{
			if(newValue.GetType() != Identity.Type)
				throw new ArgumentException("newValue must be of type Identity.", "newValue");
		}

		protected override void OnValidate(Object value)
		{
			if(value.GetType() != Identity.Type)
				throw new ArgumentException("value must be of type Identity.");
		}
	}
}
